// Replaces the in-house framework's vehicle layer: an arcade car model on a rigidbody (the player's
// VehiclePhysics and the AI cars' VehiclePhysicsSimple), its drivers (keyboard, AI), the AI's
// neighbour sensor, turbo, and the helpers that put a car back on the road.
using System.Collections.Generic;
using System.Linq;
using DALTETEC.Math;
using DALTETEC.Racing;
using UnityEngine;

namespace DALTETEC.Racing
{
	public interface IVehiclePhysics
	{
		/// <summary>Signed speed along the car's heading, m/s.</summary>
		float CurrentSpeed { get; }
		DALTETECVector3 Velocity { get; }
	}

	/// <summary>The AI driver: steers toward targetPosition and holds targetSpeed (m/s); the player's one is the autopilot.</summary>
	public class VehicleAIBase : MonoBehaviour
	{
		public VehicleAISensor sensor;
		public float targetSpeed;
		public Vector3 targetPosition;
		public bool forceBrake;
		/// <summary>For the player's car: drives itself along its lane (autopilot) instead of the keyboard.</summary>
		public bool autopilot;
		public float autopilotSpeed = 34f;

		void Awake()
		{
			if (sensor == null) sensor = GetComponentInChildren<VehicleAISensor>();
		}

		/// <summary>Autopilot on or off for the player's car; the whole level is told ("IsPlayerAiEnabled").</summary>
		void SetAIEnabled(bool flag)
		{
			autopilot = flag;
			LevelRoot.Instance.BroadcastMessage("IsPlayerAiEnabled", flag);
		}

		internal bool Driving { get { return enabled && (autopilot || GetComponent<VehiclePhysics>() == null); } }

		internal void Drive(VehicleBody body)
		{
			if (autopilot)
			{
				VehicleTrackData td = GetComponent<VehicleTrackData>();
				DALTETECVector3 pos, dir;
				RacingManager.Instance.track.EvaluateAt(td.TrackBranch, td.TrackPosition + 15f + body.CurrentSpeed * 0.6f,
					Mathf.Clamp(td.Trasversal, 0.1f, 0.8f), td.branchesMask, out pos, out dir);
				targetPosition = pos;
				targetSpeed = autopilotSpeed;
			}
			Vector3 to = targetPosition - transform.position;
			to.y = 0;
			Vector3 f = body.FlatForward;
			float angle = Vector3.Angle(f, to) * (Vector3.Dot(Vector3.Cross(f, to), Vector3.up) < 0 ? -1 : 1);
			float speed = body.CurrentSpeed;
			body.steer = to.sqrMagnitude < 0.01f ? 0 : Mathf.Clamp(angle / 20f, -1f, 1f);
			body.throttle = forceBrake && speed > targetSpeed ? -1f : Mathf.Clamp((targetSpeed - speed) * 0.5f, -1f, 1f);
		}
	}
}

public static class VehicleUtils
{
	public const float ToKmh = 3.6f;
	public const float ToMetersPerSecs = 1f / 3.6f;
}

/// <summary>The arcade car model both vehicle physics share: speed along the heading, grip, steering.</summary>
public abstract class VehicleBody : MonoBehaviour, IVehiclePhysics
{
	public float maxSpeed = 50f;
	public float acceleration = 12f;
	public float braking = 30f;
	public float steerRate = 80f;
	public float grip = 6f;
	internal float steer, throttle;
	protected Vector3 prevSpeed;
	VehicleAIBase ai;
	KeyboardInputs keyboard;

	protected virtual void Awake()
	{
		ai = GetComponent<VehicleAIBase>();
		keyboard = GetComponent<KeyboardInputs>();
	}

	public float CurrentSpeed { get { return Vector3.Dot(rigidbody.velocity, FlatForward); } }
	public DALTETECVector3 Velocity { get { return rigidbody.velocity; } }
	public Vector3 PrevSpeed { get { return prevSpeed; } }
	internal Vector3 FlatForward { get { Vector3 f = transform.forward; f.y = 0; return f.normalized; } }

	protected virtual float TopSpeed { get { return maxSpeed; } }
	protected virtual float Acceleration { get { return acceleration; } }
	protected virtual bool Drives { get { return true; } }

