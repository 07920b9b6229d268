/*
 * Moves the player car into the truck, keeps it hidden while the truck runs, then returns it to
 * the road at a matching speed. Activate turns off the player's input, physics and effects, then
 * waits in Start until the truck's own track position passes where the player was. The
 * PlayerEnters clip then animates a proxy, and FixedUpdate copies the proxy's pose onto the
 * player's rigidbody. When that clip ends, the player is hidden and steering passes to the
 * controller. Deactivate plays PlayerExits, and its end sends OnCutsceneEnd, which restores the
 * player and hides the truck.
 */
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Math;

/// <summary>
/// State machine for the player car's entry into, stay in and exit from the truck, driven by the
/// Activate and Deactivate messages that reach the controller too.
/// </summary>
public class BigBrotherCutscene : MonoBehaviour {
	protected GameObject player;
	protected Transform carProxy;
	protected VehicleTrackData trackData;

	public enum State {
		Inactive = -1,
		Start,
		PlayerEnters,
		PlayerPlays,
		PlayerExits,
	}
	public State state = State.Inactive;
	protected bool cutsceneActive;
	
	protected Vector3 prevProxyPos = Vector3.zero;
	/// <summary>
	/// Proxy velocity per fixed step, held from the last frame of the entry or exit clip and used
	/// for the player's launch speed.
	/// </summary>
	protected Vector3 proxyVel = Vector3.zero;
	
	/// <summary>
	/// The truck spawns 50 units behind this point, so Start waits until the truck has passed it.
	/// </summary>
	protected float playerTrackPosAtActivation;
	
	protected BigBrotherController controller;

