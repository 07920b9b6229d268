/*
 * Runs the truck sequence alongside the player's car. Activate places the truck 50 track units
 * behind the player at the mirrored lateral offset, disables the colliders of active ramps, and
 * starts sound and smoke. Each Update then moves the truck along the track at a fixed speed,
 * steering its lateral offset from the horizontal axis or toward a target the cutscene sets by
 * message. FixedUpdate copies that state to the transform and adds lean. The cutscene component
 * receives the same Activate, Deactivate and OnCutsceneEnd messages and calls ResetRamps at the
 * end; other objects follow the run through the BigTruckActivated and BigTruckDeactivated
 * broadcasts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Math;

/// <summary>
/// Drives the truck alongside the player on the track for timeLength seconds of master time, then
/// sends Deactivate; the cutscene component on the same object moves the player car in and out.
/// </summary>
public class BigBrotherController : MonoBehaviour {
	public GameObject playerRef;
	public Helicopter helicopterRef;
	public float height = 0.35f;
	protected float timeLength = 20f;
	public Material burnedMat;
	public AudioClip horn;
	public AudioClip hit;

	/// <summary>
	/// Current yaw and roll lean in degrees, applied on top of the look rotation; FixedUpdate eases
	/// them toward targets built from curve and lateral velocity.
	/// </summary>
	public float gfxInclY;
	public float gfxInclZ;

	/// <summary>
	/// _pos is the ground point the truck follows, without height, and _dir is its facing; _vel is
	/// the forward speed, which Activate sets to 35 per second.
	/// </summary>
	protected DALTETECVector3 _pos;
	protected DALTETECVector3 _gfxpos;
	protected DALTETECVector3 _dir;
	protected float _vel;

	protected AudioSource hornSource;
	protected AudioSource hitSource;
    public void PlayHorn() {
        hornSource.clip = horn;
        hornSource.volume = 100;
        SoundsManager.Instance.PlaySource(hornSource); 
    }
    public void PlayHit() {
        hitSource.clip = hit;
        hitSource.volume = 100;
        SoundsManager.Instance.PlaySource(hitSource); 
    }
	
    protected List<ParticleSystem> smokeList = new List<ParticleSystem>();

	protected float startTime;

	/// <summary>
	/// Lateral offset across the track that is passed to EvaluateAt; free steering keeps it within
	/// ±0.95.
	/// </summary>
	protected float _trasversal;
	/// <summary>
	/// Lateral velocity, kept within -1 to 1 under steering; the offset moves by ten times this per
	/// second.
	/// </summary>
	public float _trasversalVel;

	/// <summary>
	/// While set, Update drives the offset toward trasversalTarget and ignores input; only Activate
	/// and the two trasversal-target messages change it.
	/// </summary>
	protected bool trasversalTargetOn;
	protected float trasversalTarget;

	protected VehicleTrackData trackData;

	protected GameObject[] rampsList;

	public float wheelsRadius = 0.538f;
	public Transform[] wheels;
	
	/// <summary>
	/// Set to -1, 0 or 1 from the current token's curve direction in each Update; FixedUpdate reads
	/// it for lean.
	/// </summary>
	protected float curve;
	
	public FiniteStateMachine prevCamFSM;
	
	/// <summary>
	/// Activate sets this flag, so the first Update after it returns early and motion starts one
	/// frame after the pose Activate set.
	/// </summary>
	protected bool firstFrame = true;
	
	void Start() 
	{
		trackData = gameObject.GetComponent<VehicleTrackData>();		
		gameObject.SetActiveRecursively(false);
		foreach (Transform child in transform) {
			if (child.name.StartsWith("smoke_sx") || child.name.StartsWith("smoke_dx")) {
			    smokeList.Add(child.GetComponent<ParticleSystem>());
			}
		}
		
        hornSource = gameObject.AddComponent<AudioSource>();
        hornSource.loop = false;
        hornSource.playOnAwake = false;

        hitSource = gameObject.AddComponent<AudioSource>();
        hitSource.loop = false;
        hitSource.playOnAwake = false;
        
		rampsList = GameObject.FindGameObjectsWithTag("Ramps");
	}

	protected bool isDeactivate;

	private void HitRamp() {
	}

	/// <summary>
	/// Three cases by what was hit. Traffic cars get heavy damage and a forward-and-up velocity
	/// kick, and police AI get less damage and a steeper kick. Colliders whose name starts with
	/// police are launched by an upward impulse at a random point up to 0.9 off centre, take
	/// burnedMat and play the audio of the TrapBehaviour on their grandparent.
	/// </summary>
	private void OnCollisionEnter(Collision collision) {
		if (collision.transform != null && collision.transform.gameObject.GetComponent<TrafficCar>() != null) {
			collision.transform.gameObject.GetComponent<Health>().ApplyDamage(10000.0f, Vector3.up);
			collision.transform.gameObject.GetComponent<Rigidbody>().AddForce(transform.forward * 7.0f + transform.up * 3.0f, ForceMode.VelocityChange);
		} else if (collision.transform != null && collision.transform.gameObject.GetComponent<PoliceAI>() != null) {
			collision.transform.gameObject.GetComponent<Health>().ApplyDamage(1000.0f, Vector3.up);
			collision.transform.gameObject.GetComponent<Rigidbody>().AddForce(transform.forward * 5.0f + transform.up * 5.0f, ForceMode.VelocityChange);
		} else if (collision.collider.name.StartsWith("police")) {
			Vector3 delta = Vector3.zero;
			delta.x = UnityEngine.Random.Range(-0.9f, 0.9f); delta.z = UnityEngine.Random.Range(-0.9f, 0.9f); 
			collision.collider.rigidbody.AddForceAtPosition(Vector3.up * 20000.0f, collision.collider.transform.position + delta, ForceMode.Impulse);
			if (burnedMat != null) {
				collision.collider.gameObject.transform.renderer.sharedMaterial =  burnedMat;
			}
			Debug.Log("collision.collider.transform.parent " + collision.collider.transform.parent);
			AudioSource source = collision.collider.transform.parent.parent.gameObject.GetComponent<TrapBehaviour>().audio;
			if (source != null) {
				Debug.Log("AUDIOOOOOOOOOO");
				source.volume = 100.0f;
				SoundsManager.Instance.PlaySource(source);
				source.volume = 100.0f;
			}
		}
	}

	void Update() 
	{
		if (firstFrame) {
			firstFrame = false;
			return;
		}
		
		float _time = TimeManager.Instance.MasterSource.TotalTime;
		// The truck reads the same horizontal axis as the player, so steering input moves it
		// whenever no target is set.
		float axisHorizontal = Input.GetAxis("Horizontal");
		float dt = TimeManager.Instance.MasterSource.DeltaTime;
		
		
		curve = 0;
		if (trackData.Token != null && trackData.Token.type == Token.TokenType.Curve) {
			if (trackData.Token.curveDir < 0.0f) {
				curve = -1.0f;
			} else {
				curve = 1.0f;
			}
		}
		
		// In target mode the velocity is the remaining distance clamped to ±0.1 and is not scaled
		// by dt; at dt 0.02 the offset moves at most 0.1 * 0.02 * 10 = 0.02 per frame.
		if (trasversalTargetOn == true) {
			_trasversalVel = Mathf.Clamp(trasversalTarget - _trasversal, -0.1f, 0.1f);
		} else if (axisHorizontal != 0.0f) {
			if (axisHorizontal > 0.0f) {
				// Acceleration is 0.1 per second, cut to 40% when steering opposite to the curve
				// sign and multiplied by 2.5 while reversing an opposite velocity; at dt 0.02 that
				// gives 0.002, 0.0008 or 0.005 per frame.
				float increment = dt * 0.1f;
				if (curve < 0.0f) {
					increment *= 0.4f;
				}
				if (_trasversalVel < 0.0f) {
					increment *= 2.5f;
				}
				_trasversalVel += increment;
				if (_trasversalVel > 1.0f) {
					_trasversalVel = 1.0f;
				}
			} else if (axisHorizontal < 0.0f) {
				float increment = dt * 0.1f;
				if (curve > 0.0f) {
					increment *= 0.4f;
				}
				if (_trasversalVel > 0.0f) {
					increment *= 2.5f;
				}
				_trasversalVel -= increment;
				if (_trasversalVel < -1.0f) {
					_trasversalVel = -1.0f;
				}
			}
		} else {
			// With no input the velocity decays by 5.5 times itself per second, 11% per frame at
			// dt 0.02, and snaps to zero below epsilon.
			_trasversalVel -= _trasversalVel * dt * 5.5f;
			if (DALTETECMath.Abs(_trasversalVel) < DALTETECMath.Epsilon) {
				_trasversalVel = 0.0f;
			}
		}
		
		_trasversal += _trasversalVel * dt * 10.0f;
		
		// Snaps to the target once it is passed in the direction of travel, so target mode ends
		// exactly on it.
		if (trasversalTargetOn == true) {
			if (_trasversalVel >= 0.0f && _trasversal > trasversalTarget) {
				_trasversal = trasversalTarget;
			}
			if (_trasversalVel < 0.0f && _trasversal < trasversalTarget) {
				_trasversal = trasversalTarget;
			}
		} else {
			if (_trasversal > 0.95f) {
				_trasversal = 0.95f;
				_trasversalVel *= 0.9f;
			} else if (_trasversal < -0.95f) {
				_trasversal = -0.95f;
				_trasversalVel *= 0.9f;
			}
		}

		float _oldDirY = _dir.y;
		_pos += _dir * _vel * dt;
		
		DALTETECVector3 _rawPos;
		// Samples the track at this object's own branch and position with the new lateral offset,
		// which gives the target point and overwrites _dir.
		RacingManager.Instance.track.EvaluateAt(
			trackData.TrackBranch,
			trackData.TrackPosition,
			_trasversal,
			trackData.branchesMask,
			out _rawPos,
			out _dir);
		
		_pos.y = 0.0f;
		// Takes the track point but removes the part of the gap that lies along _dir, so the track
		// sets the lateral placement and integration sets forward progress. For example, _pos
		// (0,0,0), _rawPos (2,0,1) and _dir (0,0,1) give (2,0,0).
		_pos = _pos + (_rawPos - _pos) - _dir * DALTETECVector3.Dot(_rawPos - _pos, _dir);
		_pos.y = 0.0f;

		RaycastHit nearest;
		
		// Casts down from 1000 above over 1500 units and skips the truck, ramp, player, traffic
		// and police layers, so none of those set the height.
		if (Physics.Raycast((Vector3)(_pos + DALTETECVector3.up * 1000.0f), (Vector3)DALTETECVector3.down, out nearest, 1500.0f, ~(
		        (1<<LayerMask.NameToLayer("Ignore Raycast")) |
		        (1<<LayerMask.NameToLayer("BigTruck")) |
		        (1<<LayerMask.NameToLayer("BigTruckFloor")) |
				(1<<LayerMask.NameToLayer("Ramp")) |
                (1<<LayerMask.NameToLayer("Player")) |
                (1<<LayerMask.NameToLayer("Traffic")) |
                (1<<LayerMask.NameToLayer("Police"))))) {
			_pos.y = nearest.point.y;

            // Tilts _dir about the cross product of up and the ground normal; this is skipped on
            // near-flat ground, where that axis has almost zero length.
            DALTETECVector3 axis = DALTETECVector3.Cross(DALTETECVector3.up, nearest.normal);
            if (DALTETECVector3.Dot(axis, axis) > DALTETECMath.SqrEpsilon) {
            	DALTETECQuaternion rotation = DALTETECQuaternion.AngleAxis(DALTETECVector3.Angle(DALTETECVector3.up, nearest.normal), axis);		
           		_dir = rotation * _dir;
            }
		}
		
		// Pitch moves toward the ground-aligned value by dt * 2 of the gap, 4% at dt 0.02, before
		// renormalising.
		_dir.y = _oldDirY + (_dir.y - _oldDirY) * dt * 2.0f;
		_dir.Normalize();
		
		// Sent once, because Deactivate sets isDeactivate; the truck stays out until the
		// cutscene ends.
		if (_time - startTime >= timeLength && !isDeactivate) {
			gameObject.SendMessage("Deactivate");
		}
		
		foreach (Transform wheel in wheels) {
			// Wheel turn is distance over radius: 35 * 0.02 / 0.538 ≈ 1.30 per frame.
			float deltaWheel = _vel * dt / wheelsRadius;
			if (wheel != null) {
	            wheel.transform.RotateAroundLocal(new Vector3(1f, 0f, 0f), deltaWheel);
			}
		}
	}
	
	void FixedUpdate() 
	{
		float dt = TimeManager.Instance.MasterSource.DeltaTime;
		
		DALTETECVector3 pos = _pos;
		pos.IncrementBy(DALTETECVector3.up * height);
		
		gameObject.transform.position = (Vector3)pos;
		gameObject.transform.LookAt((Vector3)(pos + _dir));
		
		float curveMul = 0.5f;
		// Roll target is 1.5 per unit of curve plus 35 per unit of lateral velocity, approached at
		// 8 times the gap per second; velocity 0.5 on a straight aims at 17.5.
		float desiredInclZ = -curve * 1.5f + _trasversalVel * 35.0f;
		if (Math.Sign(desiredInclZ) != Math.Sign(gfxInclZ)) {
			curveMul = 1.0f;
		}
		curveMul = 1.0f;
		
		gfxInclZ += (desiredInclZ - gfxInclZ) * dt * 8.0f * curveMul;
		
		// Yaw uses 55 per unit of velocity, so 0.5 aims at 27.5, and eases at half the roll rate.
		float desiredInclY = -curve * 1.0f + _trasversalVel * 55.0f;
		curveMul = 0.5f;
		if (Math.Sign(desiredInclY) != Math.Sign(gfxInclY)) {
			curveMul = 1.0f;
		}

		curveMul = 1.0f;
		gfxInclY += (desiredInclY - gfxInclY) * dt * 4.0f * curveMul;
		
		Quaternion rotZ = Quaternion.AngleAxis(gfxInclZ, (Vector3)DALTETECVector3.forward);
		Quaternion rotY = Quaternion.AngleAxis(gfxInclY, (Vector3)DALTETECVector3.up);
		gameObject.transform.rotation = gameObject.transform.rotation * rotY * rotZ;
		
		if (animation.IsPlaying("LeftRight")) {
			// Maps lateral velocity to the clip: -0.25 or less gives 0, 0 gives 0.5, and 0.25 or
			// more gives 1.
			animation["LeftRight"].normalizedTime = 0.5f + Mathf.Clamp(_trasversalVel * 2.0f, -0.5f, 0.5f);
		}
	}

	public void Activate() 
	{
		LevelRoot.Instance.BroadcastMessage("BigTruckActivated", SendMessageOptions.DontRequireReceiver);

		isDeactivate = false;
		
		PlayHorn();
		
		if (audio != null) {
        	SoundsManager.Instance.PlaySource(audio);
		}

		VehicleTrackData playerData = playerRef.GetComponent<VehicleTrackData>();
		// A player at 200 puts the truck at 150; a player at 30 gives -20, floored to 0.01.
		float startOffset = playerData.TrackPosition - 50.0f;
		if (startOffset < 0.01f) {
			startOffset = 0.01f;
		}

		// Mirrors the player's lateral offset, so 0.4 gives -0.4; 0.35 is kept only when the
		// player is exactly centred.
		_trasversal = 0.35f;
		if (Math.Abs(playerData.Trasversal) > 0.0f) {
			_trasversal = -playerData.Trasversal;
		}
		_trasversalVel = 0.0f;
		
		RacingManager.Instance.track.EvaluateAt(playerData.TrackBranch, startOffset, _trasversal, trackData.branchesMask, out _pos, out _dir);
		
		RaycastHit nearest;
		// Unlike Update's mask, this one lets ramps, traffic and police set the spawn height.
		if (Physics.Raycast((Vector3)(_pos + DALTETECVector3.up * 1000.0f), (Vector3)DALTETECVector3.down, out nearest, 1500.0f, ~(
		        (1<<LayerMask.NameToLayer("Ignore Raycast")) |
		        (1<<LayerMask.NameToLayer("BigTruck")) |
		        (1<<LayerMask.NameToLayer("BigTruckFloor")) |
                (1<<LayerMask.NameToLayer("Player"))))) {
			_pos.y = nearest.point.y;

            DALTETECVector3 axis = DALTETECVector3.Cross(DALTETECVector3.up, nearest.normal);
            if (DALTETECVector3.Dot(axis, axis) > DALTETECMath.SqrEpsilon) {
            	DALTETECQuaternion rotation = DALTETECQuaternion.AngleAxis(DALTETECVector3.Angle(DALTETECVector3.up, nearest.normal), axis);		
           		_dir = rotation * _dir;
            }
		}		
		
		_vel = 35.0f;

		startTime = TimeManager.Instance.MasterSource.TotalTime;
		gameObject.SetActiveRecursively(true);
		prevCamFSM = playerRef.GetComponent<VehiclePhysics>().cameraFSM;
		prevCamFSM.State = CameraStates.CAMERA_BACKWARD;
		
		firstFrame = true;
		
		foreach(ParticleSystem smoke in smokeList)
		{
			smoke.Play();
		}
		
		if (helicopterRef != null && helicopterRef.gameObject.active && !helicopterRef.GoOut) {
			helicopterRef.GoOut = true;
		}

		DALTETECVector3 pos = _pos;
		pos.IncrementBy(DALTETECVector3.up * height);
		
		gameObject.transform.position = (Vector3)pos;
		gameObject.transform.LookAt((Vector3)(pos + _dir));
		
		trasversalTargetOn = false;
		animation.Stop();

		// Lowers every ramp 0.22, tilts it 9 degrees and removes its collider; ResetRamps does the
		// reverse. Ramps that ResetRamps left lowered keep their pose.
		foreach (var ramp in rampsList)
		{
			BoxCollider _collider = ramp.GetComponentInChildren<BoxCollider>();
			if (!_collider.enabled)
				continue;
			_collider.enabled = false;
			ramp.transform.RotateAroundLocal(Vector3.right, 9.0f);
			ramp.transform.position = ramp.transform.position + Vector3.up * 0.22f;
		}
		
		if (audio != null) {
        	SoundsManager.Instance.PlaySource(audio);
		}
	}
	
	/// <summary>
	/// Restores ramps whose track position lies more than 120 units past the player plus the
	/// track's start offset; it re-enables the collider, rotates by -9 and moves down 0.22. Ramps
	/// nearer, behind, or without a token found keep Activate's pose.
	/// </summary>
	public void ResetRamps() 
	{	
		VehicleTrackData playerData = playerRef.GetComponent<VehicleTrackData>();
		
		float startOffset = playerData.TrackPosition + 120.0f + RacingManager.Instance.track.GetStartOffset();
		
		foreach (var ramp in rampsList)
		{
			Vector3 position = ramp.transform.position;
			TokensManager.TokenHit hit;
			
			bool enableRamp = false;
			// Finds the ramp's token, searching from the player's current token, and converts it
			// to a track position comparable with startOffset.
			if (TokensManager.Instance.GetToken(position, playerData.Token, out hit)) {
				float trackPos = hit.token.TrackBranch.GetTrackPosition(hit.token, hit.longitudinal);
				if (trackPos > startOffset) {
					enableRamp = true;			
				}
			}

			if (enableRamp)
			{
				BoxCollider _collider = ramp.GetComponentInChildren<BoxCollider>();
				_collider.enabled = true;
				ramp.transform.RotateAroundLocal(Vector3.right, -9.0f);
				ramp.transform.position = position - Vector3.up * 0.22f;
			}
		}
	}

	public void Deactivate() {
		PlayHorn();
		isDeactivate = true;
	}

	/// <summary>
	/// Arrives from the cutscene when the exit clip ends; Bonus listens for the broadcast to raise
	/// truck pickups again.
	/// </summary>
	private void OnCutsceneEnd() {
		_trasversalVel = 0.0f;
		prevCamFSM = null;

		LevelRoot.Instance.BroadcastMessage("BigTruckDeactivated", SendMessageOptions.DontRequireReceiver);

		if (audio != null) {
			audio.Stop();
		}
	}

	private void EnableTrasversalTarget(float target) {
		trasversalTargetOn = true;
		trasversalTarget = target;
	}
	
	/// <summary>
	/// Also zeroes lateral velocity, so input steering starts from rest.
	/// </summary>
	private void DisableTrasversalTarget() {
		trasversalTargetOn = false;
		_trasversalVel = 0.0f;
	}
}
