/*
 * Drives one pooled traffic vehicle along the race track and handles its collisions, damage
 * reactions and wreck visuals. Awake caches sibling components and sorts the model's wheel,
 * shadow, chassis and tank children by name. Spawn places the car on a free lane point and resets
 * its health, visuals and lane state. Each frame Update either animates the wreck or picks a
 * target point ahead on the track and a target speed for VehicleAIBase, and may start a timed lane
 * change around slower traffic or out of a faster car's way. Die, the explosion handlers and
 * OnCollisionEnter feed damage and state changes into that loop.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DALTETEC.Racing;
using DALTETEC.Math;

[UnityEngine.AddComponentMenu("LH3/Traffic/TrafficCar")]
public class TrafficCar : MonoBehaviour {
	/// <summary>
	/// Update aims the AI at a track point this far ahead, plus lookAheadSpeedFactor metres for
	/// each m/s of forward speed.
	/// </summary>
	public float lookAheadDistance = 25;
	public float lookAheadSpeedFactor = 1.5f;
	/// <summary>
	/// Spawn picks a random cruise speed in this km/h range; faster cruisers overtake slower ones
	/// in their lane.
	/// </summary>
	public float cruiseSpeedKmhMin = 130;
	public float cruiseSpeedKmhMax = 150;
	public GameObject explSource;
	
	protected VehicleTrackData trackData;
	protected VehiclePhysicsSimple controller;
	protected VehicleAIBase aiBase;
	protected Health healthRef;
	
	/// <summary>
	/// Per-spawn cruise speed in km/h; Update converts it to m/s as the default target speed.
	/// </summary>
	protected float cruiseSpeedKmh;
	/// <summary>
	/// Lateral track offset passed to EvaluateAt; a lane change blends linearly from prevTrasversal
	/// to targetTrasversal.
	/// </summary>
	protected float trasversal;
	protected float prevTrasversal;
	protected float targetTrasversal;
	/// <summary>
	/// Travel sign along the track: -1 for lanes 0 and 1, +1 for lanes 2 and 3, 0 before the first
	/// spawn.
	/// </summary>
	protected float direction;
	
	/// <summary>
	/// Until this time Update forces the target speed to zero.
	/// </summary>
	protected float stopEndTime;
	
	protected GameObject explGo;
	
	protected bool _aiEnabled;
	
	/// <summary>
	/// Road lane 0 to 3, or -1 before the first Spawn; Spawn also compares it to find occupied
	/// spawn points.
	/// </summary>
	protected int currentLane = -1;
	
	protected Transform chassis;
	protected Transform tankRef;
	/// <summary>
	/// Smoothed angle the wrecked tank swings by about the world vertical axis; reset to zero on
	/// spawn.
	/// </summary>
	protected float tankRefAngle;
	/// <summary>
	/// Back wheel positions in the tank's local space, used to carry the wheels along when the tank
	/// turns.
	/// </summary>
	protected List<Vector3> wheelsBackTankRelativePos = new List<Vector3>();
	protected List<Vector3> wheelsBackTankRelativeDir = new List<Vector3>();
	
	protected Transform wheelsFront;
	protected float wheelsFrontRadius;
	protected List<Transform> wheelsBack = new List<Transform>();
	protected float wheelsBackRadius;
	protected List<Transform> wheelsMiddle = new List<Transform>();
	protected float wheelsMiddleRadius;
	
	protected GameObject shadow;
	
	protected bool died = false;
	protected float diedTimer = -1;
	
	protected bool isTrap = false;
	protected Transform coneRef;
	
	protected static float maxCarInFrontDistance = 20;
	/// <summary>
	/// Lane-change thresholds are written in km/h and stored in m/s to match controller speeds.
	/// </summary>
	protected static float minVelocityToChangeLane = 60 * VehicleUtils.ToMetersPerSecs;
	protected static float minRelVelToSurpass = 6 * VehicleUtils.ToMetersPerSecs;
	
	protected bool changeRoadLineEnabled = false;
	protected static float changeLaneDuration = 1f;
	
	/// <summary>
	/// Time the current lane change began, or -1 when none is running.
	/// </summary>
	protected float changeLaneStartTime = -1;
	
	public float TrackPosition{
		get{
			return trackData.TrackPosition;
		}
	}
	
	public float Direction{
		get{
			return direction;
		}
	}
	
	/// <summary>
	/// True only while a lane change is running, because the start time is reset to -1 when it
	/// finishes.
	/// </summary>
	public bool IsChangingLane {
		get {
			return changeLaneStartTime > 0f;
		}
	}
	
	/// <summary>
	/// Looks up the car's components and model parts once. The back-wheel offsets are captured
	/// here, while the tank is still in its model pose, so Update and Spawn can rebuild the wheel
	/// positions after rotating the tank.
	/// </summary>
	void Awake(){
		trackData = gameObject.GetComponent<VehicleTrackData>();
		controller = gameObject.GetComponent<VehiclePhysicsSimple>();
		aiBase = gameObject.GetComponent<VehicleAIBase>();
		healthRef = gameObject.GetComponent<Health>();
		
		coneRef = transform.FindChild("trap_cone");
		if ( coneRef != null ) {
			coneRef.parent = transform;
		}
		
		// Checks run in order and the first match wins; all back wheels share the radius of the
		// last one found, and the same holds for middle wheels.
		Transform meshRoot = transform.FindChild("TrafficCar_gfx");
		foreach ( Transform child in meshRoot ) {
			if (child.name.EndsWith("wheel_f")) {
				wheelsFront = child;
				wheelsFrontRadius = wheelsFront.renderer.bounds.size.y * 0.5f;
			} else if (child.name.Contains("wheel_b") ){
				wheelsBack.Add(child);
				wheelsBackRadius = child.renderer.bounds.size.y * 0.5f;
			} else if (child.name.Contains("wheel_m") ){
				wheelsMiddle.Add(child);
				wheelsMiddleRadius = child.renderer.bounds.size.y * 0.5f;
			} else if (child.name.Contains("shadow")){
				shadow = child.gameObject;
			} else if (child.name.Contains("chassis")){
				chassis=child;
			}
		}
		
		
		// Only a child named exactly truck_tank becomes the tank; cars without one skip all tank
		// handling.
		foreach (Transform child in chassis) {
			if ( child.name.Equals("truck_tank") ) {
				tankRef = child;
				tankRefAngle = 0;
				
				for ( int i = 0; i < wheelsBack.Count; i++ ) {
					wheelsBackTankRelativePos.Add( tankRef.InverseTransformPoint( wheelsBack[i].transform.position ) );
					wheelsBackTankRelativeDir.Add( tankRef.InverseTransformDirection( wheelsBack[i].forward ) );
				}
			}
		}
		
		
		
		isTrap = (coneRef != null);
	}
	
	/// <summary>
	/// Reacts to impacts: a contact straight against the forward axis stops the car briefly, and
	/// hits from cops or the player deal damage and may trigger the trap cone.
	/// </summary>
	private void OnCollisionEnter(Collision collision){
		
		bool isCop = collision.gameObject.GetComponent<PoliceAI>() != null;
		bool isPlayer = collision.gameObject.GetComponent<VehiclePhysics>() != null;
		
		DALTETECVector3 contactNormal = (DALTETECVector3)collision.contacts[0].normal;
		float dot = DALTETECVector3.Dot(contactNormal, (DALTETECVector3)transform.forward);
		// A dot below -0.98 means the contact normal lies within about 11.5 degrees of directly
		// opposite the forward axis; this applies to any collider, before the cop/player filter.
		if (dot < -0.98f){
			stopEndTime = TimeManager.Instance.MasterSource.TotalTime + 2f;
		}
		
		if (!isCop && !isPlayer){
			return;
		}
		
		// Ignores cop and player hits during the first second after spawning.
		if ( TimeManager.Instance.MasterSource.TotalTime - spawnTime < 1f){
			return;
		}
		
		// Taken before damage so the turbo reward below fires only on the hit that brings energy
		// from above zero to zero or below.
		bool isDead = (healthRef.Energy <= 0);
		
		Vector3 velFw = (Vector3)controller.Velocity;
		
		// Damage equals the impact speed along this car's own direction of travel; a stationary
		// car has a zero direction and takes none.
		float speedReceived = Vector3.Dot(collision.relativeVelocity, velFw.normalized);
		if ( speedReceived > 0.0f){
			healthRef.ApplyDamage(speedReceived, collision.impactForceSum);
		}
		
		if ( null != coneRef ){
			// The cone hurts a cop, or the player once its AI has been off for more than half a
			// second per the Gameplay timer.
			if ( ( isPlayer && !_aiEnabled && TimeManager.Instance.MasterSource.TotalTime - Gameplay.Instance._notAiEnabledTimer > 0.5f) || isCop ){
				if (coneRef.gameObject.active){
					float otherSpeed = 0f;
					if (isPlayer){
						otherSpeed = collision.gameObject.GetComponent<VehiclePhysics>().PrevSpeed.magnitude;
					} else {
						otherSpeed = collision.gameObject.GetComponent<VehiclePhysicsSimple>().PrevSpeed.magnitude;
					}
					// Damage grows with both impact force and the other car's prior speed: at 50
					// m/s the coefficient is 1, so an impact force of magnitude 10 gives 50.
					float otherSpeedCoeff = otherSpeed*0.02f;
					float otherDamage = collision.impactForceSum.magnitude*5f*otherSpeedCoeff;
					
					Debug.Log("otherDamage === "+otherDamage+" speedCoeff "+otherSpeedCoeff);

					Health otherHealth = collision.gameObject.GetComponent<Health>();
					if (otherHealth != null && otherDamage > 0f) {
						Vector3 posDif = collision.gameObject.transform.position-transform.position;
						posDif.y = 0f;
						posDif.Normalize();
						// Scales by how far in front of this car the other sits horizontally:
						// straight ahead keeps full damage, 60 degrees off keeps half, anything
						// beside or behind gets none.
						float otherDot = Vector3.Dot(transform.forward, posDif);
						if ( otherDot < 0 ) {
							otherDot = 0;
						}
						
						otherDamage = otherDamage*otherDot;
						
						Debug.Log("*** otherDamage === "+otherDamage);
						if ( (isPlayer && !_aiEnabled) || !isPlayer ) {
							otherHealth.ApplyDamage(otherDamage);
							Debug.Log("otherHealth.ApplyDamage === "+otherDamage);
						}
					}
				}
			}
		}
		
		// Rewards the player with 12.5 turbo for the hit that wrecks this car.
		if ( isPlayer && !isDead && healthRef.Energy <= 0.0f ){
			collision.gameObject.GetComponent<Turbo>().AddTurbo(12.5f);
		}
	}
	
	
	/// <summary>
	/// Maps lanes 0 to 3 to evenly spaced lateral offsets from -0.75 to 0.75; any other value gives
	/// the centre offset 0.
	/// </summary>
	public static float GetTrasversalFromLane(int roadLane){
		switch (roadLane){
		case 0:
			return -0.75f;
		case 1:
			return -0.25f;
		case 2:
			return 0.25f;
		case 3:
			return 0.75f;
		}
		return 0;
	}
	
	public static float GetDirectionFromLane(int roadLane){
		switch (roadLane){
		case 0:
		case 1:
			return -1f;
		case 2:
		case 3:
			return 1f;
		}
		return 0;
	}
	
	/// <summary>
	/// Overtaking moves an outer lane inward (0 to 1, 3 to 2); the inner lanes return -1, meaning
	/// no overtake lane.
	/// </summary>
	public static int GetSurpassLane(int currentLane){
		switch (currentLane){
		case 0:
			return 1;
		case 1:
			return -1;
		case 2:
			return -1;
		case 3:
			return 2;
		}
		return -1;
	}
	
	/// <summary>
	/// Yielding moves an inner lane outward (1 to 0, 2 to 3); the outer lanes return -1.
	/// </summary>
	public static int GetLowSpeedLane(int currentLane){
		switch (currentLane){
		case 0:
			return -1;
		case 1:
			return 0;
		case 2:
			return 3;
		case 3:
			return -1;
		}
		return -1;
	}
	
	
	
	
	[System.NonSerialized]
	public bool used;
	/// <summary>
	/// OnCollisionEnter compares it with the current time to ignore cop and player hits just after
	/// spawning.
	/// </summary>
	[System.NonSerialized]
	public float spawnTime;
	/// <summary>
	/// Where to place a car: track branch, position along it and lane. Spawn may advance trackPos
	/// while searching for a free spot.
	/// </summary>
	public class SpawnData{
		public TrackBranch trackBranch;
		public float trackPos;
		public int roadLane;
	}
	
	
	/// <summary>
	/// A wrecked car only animates and holds target speed at zero. Otherwise the wheels spin, any
	/// lane change advances, neighbours from the sensor set the target speed or start a lane
	/// change, and the AI gets a look-ahead target on the track.
	/// </summary>
	void Update(){
		float curTime = TimeManager.Instance.MasterSource.TotalTime;
		float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
		
		if (died){
			
			// The damage shader value ramps from 0 to 1 over the first second after death and then
			// holds.
			float dieGfxTimer = curTime - diedTimer;
			if (dieGfxTimer > 1f){
				dieGfxTimer = 1f;
			}
				
			chassis.renderer.material.SetFloat("_Damage", dieGfxTimer);
			if (tankRef != null){
				tankRef.renderer.material.SetFloat("_Damage", dieGfxTimer);
				
				// Signed angle between the car's up axis and world up, negative when the tilt axis
				// points against the forward axis.
				Vector3 cross = Vector3.Cross(transform.up, Vector3.up);
				float angle = Vector3.Angle(transform.up, Vector3.up);
				if ( Vector3.Dot(cross, transform.forward) < 0 ) {
					angle = -angle;
				}
				
				// The swing grows with speed: at 20 m/s the factor is 0.1 + 1 = 1.1.
				angle *= (0.1f+DALTETECMath.Abs(controller.CurrentSpeed*0.05f));
				// Eases toward the target by deltaTime of the gap per frame, so at 0.02 s frames
				// it closes 2 percent each frame.
				tankRefAngle += (angle-tankRefAngle)*deltaTime;
				tankRef.transform.LookAt(tankRef.transform.position - transform.forward, transform.up);
				tankRef.transform.Rotate(Vector3.up, tankRefAngle, Space.World);
				
				// Rebuilds each back wheel from its stored offset so the wheels follow the swung
				// tank.
				for ( int i = 0; i < wheelsBack.Count; i++ ) {
					wheelsBack[i].transform.position = tankRef.TransformPoint( wheelsBackTankRelativePos[i] );
					wheelsBack[i].localRotation = tankRef.localRotation;
				}
			}
			
			// Returning here skips all driving and lane logic while wrecked.
			aiBase.targetSpeed = 0;
			
			return;
		}
		
		if ( wheelsFront != null ) {
			// Spin angle is distance over radius: at 20 m/s, 0.02 s and radius 0.5 the wheel turns
			// 0.8 radians, converted with ToDegrees.
			Quaternion frontWheelsRot = Quaternion.AngleAxis(controller.CurrentSpeed*deltaTime*DALTETECMath.ToDegrees/wheelsFrontRadius, Vector3.right);
			wheelsFront.localRotation *= frontWheelsRot;
		}
		
		foreach ( Transform child in wheelsBack ) {
			Quaternion backWheelsRot = Quaternion.AngleAxis(controller.CurrentSpeed*deltaTime*DALTETECMath.ToDegrees/wheelsBackRadius, Vector3.right);
			child.localRotation *= backWheelsRot;
		}
		
		foreach ( Transform child in wheelsMiddle ) {
			Quaternion backWheelsRot = Quaternion.AngleAxis(controller.CurrentSpeed*deltaTime*DALTETECMath.ToDegrees/wheelsMiddleRadius, Vector3.right);
			child.localRotation *= backWheelsRot;
		}
		
		if ( changeLaneStartTime > 0 ) {
			// Linear blend over changeLaneDuration: at ratio 0.5 the offset sits halfway between
			// the old and new lanes; on completion both ends collapse onto the target.
			float ratio = (TimeManager.Instance.MasterSource.TotalTime - changeLaneStartTime)/changeLaneDuration;
			if ( ratio >= 1f ) {
				changeLaneStartTime = -1f;
				trasversal = prevTrasversal = targetTrasversal;
			} else {
				trasversal = targetTrasversal*ratio + prevTrasversal*(1-ratio);
			}
		}
		
		
		
		
		// For negative direction the sensor's Back region counts as ahead of the car and Front as
		// behind.
		GameObject carInFrontGo = aiBase.sensor.GetNearestNeighbour( (direction >= 0)? VehicleAISensor.Region.Front : VehicleAISensor.Region.Back );
		GameObject carInBackGo = aiBase.sensor.GetNearestNeighbour( (direction >= 0)? VehicleAISensor.Region.Back : VehicleAISensor.Region.Front );
		GameObject carInLeftGo = aiBase.sensor.GetNearestNeighbour( VehicleAISensor.Region.Left );
		GameObject carInRightGo = aiBase.sensor.GetNearestNeighbour( VehicleAISensor.Region.Right );
		
		TrafficCar carInFront = (null != carInFrontGo)? carInFrontGo.GetComponent<TrafficCar>() : null;
		TrafficCar carInBack = (null != carInBackGo)? carInBackGo.GetComponent<TrafficCar>() : null;
		
		float distanceFront = 0;
		float relVel = 0;
		
		// Index 0 holds the right neighbour and index 1 the left; lane-change checks pick the side
		// by comparing the target lane with the current one.
		TrafficCar[] lateralCars = new TrafficCar[]{ (null != carInRightGo)? carInRightGo.GetComponent<TrafficCar>() : null, (null != carInLeftGo)? carInLeftGo.GetComponent<TrafficCar>() : null };
		IVehiclePhysics[] lateralCarsControllers = new IVehiclePhysics[2];
		// A controller is kept for neighbours without TrafficCar, so a side counts as free only
		// when both the TrafficCar and the controller slot are null.
		if ( null != carInRightGo ) {
			lateralCarsControllers[0] = carInRightGo.GetComponent<VehiclePhysics>();
			if ( lateralCarsControllers[0] == null && null == lateralCars[0] ) {
				lateralCarsControllers[0] = carInRightGo.GetComponent<VehiclePhysicsSimple>();
			}
		}
		if ( null != carInLeftGo ) {
			lateralCarsControllers[1] = carInLeftGo.GetComponent<VehiclePhysics>();
			if ( lateralCarsControllers[1] == null && null == lateralCars[1] ) {
				lateralCarsControllers[1] = carInLeftGo.GetComponent<VehiclePhysicsSimple>();
			}
		}
		
		
		IVehiclePhysics carInFrontController = null;
		if ( null != carInFrontGo ) {
			carInFrontController = carInFrontGo.GetComponent<VehiclePhysics>();
			if ( carInFrontController == null && null == carInFront ) {
				carInFrontController = carInFrontGo.GetComponent<VehiclePhysicsSimple>();
			}
		}
		
		// Defaults to the cruise speed in m/s; the branches below may lower it.
		float parentSpeed = cruiseSpeedKmh*VehicleUtils.ToMetersPerSecs;
		
		if ( carInFrontController != null ) {
			// For a non-traffic vehicle ahead, matches its speed along the track in our travel
			// direction, clamped to between zero and our cruise speed.
			float frontSpeed = DALTETECVector3.Dot(carInFrontController.Velocity, trackData.TokenTangent)*direction;
			parentSpeed = Mathf.Clamp(frontSpeed, 0, parentSpeed);
		} else if ( null != carInFront ) {
			
			// A traffic car ahead matters only if our cruise speed is higher; otherwise the target
			// stays at our cruise speed.
			float relCruiseSpeed = (cruiseSpeedKmh - carInFront.cruiseSpeedKmh);
			distanceFront = (carInFront.TrackPosition - TrackPosition)*direction;
			relVel = (controller.CurrentSpeed - carInFront.controller.CurrentSpeed);
			// Seconds until we close the gap; near-equal speeds give 1000 so a change is never
			// ruled out for lack of time.
			float timeForAdjustPos = (DALTETECMath.Abs(relVel)>DALTETECMath.Epsilon)? distanceFront / relVel : 1000f;
			if ( relCruiseSpeed > 0 ) {
				int surpassLane = GetSurpassLane(currentLane);
				// Overtakes only if lane changes are enabled, an overtake lane exists, no change
				// is running, that side is empty, we drive at least 60 km/h, close at least 6
				// km/h, and the gap lasts longer than the change: 20 m closing at 5 m/s gives 4 s,
				// enough.
				if ( changeRoadLineEnabled && surpassLane > -1 && !IsChangingLane && ( null == lateralCars[ ( surpassLane > currentLane )? 0 : 1 ]) && ( lateralCarsControllers[ ( surpassLane > currentLane )? 0 : 1 ] == null ) && controller.CurrentSpeed >= minVelocityToChangeLane && relVel >= minRelVelToSurpass && timeForAdjustPos > changeLaneDuration ){
					changeLaneStartTime = TimeManager.Instance.MasterSource.TotalTime;
					targetTrasversal = GetTrasversalFromLane(surpassLane);
					currentLane = surpassLane;
				}else {
					// Otherwise follows the car ahead at its current speed, never below zero.
					parentSpeed = DALTETECMath.Max(0, carInFront.controller.CurrentSpeed);
				}
			}
		} else if ( null != carInBack ) {
			// Checked only when nothing is ahead; a faster-cruising traffic car behind can push us
			// out of its lane.
			float relCruiseSpeed = (cruiseSpeedKmh - carInBack.cruiseSpeedKmh);
			float relVelBack = (controller.CurrentSpeed - carInBack.controller.CurrentSpeed);
			// Negative behind, so a faster car there gives a positive time until it reaches us.
			distanceFront = (carInBack.TrackPosition - TrackPosition)*direction;
			float timeForAdjustPosBack = (DALTETECMath.Abs(relVelBack)>DALTETECMath.Epsilon)? distanceFront / relVelBack : 1000f;
			if ( relCruiseSpeed < 0 ) {
				int lowSpeedLane = GetLowSpeedLane(currentLane);
				// Yields to the low-speed lane when enabled, that side is free, we drive at least
				// 60 km/h and the car behind arrives within one lane-change duration; no
				// relative-speed minimum applies here.
				if ( changeRoadLineEnabled && lowSpeedLane > -1 && !IsChangingLane && ( null == lateralCars[ ( lowSpeedLane > currentLane )? 0 : 1 ]) && ( lateralCarsControllers[ ( lowSpeedLane > currentLane )? 0 : 1 ] == null ) && controller.CurrentSpeed >= minVelocityToChangeLane && timeForAdjustPosBack < changeLaneDuration){
					changeLaneStartTime = TimeManager.Instance.MasterSource.TotalTime;
					targetTrasversal = GetTrasversalFromLane(lowSpeedLane);
					currentLane = lowSpeedLane;
				}
			}
		}
		
		// A recent head-on contact overrides every speed choice above.
		if ( curTime < stopEndTime ) {
			parentSpeed = 0;
		}
		
		// Look-ahead distance in track units: at 30 m/s it is 25 + 45 = 70, signed by travel
		// direction.
		float lookAhead = (lookAheadDistance + lookAheadSpeedFactor*DALTETECMath.Max(0,controller.CurrentSpeed))*direction;
		
		DALTETECVector3 pos = (DALTETECVector3)transform.position;
		DALTETECVector3 dir;
		// Without a track branch the target falls back to the car's own position.
		if ( trackData.TrackBranch != null ) {
			RacingManager.Instance.track.EvaluateAt(trackData.TrackBranch, trackData.TrackPosition+lookAhead, trasversal, trackData.branchesMask, out pos, out dir);
		}
		
		aiBase.targetPosition = (Vector3)pos;
		aiBase.targetSpeed = parentSpeed;
		
		// Keeps the trap cone beside the car, snapped to the ground and facing along the track.
		if ( coneRef != null ) {
			
			// Local point 3 units left and 1 forward of the car.
			DALTETECVector3 coneRefPos = (DALTETECVector3)transform.TransformPoint(-Vector3.right*3f+Vector3.forward*1f);
			Vector3 refCorrect = (Vector3)trackData.TokenTangent;
			
			RaycastHit hit;
			// Casts down from 1000 units above, ignoring the Ignore Raycast layer; only colliders
			// whose name starts with Ground snap the cone.
			if ( Physics.Raycast((Vector3)(coneRefPos+DALTETECVector3.up*1000f), (Vector3)DALTETECVector3.down, out hit, 1500, ~(1 << LayerMask.NameToLayer("Ignore Raycast"))) && hit.collider.name.StartsWith("Ground") ) {
				coneRefPos.y = hit.point.y;
				
				// Rotating by the angle from world up to the ground normal about their cross
				// product tilts the tangent onto the slope; near-flat ground leaves a cross too
				// short to use, so the tilt is skipped.
				DALTETECVector3 cross = DALTETECVector3.Cross(DALTETECVector3.up, (DALTETECVector3)hit.normal );
				if ( DALTETECVector3.Dot(cross,cross) > DALTETECMath.SqrEpsilon ) {
					DALTETECQuaternion quat = DALTETECQuaternion.AngleAxis(DALTETECVector3.Angle(DALTETECVector3.up,(DALTETECVector3)hit.normal), cross);
					refCorrect = (Vector3)( quat*(DALTETECVector3)refCorrect );
				}
			}
			
			coneRef.transform.position = (Vector3)coneRefPos;
			// The cone faces the track tangent whichever way the car travels.
			coneRef.transform.LookAt( coneRef.transform.position+refCorrect );
		}
	}
	
	/// <summary>
	/// Resets a pooled car for a new run: picks a cruise speed and lane, finds a free grounded
	/// point, places the rigidbody moving at cruise speed, and restores health, visuals and the
	/// cone.
	/// </summary>
	void Spawn(SpawnData data){
		// Removes an explosion left over if the car respawns within the two seconds before Die's
		// timed destroy.
		if (explGo != null){
			Destroy(explGo);
		}
		
		
		// Random.Range with floats may return either bound.
		cruiseSpeedKmh = UnityEngine.Random.Range(cruiseSpeedKmhMin,cruiseSpeedKmhMax);
		aiBase.targetSpeed = cruiseSpeedKmh*VehicleUtils.ToMetersPerSecs;
		
		currentLane = data.roadLane;
		trasversal = prevTrasversal = targetTrasversal = GetTrasversalFromLane(data.roadLane);
		direction = GetDirectionFromLane(data.roadLane);
		
		DALTETECVector3 pos;
		DALTETECVector3 dir;
		RacingManager.Instance.track.EvaluateAt(data.trackBranch, data.trackPos, trasversal, trackData.branchesMask, out pos, out dir);
		
		RaycastHit hit;
		bool isFounded = false;
		int j = 0;
		DALTETECVector3 cross;
		DALTETECQuaternion quat;
		// Tries at most five points 4 units apart along the travel direction: 0, 4, 8, 12 and 16
		// from the requested one; after the fifth failure it keeps that last point anyway.
		while ( !isFounded ) {
			if ( Physics.Raycast((Vector3)(pos+DALTETECVector3.up*1000f), (Vector3)DALTETECVector3.down, out hit, 1500, ~((1 << LayerMask.NameToLayer("Ignore Raycast"))|(1 << LayerMask.NameToLayer("BranchWalls"))))) {
				pos.y = hit.point.y;
				
				cross = DALTETECVector3.Cross(DALTETECVector3.up, (DALTETECVector3)hit.normal );
				if ( DALTETECVector3.Dot(cross,cross) > DALTETECMath.SqrEpsilon ) {
					quat = DALTETECQuaternion.AngleAxis(DALTETECVector3.Angle(DALTETECVector3.up,(DALTETECVector3)hit.normal), cross);
					dir = quat*dir;
				}
				
				isFounded = true;
				// A point is taken when no solid TrafficCar collider in the same lane lies within
				// half the box collider's diagonal.
				Collider[] carCols = Physics.OverlapSphere((Vector3)pos, collider.gameObject.GetComponent<BoxCollider>().size.magnitude*0.5f);
				foreach ( Collider c in carCols ) {
					if ( c.isTrigger ) {
						continue;
					}
					
					TrafficCar car = c.gameObject.GetComponent<TrafficCar>();
					if ( null == car ){
						continue;
					}
					
					if ( car.currentLane == currentLane ) {
						isFounded = false;
						break;
					}
				}
			}
			// A missed ground raycast also counts as a failed attempt.
			if ( !isFounded ) {
				j++;
				if ( j == 5 ) {
					break;
				}
				// Writes back into the caller's SpawnData, so the final position is visible to
				// whoever passed it.
				data.trackPos += direction*4;
				RacingManager.Instance.track.EvaluateAt(data.trackBranch, data.trackPos, trasversal, trackData.branchesMask, out pos, out dir);
			}
		}
		
		// Faces and moves along the travel direction at the target speed set above.
		rigidbody.position = (Vector3)pos;
		rigidbody.rotation = Quaternion.LookRotation((Vector3)(dir*direction));
		
		rigidbody.velocity = (Vector3)(dir*direction*aiBase.targetSpeed);
		gameObject.GetComponent<VehicleRestore>().enabled = true;
		
		// Points the tank backward and rebuilds the back wheels, as the wreck animation does but
		// with zero swing.
		if ( tankRef != null ) {
			tankRef.transform.LookAt(tankRef.transform.position - transform.forward, transform.up);
			for ( int i = 0; i < wheelsBack.Count; i++ ) {
				wheelsBack[i].transform.position = tankRef.TransformPoint( wheelsBackTankRelativePos[i] );
				wheelsBack[i].localRotation = tankRef.localRotation;
			}
		}
		
		if ( null != shadow ) {
			shadow.active = true;
		}
		
		// Clears wreck state and restores full energy so Update resumes driving.
		died = false;
		diedTimer = -1;
		tankRefAngle=0f;
		healthRef.Enabled = true;
		healthRef.Energy = 100;
		chassis.renderer.material.SetFloat("_Damage", 0);
		if ( tankRef != null ) {
			tankRef.renderer.material.SetFloat("_Damage", 0);
		}
		
		changeRoadLineEnabled = true;
		
		if ( null != coneRef ) {
			coneRef.gameObject.active = true;
			// The cone object is active but its mesh is hidden while the Gameplay bigBrotherRef
			// object is active.
			coneRef.gameObject.GetComponent<MeshRenderer>().enabled = !Gameplay.Instance.bigBrotherRef.active;
		}
	}
	
	/// <summary>
	/// Marks the car wrecked so Update runs the wreck animation, and stops it, spawns an explosion,
	/// hides shadow and cone, disables VehicleRestore and tells the follow camera.
	/// </summary>
	void Die(){
		Debug.Log("Traffic Die");
		float curTime = TimeManager.Instance.MasterSource.TotalTime;
		
		died = true;
		diedTimer = curTime;
		
		aiBase.targetSpeed = 0;
		// Parented so it moves with the wreck and destroyed after two seconds.
		explGo = Instantiate(explSource, transform.position, Quaternion.identity) as GameObject;
		explGo.transform.parent = transform;
		Destroy(explGo, 2);
		
		gameObject.GetComponent<VehicleRestore>().enabled = false;
		
		if ( null != shadow ) {
			shadow.active = false;
		}
		
		// Only a FollowVehicleClassic on the main camera receives the crash notice.
		FollowVehicleClassic camScript = Camera.mainCamera.GetComponent<FollowVehicleClassic>();
		if ( null != camScript ) {
			camScript.OnCrash(gameObject,curTime);
		}
		
		if ( coneRef != null ) {
			coneRef.gameObject.active = false;
		}
	}
	
	/// <summary>
	/// Linear falloff by 3D distance: with radius 10, a car 4 units away takes 60 percent of the
	/// damage.
	/// </summary>
	public void OnMissileExplosion(Missile.MissileExplosionData info){
		Vector3 dist = transform.position - info.explPos;
		float mag = dist.magnitude;
		if ( mag < info.damageRadius ){
			healthRef.ApplyDamage(info.damage*(1f-mag/info.damageRadius));
		}
	}
	
	/// <summary>
	/// Allows or blocks lane changes in Update; Spawn turns them back on.
	/// </summary>
	public void ChangeRoadLineEnabled(bool value){
		changeRoadLineEnabled = value;
	}
	
	/// <summary>
	/// Linear falloff over a 50-unit horizontal radius from a maximum of 1000: at 20 units the
	/// damage is 600, passed with the horizontal vector from this car toward the explosion scaled
	/// by that damage.
	/// </summary>
	public void TrafficTruckExplosion(Vector3 pos){
		Vector3 dist = pos - gameObject.transform.position;
		dist.y = 0;
		float mag = dist.magnitude;
		if ( mag < 50 ){
			float damage = (1f-mag/50)*1000;
			healthRef.ApplyDamage(damage, dist*damage);
		}
	}
	
	/// <summary>
	/// Stores the player's AI flag, which OnCollisionEnter uses to decide whether the cone hurts
	/// the player.
	/// </summary>
	void IsPlayerAiEnabled(bool flag){
		_aiEnabled = flag;
	}
}
