// Replaces the in-house framework's sound manager: the music and sound switches decide what plays,
// and volumes can be ducked for slow motion and restored.
using System.Collections.Generic;
using UnityEngine;

public class SoundsManager
{
	static SoundsManager instance;

	public AudioClip musicClip;
	AudioSource musicSource;
	bool musicActive = true;
	bool soundsActive = true;
	readonly List<AudioSource> played = new List<AudioSource>();
	readonly Dictionary<AudioSource, float> ducked = new Dictionary<AudioSource, float>();

	public static SoundsManager Instance
	{
		get { return instance ?? (instance = new SoundsManager()); }
	}

	/// <summary>Off stops the music source; on starts the current music clip again.</summary>
	public bool MusicActive
	{
		get { return musicActive; }
		set
		{
			musicActive = value;
			if (musicSource == null) return;
			if (value) { musicSource.clip = musicClip; musicSource.Play(); }
			else musicSource.Stop();
		}
	}

	/// <summary>Off: every effect played so far stops and no sound effect starts.</summary>
	public bool SoundsActive
	{
		get { return soundsActive; }
		set
		{
			soundsActive = value;
			if (value) return;
			played.RemoveAll(s => s == null);
			foreach (AudioSource s in played) s.Stop();
		}
	}

	public void PlaySource(AudioSource source) { PlaySource(source, false); }

	/// <summary>Plays an effect if sounds are on; only a UI sound (evenWhilePaused) plays during a pause.</summary>
	public void PlaySource(AudioSource source, bool evenWhilePaused)
	{
		if (!soundsActive || source == null) return;
		if (!evenWhilePaused && TimeManager.Instance.MasterSource.IsPaused) return;
		played.RemoveAll(s => s == null);
		if (!played.Contains(source)) played.Add(source);
		source.Play();
	}

	/// <summary>The music plays through this source while music is on.</summary>
	public void PlayMusicSource(AudioSource source)
	{
		musicSource = source;
		if (musicActive) source.Play();
		else source.Stop();
	}

	/// <summary>Ducks every effect source played so far (slow motion); RestoreVolumes undoes it.</summary>
	public void ScaleVolumes(float scale)
	{
		played.RemoveAll(s => s == null);
		foreach (AudioSource s in played)
		{
			if (!ducked.ContainsKey(s)) ducked[s] = s.volume;
			s.volume = ducked[s] * scale;
		}
	}

	public void RestoreVolumes()
	{
		foreach (KeyValuePair<AudioSource, float> kv in ducked)
			if (kv.Key != null) kv.Key.volume = kv.Value;
		ducked.Clear();
	}
}
