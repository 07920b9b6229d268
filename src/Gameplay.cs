/*
 * Runs one race as a per-scene singleton. Awake registers the instance and copies score and level
 * from GameInterface. Start caches the player's components and applies the per-level damage
 * multiplier and time limit. Update drives the rest each frame: it finds the finish position,
 * waits in INIT until StartGameplay switches to PLAY, and plays a short opening sequence. It then
 * counts down the clock and checks for time running out, destruction, capture or passing the
 * finish. Each ending stores reward data, moves the camera and shows a flyier; four seconds later
 * it sets the exit code and loads the next scene.
 */
using UnityEngine;
using System;
using AssemblyCSharp;
using DALTETEC.Core;
using DALTETEC.Entities;
using DALTETEC.Audio;
using DALTETEC.Graphics;
using DALTETEC.Math;
using DALTETEC.Physics;
using DALTETEC.Gui;
using AiCore;

public class Gameplay : MonoBehaviour
{
	/// <summary>
	/// INIT lasts until StartGameplay, PLAY lasts while racing, and then one ending state is set;
	/// Update maps ENDGOOD, DESTROYED, CAPTURED and TIMESUP to exit codes 1, 2, 3 and 4.
	/// </summary>
	public enum GameplayStatus
	{
		INIT,
		PLAY,
		ENDGOOD,
		DESTROYED,
		CAPTURED,
		TIMESUP
	};
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; the asserts there require a single live instance at a
	/// time.
	/// </summary>
	protected static Gameplay instance;
		
	public GameObject playerRef;
	public GameObject bigBrotherRef;
	public bool _aiEnabled;
	/// <summary>
	/// Holds the total time at which IsPlayerAiEnabled last switched the player AI off, and -1
	/// before that happens.
	/// </summary>
	public float _notAiEnabledTimer = -1;
	public GameObject explSource;
	
	protected VehicleTrackData playerTrackData;
	protected Health playerHealth;
	protected Turbo playerTurbo;
	
	protected GameplayStatus status	= GameplayStatus.INIT;
	
	protected float finishTrackPos;
	protected float startTrackPos;
	protected float maxTime;
	protected float gameplayTime;
	/// <summary>
	/// Starting at -1 makes the first once-per-second HUD clock check pass immediately.
	/// </summary>
	protected float lastTimeUpdateTime = -1;
	
	protected int levelId = -1;
	
	public float startRaceTime;
	
	protected int score;
	
	protected bool initializated;
	
	protected bool _endFade;
	
	protected bool _hurryHupShowed;
	
	protected Transform playerChassisGfx;

	static Gameplay()
	{
	}

	public Gameplay()
	{
	}

	public static Gameplay Instance
	{
		get
		{
			return instance;
		}
	}
	
	public GameplayStatus Status
	{
		get
		{
			return status;
		}
		
		set
		{
			status = value;
		}
	}
	
	public float FinishTrackPos
	{
		get
		{
			return finishTrackPos;
		}
		
		set
		{
			finishTrackPos = value;
		}
	}
	
	public float StartTrackPos
	{
		get
		{
			return startTrackPos;
		}
		
		set
		{
			startTrackPos = value;
		}
	}
	
	public int LevelId
	{
		get
		{
			return levelId;
		}
		
		set
		{
			levelId = value;
		}
	}
	
	public int Score
	{
		get
		{
			return score;
		}
		
		set
		{
			score = value;
		}
	}
	
	public bool bigBrotherDisabled;
	
	public bool bigBrotherActivable = false;
	protected float bigBrotherValue;
	/// <summary>
	/// Values above 100 are clamped, with no lower clamp. bigBrotherActivable follows whether the
	/// value sits at exactly 100, and the ready flyier appears only on the change to 100. For
	/// example, 99.9 followed by 101 clamps to 100, sets activable and shows the flyier once; a
	/// later set to 0 clears activable.
	/// </summary>
	public float BigBrotherValue
	{
		get
		{
			return bigBrotherValue;
		}
		
		set
		{
			bigBrotherValue = value;
			
			if (bigBrotherValue > 100.0f) {
				bigBrotherValue = 100.0f;
			}
			
			if (bigBrotherActivable == false)
			{
				if (bigBrotherValue == 100.0f) {
					
					bigBrotherActivable = true;
					
					// LANZAMOS EL FLYIER DE TRUCK READY
					FlyierController fc = LH3Camera.Instance.gameObject.GetComponent<FlyierController>();
					FlyierController.Flyier flyier = fc.CreateFlyier("{ingame_truck_ready}", "myriad_medium", (float) Screen.width * 0.5f, (float) Screen.height * 0.25f, new Color(1.0f, 0.68235294f, 0.0f), TimeManager.Instance.MasterSource.TotalTime, 3.0f);
					flyier.SetupFlyierBehaviour(FlyierController.Flyier.FlyierBehaviour.FIXED1);
				
				}				
				
			}
			else
			{
				if (bigBrotherValue < 100.0f) {
					bigBrotherActivable = false;
				}
			}
			
		}
	}
	