	void FixedUpdate()
	{
		Rigidbody rb = rigidbody;
		prevSpeed = rb.velocity;
		// The wheels hold the body up on the flat ground (y 0); its collider starts above them.
		if (!rb.isKinematic && rb.position.y < 0f)
		{
			rb.position = new Vector3(rb.position.x, 0f, rb.position.z);
			if (rb.velocity.y < 0f) rb.velocity = new Vector3(rb.velocity.x, 0f, rb.velocity.z);
		}
		steer = throttle = 0;
		if (ai != null && ai.Driving) ai.Drive(this);
		else if (keyboard != null && keyboard.enabled) keyboard.Drive(this);
		// On a flat world a car on its wheels sits at y 0; above that it is in the air and tumbles freely.
		float dt = Time.fixedDeltaTime;
		if (rb.isKinematic || transform.position.y > 0.5f) return;
		if (!Drives || transform.up.y < 0.5f)
		{
			// Nothing drives it (or it lies on its side): it slides to a stop.
			Vector3 h = new Vector3(rb.velocity.x, 0, rb.velocity.z);
			float slow = System.Math.Min(h.magnitude, 8f * dt);
			rb.velocity -= h.normalized * slow;
			return;
		}
		Vector3 f = FlatForward, r = new Vector3(f.z, 0, -f.x), v = rb.velocity;
		float vf = Vector3.Dot(v, f), vl = Vector3.Dot(v, r), top = TopSpeed;
		if (throttle > 0 && vf < top) vf = System.Math.Min(top, vf + throttle * Acceleration * dt);
		else if (throttle < 0) vf = vf > 0 ? System.Math.Max(0, vf + throttle * braking * dt) : System.Math.Max(-8f, vf + throttle * Acceleration * 0.5f * dt);
		else vf -= System.Math.Sign(vf) * System.Math.Min(System.Math.Abs(vf), 2f * dt);
		if (vf > top) vf = System.Math.Max(top, vf - braking * dt);
		vl *= System.Math.Max(0, 1 - grip * dt);
		// Steering bites from walking pace and softens toward top speed, as a road car's does.
		float yaw = steer * steerRate * dt * Mathf.Clamp01(System.Math.Abs(vf) / 8f) * System.Math.Sign(vf) * (1f - 0.7f * Mathf.Clamp01(System.Math.Abs(vf) / maxSpeed));
		rb.velocity = f * vf + r * vl + Vector3.up * v.y;
		rb.rotation = Quaternion.LookRotation(Quaternion.AngleAxis(yaw, Vector3.up) * f);
		rb.angularVelocity = Vector3.zero;
	}
}

/// <summary>The player's car: speed limit, nitro, a running start, and the camera it drives.</summary>
public class VehiclePhysics : VehicleBody
{
	public bool enablePhysics = true;
	/// <summary>Top speed cap in m/s; 0 or less is no cap.</summary>
	public float limitSpeed = -1f;
	public float nitroSpeed = 20f;
	public FiniteStateMachine cameraFSM;

	public float Speed { get { return System.Math.Abs(CurrentSpeed) * VehicleUtils.ToKmh; } }
	/// <summary>0..1: how much of the nitro boost is on.</summary>
	public float EngineNitroPower { get; set; }

	/// <summary>Starts the car moving forward at this many km/h.</summary>
	public float DynamicStart
	{
		set { rigidbody.velocity = FlatForward * (value * VehicleUtils.ToMetersPerSecs) + Vector3.up * rigidbody.velocity.y; }
	}

	protected override float TopSpeed
	{
		get
		{
			float top = maxSpeed + nitroSpeed * EngineNitroPower;
			return limitSpeed > 0 ? System.Math.Min(top, limitSpeed) : top;
		}
	}
	protected override float Acceleration { get { return acceleration * (1 + EngineNitroPower); } }
	protected override bool Drives { get { return enablePhysics; } }

	/// <summary>Wheels back on the ground: no spin, the body level on its heading.</summary>
	public void resetWheels()
	{
		rigidbody.angularVelocity = Vector3.zero;
		rigidbody.rotation = Quaternion.LookRotation(FlatForward);
	}
}

