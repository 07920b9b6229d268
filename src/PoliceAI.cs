/*
 * Drives one police car chasing the player along the track. Initialize must run after playerRef is
 * assigned, because Update reads playerTrackData, trackData and aiBase without null checks. Spawn
 * places the car on a lane, aligns it to the ground and resets its health, lights and shooter
 * state. Each frame Update chooses a transversal target and a look-ahead distance, turns them into
 * a world target for the AI base, and then scales target speed from the track-position gap to the
 * player. Collisions, missiles and truck explosions apply damage through Health, while Die
 * switches Update into a state that only fades the damage shader.
 */
using UnityEngine;
using DALTETEC.Racing;
using DALTETEC.Racing.Async;

[AddComponentMenu("LH3/PoliceAI")]
public class PoliceAI : MonoBehaviour
{
	/// <summary>
	/// Spawn input: a distance along the track branch and a lane index (0 to 3) that
	/// GetTrasversalFromLane converts to a transversal offset.
	/// </summary>
	public class SpawnData
	{
		public float trackPos;
		public int	 roadLane;
	}
	
	/// <summary>
	/// Look-ahead is road width times this plus current speed times lookAheddCoeffSpeed; with width
	/// 10 and speed 30 it gives 3.5 + 27 = 30.5 track units ahead.
	/// </summary>
	public float lookAheadCoeff = 0.35f;
	public float lookAheddCoeffSpeed = 0.9f;
	
	public  float spawnTime;
	/// <summary>
	/// Player track position minus own track position, recomputed every Update even while dead;
	/// positive means this car is behind the player.
	/// </summary>
	public	float distFromPlayer;
	
	public PoliceManager.PoliceType policeType;
	public VehiclePhysics playerRef;
	
	// VFX
	public GameObject explSource;
	public GameObject deadSparkleSource;
	
	protected DALTETEC.Racing.IVehiclePhysics  vehiclePhysics;
	protected VehicleAIBase				  aiBase;
	protected VehicleTrackData            trackData;
	protected Health 					  healthRef;
	protected ShooterFake 				  shooterFake;
	
	public enum EvadeDir
	{
		None,
		Right,
		Left
	}
	
	protected EvadeDir 					  evadeDir;
	protected VehicleTrackData            playerTrackData;
	protected Muzzle					  muzzleRef;
	
	// Shooter Anim variables
	protected Transform glassRef;
	protected bool glassOpened;
	protected float glassAngle;

	protected Transform	chassis;
	protected Transform wheelsFront;
	protected float wheelsFrontRadius;

	protected Transform wheelsBack;
	protected float wheelsBackRadius;
	
	/// <summary>
	/// Only affects shooters: when true they aim for the basic one-behind formation and may ram,
	/// instead of holding about 10 units ahead and shooting.
	/// </summary>
	protected bool forcePoliceBaseBehaviour;
	
	/// <summary>
	/// These timers use -1 to mean unset; hitPlayerTimer holds the time of the last pushing hit on
	/// a vehicle and makes wall hits in the next 2 seconds far more damaging.
	/// </summary>
	protected float hitPlayerTimer = -1;
	protected float speronateTimer = -1;
	protected float forcePoliceBaseBehaviourTimer = -1;
	
	/// <summary>
	/// Set through InFrontOfPlayer; for 0.25 seconds after this time Update drives straight ahead
	/// at high speed and skips the pursuit logic.
	/// </summary>
	protected float _inFrontOfPlayerTimer = -1;
	protected bool  changeRoadLineEnabled = true;
	
	/// <summary>
	/// While true, this car adds no capture progress.
	/// </summary>
	protected bool _aiEnabled;
	
	/// <summary>
	/// Set per level in Awake; for any other level id they stay at -1, so the capture speed test
	/// fails for any non-negative player speed.
	/// </summary>
	protected float _captureVelMin = -1;
	protected float _captureCoeff = -1;
	
	// Lights
	protected enum LightStatus
	{
		NONE,
		RED,
		BLU
	}
	
	protected Transform    bluLight;
	protected Transform    redLight;
	protected LightStatus lightStatus;
	/// <summary>
	/// -1 stops the red/blue flashing; otherwise it holds the time of the last toggle.
	/// </summary>
	protected float lightTimer = -1;
	
	protected GameObject shadow;
	
	protected bool died;
	/// <summary>
	/// Time of death; Update ramps the damage shader from 0 to 1 over the next second.
	/// </summary>
	protected float diedTimer = -1;
	
