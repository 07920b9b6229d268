/*
 * Holds the game's sound effects and music as a single static instance with its own audio sources.
 * Awake registers the instance, adds one AudioSource per sound, and starts music clip 0 at once.
 * That means musicClips and the sound manager must already be ready at that point. Each Play
 * method loads a clip into its source, sets the volume, and hands the source to the sound manager.
 * The nitro sound is rate-limited by the master clock.
 */
using UnityEngine;
using DALTETEC.Core;

public class LH3Sounds : MonoBehaviour
{
    // staticRef
    protected static LH3Sounds instance = null;
    public static LH3Sounds Instance {
        get { return instance; }
    }

    public AudioClip[] musicClips;
    public AudioClip nitroIncreaseClip;
    public AudioClip rallentyClip;
    public AudioClip losetheheat;
    public AudioClip[] clickClips;
    public AudioClip bonMoney, bonEnergy, bonTruck;

    // virtual sources
    protected AudioSource ambientSource;
    protected AudioSource musicSource;
    protected AudioSource clickSource;
    protected AudioSource nitroIncreaseSource;
    protected AudioSource losetheheatSource;
    protected AudioSource bonMoneySource, bonEnergySource, bonTruckSource;

    /// <summary>
    /// Starts far in the past, so the first nitro call always passes the two-second gap check.
    /// </summary>
    protected float lastNitroIncreaseTime = -1000;

    void Awake() {
        Asserts.Assert(null == instance);
        instance = this;		
		
		// The music source must exist before ChangeMusic runs below, because ChangeMusic writes to
		// it directly.
		musicSource = gameObject.AddComponent<AudioSource>();
		musicSource.loop = true;
		musicSource.playOnAwake = false;        
		// Music clip 0 plays as soon as the object wakes. Later calls replace it with another
		// clip.
		ChangeMusic(0);

		clickSource = gameObject.AddComponent<AudioSource>();
		clickSource.loop = false;
		clickSource.playOnAwake = false;
		
		nitroIncreaseSource = gameObject.AddComponent<AudioSource>();
		nitroIncreaseSource.volume = 500;
		nitroIncreaseSource.loop = false;
		nitroIncreaseSource.playOnAwake = false;
		
		losetheheatSource = gameObject.AddComponent<AudioSource>();
		losetheheatSource.loop = false;
		losetheheatSource.playOnAwake = false;

		bonMoneySource = gameObject.AddComponent<AudioSource>();
		bonMoneySource.loop = false;
		bonMoneySource.playOnAwake = false;

		bonEnergySource = gameObject.AddComponent<AudioSource>();
		bonEnergySource.loop = false;
		bonEnergySource.playOnAwake = false;

		bonTruckSource = gameObject.AddComponent<AudioSource>();
		bonTruckSource.loop = false;
		bonTruckSource.playOnAwake = false;

        lastNitroIncreaseTime = -1000;
	}

    /// <summary>
    /// Idx must be a valid index into musicClips. The clip is also stored on the sound manager
    /// before that manager plays the source, and loop decides whether it repeats.
    /// </summary>
    public void ChangeMusic(int Idx, bool loop = true) {
        musicSource.clip = musicClips[Idx];
        musicSource.loop = loop;
        SoundsManager.Instance.musicClip = musicClips[Idx];
        SoundsManager.Instance.PlayMusicSource(musicSource);
        Debug.Log("***ChangeMusic clip.name " + musicSource.clip.name);
    }

    /// <summary>
    /// The logged value is the volume before the change.
    /// </summary>
    public void SetMusicVolume(float vol)
    {
        Debug.Log("***SetMusicVolume musicSource.volume " + musicSource.volume);
        musicSource.volume = vol;
    }

    /// <summary>
    /// The loop flag and the clip are set again on every call, so the source is always ready for a
    /// one-shot play.
    /// </summary>
    public void PlayBonMoney() {
        bonMoneySource.loop = false;
        bonMoneySource.clip = bonMoney;
        bonMoneySource.volume = 100;
        SoundsManager.Instance.PlaySource(bonMoneySource, false);
    }

    public void PlayBonEnergy() {
        bonEnergySource.loop = false;
        bonEnergySource.clip = bonEnergy;
        bonEnergySource.volume = 100;
        SoundsManager.Instance.PlaySource(bonEnergySource, false);
    }

    public void PlayBonTruck() {
        bonTruckSource.loop = false;
        bonTruckSource.clip = bonTruck;
        bonTruckSource.volume = 100;
        SoundsManager.Instance.PlaySource(bonTruckSource, false);
    }

    /// <summary>
    /// Only the first click clip is ever used. This is the only call that passes true to
    /// PlaySource.
    /// </summary>
    public void PlayClickSound() {
        clickSource.clip = clickClips[0];
        SoundsManager.Instance.PlaySource(clickSource, true);
    }

    /// <summary>
    /// Shares clickSource with the click sound, so this clip replaces any click still loading. The
    /// volume set here also stays for later clicks.
    /// </summary>
    public void PlayRallenty() {
        clickSource.clip = rallentyClip;
        clickSource.volume = 100;
        SoundsManager.Instance.PlaySource(clickSource, false);
    }

    public void PlayLTH() {
        Debug.Log("PlayLTH");
        losetheheatSource.clip = losetheheat;
        losetheheatSource.volume = 200;
        SoundsManager.Instance.PlaySource(losetheheatSource, false);
    }

    /// <summary>
    /// Plays only if more than 2 seconds have passed since the previous call, but the timestamp
    /// updates on every call. For example, calls at 10, 11.5 and 13 give one play at 10. Each later
    /// call comes less than 2 seconds after the one before, so it stays silent as long as calls
    /// keep coming that fast.
    /// </summary>
    public void PlayNitroIncreaseSound() {
        if(TimeManager.Instance.MasterSource.TotalTime > lastNitroIncreaseTime + 2.0f) {
            nitroIncreaseSource.clip = nitroIncreaseClip;        
            SoundsManager.Instance.PlaySource(nitroIncreaseSource, false);
        }
        lastNitroIncreaseTime = TimeManager.Instance.MasterSource.TotalTime;       
    }
}
