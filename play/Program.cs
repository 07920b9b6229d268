using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The host's part: boots the build, runs frames of 20 ms and reads typed commands:
/// wait SECONDS, press KEY, release KEY, tap KEY, click X Y, screen, quit.
/// </summary>
public static class Host
{
	public const float FrameTime = 0.02f;

	/// <summary>A fresh program start: saved progress from prefsPath, the first scene loaded.</summary>
	public static void Boot(string prefsPath)
	{
		ClearSingletons();
		Engine.Reset();
		Engine.PrefsPath = prefsPath;
		UnityEngine.Random.seed = 1;
		Scenes.RegisterAll();
		Engine.LoadFirstScene();
	}

	/// <summary>
	/// The game's and the framework's singletons live in static fields of their own type; a new
	/// start in the same process begins without them, as a new process would.
	/// </summary>
	static void ClearSingletons()
	{
		foreach (Assembly a in new[] { typeof(GameInterface).Assembly, typeof(Engine).Assembly })
			foreach (Type t in a.GetTypes())
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsLiteral && !f.IsInitOnly && f.FieldType == t) f.SetValue(null, null);
	}

	public static void Wait(float seconds)
	{
		for (int i = 0, n = (int)Math.Round(seconds / FrameTime); i < n; i++) Engine.Step(FrameTime);
	}

	public static KeyCode Key(string name)
	{
		switch (name.ToLowerInvariant())
		{
			case "up": return KeyCode.UpArrow;
			case "down": return KeyCode.DownArrow;
			case "left": return KeyCode.LeftArrow;
			case "right": return KeyCode.RightArrow;
		}
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}

	/// <summary>Runs one command; false once the program should end.</summary>
	public static bool Run(string line, TextWriter output)
	{
		string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (p.Length == 0 || p[0].StartsWith("#")) return true;
		switch (p[0].ToLowerInvariant())
		{
			case "wait": Wait(float.Parse(p[1], CultureInfo.InvariantCulture)); break;
			case "press": Engine.SetKey(Key(p[1]), true); Engine.Step(FrameTime); break;
			case "release": Engine.SetKey(Key(p[1]), false); Engine.Step(FrameTime); break;
			case "tap":
				Engine.SetKey(Key(p[1]), true); Engine.Step(FrameTime);
				Engine.SetKey(Key(p[1]), false); Engine.Step(FrameTime);
				break;
			case "click":
				float x = float.Parse(p[1], CultureInfo.InvariantCulture), y = float.Parse(p[2], CultureInfo.InvariantCulture);
				Engine.SetMouse(x, y, true); Engine.Step(FrameTime);
				Engine.SetMouse(x, y, false); Engine.Step(FrameTime);
				break;
			case "screen": foreach (string s in Screen()) output.WriteLine(s); output.WriteLine(); break;
			case "quit": Engine.Quit(); return false;
			default: output.WriteLine("unknown command: " + p[0] + " (wait, press, release, tap, click, screen, quit)"); break;
		}
		return true;
	}

	static string PageName(int state)
	{
		FieldInfo f = typeof(InterfaceController).GetFields(BindingFlags.Public | BindingFlags.Static)
			.FirstOrDefault(x => x.IsLiteral && x.FieldType == typeof(int) && (int)x.GetValue(null) == state);
		return f == null ? "?" : f.Name;
	}

	/// <summary>What a person would see and hear now.</summary>
	public static List<string> Screen()
	{
		List<string> lines = new List<string>();
		TimeSource time = TimeManager.Instance.MasterSource;
		int state = InterfaceController.Instance == null ? -1 : InterfaceController.Instance.State;
		lines.Add(string.Format("== level {0} | page {1} {2} | time {3:F2}{4}{5}", Application.loadedLevelName, state, PageName(state),
			time.TotalTime, time.IsPaused ? " PAUSED" : "", UnityEngine.Screen.fullScreen ? " | fullscreen" : ""));
		SoundsManager sm = SoundsManager.Instance;
		List<string> playing = new List<string>();
		foreach (AudioSource a in (AudioSource[])UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)))
			if (a.isPlaying) playing.Add(a.clip.name);
		lines.Add("music " + (sm.MusicActive ? "on" : "off") + ", sounds " + (sm.SoundsActive ? "on" : "off") +
			" | playing: " + (playing.Count == 0 ? "nothing" : string.Join(", ", playing)));
		if (StartSceneController.Instance != null) lines.AddRange(Scenes.DescribeStartScene(StartSceneController.Instance));
		if (Gameplay.Instance != null) lines.AddRange(Missions.Describe());
		if (UIManager.Instance != null) lines.AddRange(UIManager.Instance.Draw());
		return lines;
	}

	public static int Main(string[] args)
	{
		string prefs = Environment.GetEnvironmentVariable("PLAYERPREFS") ??
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".chase-playerprefs.txt");
		Boot(prefs);
		string line;
		while ((line = Console.ReadLine()) != null)
			if (!Run(line, Console.Out)) return 0;
		Engine.Quit();
		return 0;
	}
}