	/// <summary>
	/// Turns on at most one of the two light objects found in Awake and records the status, which
	/// Update reads to alternate the colours.
	/// </summary>
	private void SetLigths(LightStatus status)
	{
		if(status == LightStatus.NONE)
		{
			redLight.gameObject.active = false;
			bluLight.gameObject.active = false;
		}
		else if(status == LightStatus.RED)
		{
			redLight.gameObject.active = true;
			bluLight.gameObject.active = false;
		}
		else if(status == LightStatus.BLU)
		{
			redLight.gameObject.active = false;
			bluLight.gameObject.active = true;
		}
		
		lightStatus = status;
	}
	
	/// <summary>
	/// Lanes 0 to 3 map to evenly spaced offsets from -0.75 to +0.75; any other index gives 0, the
	/// road centre.
	/// </summary>
	public static float GetTrasversalFromLane(int roadLane)
	{
		switch(roadLane)
		{
			case 0:
				return -0.75f;
			case 1:
				return -0.25f;
			case 2:
				return +0.25f;
			case 3:
				return +0.75f;
			default:
				return 0.0f;
		}
	}
	
	
	/// <summary>
	/// Snaps to the nearest of the same four lane offsets; the strict comparison keeps the lower
	/// lane on ties, so 0 maps to -0.25.
	/// </summary>
	public static float nearestRoadLine(float trasv)
	{	
		float[] lanes = new float[4] { -0.75f, -0.25f, 0.25f, 0.75f };
		
		int idx = 0;
		float absDist, min = 10.0f;
		
		for(int k=0; k<4; ++k)
		{
			absDist = System.Math.Abs(lanes[k] - trasv);
			
			if(absDist < min)
			{
				min = absDist;
				idx = k;
			}
		}
		
		return lanes[idx];
	}
	
	/// <summary>
	/// Finds parts by child name; if several children match, the last one wins. Wheel radius is
	/// half the renderer height, which Update uses to convert distance travelled into spin.
	/// </summary>
	private void Awake()
	{
		foreach(Transform child in this.transform)
		{
			if(child.name.StartsWith("f_wheels"))
			{
				wheelsFront = child;
				wheelsFrontRadius = wheelsFront.renderer.bounds.size.y * 0.5f;
			}
			else if(child.name.StartsWith("r_wheels"))
			{
				wheelsBack = child;
				wheelsBackRadius = wheelsBack.renderer.bounds.size.y * 0.5f;
			}
			else if(child.name.Contains("shadow"))
			{
				shadow = child.gameObject;
			}
			else if(child.name.Contains("chassis"))
			{
				chassis = child;
				
				foreach(Transform child_child in child) // blu_fx @ red_fx
				{
					if(child_child.name.Contains("blu_fx"))
					{
						bluLight = child_child;
					}
					else if(child_child.name.Contains("red_fx"))
					{
						redLight = child_child;
					}
				}
			}
		}
		
		// Later levels raise both the player speed under which capture builds up and the rate at
		// which it builds.
		switch(Gameplay.Instance.LevelId)
		{
			case 1:
				_captureVelMin = 44.5f;
				_captureCoeff = 0.5f;
				break;
				
			case 2:
				_captureVelMin = 45.0f;
				_captureCoeff = 0.525f;
				break;

			case 3:
				_captureVelMin = 45.5f;
				_captureCoeff = 0.55f;
				break;

			case 4:
				_captureVelMin = 46.0f;
				_captureCoeff = 0.575f;
				break;

			case 5:
				_captureVelMin = 46.5f;
				_captureCoeff = 0.6f;
				break;
		}
	}
	
	/// <summary>
	/// Resolves sibling components; VehiclePhysics is preferred and VehiclePhysicsSimple is the
	/// fallback, both used through IVehiclePhysics.
	/// </summary>
	public void Initialize()
	{
		vehiclePhysics = this.gameObject.GetComponent<VehiclePhysics>();
		
		if(vehiclePhysics == null)
		{
			vehiclePhysics = this.gameObject.GetComponent<VehiclePhysicsSimple>();
		}
		
		aiBase = this.gameObject.GetComponent<VehicleAIBase>();
		trackData = this.gameObject.GetComponent<VehicleTrackData>();
		playerTrackData = playerRef.GetComponent<VehicleTrackData>();
		
		if(policeType == PoliceManager.PoliceType.SHOOTER)
		{
			shooterFake = this.gameObject.GetComponent<ShooterFake>();
			shooterFake.TargetRef = playerRef.gameObject;
			
			// The muzzle and the opening glass are looked up only under the child named
			// police_chassis_3; the glass starts closed.
			for(int k=0; k<this.transform.childCount; ++k)
			{
				Transform childChassis = this.transform.GetChild(k);
				
				if(childChassis.gameObject.name == "police_chassis_3")
				{
					for(int l=0; l<childChassis.childCount; ++l)
					{
						Transform child = childChassis.GetChild(l);
					
						if(child.gameObject.name == "fx_muzzle")
						{
							muzzleRef = child.gameObject.GetComponent<Muzzle>();
						}
						else if(child.gameObject.name.StartsWith("glass"))
						{
							glassRef = child;
						}
					}
				}
				
				glassOpened = false;
				glassAngle  = 0.0f;
			}
		}
		
		healthRef = this.gameObject.GetComponent<Health>();
	}
	
