// Stand-in for the Unity engine: time, input, screen, application/levels, logging, PlayerPrefs,
// random numbers and the immediate-mode GUI calls the scripts make.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static int frameCount { get; private set; }

		internal static void Reset()
		{
			time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0; timeScale = 1f; frameCount = 0;
		}
		internal static void BeginFrame(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		Mouse0 = 323
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<KeyValuePair<KeyCode, bool>> queue = new List<KeyValuePair<KeyCode, bool>>();
		static Vector3 queuedMouse;

		public static Vector3 mousePosition { get; private set; }

		internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); queue.Clear(); mousePosition = Vector3.zero; }
		internal static void Queue(KeyCode key, bool isDown) { queue.Add(new KeyValuePair<KeyCode, bool>(key, isDown)); }
		internal static void QueueMouse(float x, float y, bool isDown)
		{
			queuedMouse = new Vector3(x, Screen.height - y, 0);
			Queue(KeyCode.Mouse0, isDown);
		}

		internal static void BeginFrame()
		{
			mousePosition = queuedMouse;
			foreach (KeyValuePair<KeyCode, bool> kv in queue)
			{
				if (kv.Value && held.Add(kv.Key)) down.Add(kv.Key);
				else if (!kv.Value && held.Remove(kv.Key)) up.Add(kv.Key);
			}
			queue.Clear();
		}
		internal static void EndFrame() { down.Clear(); up.Clear(); }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		/// <summary>
		/// Only button 0 is tracked. Unity also reports the right and middle buttons (1 and 2), but
		/// this stub answers false for any button other than 0.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && GetKeyDown(KeyCode.Mouse0); }
		public static bool GetMouseButtonUp(int button) { return button == 0 && GetKeyUp(KeyCode.Mouse0); }

		/// <summary>"Horizontal" and "Vertical" from the arrow keys (and A/D, W/S), -1..1.</summary>
		public static float GetAxis(string axisName)
		{
			// Each axis jumps straight to -1, 0 or 1. Unity's default input axes instead ease
			// toward the pressed value, using their sensitivity and gravity settings.
			if (axisName == "Horizontal") return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
			if (axisName == "Vertical") return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
			throw new ArgumentException("Input Axis " + axisName + " is not setup.");
		}
		static float Axis(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 800 by 600 whatever fullScreen holds. Unity reports the current
		/// window or screen size.
		/// </summary>
		public static int width { get { return 800; } }
		public static int height { get { return 600; } }
		public static bool fullScreen { get; set; }
	}

	public static class Application
	{
		public static int targetFrameRate { get; set; }
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; }
		public static bool isLoadingLevel { get { return Engine.IsLoading; } }
		public static bool CanStreamedLevelBeLoaded(string levelName) { return Engine.SceneIndex(levelName) >= 0; }
		public static bool CanStreamedLevelBeLoaded(int levelIndex) { return levelIndex >= 0 && levelIndex < Engine.SceneCount; }
		/// <summary>Everything is local: a level in the build is fully streamed.</summary>
		public static float GetStreamProgressForLevel(int levelIndex) { return CanStreamedLevelBeLoaded(levelIndex) ? 1f : 0f; }
		public static void LoadLevelAsync(string levelName) { Engine.RequestLoad(Engine.SceneIndex(levelName)); }
		public static void LoadLevelAsync(int index) { Engine.RequestLoad(index); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Engine.Error(message == null ? "null" : message.ToString()); }
	}

	/// <summary>Kept in a file (Engine.PrefsPath), one "key<TAB>type<TAB>value" a line.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> data;

		internal static void Reset() { data = null; }

		static Dictionary<string, object> Data
		{
			get
			{
				if (data != null) return data;
				data = new Dictionary<string, object>();
				if (File.Exists(Engine.PrefsPath))
					foreach (string line in File.ReadAllLines(Engine.PrefsPath))
					{
						string[] p = line.Split('\t');
						if (p.Length != 3) continue;
						data[p[0]] = p[1] == "int" ? (object)int.Parse(p[2]) : p[2];
					}
				return data;
			}
		}

		public static void SetInt(string key, int value) { Data[key] = value; }
		public static void SetString(string key, string value) { Data[key] = value; }
		public static int GetInt(string key, int defaultValue) { object v; return Data.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static string GetString(string key, string defaultValue) { object v; return Data.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }

		public static void Save()
		{
			File.WriteAllLines(Engine.PrefsPath, Data.Select(kv => kv.Key + "\t" +
				(kv.Value is int ? "int" : "string") + "\t" + kv.Value));
		}
	}

	public static class Random
	{
		static System.Random rng = new System.Random(1);
		/// <summary>Seeds the generator (Unity seeds from the clock; a fixed seed keeps runs repeatable).</summary>
		public static int seed { set { rng = new System.Random(value); } }
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
		/// <summary>max is excluded.</summary>
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
	}

	public class GUIStyle
	{
		public string name;
		public GUIStyle() { name = ""; }
		public GUIStyle(GUIStyle other) { name = other.name; }
		public static implicit operator GUIStyle(string str) { return new GUIStyle { name = str }; }
	}

	/// <summary>Immediate-mode GUI: labels go to the log, a button reports a mouse release inside it.</summary>
	public static class GUI
	{
		public static void Label(Rect position, string text) { Debug.Log("GUI " + position + ": " + text); }
		/// <summary>
		/// The style is ignored and nothing is drawn. Unity draws the button using the given style.
		/// </summary>
		public static bool Button(Rect position, string text, GUIStyle style)
		{
			Vector3 m = Input.mousePosition;
			return Input.GetMouseButtonUp(0) && position.Contains(new Vector2(m.x, Screen.height - m.y));
		}
	}
}