	protected float capturedValue;
	public float CapturedValue
	{
		get
		{
			return capturedValue;
		}
		
		set
		{
			capturedValue = value;
		}
	}
	
	protected float capturedTimer = -1;
	/// <summary>
	/// Adds to the capture meter, clamped at 100, and stamps the time. Update starts decaying the
	/// meter only once more than a second has passed since this stamp, so calls at least once a
	/// second hold it steady.
	/// </summary>
	public void IncrementCaptured(float value, float time)
	{
		capturedValue += value;
		if (capturedValue > 100.0f) capturedValue = 100.0f;
		capturedTimer = time;
	}
	
	/// <summary>
	/// Mirrors the flag to the HUD when one exists and stamps the time AI was switched off. It then
	/// picks the branch mask: 1|2 = 3 with AI and 2|4 = 6 without, so branch bit 2 is allowed
	/// either way.
	/// </summary>
	private void IsPlayerAiEnabled(bool flag)
	{
		_aiEnabled = flag;
		if (InterfaceController.Instance != null)
		{
			InterfaceController.Instance.IngameStates.IsPlayerAiEnabled(_aiEnabled);
		}
		
		if (_aiEnabled == false) 
		{
			_notAiEnabledTimer = TimeManager.Instance.MasterSource.TotalTime;
		}
		
		if (_aiEnabled) {
			playerTrackData.branchesMask = 1 | 2;
		} else {
			playerTrackData.branchesMask = 2 | 4;
		}
		
		Debug.Log("playerTrackData.branchesMask " + playerTrackData.branchesMask);
		
	}
	
	protected bool _initSeqEnded;

	/// <summary>
	/// Resets the per-race flags and timers but leaves status alone, so StartGameplay is still
	/// needed to leave INIT.
	/// </summary>
	public void InitializeGameplay()
	{
		_initSeqEnded = false;
		_lthShowed = false;
		_hurryHupShowed = false;
		diedtimer = -1;
		_rewardTimer = -1;
		_endFade = false;
	}
	
	/// <summary>
	/// startRaceTime is the origin for every countdown in Update. The player AI drives during the
	/// opening sequence, and Update hands control back after 3 seconds.
	/// </summary>
	public void StartGameplay()
	{
		status = GameplayStatus.PLAY;
		startRaceTime = TimeManager.Instance.MasterSource.TotalTime;
		
		playerRef.gameObject.SendMessage("SetAIEnabled", true);
		
		FiniteStateMachine fsm = LH3Camera.Instance.gameObject.GetComponent<FiniteStateMachine>();
		fsm.State = (int)FiniteStateMachine.LH3CameraStates.IDLE;			
	}

	/// <summary>
	/// The camera move is skipped when the main camera has no FollowVehicleClassic.
	/// </summary>
	protected void SetupCamInterp(DALTETECVector3 source, DALTETECVector3 target, float time, float timeLength)
	{
		FollowVehicleClassic fv = Camera.mainCamera.GetComponent<FollowVehicleClassic>();
		if (fv != null)
		{
			fv.SetupCamInterp(source, target, time, timeLength);
		}
	}

	/// <summary>
	/// Awake runs before Start, so the singleton and LevelId are ready when Start switches on
	/// Instance.LevelId.
	/// </summary>
	private void Awake()
	{
		Asserts.Assert(null == instance);
		instance = this;
		status = GameplayStatus.INIT;
		Score = GameInterface.Instance.Score;
		LevelId = GameInterface.Instance.LevelId;
	}