	/// <summary>
	/// Damage is applied only when the relative velocity has a positive projection on this car's
	/// own heading.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		Vector3 ownVel = (Vector3) vehiclePhysics.Velocity;
		float   dot = Vector3.Dot(collision.relativeVelocity, ownVel.normalized);
		
		if(dot > 0.0f)
		{	
			healthRef.ApplyDamage(dot, collision.impactForceSum);
		}
	
		if(collision.collider.name.StartsWith("Wall"))
		{
			// Wall damage is 5% of the impact force; within 2 seconds of hitting a vehicle it is
			// multiplied by 100 times the player speed divided by 100, clamped to 0..1. Impact 200
			// and player speed 50 give 10 * 100 * 0.5 = 500.
			float damage = collision.impactForceSum.magnitude * 0.05f;
			
			if((TimeManager.Instance.MasterSource.TotalTime - hitPlayerTimer) < 2.0f)
			{
				float coeff = System.Math.Max(0.0f, System.Math.Min(1.0f, playerRef.CurrentSpeed * 0.01f));
				damage = damage * 100.0f * coeff;
			}
			
			healthRef.ApplyDamage(damage, collision.impactForceSum);
			
			Debug.Log("POLICE OnCollisionEnter " + collision.collider.name + " damage " + damage);
		}
		
		// Any object carrying VehiclePhysics counts, not only the player. On a positive projection
		// this car gets 80% of the impulse as a velocity change; otherwise the other body is
		// pushed the opposite way.
		bool hitVehicle = collision.transform != null && collision.transform.gameObject.GetComponent<VehiclePhysics>() != null;
		
