using System.Collections.Generic;
using System.IO;
using System.Linq;
using DALTETEC.Math;
using DALTETEC.Racing;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the program as a person does: typed commands, then what the screen shows.</summary>
public abstract class Play : System.IDisposable
{
	protected readonly string prefs = Path.GetTempFileName();

	protected Play() { File.Delete(prefs); }

	public void Dispose() { File.Delete(prefs); }

	protected void Boot() { Host.Boot(prefs); }

	protected void Do(params string[] commands)
	{
		foreach (string c in commands) Host.Run(c, TextWriter.Null);
	}

	protected List<string> Screen() { return Host.Screen(); }

	protected static Gameplay G { get { return Gameplay.Instance; } }
	protected static GameObject Player { get { return G.playerRef; } }
	protected static float Now { get { return TimeManager.Instance.MasterSource.TotalTime; } }
	protected static float Energy { get { return Player.GetComponent<Health>().Energy; } }

	/// <summary>Moves the player's car to a track position, in a lane, driving along the road at speed.</summary>
	protected static void Teleport(float trackPos, float lateral, float speed)
	{
		DALTETECVector3 pos, dir;
		RacingManager.Instance.track.EvaluateAt(null, trackPos, lateral, 7, out pos, out dir);
		Player.rigidbody.position = pos;
		Player.rigidbody.rotation = Quaternion.LookRotation(dir);
		Player.rigidbody.velocity = (Vector3)dir * speed;
	}

	/// <summary>No police in play from now on, so nothing fills the capture meter or rams the player.</summary>
	protected static void NoPolice()
	{
		PoliceManager.Instance.enabled = false;
		foreach (PoliceAI p in (PoliceAI[])Object.FindObjectsOfType(typeof(PoliceAI))) p.gameObject.SetActiveRecursively(false);
	}

	/// <summary>Saved progress from an earlier run: "key type value" lines.</summary>
	protected void Saved(params string[] lines)
	{
		File.WriteAllLines(prefs, lines.Select(l => l.Replace(' ', '\t')));
	}

	protected string Page { get { return Screen()[0]; } }

	protected bool On(int page, string name) { return Page.Contains("| page " + page + " " + name + " |"); }

	/// <summary>From a fresh start through the comics and the loading page to the race, until the player drives.</summary>
	protected void StartMission(int level)
	{
		if (level > 1) Saved("levelId int " + level);
		Boot();
		Do("wait 1");
		if (level == 1)
		{
			Click("{btn_sp_play}");
			for (int i = 0; i < 3; i++) Click("{btn_sp_continue}");
		}
		else Click("{btn_sp_continue}");
		Click("{btn_sp_play}");
		for (int i = 0; i < 1000 && (Gameplay.Instance == null || Gameplay.Instance.Status != Gameplay.GameplayStatus.PLAY); i++) Do("wait 0.1");
	}

	protected string Line(string start) { return Screen().FirstOrDefault(l => l.StartsWith(start)); }

	protected bool Shows(string fragment) { return Screen().Any(l => l.Contains(fragment)); }

	/// <summary>Clicks the middle of the first visible button whose screen line contains the fragment.</summary>
	protected void Click(string fragment)
	{
		string line = Screen().First(l => l.StartsWith("button ") && l.Contains(fragment));
		string[] rect = line.Substring(line.LastIndexOf('(') + 1).Split(' ', ',', 'x', ')');
		float x = float.Parse(rect[0]), y = float.Parse(rect[1]), w = float.Parse(rect[2]), h = float.Parse(rect[3]);
		Do("click " + (x + w / 2) + " " + (y + h / 2));
	}
}