	private void Start()
	{
		playerTrackData = playerRef.GetComponent<VehicleTrackData>();
		playerHealth = playerRef.GetComponent<Health>();
		playerTurbo = playerRef.GetComponent<Turbo>();
		// The player's parent must have a child named "veh_chassis"; Start and the damage fade in
		// Update use its renderer.
		playerChassisGfx = playerRef.gameObject.transform.parent.FindChild("veh_chassis");
		
		// Levels 1 to 5 override the defaults, and any other id keeps a multiplier of 1.0 and 300
		// seconds. For example, level 3 scales all damage by 0.49 and allows 180 seconds.
		float multiplier = 1.0f;
		maxTime = 300.0f;

		switch (Instance.LevelId)
		{
			case 1:
				multiplier = 0.45f;
				maxTime = 240.0f;
				break;
			
			case 2:
				multiplier = 0.47f;
				maxTime = 210.0f;
				break;
				
			case 3:
				multiplier = 0.49f;
				maxTime = 180.0f;
				break;
			
			case 4:
				multiplier = 0.5f;
				maxTime = 165.0f;
				break;
				
			case 5:
				multiplier = 0.51f;
				maxTime = 150.0f;
				break;
			
		}
		
		// Health.ApplyDamage multiplies every hit by energyCoeff.
		playerHealth.energyCoeff = multiplier;
		
		gameplayTime = maxTime;
		
		InterfaceController.Instance.IngameStates.UpdateHudTime(gameplayTime);
		InterfaceController.Instance.IngameStates.UpdateEnergyBar(100.0f);
		InterfaceController.Instance.IngameStates.UpdateTruckBar(0, false, false);
		
		playerChassisGfx.renderer.material.SetFloat("_Damage", 0.0f);
		
	}
	
	
	protected bool _lthShowed = false;
	
