/*
 * Gives a police car a looping siren and a one-shot gun sound on two AudioSources that it adds in
 * Awake. The siren is started through SoundsManager each time the component is enabled and stops
 * when it is disabled. DoShoot plays the gun sound.
 */
using UnityEngine;

[AddComponentMenu("LH3/PoliceSounds")]
public class PoliceSounds : MonoBehaviour {

	public AudioClip sirenClip;
	public AudioClip gunClip;

	protected AudioSource sirenSource;	
	protected AudioSource gunSource;	
	
	private void Awake () {		

		sirenSource = gameObject.AddComponent<AudioSource> ();
		sirenSource.playOnAwake = false;
		sirenSource.clip = sirenClip;
		sirenSource.loop = true;
		sirenSource.volume = 50f;		
		sirenSource.rolloffMode = AudioRolloffMode.Custom;
		sirenSource.minDistance = 5f;
		// The siren carries out to 100 units, and the gun only to 25.
		sirenSource.maxDistance = 100f;
		sirenSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
		
		gunSource = gameObject.AddComponent<AudioSource> ();
		gunSource.playOnAwake = false;
		gunSource.clip = gunClip;
		gunSource.loop = false;
		gunSource.volume = 50f;		
		gunSource.rolloffMode = AudioRolloffMode.Custom;
		gunSource.minDistance = 5f;
		gunSource.maxDistance = 25f;		
		gunSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
		
	}
		
	/// <summary>
	/// ShooterFake reaches this by sending the "DoShoot" message to its game object on every shot.
	/// </summary>
	public void DoShoot () {
	
		SoundsManager.Instance.PlaySource(gunSource, false);
		
	}
	
	/// <summary>
	/// Unity runs Awake before the first OnEnable, so sirenSource already exists here.
	/// </summary>
	private void OnEnable () {
		
		SoundsManager.Instance.PlaySource(sirenSource, false);
		
	}
	
	private void OnDisable () {
		sirenSource.Stop ();
	}
	
	private void Update () {
		
	}	
	
}