public class VehiclePhysicsSimple : VehicleBody
{
	protected override void Awake()
	{
		maxSpeed = 70f;
		acceleration = 8f;
		base.Awake();
	}
}

/// <summary>Arrows drive the player's car, Space asks for turbo.</summary>
public class KeyboardInputs : MonoBehaviour
{
	public bool Turbo { get { return enabled && Input.GetKey(KeyCode.Space); } }

	internal void Drive(VehicleBody body)
	{
		body.steer = Input.GetAxis("Horizontal");
		body.throttle = Input.GetAxis("Vertical");
	}
}

/// <summary>
/// The nearest vehicle in a region around this one, measured along the track (ahead, behind,
/// alongside) and across it (left is toward -1).
/// </summary>
public class VehicleAISensor : MonoBehaviour
{
	public enum Region { Front = 0, Back = 1, Left = 2, Right = 3, FrontLeft = 4, FrontCenter = 5, FrontRight = 6 }

	public float frontRange = 40f, backRange = 25f, sideRange = 6f, laneHalf = 2f;
	static int frame = -1;
	static List<VehicleTrackData> vehicles = new List<VehicleTrackData>();

	static List<VehicleTrackData> Vehicles()
	{
		if (frame != Time.frameCount)
		{
			frame = Time.frameCount;
			vehicles = ((VehicleTrackData[])Object.FindObjectsOfType(typeof(VehicleTrackData)))
				.Where(v => v.GetComponent<VehicleBody>() != null).ToList();
		}
		return vehicles;
	}

	public GameObject GetNearestNeighbour(Region region)
	{
		VehicleTrackData me = GetComponent<VehicleTrackData>() ?? transform.parent.GetComponent<VehicleTrackData>();
		float half = me.Token.width * 0.5f;
		GameObject best = null;
		float bestDist = float.MaxValue;
		foreach (VehicleTrackData other in Vehicles())
		{
			if (other == me || !other.gameObject.active) continue;
			float ds = other.TrackPosition - me.TrackPosition;
			float dl = (other.Trasversal - me.Trasversal) * half;
			bool ahead = ds > 0 && ds < frontRange, beside = System.Math.Abs(ds) < sideRange;
			bool match = false;
			switch (region)
			{
				case Region.Front: case Region.FrontCenter: match = ahead && System.Math.Abs(dl) < laneHalf; break;
				case Region.FrontLeft: match = ahead && dl <= -laneHalf && dl > -3 * laneHalf; break;
				case Region.FrontRight: match = ahead && dl >= laneHalf && dl < 3 * laneHalf; break;
				case Region.Back: match = ds < 0 && ds > -backRange && System.Math.Abs(dl) < laneHalf; break;
				case Region.Left: match = beside && dl < -0.5f && dl > -3 * laneHalf; break;
				case Region.Right: match = beside && dl > 0.5f && dl < 3 * laneHalf; break;
			}
			if (match && System.Math.Abs(ds) < bestDist) { bestDist = System.Math.Abs(ds); best = other.gameObject; }
		}
		return best;
	}
}

/// <summary>Turbo bars x1..x5: gained by AddTurbo, spent while Space is held, boosting the engine.</summary>
public class Turbo : MonoBehaviour
{
	public int turboLevel = 1;
	public float drainPerSecond = 50f;
	float perc = 100f;

	/// <summary>Fill of the current bar, 0..1.</summary>
	public float TurboPerc() { return perc / 100f; }

	public void AddTurbo(float amount)
	{
		perc += amount;
		while (perc >= 100f && turboLevel < 5) { perc -= 100f; turboLevel++; }
		perc = System.Math.Min(perc, 100f);
		transform.parent.gameObject.BroadcastMessage("OnAddTurbo", SendMessageOptions.DontRequireReceiver);
		LH3Sounds.Instance.PlayNitroIncreaseSound();
	}