		if(hitVehicle)
		{
			Debug.Log(collision.impactForceSum);
			
			if(dot > 0.0f)
			{
				rigidbody.AddForce(collision.impactForceSum * 0.8f, ForceMode.VelocityChange);
				hitPlayerTimer = TimeManager.Instance.MasterSource.TotalTime;
			}
			else
			{
				collision.transform.rigidbody.AddForce(-collision.impactForceSum * 0.8f, ForceMode.VelocityChange);
			}
		}
	}
	
	private void Update()
	{
		float totalTime = TimeManager.Instance.MasterSource.TotalTime;
		
		distFromPlayer = playerTrackData.TrackPosition - trackData.TrackPosition;
		
		// Dead cars keep their distance updated but only fade the damage value, capped at 1, and
		// hold target speed at zero.
		if(died)
		{
			float v = totalTime - diedTimer;
			if(v > 1.0f) v = 1.0f;
			
			chassis.renderer.material.SetFloat("_Damage", v);
			aiBase.targetSpeed = 0.0f;
			
			return;
		}
		
		float dt = TimeManager.Instance.MasterSource.DeltaTime;
		
		// Capture builds only during play, when the player is slower than the level threshold and
		// within 18 track units either way. For level 1 at speed 30 with dt 0.02, the increment is
		// 0.02 * 4 * 0.7 * 0.5 = 0.028.
		if(!_aiEnabled && (Gameplay.Instance.Status == Gameplay.GameplayStatus.PLAY) && (playerRef.CurrentSpeed < _captureVelMin) && System.Math.Abs(distFromPlayer) < 18.0f)
		{
			float coeff = 1.0f - System.Math.Max(0.0f, System.Math.Min(1.0f, playerRef.CurrentSpeed * 0.01f));
			
			Gameplay.Instance.IncrementCaptured(dt * 4.0f * coeff * _captureCoeff, totalTime);
		}
		
		// Every 0.4 seconds the lights swap; any status other than RED becomes RED.
		if(lightTimer != -1 && totalTime - lightTimer > 0.4f)
		{
			lightTimer = totalTime;
			
			if(lightStatus == LightStatus.RED)
			{
				SetLigths(LightStatus.BLU);
			}
			else
			{
				SetLigths(LightStatus.RED);
			}
		}
		
		if(wheelsFront != null)
		{		
			// Spin angle is distance travelled this frame divided by wheel radius, converted from
			// radians to degrees.
			Quaternion qRot = Quaternion.AngleAxis(vehiclePhysics.CurrentSpeed * dt * DALTETEC.Math.DALTETECMath.ToDegrees / wheelsFrontRadius, Vector3.right);		
			wheelsFront.localRotation =  wheelsFront.localRotation * qRot;
		}
		
		if(wheelsBack != null)
		{			
			Quaternion qRot = Quaternion.AngleAxis(vehiclePhysics.CurrentSpeed * dt * DALTETEC.Math.DALTETECMath.ToDegrees / wheelsBackRadius, Vector3.right);		
			wheelsBack.localRotation = wheelsBack.localRotation * qRot;
		}

		TrackBranch currBranch = trackData.TrackBranch;
		Token		currToken  = trackData.Token;
				
		if(currBranch == null || null == currToken)
		{
			// this is likely because the AI have not been spawned but we are sending AI
			// commands nonetheless. We don't want the application to crash because of this
			// so let's return...
			return;
		}
		
		float roadWidth 		 = trackData.Token.width;
		float position_ahead     = roadWidth * lookAheadCoeff + vehiclePhysics.CurrentSpeed * lookAheddCoeffSpeed;
		
		float target_trasversal  = 0.0f;
		
		// Nearest neighbours from the AI sensor in three front regions and two side regions; track
		// data is fetched only for the ones present.
		GameObject nearFrontRight = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.FrontRight);
		GameObject neighbourFront = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.FrontCenter);
		GameObject nearFrontLeft  = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.FrontLeft);
		
		VehicleTrackData trackDataFrontRight;
		VehicleTrackData trackDataFrontCenter;
		VehicleTrackData trackDataFrontLeft;
		
		trackDataFrontRight = (null != nearFrontRight ? nearFrontRight.GetComponent<VehicleTrackData>() : null);
		trackDataFrontCenter = (null != neighbourFront ? neighbourFront.GetComponent<VehicleTrackData>() : null);
		trackDataFrontLeft  = (null != nearFrontLeft  ? nearFrontLeft.GetComponent<VehicleTrackData>()  : null);
		
		GameObject nearestRight = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.Right);
		GameObject nearestLeft  = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.Left);
		
		VehicleTrackData trackDataRight;
		VehicleTrackData trackDataLeft;
		
		trackDataRight  = (null != nearestRight ? nearestRight.GetComponent<VehicleTrackData>() : null);
		trackDataLeft   = (null != nearestLeft  ? nearestLeft.GetComponent<VehicleTrackData>()  : null);

		// A non-player car on the right within 0.25 transversal blocks evading right, and the
		// mirrored test on the left blocks evading left.
		bool sideBlockRight = false;
		
		if(nearestRight != null && nearestRight != playerRef.gameObject)
		{										
			if((trackDataRight.Trasversal - trackData.Trasversal) < 0.25f)
			{
				sideBlockRight = true;
			}
		}
		
		bool sideBlockLeft = false;
		if(nearestLeft != null && nearestLeft != playerRef.gameObject)
		{						
			if((trackDataLeft.Trasversal - trackData.Trasversal) > -0.25f)
			{
				sideBlockLeft = true;
			}
		}
		
		bool evadeLeft = false; 
		bool evadeRight = false;
		// With a car directly ahead, the side is picked from whether this car is left or right of
		// it. That side must be empty, or its car must be farther along than the centre car, and
		// not side-blocked.
		if(neighbourFront != null)
		{			
			if(trackData.Trasversal >= trackDataFrontCenter.Trasversal)
			{
				if((trackDataFrontRight == null || trackDataFrontRight.TrackPosition > trackDataFrontCenter.TrackPosition) && !sideBlockRight)
				{
					evadeRight = true;
				}
			}
			
			if(trackData.Trasversal < trackDataFrontCenter.Trasversal)
			{
				if((trackDataFrontLeft == null || trackDataFrontLeft.TrackPosition > trackDataFrontCenter.TrackPosition) && !sideBlockLeft)
				{
					evadeLeft = true;
				}
			}
		}
		
		
		// Without evasion the car holds 0.4 or -0.4 on curves, depending on curveDir, and 0.25 on
		// straights.
		if(evadeLeft == false && evadeRight == false)
		{
			if(trackData.Token.type == Token.TokenType.Curve)
			{
				if(trackData.Token.curveDir == -1.0f)
				{
					target_trasversal = 0.4f;
				}
				else
				{
					target_trasversal = -0.4f;
				}
			}
			else
			{
				target_trasversal = 0.25f;
			}

			evadeDir = EvadeDir.None;
		}
		else if(evadeRight == true)
		{
			// Evading aims 0.45 past the obstacle's transversal and cuts look-ahead to a third so
			// the car steers sooner; the result is clamped to the road's -1..1 range.
			target_trasversal = trackDataFrontCenter.Trasversal + 0.45f;
			evadeDir = EvadeDir.Right;
			position_ahead *= 0.33f;
			target_trasversal = Mathf.Clamp(target_trasversal, -1.0f, +1.0f);
		}
		else if(evadeLeft == true)
		{
			target_trasversal = trackDataFrontCenter.Trasversal - 0.45f;
			evadeDir = EvadeDir.Left;
			position_ahead *= 0.33f;
			target_trasversal = Mathf.Clamp(target_trasversal, -1.0f, +1.0f);
		}
		
		// Disabling lane changes overrides any evasion: the car keeps the lane nearest its current
		// transversal. Look-ahead is cut again, so after an evasion it becomes a ninth.
		if(!changeRoadLineEnabled)
		{
			evadeLeft  = false;
			evadeRight = false;
			
			position_ahead *= 0.33f;
			
			target_trasversal = nearestRoadLine(trackData.Trasversal);
			evadeDir = EvadeDir.None;
		}

		DALTETEC.Math.DALTETECVector3 target_pos;
		DALTETEC.Math.DALTETECVector3 target_dir;

		// Converts branch, distance along it and transversal into the world target position and
		// track direction.
		RacingManager.Instance.track.EvaluateAt(currBranch,
							trackData.TrackPosition + position_ahead,
							target_trasversal,
							trackData.branchesMask,
							out target_pos,
							out target_dir);
		
		// Default cruise speed is 100, converted with ToMetersPerSecs; the following checks may
		// override it.
		aiBase.targetSpeed    = 100.0f * VehicleUtils.ToMetersPerSecs;
		aiBase.targetPosition = (Vector3)target_pos;
		aiBase.forceBrake	  = false;
		
		// A car less than 15 units ahead is trailed at 1 below its speed with forced braking,
		// which also skips the player pursuit below.
		if(neighbourFront != null && (trackDataFrontCenter.TrackPosition - trackData.TrackPosition) < 15.0f)
		{
			DALTETEC.Racing.IVehiclePhysics nearestNeighboursPhysics = neighbourFront.GetComponent<VehiclePhysics>();
			if(nearestNeighboursPhysics == null)
			{
				nearestNeighboursPhysics = neighbourFront.GetComponent<VehiclePhysicsSimple>();
			}
				
			if(nearestNeighboursPhysics != null)
			{
				aiBase.targetSpeed = nearestNeighboursPhysics.CurrentSpeed - 1.0f;
				aiBase.forceBrake  = true;
			}
		}
		
		if((totalTime - _inFrontOfPlayerTimer) < 0.25f)
		{
			aiBase.targetPosition = this.gameObject.transform.position + this.gameObject.transform.forward * 5.0f;
			aiBase.targetSpeed = 200.0f * VehicleUtils.ToMetersPerSecs;
		}
		else
		{
			// Shooters whose timer was started in Spawn flip between shooting and basic behaviour
			// every 30 seconds.
			if(policeType == PoliceManager.PoliceType.SHOOTER &&
				forcePoliceBaseBehaviourTimer != -1 &&
				(totalTime - forcePoliceBaseBehaviourTimer) > 30.0f)
			{
				forcePoliceBaseBehaviourTimer = totalTime;
				forcePoliceBaseBehaviour = !forcePoliceBaseBehaviour;
			}
			
			// Speed matching to the player happens only when not braking behind a car and while
			// the player's nitro power is zero or less.
			if(!aiBase.forceBrake && playerRef.EngineNitroPower <= 0.0f)
			{
				float coeff = 0.0f;
				
				float playerFormation = -1.0f;
			
				if(policeType == PoliceManager.PoliceType.SHOOTER && !forcePoliceBaseBehaviour)
				{
					playerFormation = -10.0f;
				}
				
				// Delta is the gap to the formation point. Behind it the speed factor is 1 + k *
				// delta / 30, with delta capped at 30 and k = 1 in INIT or 3 otherwise; delta 15
				// gives 2.5 in play. Otherwise the factor is 1.1 + delta / 10, with delta floored
				// at -10, so delta -5 gives 0.6.
				float delta = distFromPlayer - playerFormation;
				
				if(delta > 0.0f)
				{
					// vehicle is behind so we increment AI speed
					// with this any type of vehicle can potentially catch the player
					
					// this is to sum a % fraction of absolute speed
					// helpful when the track is changing speed (eg: down-slope/up-slope)
					
					if(delta > 30)
					{
						delta = 30;
					}
					
					if(Gameplay.Instance.Status == Gameplay.GameplayStatus.INIT)
					{
						coeff = 1.0f + 1.00f * (delta/30.0f);
					}
					else
					{
						coeff = 1.0f + 3.00f * (delta/30.0f);
					}
				}
				else
				{
					// like above but with inverted value
					
					if(delta < -10)
					{
						delta = -10;
					}
					
					coeff = 1.1f + delta/10.0f;
				}
				
				// Speed follows the player's speed times the factor, capped at 900 converted to
				// metres per second.
				aiBase.targetSpeed = System.Math.Min(playerRef.CurrentSpeed * coeff, 900.0f * VehicleUtils.ToMetersPerSecs);
				
				float traslDiff = playerTrackData.Trasversal - trackData.Trasversal;
				float traslDiffAbs = System.Math.Abs(traslDiff);
				
				if(policeType == PoliceManager.PoliceType.SHOOTER)
				{
					bool bAllow = false;
					  
					// Between 0 and 30 units ahead of the player, the glass opens at 150 degrees
					// per second up to 75. Shooting is allowed only once it is fully open and the
					// lateral gap is under 0.25; otherwise it closes at 100 degrees per second.
					// Rotation is rebuilt from identity, so glassAngle is absolute.
					if(distFromPlayer < 0.0f && distFromPlayer > -30.0f)
					{
						if(glassOpened)
						{
							if(traslDiffAbs < 0.25f)
							{
								bAllow = true;
							}
						}
						else
						{
							glassAngle += TimeManager.Instance.MasterSource.DeltaTime * 150.0f;
							
							if(glassAngle > 75.0f)
							{
								glassAngle = 75.0f;
								glassOpened = true;
							}
							
							glassRef.transform.localRotation = Quaternion.identity;
							glassRef.transform.Rotate(Vector3.right * glassAngle, Space.Self);
						}
					}
					else
					{
						glassOpened = false;
						
						glassAngle -= TimeManager.Instance.MasterSource.DeltaTime * 100.0f;
							
						if(glassAngle < 0.0f)
						{
							glassAngle = 0.0f;
						}
						
						glassRef.transform.localRotation = Quaternion.identity;
						glassRef.transform.Rotate(Vector3.right * glassAngle, Space.Self);
					}
					
					shooterFake.ShootEnabled = bAllow;
				}
				
				// Speronate if near to player
				if(policeType != PoliceManager.PoliceType.SHOOTER || forcePoliceBaseBehaviour)
				{
					// Ramming is considered only from 2 ahead to 3 behind the player. It needs the
					// player to be the nearest car on the side given by the sign of traslDiff, and
					// at least 1 second spent in that range.
					if(distFromPlayer < 3.0f && distFromPlayer > -2.0f)
					{
						bool pushPlayer = false;
						
						if(traslDiff > 0.0f)
						{
							if(nearestRight != null && nearestRight == playerRef.gameObject)
							{
								pushPlayer = true;
							}
						}
						else
						{
							if(nearestLeft != null && nearestLeft == playerRef.gameObject)
							{
								pushPlayer = true;
							}
						}
						
						if(speronateTimer == -1)
						{
							speronateTimer = totalTime;
						}
						if((totalTime - speronateTimer) < 1.0f)
						{
							pushPlayer = false;
						}

						if(pushPlayer)
						{
							aiBase.targetPosition = playerRef.transform.position;
							aiBase.targetSpeed    = 180.0f * VehicleUtils.ToMetersPerSecs;
						}
					}
					else
					{
						// Leaving the range restarts the ramming delay; more than 5 ahead with
						// lane changes allowed, the car steers toward the player's position.
						speronateTimer = -1;
						
						if(distFromPlayer < -5 && changeRoadLineEnabled)
						{
							aiBase.targetPosition = playerRef.transform.position;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// During INIT, negative lane offsets are mirrored to the positive side. Placement uses the
	/// player's branch, or the track root when the player has none.
	/// </summary>
	public void Spawn(SpawnData data)
	{
		float totalTime = TimeManager.Instance.MasterSource.TotalTime;
		
		float trasversal = GetTrasversalFromLane(data.roadLane);
		
		if(Gameplay.Instance.Status == Gameplay.GameplayStatus.INIT && trasversal < 0.0f)
		{
			trasversal = -trasversal;
		}
		
		TrackBranch trackBranch = playerTrackData.TrackBranch;
		if(null == trackBranch)
		{
			trackBranch = RacingManager.Instance.track.GetRootBranch();
		}
		
		DALTETEC.Math.DALTETECVector3 target_pos, target_dir;
		
		RacingManager.Instance.track.EvaluateAt(trackBranch,
			data.trackPos,
			trasversal,
			trackData.branchesMask,
			out target_pos,
			out target_dir);

		// Make sure the car is well positioned on the ground
		RaycastHit hitInfo;
		// A ray cast down from 1000 above the track point, ignoring the Ignore Raycast layer,
		// snaps the height to the ground.
		if (Physics.Raycast((Vector3)(target_pos + DALTETEC.Math.DALTETECVector3.up * 1000.0f), (Vector3)DALTETEC.Math.DALTETECVector3.down,
			out hitInfo, 1500.0f, ~(1 << LayerMask.NameToLayer("Ignore Raycast"))))
		{
			// Get the point Y
			target_pos.y = hitInfo.point.y;

			// Compute the road rotation required to be perpendicular to the normal
			DALTETEC.Math.DALTETECVector3 roadRotAxis = DALTETEC.Math.DALTETECVector3.Cross(DALTETEC.Math.DALTETECVector3.up, (DALTETEC.Math.DALTETECVector3)hitInfo.normal);
			// The direction is tilted by the angle between up and the ground normal. This is
			// skipped when the axis is near zero, because on flat ground the axis is undefined.
			if (DALTETEC.Math.DALTETECVector3.Dot(roadRotAxis, roadRotAxis) > DALTETEC.Math.DALTETECMath.SqrEpsilon)
			{
				DALTETEC.Math.DALTETECQuaternion roadRot = DALTETEC.Math.DALTETECQuaternion.AngleAxis(DALTETEC.Math.DALTETECVector3.Angle(DALTETEC.Math.DALTETECVector3.up, (DALTETEC.Math.DALTETECVector3)hitInfo.normal), roadRotAxis);
				target_dir = roadRot * target_dir;
			}
		}

		rigidbody.position = (Vector3)target_pos;
		rigidbody.rotation = Quaternion.LookRotation((Vector3)target_dir);
		
		// Respawning re-enables restore and health and resets energy to 100.
		gameObject.GetComponent<VehicleRestore>().enabled = true;
		healthRef.Enabled = true;
		healthRef.Energy = 100;
		
		if(policeType == PoliceManager.PoliceType.SHOOTER)
		{
			glassOpened = false;
			glassAngle  = 0.0f;
			
			glassRef.gameObject.active = true;
			glassRef.transform.localRotation = Quaternion.identity;
			shooterFake.ShootEnabled = false;
			
			// Above level 3 a shooter starts in basic behaviour about half the time and its
			// 30-second toggle timer starts; otherwise the toggle stays off.
			if(Gameplay.Instance.LevelId > 3)
			{
				forcePoliceBaseBehaviourTimer = TimeManager.Instance.MasterSource.TotalTime;
				forcePoliceBaseBehaviour = UnityEngine.Random.Range(0.0f, 10.0f) > 5.0f;
			}
			else
			{
				forcePoliceBaseBehaviourTimer = -1;
				forcePoliceBaseBehaviour = false;
			}
		}
		
		Debug.Log("POLICE ACTIVATED");
		
		chassis.renderer.material.SetFloat("_Damage", 0.0f);
		
		died = false;
		diedTimer = -1;
		
		if(shadow != null)
		{
			shadow.active = true;
		}
		
		SetLigths(LightStatus.RED);
		lightTimer = TimeManager.Instance.MasterSource.TotalTime;
		
		changeRoadLineEnabled = true;
	}
	
	/// <summary>
	/// Flyer text is placed at the car's screen position, clamped to the middle 60% of the screen.
	/// Score and flyers are added only during play: 200, or 300 for shooters.
	/// </summary>
	private void Die()
	{
		float totalTime = TimeManager.Instance.MasterSource.TotalTime;
		
		Vector3 	pos2D = LH3Camera.Instance.camera.WorldToScreenPoint(this.transform.position);
		
		pos2D.x = System.Math.Min(Screen.width  * 0.8f, System.Math.Max(pos2D.x, Screen.width * 0.2f));
		pos2D.y = System.Math.Min(Screen.height * 0.8f, System.Math.Max(pos2D.y, Screen.height * 0.2f));
		
		Debug.Log("Die");
		
		if(Gameplay.Instance.Status == Gameplay.GameplayStatus.PLAY)
		{
			FlyierController flyierController = LH3Camera.Instance.gameObject.GetComponent<FlyierController>();
			
			FlyierController.Flyier flyier = flyierController.CreateFlyier("{ingame_cop_destroyed}", "myriad_medium",
				pos2D.x, pos2D.y, new Color(1.0f, 0.68235296f, 0.0f),
				TimeManager.Instance.MasterSource.TotalTime, 2.0f);
			
			flyier.SetupFlyierBehaviour(FlyierController.Flyier.FlyierBehaviour.OSCILL);
			
			int score = 200;
			if(policeType == PoliceManager.PoliceType.SHOOTER)
			{
				score = 300;
			}
		
			Gameplay.Instance.Score = Gameplay.Instance.Score + score;
			
			FlyierController.Flyier flyier2 = flyierController.CreateFlyier(score.ToString(), "myriad_big",
				pos2D.x, pos2D.y + Screen.height * 0.06f, new Color(1.0f, 0.68235296f, 0.0f),
				TimeManager.Instance.MasterSource.TotalTime, 2.0f);
			
			flyier2.SetupFlyierBehaviour(FlyierController.Flyier.FlyierBehaviour.OSCILL);
		}
		
		// Marks the car dead for Update, spawns a 2-second explosion parented to the car, stops
		// restoring, gives the player 25 turbo and tells the camera about the crash.
		died = true;
		diedTimer = totalTime;
		
		GameObject go = (GameObject) Instantiate(explSource, this.transform.position, Quaternion.identity);
		go.transform.parent = this.transform;
		Destroy(go, 2.0f);
		
		gameObject.GetComponent<VehicleRestore>().enabled = false;
		
		// Push Turbo
		playerRef.GetComponent<Turbo>().AddTurbo(25.0f);
		
		FollowVehicleClassic followVehicleClassic =
			Camera.mainCamera.GetComponent<FollowVehicleClassic>();
		
		if(null != followVehicleClassic)
		{
			followVehicleClassic.OnCrash(this.gameObject, totalTime);
		}
		
		if(policeType == PoliceManager.PoliceType.SHOOTER)
		{
			shooterFake.ShootEnabled = false;
			
			glassRef.gameObject.active = false;
		}
		
		if(shadow != null)
		{
			shadow.active = false;
		}
		
		lightTimer = -1;
		SetLigths(LightStatus.NONE);
		
		// Two sparkle effects are scattered up to 0.9 units on x and z around the car and removed
		// after 2 seconds.
		for(int k=0; k<2; ++k)
		{
			Vector3 delta;
			
			delta = new Vector3();
			delta.x = UnityEngine.Random.Range(-0.9f, 0.9f);
			delta.z = UnityEngine.Random.Range(-0.9f, 0.9f);
				
			GameObject go2 = (GameObject) Instantiate(deadSparkleSource, this.transform.position + delta, Quaternion.identity);
			go2.transform.parent = this.transform;
			Destroy(go2, 2.0f);
		}
	}
	
	/// <summary>
	/// The time is compared with the master clock's TotalTime, so it must come from the same clock.
	/// </summary>
	public void InFrontOfPlayer(float time)
	{
		_inFrontOfPlayerTimer = time;
	}
	
	public void ChangeRoadLineEnabled(bool value)
	{
		changeRoadLineEnabled = value;
	}
	
	/// <summary>
	/// Damage falls off linearly to zero at the radius: with radius 10 and distance 4 the car takes
	/// 60%.
	/// </summary>
	public void OnMissileExplosion(Missile.MissileExplosionData info)
	{
		Vector3 delta = this.transform.position - info.explPos;
		float   dist  = delta.magnitude;
		float   coeff;
		
		if(dist < info.damageRadius)
		{
			coeff = 1.0f - dist/info.damageRadius;
			healthRef.ApplyDamage(info.damage * coeff);
		}
	}
	
	public void IsPlayerAiEnabled(bool flag)
	{
		_aiEnabled = flag;
		
		Debug.Log("********* IsPlayerAiEnabled " + _aiEnabled);
	}
	
	public void TrafficTruckExplosion(Vector3 pos)
	{
		// Uses horizontal distance only; within 50 units the impact is (1 - d / 50) * 1000, so 20
		// units gives 600, with a force along the vector from the car to the explosion.
		Vector3 delta = (pos - this.gameObject.transform.position);
		delta.y = 0.0f;
		
		float dist = delta.magnitude;
		float range = 50.0f;
		
		if(dist < range)
		{
			float impact = (1.0f - dist/range) * 1000.0f;
			
			healthRef.ApplyDamage(impact, delta * impact);
		}
	}
}