	void Update()
	{
		// Nothing runs, not even initialization, unless the interface is on the race page.
		if (InterfaceController.Instance.State != InterfaceController.RacePage)
		return;
		
		// Retried every frame until the Finish marker reports a nonzero track position; until then
		// the finish falls back to the track length minus 300. Once the marker reports a position,
		// it is destroyed, the camera enters START, the AI drives and the player gets a dynamic
		// start of 50. startTrackPos is re-read on each retry, so it ends at the player's position
		// on the successful frame.
		if (!initializated)
		{
			Transform finishTransform = LevelRoot.Instance.Root.Find("Finish");
			
			finishTrackPos = finishTransform.gameObject.GetComponent<VehicleTrackData>().TrackPosition;
			
			if (finishTrackPos != 0) {
				
				initializated = true;
				
				Destroy(finishTransform.gameObject);
				
				Debug.Log("----------- finishTrackPos " + finishTrackPos);
				
				FiniteStateMachine fsm = LH3Camera.Instance.gameObject.GetComponent<FiniteStateMachine>();
				fsm.State = (int)FiniteStateMachine.LH3CameraStates.START;		
				
				playerRef.gameObject.SendMessage("SetAIEnabled", true);
				
				playerRef.GetComponent<VehiclePhysics>().DynamicStart = 50;
				
			} else {
				finishTrackPos = RacingManager.Instance.track.Length - 300;
			}
			
			startTrackPos = playerRef.GetComponent<VehicleTrackData>().TrackPosition;
			
		}

		float totalTime = TimeManager.Instance.MasterSource.TotalTime;
		float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
		
		// Past initialization, nothing else runs in INIT; only StartGameplay moves the race on.
		if (status == GameplayStatus.INIT) {
			return;
		}

		// Opening sequence: after 2 seconds the lose-the-heat flyier and sound play once, and
		// after 3 seconds the AI releases control and traffic is set to 6 cars.
		if (!_initSeqEnded)
		{
			if (!_lthShowed && totalTime - startRaceTime > 2.0f)
			{
				FlyierController fc = LH3Camera.Instance.gameObject.GetComponent<FlyierController>();
				FlyierController.Flyier flyier = fc.CreateFlyier("{ingame_losetheheat}", "myriad_big", (float) Screen.width * 0.5f, (float) Screen.height * 0.5f, new Color(1.0f, 0.68235294f, 0.0f), TimeManager.Instance.MasterSource.TotalTime, 2.5f);
				flyier.SetupFlyierBehaviour(FlyierController.Flyier.FlyierBehaviour.FIXED1);
				LH3Sounds.Instance.PlayLTH();
				_lthShowed = true;
			}
			
			if (totalTime - startRaceTime > 3.0f)
			{
				playerRef.gameObject.SendMessage("SetAIEnabled", false);
				_initSeqEnded = true;
				
				TrafficManager.Instance.carsCount = 6;

			}
		}
		
		if (status == GameplayStatus.PLAY) 
		{
			// Remaining time is maxTime minus elapsed time. For example, with 180 seconds allowed
			// and 170 elapsed, 10 remain; that is at or under 15, so the hurry-up flyier is shown
			// once.
			gameplayTime = maxTime - (totalTime - startRaceTime);
			if (_hurryHupShowed == false && gameplayTime <= 15)
			{
				_hurryHupShowed = true;
				FlyierController fc = LH3Camera.Instance.gameObject.GetComponent<FlyierController>();
				FlyierController.Flyier flyier = fc.CreateFlyier("{ingame_hurryup}", "myriad_big", (float) Screen.width * 0.5f, (float) Screen.height * 0.15f, new Color(1.0f, 0.68235294f, 0.0f), TimeManager.Instance.MasterSource.TotalTime, 3.0f);
				flyier.SetupFlyierBehaviour(FlyierController.Flyier.FlyierBehaviour.FIXED1);
			}
			// When time runs out, the AI drives, keyboard input is off and speed is limited.
			// Resetting lastTimeUpdateTime makes the HUD refresh below show 0 in this same frame,
			// because that check is still inside this block.
			if (gameplayTime <= 0.0f)
			{
				
				gameplayTime = 0.0f;
				
				status = GameplayStatus.TIMESUP;
				lastTimeUpdateTime = -1.0f;
				
				playerRef.SendMessage("SetAIEnabled", true);
				playerRef.GetComponent<KeyboardInputs>().enabled = false;
				playerRef.GetComponent<VehiclePhysics>().limitSpeed = 1.0f;
				
				_rewardTimer = totalTime;
				
				SetupCamInterp(new DALTETECVector3(0.0f, 1.48f, -12.0f), new DALTETECVector3(0.0f, 1.32f, 1.0f), totalTime, 2f);
				
				SetRewardParameters();
				
				FlyierController fc = LH3Camera.Instance.gameObject.GetComponent<FlyierController>();
				FlyierController.Flyier flyier = fc.CreateFlyier("{ingame_timesup}", "myriad_big", (float) Screen.width * 0.5f, (float) Screen.height * 0.5f, new Color(1.0f, 0.68235294f, 0.0f), TimeManager.Instance.MasterSource.TotalTime, 3.0f);
				flyier.SetupFlyierBehaviour(FlyierController.Flyier.FlyierBehaviour.FIXED2);
				LH3Sounds.Instance.ChangeMusic(3, false);

			}
			
			// Refreshes the HUD clock at most once per second, not every frame.
			if (totalTime - lastTimeUpdateTime >= 1.0f)
			{
				InterfaceController.Instance.IngameStates.UpdateHudTime(gameplayTime);
				lastTimeUpdateTime = totalTime;
			}
		}
		
		// The capture meter decays by 10 per second while the player drives and more than a second
		// has passed since the last IncrementCaptured, with a floor of 0. For example, 50 empties
		// in 5 seconds.
		if (status == GameplayStatus.PLAY && totalTime - capturedTimer > 1.0f && _aiEnabled == false)
		{
			capturedValue -= deltaTime * 10.0f;
			if (capturedValue < 0.0f)
				capturedValue = 0.0f;
		}
		
	    // Checks run in this order: destroyed (energy exactly 0, which Health forces once energy
	    // drops under 1), then captured (meter exactly 100, reachable through the clamp), then
	    // passing the finish. If TIMESUP was set earlier this frame, status is no longer PLAY and
	    // this block is skipped.
	    if (status == GameplayStatus.PLAY) 
		{
			if (playerHealth.Energy == 0.0f) {
				
				diedtimer = totalTime;
				status = GameplayStatus.DESTROYED;
				InterfaceController.Instance.IngameStates.UpdateEnergyBar(0.0f);
				playerRef.SendMessage("SetAIEnabled", false, SendMessageOptions.DontRequireReceiver);
				playerRef.GetComponent<KeyboardInputs>().enabled = false;
				playerRef.GetComponent<VehiclePhysics>().limitSpeed = 1.0f;
				
				VehicleRestore r = playerRef.GetComponent<VehicleRestore>();
				r.enabled = false;

				
				// Applies an upward velocity change of 11 at a point offset 2 sideways and 4
				// lengthwise. Each sign is chosen at random, so the car tips toward one of four
				// corners.
				Vector3 force = new Vector3();
				force.x = 2;
				force.z = 4;
				
				if (UnityEngine.Random.Range(-10.0f, 10.0f) > 0) {
					force.x = -force.x;
				}
				
				if (UnityEngine.Random.Range(-10.0f, 10.0f) > 0) {
					force.z = -force.z;
				}
				
				playerRef.transform.rigidbody.AddForceAtPosition(Vector3.up * 11.0f, playerRef.transform.TransformPoint(force), ForceMode.VelocityChange);

				_rewardTimer = totalTime;
				SetupCamInterp(new DALTETECVector3(2.0f, 4.48f, -9.55f), new DALTETECVector3(0.0f, 1.32f, 0.0f), totalTime, 6f);
				SetRewardParameters();
				
				FlyierController fc = LH3Camera.Instance.gameObject.GetComponent<FlyierController>();
				FlyierController.Flyier flyier = fc.CreateFlyier("{ingame_destroyed}", "myriad_big", (float) Screen.width * 0.5f, (float) Screen.height * 0.5f, new Color(1.0f, 0.68235294f, 0.0f), TimeManager.Instance.MasterSource.TotalTime, 3.0f);
				flyier.SetupFlyierBehaviour(FlyierController.Flyier.FlyierBehaviour.FIXED2);
				
				FollowVehicleClassic fv = Camera.mainCamera.GetComponent<FollowVehicleClassic>();
				if (fv != null) {
					fv.OnCrash(playerRef, totalTime);
				}
				
				LH3Sounds.Instance.ChangeMusic(3, false);
				
				// The explosion follows the car because it is parented to it, and it is removed
				// after 2 seconds.
				GameObject d = Instantiate(explSource, playerRef.transform.position, Quaternion.identity) as GameObject;
				d.transform.parent = playerRef.transform;
				Destroy(d, 2.0f);
				
			} else if (capturedValue == 100.0f) {
				
				status = GameplayStatus.CAPTURED;
				playerRef.SendMessage("SetAIEnabled", true);
				playerRef.GetComponent<KeyboardInputs>().enabled = false;
				playerRef.GetComponent<VehiclePhysics>().limitSpeed = 1.0f;
				
				_rewardTimer = totalTime;
				
				SetupCamInterp(new DALTETECVector3(5.0f, 1.28f, -12.0f), new DALTETECVector3(0.0f, 1.32f, 1.0f), totalTime, 2f);
				
				SetRewardParameters();
				
				FlyierController fc = LH3Camera.Instance.gameObject.GetComponent<FlyierController>();
				FlyierController.Flyier flyier = fc.CreateFlyier("{ingame_captured}", "myriad_big", (float) Screen.width * 0.5f, (float) Screen.height * 0.5f, new Color(1.0f, 0.68235294f, 0.0f), TimeManager.Instance.MasterSource.TotalTime, 3.0f);
				flyier.SetupFlyierBehaviour(FlyierController.Flyier.FlyierBehaviour.FIXED2);	
				LH3Sounds.Instance.ChangeMusic(3, false);
				
			} else if (playerTrackData.TrackPosition > finishTrackPos) {
				
				status = GameplayStatus.ENDGOOD;
				
				playerRef.SendMessage("SetAIEnabled", true);
				
				_rewardTimer = totalTime;
				
				SetupCamInterp(new DALTETECVector3(0.0f, 1.48f, -45.0f), new DALTETECVector3(0.0f, 0.0f, 0.0f), totalTime, 1.5f);
				
				SetRewardParameters();
				
				FlyierController fc = LH3Camera.Instance.gameObject.GetComponent<FlyierController>();
				FlyierController.Flyier flyier = fc.CreateFlyier("{ingame_youwin}", "myriad_big", (float) Screen.width * 0.5f, (float) Screen.height * 0.5f, new Color(1.0f, 0.68235294f, 0.0f), TimeManager.Instance.MasterSource.TotalTime, 3.0f);
				flyier.SetupFlyierBehaviour(FlyierController.Flyier.FlyierBehaviour.FIXED2);
				LH3Sounds.Instance.ChangeMusic(2, false);
			}
		}
		
		// Once the player is within 350 of the finish, the truck meter is disabled for the rest of
		// the race. Until then it fills by 2 per second while bigBrotherRef is inactive, so from 0
		// it is full after 50 seconds. Pressing V when it is full and the player is driving
		// activates the truck, and resetting the meter to 0 clears activable.
		if (status == GameplayStatus.PLAY) 
		{
			
			if (bigBrotherDisabled == false && finishTrackPos - playerTrackData.TrackPosition < 350)
			{
				bigBrotherDisabled = true;
			}
			
			if (bigBrotherDisabled == false && bigBrotherRef.active == false) {
				
				BigBrotherValue += deltaTime * 2.0f;
				
				if (bigBrotherActivable && _aiEnabled == false)
				{
					if (Input.GetKeyDown(KeyCode.V) == true) {
						
						bigBrotherRef.gameObject.active = true;
						bigBrotherRef.SendMessage("Activate");
						BigBrotherValue = 0.0f;
						InterfaceController.Instance.IngameStates.OnTruckActivation();
					}
				}
				
			}
		}
		
		// Any value above zero means an ending is pending. The screen fades out 2.5 seconds after
		// the ending, and at 4 seconds the exit code and page are set. Resetting _rewardTimer to
		// -1 makes the scene change happen only once.
		if (_rewardTimer > 0.0f) 
		{
			if (_endFade == false && TimeManager.Instance.MasterSource.TotalTime - _rewardTimer > 2.5f)
			{
				_endFade = true;
				UIManager.Instance.gameObject.SendMessage("StartFadeOut", 1.5f);
			}
		
			if (TimeManager.Instance.MasterSource.TotalTime - _rewardTimer > 4.0f) {
				
				_rewardTimer = -1;
				
				if (status == GameplayStatus.ENDGOOD) {
					InterfaceController.Instance.State = InterfaceController.RewardPage;
					GameInterface.Instance.ExitCode = 1;
				} else {
					if (status == GameplayStatus.DESTROYED) {
						GameInterface.Instance.ExitCode = 2;
					} else if (status == GameplayStatus.CAPTURED) {
						GameInterface.Instance.ExitCode = 3;
					} else if (status == GameplayStatus.TIMESUP) {
						GameInterface.Instance.ExitCode = 4;
					}
					InterfaceController.Instance.State = InterfaceController.RewardNegativePage;
				}
				
				GameInterface.Instance.OnLoadNewLevel();
				LH3Sounds.Instance.ChangeMusic(0, true);
				
				// A win loads "scene_start"; other endings load "scene_end_" plus the level id,
				// for example "scene_end_3".
				if (GameInterface.Instance.ExitCode == 1)
				{
					Application.LoadLevelAsync("scene_start");
				}
				else
				{
					Application.LoadLevelAsync("scene_end_" + GameInterface.Instance.LevelId);
				}
				
				UIManager.Instance.gameObject.SendMessage("StartFadeIn", 1.0f);
			}
		}

		// Runs every frame after INIT. A police vehicle nearest in the front-center sensor region,
		// and heading more than 60 degrees away from the player's direction, is told the current
		// time through InFrontOfPlayer.
		GameObject frontTraffic  = playerRef.GetComponentInChildren<VehicleAISensor>().GetNearestNeighbour(VehicleAISensor.Region.FrontCenter); 
		
		if (frontTraffic  != null) {
			
			PoliceAI policeAI = frontTraffic.GetComponent<PoliceAI>();
			
			if (policeAI != null) {
				if (Vector3.Angle(playerRef.transform.forward, frontTraffic.transform.forward) > 60)
				frontTraffic.SendMessage("InFrontOfPlayer", totalTime);
			}
		}
		
		// After destruction, the chassis shader's _Damage rises linearly from 0 to 1 over one
		// second and then stays at 1.
		if (diedtimer != -1) {
			float multiplier = totalTime - diedtimer;
			if (multiplier > 1.0f) {
				multiplier = 1.0f;
			}
			playerChassisGfx.renderer.material.SetFloat("_Damage", multiplier);
		}
	}
	
	protected float _rewardTimer = -1;
	protected float diedtimer = -1;

	private void OnDestroy()
	{
		Asserts.Assert(this == instance);
		instance = null;
	}
	
	/// <summary>
	/// Called right after each ending sets status. Time, average speed and energy are stored only
	/// on ENDGOOD, while score and level are always written. Average speed is distance times 3.6
	/// over elapsed seconds; for example, 3000 units in 120 seconds gives 90.
	/// </summary>
	private void SetRewardParameters()
	{
		if (status == GameplayStatus.ENDGOOD ) {
			
			float currentTime = TimeManager.Instance.MasterSource.TotalTime;
			
			RewardParameters.Instance.GameplayTime = gameplayTime;
			float distance = finishTrackPos - startTrackPos;
			float time = currentTime - startRaceTime;
			float averageSpeed = distance * 3.6f / time;
			RewardParameters.Instance.AvgSpeed = averageSpeed;
			RewardParameters.Instance.EnergySaved =(int) playerHealth.Energy;
			
		}
		
		RewardParameters.Instance.Score = score;
		RewardParameters.Instance.LevelId = GameInterface.Instance.LevelId;
		
	}
}