	void Update()
	{
		VehiclePhysics physics = GetComponent<VehiclePhysics>();
		KeyboardInputs keyboard = GetComponent<KeyboardInputs>();
		bool want = keyboard != null && keyboard.Turbo && !GetComponent<VehicleAIBase>().autopilot;
		if (!want || (turboLevel == 1 && perc <= 0f)) { physics.EngineNitroPower = 0f; return; }
		physics.EngineNitroPower = 1f;
		perc -= drainPerSecond * TimeManager.Instance.MasterSource.DeltaTime;
		while (perc < 0f && turboLevel > 1) { turboLevel--; perc += 100f; }
		if (perc < 0f) perc = 0f;
	}
}

/// <summary>Puts a car that lies on its side or roof for 2 s back on its wheels, on the road.</summary>
public class VehicleRestore : MonoBehaviour
{
	float tippedSince = -1f;

	void Update()
	{
		float now = TimeManager.Instance.MasterSource.TotalTime;
		if (transform.up.y >= 0.5f) { tippedSince = -1f; return; }
		if (tippedSince < 0f) { tippedSince = now; return; }
		if (now - tippedSince < 2f) return;
		tippedSince = -1f;
		VehicleTrackData td = GetComponent<VehicleTrackData>();
		Vehicles.PutOnRoad(rigidbody, td, Mathf.Clamp(td.Trasversal, -0.75f, 0.75f), 0f);
	}
}

/// <summary>Brings the player's car back onto the road when it has been off it for 2 s.</summary>
public class VehicleRespawner : MonoBehaviour
{
	float offSince = -1f;

	public void OnEnabled() { offSince = -1f; }

	void Update()
	{
		float now = TimeManager.Instance.MasterSource.TotalTime;
		VehicleTrackData td = GetComponent<VehicleTrackData>();
		if (System.Math.Abs(td.Trasversal) <= 1.3f && transform.position.y > -5f) { offSince = -1f; return; }
		if (offSince < 0f) { offSince = now; return; }
		if (now - offSince < 2f) return;
		offSince = -1f;
		Vehicles.PutOnRoad(rigidbody, td, 0.5f, 20f);
	}
}

static class Vehicles
{
	/// <summary>Sets a car upright on the road at its track position, facing its way along the road.</summary>
	internal static void PutOnRoad(Rigidbody rb, VehicleTrackData td, float trasversal, float speed)
	{
		DALTETECVector3 pos, dir;
		RacingManager.Instance.track.EvaluateAt(td.TrackBranch, td.TrackPosition, trasversal, td.branchesMask, out pos, out dir);
		Vector3 d = dir;
		Vector3 f = rb.transform.forward;
		if (Vector3.Dot(f, d) < 0) d = -d;
		rb.position = (Vector3)pos + Vector3.up * 0.1f;
		rb.rotation = Quaternion.LookRotation(d);
		rb.velocity = d * speed;
		rb.angularVelocity = Vector3.zero;
	}
}

/// <summary>The engine's looping sound while the car runs.</summary>
public class VehicleSounds : MonoBehaviour
{
	public AudioClip engineClip;
	AudioSource source;

	void Awake()
	{
		source = gameObject.AddComponent<AudioSource>();
		source.clip = engineClip;
		source.loop = true;
	}

	void Update()
	{
		if (!source.isPlaying) SoundsManager.Instance.PlaySource(source, false);
	}

	void OnDisable() { ResetSounds(); }

	public void ResetSounds() { source.Stop(); }
}

/// <summary>The car's visible body: follows the physics body, spins its wheels, throws skid smoke.</summary>
public class WheelGraphics : MonoBehaviour
{
	public Rigidbody body;
	public ParticleSystem skid;
	public float wheelRadius = 0.35f;

	void LateUpdate()
	{
		transform.position = body.position;
		transform.rotation = body.rotation;
		Vector3 v = body.velocity;
		float forward = Vector3.Dot(v, body.transform.forward);
		foreach (Transform wheel in transform)
			if (wheel.name.Contains("wheel"))
				wheel.RotateAroundLocal(Vector3.right, forward * TimeManager.Instance.MasterSource.DeltaTime / wheelRadius);
		if (skid != null && System.Math.Abs(Vector3.Dot(v, body.transform.right)) > 5f && !skid.isPlaying) skid.Play();
	}

	public void ResetParticles() { if (skid != null) skid.Stop(); }
}
