// Replaces the in-house framework's camera layer: a state machine whose states are handlers on the
// camera object's components, the follow camera, and the explosion effect.
using DALTETEC.Math;
using UnityEngine;

/// <summary>
/// Camera states by number; entering, running and leaving state N sends On{Name}Enter/Exec/Exit(time)
/// to the components on this object: 0 Idle (the follow camera), 1 TrapCam, 2 SpecialCrashCam, 3 StartCam.
/// </summary>
public class FiniteStateMachine : MonoBehaviour
{
	public enum LH3CameraStates { IDLE = 0, TRAP_EXEC = 1, SPECIAL_CRASH = 2, START = 3 }

	public string[] stateNames = { "Idle", "TrapCam", "SpecialCrashCam", "StartCam" };
	int state = -1;

	static float Now { get { return TimeManager.Instance.MasterSource.TotalTime; } }

	public int State
	{
		get { return state; }
		set
		{
			Send(state, "Exit");
			state = value;
			Send(state, "Enter");
		}
	}

	void Send(int s, string phase)
	{
		if (s >= 0 && s < stateNames.Length) gameObject.SendMessage("On" + stateNames[s] + phase, Now, SendMessageOptions.DontRequireReceiver);
	}

	void LateUpdate() { Send(state, "Exec"); }
}

public static class CameraStates
{
	public const int CAMERA_BACKWARD = 0;
}

/// <summary>
/// Follows the player from behind (state 0). SetupCamInterp moves the view to another offset over
/// time, StartNoise shakes it, OnCrash reacts to a crash.
/// </summary>
public class FollowVehicleClassic : MonoBehaviour
{
	public Transform target;
	public Vector3 offset = new Vector3(0f, 2.6f, -7f);
	public Vector3 lookOffset = new Vector3(0f, 1.2f, 0f);
	Vector3 fromOffset, fromLook, toOffset, toLook;
	float interpStart = -1f, interpLength;
	float noiseStart = -1f, noiseAmplitude, noiseLength;
	bool noiseFades;

	void OnIdleEnter(float time) { camera.fieldOfView = 60f; }
	void OnIdleExec(float time) { Follow(time); }

	void Follow(float time)
	{
		Vector3 off = offset, look = lookOffset;
		if (interpStart >= 0f)
		{
			float t = Mathf.Clamp01((time - interpStart) / interpLength);
			off = Vector3.Lerp(fromOffset, toOffset, t);
			look = Vector3.Lerp(fromLook, toLook, t);
		}
		Vector3 f = target.forward;
		f.y = 0;
		f = f.sqrMagnitude < 1e-6f ? Vector3.forward : f.normalized;
		Vector3 r = new Vector3(f.z, 0, -f.x);
		Vector3 pos = target.position + r * off.x + Vector3.up * off.y + f * off.z;
		if (noiseStart >= 0f && time - noiseStart < noiseLength)
		{
			float a = noiseAmplitude * (noiseFades ? 1f - (time - noiseStart) / noiseLength : 1f);
			pos += new Vector3(UnityEngine.Random.Range(-a, a), UnityEngine.Random.Range(-a, a), UnityEngine.Random.Range(-a, a));
		}
		transform.position = pos;
		transform.LookAt(target.position + r * look.x + Vector3.up * look.y + f * look.z);
	}

	/// <summary>From now over timeLength the camera moves to offset source behind the car, looking at offset target.</summary>
	public void SetupCamInterp(DALTETECVector3 source, DALTETECVector3 target, float time, float timeLength)
	{
		fromOffset = interpStart >= 0f ? toOffset : offset;
		fromLook = interpStart >= 0f ? toLook : lookOffset;
		toOffset = source;
		toLook = target;
		interpStart = time;
		interpLength = timeLength;
	}

	/// <summary>Shakes the view by up to amplitude for length seconds, fading out when fades is set.</summary>
	public void StartNoise(float time, float amplitude, float length, bool fades)
	{
		noiseStart = time;
		noiseAmplitude = amplitude;
		noiseLength = length;
		noiseFades = fades;
	}

	/// <summary>
	/// While the big truck is out, another car's crash is shown by the slow-motion crash camera
	/// (state 2); otherwise a crash shakes the view, the more the nearer it is.
	/// </summary>
	public void OnCrash(GameObject go, float time)
	{
		FiniteStateMachine fsm = GetComponent<FiniteStateMachine>();
		bool truckOut = Gameplay.Instance != null && Gameplay.Instance.bigBrotherRef != null && Gameplay.Instance.bigBrotherRef.active;
		if (truckOut && go != target.gameObject && fsm.State == (int)FiniteStateMachine.LH3CameraStates.IDLE)
		{
			GetComponent<SpecialCrashCam>().SetupSpecialCrashCam(UnityEngine.Random.Range(1, 6), go);
			fsm.State = (int)FiniteStateMachine.LH3CameraStates.SPECIAL_CRASH;
			return;
		}
		float near = 1f - Mathf.Clamp01((go.transform.position - target.position).magnitude / 60f);
		if (near > 0f) StartNoise(time, 0.3f * near, 0.6f, true);
	}
}

/// <summary>An explosion: grows to ScaleFactor and burns out over TimeLength, with its particles and sound.</summary>
public class Explosion : MonoBehaviour
{
	public float TimeLength { get; set; }
	public float ScaleFactor { get; set; }
	float startTime = -1f;

	public Explosion() { TimeLength = 1.5f; ScaleFactor = 4f; }

	public void startExpl(float time)
	{
		startTime = time;
		ParticleSystem particles = GetComponent<ParticleSystem>();
		if (particles != null) particles.Play();
		if (audio != null) SoundsManager.Instance.PlaySource(audio, false);
	}

	void Start()
	{
		if (startTime < 0f) startExpl(TimeManager.Instance.MasterSource.TotalTime);
	}

	void Update()
	{
		float norm = Mathf.Clamp01((TimeManager.Instance.MasterSource.TotalTime - startTime) / TimeLength);
		float scale = System.Math.Max(0.01f, ScaleFactor * norm);
		transform.localScale = new Vector3(scale, scale, scale);
		ParticleSystem particles = GetComponent<ParticleSystem>();
		if (norm >= 1f && particles != null && particles.isPlaying) particles.Stop();
	}
}