	protected void HidePlayer()
	{
		Debug.Log("***** HidePlayer");
		MeshRenderer[] renderers = player.transform.parent.gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer renderer in renderers) {
			renderer.enabled = false;
		}
	}

	protected void ShowPlayer()
	{
		Debug.Log("***** ShowPlayer");
		MeshRenderer[] renderers = player.transform.parent.gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer renderer in renderers) {
			renderer.enabled = true;
		}
	}
	
	protected void StartPlayerEntersAnimation()
	{
		carProxy.gameObject.active = true;
		Physics.IgnoreCollision(rigidbody.collider, player.rigidbody.collider, true);
		animation.Play("PlayerEnters", PlayMode.StopAll);
		// Sample applies the clip's first frame at once, so prevProxyPos and the player take the
		// entry start pose and not the proxy's old one.
		animation.Sample();
		prevProxyPos = carProxy.transform.position;
		
		ShowPlayer();
		
		// Kinematic and gravity-free, so the pose copies made in FixedUpdate are not fought by
		// physics.
		player.rigidbody.isKinematic = true;
		player.rigidbody.useGravity = false;
		
		player.rigidbody.position = carProxy.transform.position;
		player.rigidbody.rotation = carProxy.transform.rotation;

		state = State.PlayerEnters;
	}

	protected void StartPlayerExitsAnimation()
	{
		ShowPlayer();
		animation.Play("PlayerExits", PlayMode.StopAll);
		state = State.PlayerExits;
	}

	protected void EndPlayerExitsAnimation()
	{
		player.rigidbody.isKinematic = false;
		player.rigidbody.useGravity = true;

		VehiclePhysics playerPhysics = player.GetComponent<VehiclePhysics>();

		player.GetComponent<KeyboardInputs>().enabled = true;
		player.GetComponent<VehicleRespawner>().enabled = true;
		player.GetComponent<VehicleRespawner>().OnEnabled();
		
		Physics.IgnoreCollision(rigidbody.collider, player.rigidbody.collider, false);
		
		playerPhysics.enablePhysics = true;
		playerPhysics.resetWheels();
		// Launch speed is 80% of the proxy's speed along the car's forward, converted with ToKmh:
		// 30 forward per second becomes 24 * ToKmh.
		playerPhysics.DynamicStart = Vector3.Dot(proxyVel, player.transform.forward) * 0.8f * VehicleUtils.ToKmh;
	}

	void Awake() {
		player = gameObject.GetComponent<BigBrotherController>().playerRef;

		trackData = gameObject.GetComponent<VehicleTrackData>();
		carProxy = transform.Find("car_cube_ref");
		carProxy.gameObject.active = false;
		
		controller = gameObject.GetComponent<BigBrotherController>();
	}
	
	void FixedUpdate() {
		// Copies the pose while any clip plays, including LeftRight, during which proxyVel keeps
		// its last value.
		if (cutsceneActive && animation.isPlaying) {
			if (!animation.IsPlaying("LeftRight")) {
				proxyVel = (carProxy.position - prevProxyPos) / Time.fixedDeltaTime;
				prevProxyPos = carProxy.position;
		    }

			player.rigidbody.position = carProxy.position;
			player.rigidbody.rotation = carProxy.rotation;
		}
	}

	void Update() {
		if (!cutsceneActive) {
			return;
		}

		switch (state) {
			case State.Inactive:
				Asserts.Assert(false);
				break;
			
			case State.Start:
				if (trackData.TrackPosition > playerTrackPosAtActivation) {
					StartPlayerEntersAnimation();
				}
				break;
				
			case State.PlayerEnters:
				if (animation["PlayerEnters"].normalizedTime >= 1.0f) {
					HidePlayer();
					
					// Lateral control passes to the horizontal axis; LeftRight starts centred, and
					// the controller's FixedUpdate scrubs it by lateral velocity.
					gameObject.SendMessage("DisableTrasversalTarget");
					animation.Play("LeftRight", PlayMode.StopAll);
					animation["LeftRight"].normalizedTime = 0.5f;
					state = State.PlayerPlays;
				}
				break;
				
			case State.PlayerPlays:
				break;

			case State.PlayerExits:
				if (animation["PlayerExits"].normalizedTime >= 1.0f) {
					state = State.Inactive;
					cutsceneActive = false;
					gameObject.SendMessage("OnCutsceneEnd");
				}
				break;
		}
	}
	
	void Activate() {
		cutsceneActive = true;
		state = State.Start;

		carProxy.gameObject.active = false;
		
		playerTrackPosAtActivation = player.GetComponent<VehicleTrackData>().TrackPosition;
		
		// Puts the truck at a set lateral spot for entry; Deactivate later moves it to 0.75 for
		// the exit.
		gameObject.SendMessage("EnableTrasversalTarget", 0.35f);

		player.GetComponent<VehicleRespawner>().enabled = false;
		player.GetComponent<KeyboardInputs>().enabled = false;
		player.GetComponent<VehiclePhysics>().enablePhysics = false;

		WheelGraphics[] graphicsArray = player.transform.parent.gameObject.GetComponentsInChildren<WheelGraphics>();
		foreach (WheelGraphics graphics in graphicsArray) {
			graphics.ResetParticles();
			graphics.enabled = false;
		}

		VehicleSounds sounds = player.gameObject.GetComponent<VehicleSounds>();
		sounds.ResetSounds();
		sounds.enabled = false;
		
		HidePlayer();

		// Bonus checks this flag; together with BigTruckActivated it lets pickups still count
		// during the run.
		LevelRoot.Instance.BroadcastMessage("IsPlayerAiEnabled", true);
	}
	
	void Deactivate() {
		// Requires the entry clip to have finished.
		Asserts.Assert(State.PlayerPlays == state);
		
		StartPlayerExitsAnimation();
		gameObject.SendMessage("EnableTrasversalTarget", 0.75f);
	}

	void OnCutsceneEnd() {
		EndPlayerExitsAnimation();
		animation.Play("LeftRight", PlayMode.StopAll);
		animation["LeftRight"].normalizedTime = 0.5f;
		LevelRoot.Instance.BroadcastMessage("IsPlayerAiEnabled", false);
		
		gameObject.SetActiveRecursively(false);
		
		WheelGraphics[] graphicsArray = player.transform.parent.gameObject.GetComponentsInChildren<WheelGraphics>();
		foreach (WheelGraphics graphics in graphicsArray) {
			graphics.enabled = true;
		}

		VehicleSounds sounds = player.gameObject.GetComponent<VehicleSounds>();
		sounds.enabled = true;
		
		controller.ResetRamps();
	}
}
