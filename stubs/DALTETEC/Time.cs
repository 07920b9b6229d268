// Replaces the in-house framework's time manager: one master time source for the game, scaled by
// TimeMultiplier and stopped by Pause, which drives the engine's time scale so physics follows it.
using UnityEngine;

public class TimeManager
{
	static TimeManager instance;
	readonly TimeSource master = new TimeSource();

	public static TimeManager Instance
	{
		get { return instance ?? (instance = new TimeManager()); }
	}

	public TimeSource MasterSource { get { return master; } }
}

public class TimeSource
{
	bool paused;
	float multiplier = 1f;

	/// <summary>Game time in seconds: stands still while paused, runs slower under a multiplier.</summary>
	public float TotalTime { get { return Time.time; } }
	public float DeltaTime { get { return Time.deltaTime; } }
	public bool IsPaused { get { return paused; } }

	public float TimeMultiplier
	{
		get { return multiplier; }
		set { multiplier = value; Apply(); }
	}

	/// <summary>Stops game time and tells every object ("OnPause").</summary>
	public void Pause()
	{
		paused = true;
		Apply();
		Tell("OnPause");
	}

	public void Resume()
	{
		paused = false;
		Apply();
		Tell("OnResume");
	}

	void Apply() { Time.timeScale = paused ? 0f : multiplier; }

	static void Tell(string message)
	{
		foreach (GameObject go in (GameObject[])Object.FindObjectsOfType(typeof(GameObject)))
			if (go.transform.parent == null) go.BroadcastMessage(message, SendMessageOptions.DontRequireReceiver);
	}
}
