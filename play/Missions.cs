/*
 * Builds a mission scene from code and reports what the player would see in it. Build makes a
 * level root and builds the track from the mission's layout string. It lines both road edges with
 * wall colliders taken from that same string, then creates the camera, the player's car, the big
 * truck, the gameplay object, and the police and traffic managers, whose prefabs come from Police,
 * Traffic and Effect. The MissionScene it fills last carries those objects to Opponents.Build and
 * Traps.Build, which run after it. Describe reads the live scene back as text lines, ending with
 * the lines from Opponents and Traps.
 */
using System.Collections.Generic;
using System.Linq;
using DALTETEC.Math;
using DALTETEC.Racing;
using UnityEngine;

/// <summary>The objects of the mission scene being built, for the builders of its other parts.</summary>
public class MissionScene
{
	/// <summary>
	/// Mission number from 1 to 5, as passed to Missions.Build; Opponents.Build indexes its
	/// helicopter setups with level - 1.
	/// </summary>
	public int level;
	/// <summary>
	/// The LevelRoot's Root transform; Build and Opponents.Build hang the level's objects under it.
	/// </summary>
	public Transform root;
	public Track track;
	/// <summary>
	/// Build sets these only after every object exists, just before Opponents.Build and Traps.Build
	/// read them; camera is the root-level Main Camera, not a child of root.
	/// </summary>
	public GameObject player, camera, truck, explosion, sparkles;
	public VehiclePhysics physics;
	public Gameplay gameplay;

	/// <summary>Puts an object on the road at a track position and lateral value, facing along the road.</summary>
	public GameObject Place(GameObject go, float trackPos, float trasversal)
	{
		DALTETECVector3 pos, dir;
		// Needs a built track; trackPos uses the same units as the layout lengths, and Build
		// passes ±1.3 as trasversal for walls and 0.5 for the player.
		track.EvaluateAt(null, trackPos, trasversal, 7, out pos, out dir);
		go.transform.position = pos;
		// The road direction becomes the object's forward axis, so a wall collider, whose long
		// side is z, runs along the road.
		go.transform.rotation = Quaternion.LookRotation(dir);
		return go;
	}
}

/// <summary>
/// The five mission scenes (placeholder art: boxes, silent clips): a level root holding the game's
/// scripts, the track, the player's car, the police and traffic pools and the big truck, and the
/// camera with its states.
/// </summary>
public static class Missions
{
	/// <summary>Each mission's road, long enough for its time limit (about 30 m a second).</summary>
	public static readonly string[] Layouts =
	{
		"S900 R30 S700 L45 S800 R20 S600 L30 S900 R45 S700 L20 S1000 R30 S800",
		"S800 L30 S700 R45 S600 L20 S800 R30 S700 L45 S900 R20 S800",
		"S700 R45 S600 L30 S700 R30 S600 L45 S800 R20 S900",
		"S700 L30 S600 R45 S700 L20 S600 R30 S700 L45 S800",
		"S600 R30 S600 L45 S600 R20 S600 L30 S700 R45 S800"
	};
	/// <summary>
	/// Track position at which Build places the player's physics body.
	/// </summary>
	public const float PlayerStart = 200f;
	/// <summary>
	/// Build puts the Finish object at track.Length minus this distance.
	/// </summary>
	public const float FinishBeforeEnd = 400f;

	static Material Mat(string name) { return Scenes.Mat(name); }
	/// <summary>
	/// Scenes.Obj sets the world position after parenting, so objects made here start at the world
	/// origin, not at their parent's position.
	/// </summary>
	static GameObject Obj(string name, Transform parent) { return Scenes.Obj(name, parent, Vector3.zero); }

	/// <summary>
	/// Gives a vehicle object its layer, rigidbody, body collider, and the track-data, AI and
	/// sensor components shared by the player, police and traffic. It then adds the physics type T
	/// and returns it so callers can set its fields.
	/// </summary>
	static T Body<T>(GameObject go, float mass, Vector3 size, int layer) where T : VehicleBody
	{
		go.layer = layer;
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.mass = mass;
		rb.angularDrag = 1f;
		// The body's box sits above the wheels, which keep it off the ground.
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(size.x, size.y - 0.3f, size.z);
		// With the usual 1.2 m height, the box is 0.9 tall and centred at 0.75, so it spans 0.3 to
		// 1.2 above the object's origin.
		box.center = new Vector3(0, 0.3f + box.size.y * 0.5f, 0);
		go.AddComponent<VehicleTrackData>();
		go.AddComponent<VehicleAIBase>();
		go.AddComponent<VehicleAISensor>();
		return go.AddComponent<T>();
	}

	// ------------------------------------------------------------------ prefabs

	static GameObject Effect(string name, float seconds)
	{
		// Effect prefab: an Explosion, a particle system and a silent clip of the given length.
		// Opponents.Describe counts blasts by the "explosion" name prefix, so the name matters.
		GameObject go = new GameObject(name);
		go.AddComponent<Explosion>();
		go.AddComponent<ParticleSystem>();
		go.AddComponent<AudioSource>().clip = Scenes.Clip(name, seconds);
		return Engine.Asset(go);
	}

	/// <summary>
	/// Builds one police prefab of the given type. The child names matter beyond looks.
	/// Opponents.Describe takes the first child whose name contains "chassis" and finds red_fx and
	/// blu_fx under it. It treats a car with "glass" under the chassis as a shooter and then reads
	/// fx_muzzle.
	/// </summary>
	static PoliceAI Police(PoliceManager.PoliceType type, GameObject expl, GameObject sparkles)
	{
		bool shooter = type == PoliceManager.PoliceType.SHOOTER;
		GameObject go = new GameObject("police_" + type.ToString().ToLowerInvariant());
		Body<VehiclePhysicsSimple>(go, 1200, new Vector3(2, 1.2f, 4.5f), LayerMask.NameToLayer("Police"));
		go.AddComponent<Health>();
		go.AddComponent<VehicleRestore>();
		go.AddComponent<MovableLevelObject>();
		PoliceSounds sounds = go.AddComponent<PoliceSounds>();
		sounds.sirenClip = Scenes.Clip("siren", 3);
		sounds.gunClip = Scenes.Clip("gun_shot", 0.3f);
		Material police = Mat("police");
		Scenes.Part("f_wheels", go.transform, new Vector3(0, 0.35f, 1.4f), new Vector3(2, 0.7f, 0.7f), Mat("tyre"));
		Scenes.Part("r_wheels", go.transform, new Vector3(0, 0.35f, -1.4f), new Vector3(2, 0.7f, 0.7f), Mat("tyre"));
		Scenes.Part("shadow", go.transform, new Vector3(0, 0.01f, 0), new Vector3(2.4f, 0.01f, 5), Mat("shadow"));
		// Children of the chassis inherit its scale of 2 × 1.2 × 4.5, so their local offsets and
		// sizes below are fractions of it: the glass's -0.95 x offset lands 1.9 m to the side.
		GameObject chassis = Scenes.Part(shooter ? "police_chassis_3" : "police_chassis", go.transform, new Vector3(0, 0.6f, 0), new Vector3(2, 1.2f, 4.5f), police);
		// Describe reports these two lights' active flags as red, blue or off.
		Obj("red_fx", chassis.transform).AddComponent<Light>().color = Color.red;
		Obj("blu_fx", chassis.transform).AddComponent<Light>().color = Color.blue;
		PoliceAI ai = go.AddComponent<PoliceAI>();
		ai.policeType = type;
		ai.explSource = expl;
		ai.deadSparkleSource = sparkles;
		// Only shooters get ShooterFake, the muzzle and the glass; Describe reads
		// ShooterFake.ShootEnabled from any car that has glass.
		if (shooter)
		{
			go.AddComponent<ShooterFake>();
			Muzzle muzzle = Scenes.Part("fx_muzzle", chassis.transform, new Vector3(-1.1f, 0.3f, 0), Vector3.one, Mat("muzzle_flash")).AddComponent<Muzzle>();
			muzzle.ScaleFactor = 1.5f;
			muzzle.TimeLength = 0.2f;
			Scenes.Part("glass", chassis.transform, new Vector3(-0.95f, 0.35f, 0), new Vector3(0.05f, 0.4f, 1.2f), Mat("glass"));
		}
		Engine.Asset(go);
		return ai;
	}

	/// <summary>
	/// Builds one traffic prefab. When tank is true, the body is 2.5 × 3 × 10 at 8000 kg instead of
	/// 2 × 1.4 × 4.5 at 1500 kg; cone adds a cone beside the car. Each traffic prefab gets maxSpeed
	/// 45 and TrafficManager's branch mask on its track data.
	/// </summary>
	static TrafficCar Traffic(string name, GameObject expl, bool tank, bool cone)
	{
		GameObject go = new GameObject(name);
		Vector3 size = tank ? new Vector3(2.5f, 3, 10) : new Vector3(2, 1.4f, 4.5f);
		Body<VehiclePhysicsSimple>(go, tank ? 8000 : 1500, size, LayerMask.NameToLayer("Traffic")).maxSpeed = 45f;
		go.GetComponent<VehicleTrackData>().branchesMask = TrafficManager.TrafficBranchMask;
		go.AddComponent<Health>();
		go.AddComponent<VehicleRestore>();
		GameObject gfx = Obj("TrafficCar_gfx", go.transform);
		// Wheels sit at ±35% of the body length: ±1.575 for a 4.5 body, ±3.5 for the tanker.
		Scenes.Part(name + "_wheel_f", gfx.transform, new Vector3(0, 0.35f, size.z * 0.35f), new Vector3(2, 0.7f, 0.7f), Mat("tyre"));
		Scenes.Part("wheel_b_1", gfx.transform, new Vector3(0, 0.35f, -size.z * 0.35f), new Vector3(2, 0.7f, 0.7f), Mat("tyre"));
		Scenes.Part("shadow", gfx.transform, new Vector3(0, 0.01f, 0), new Vector3(size.x + 0.4f, 0.01f, size.z + 0.5f), Mat("shadow"));
		// The chassis takes the full size and is raised by half its height, so it rests on y = 0.
		GameObject chassis = Scenes.Part(name + "_chassis", gfx.transform, new Vector3(0, size.y * 0.5f, 0), size, Mat(name));
		if (tank)
		{
			// As a child of the scaled chassis, this tank measures 0.9 × 0.7 × 0.6 of it, which is
			// 2.25 × 2.1 × 6 m.
			Scenes.Part("truck_tank", chassis.transform, new Vector3(0, 0.2f, -0.15f), new Vector3(0.9f, 0.7f, 0.6f), Mat("tank"));
			// The trigger hangs on the unscaled root, so its scale is its size in metres, and the
			// unit BoxCollider takes that scale. Opponents.Describe identifies tankers by this
			// child's name.
			GameObject trigger = Scenes.Part("tank_trigger", go.transform, new Vector3(0, 1.5f, -1.5f), new Vector3(3, 3.2f, 7.5f), Mat("invisible"));
			// Raycasts skip the built-in Ignore Raycast layer by default, so this large trigger
			// does not block them.
			trigger.layer = LayerMask.NameToLayer("Ignore Raycast");
			trigger.AddComponent<BoxCollider>().isTrigger = true;
			trigger.AddComponent<TrafficTruckTrigger>();
		}
		// The cone stands 3 m to the car's left; Describe reports a car whose trap_cone child is
		// inactive as having lost it.
		if (cone) Scenes.Part("trap_cone", go.transform, new Vector3(-3, 0.5f, 1), new Vector3(0.6f, 1, 0.6f), Mat("cone"));
		TrafficCar car = go.AddComponent<TrafficCar>();
		car.explSource = expl;
		Engine.Asset(go);
		return car;
	}

	// ------------------------------------------------------------------ the scene

	public static void Build(int level)
	{
		// Builds the scene for mission level, 1 to 5; any other value fails at Layouts[level - 1].
		GameObject levelGo = new GameObject("level_" + level);
		LevelRoot root = levelGo.AddComponent<LevelRoot>();
		Transform r = root.Root;

		LH3Game game = Obj("game", r).AddComponent<LH3Game>();
		game.arrowsMaterial = Mat("arrows");
		game.coneMaterial = Mat("cone");

		GameObject trackGo = Obj("track", r);
		Track track = trackGo.AddComponent<Track>();
		Obj("branch_main", trackGo.transform).AddComponent<BranchNode>().layout = Layouts[level - 1];
		// Must run before anything below calls Place or reads track.Length.
		track.Build();
		MissionScene scene = new MissionScene { level = level, root = r, track = track };

		GameObject ground = Obj("Ground", r);
		ground.transform.position = new Vector3(0, -0.5f, 0);
		// The box is 1 m thick and centred at -0.5, so its top is at y = 0; it is 40 km square.
		ground.AddComponent<BoxCollider>().size = new Vector3(40000, 1, 40000);
		// Walls along both edges: one per straight, pieces of 6 degrees along the curves.
		float at = 0;
		foreach (string spec in Layouts[level - 1].Split(' '))
		{
			float v = float.Parse(spec.Substring(1), System.Globalization.CultureInfo.InvariantCulture);
			// Anything not starting with S counts as a curve of v degrees, L and R alike. Its
			// length is the arc at radius 300: R30 gives 300 × 30 × 0.01745 ≈ 157.1.
			float length = spec[0] == 'S' ? v : 300f * v * Mathf.Deg2Rad;
			// Curves get one piece per started 6 degrees: R30 makes 5 pieces of 31.4, and R20
			// makes 4, since 20 / 6 = 3.33 rounds up.
			int pieces = spec[0] == 'S' ? 1 : (int)System.Math.Ceiling(v / 6f);
			for (int i = 0; i < pieces; i++)
				for (int side = -1; side <= 1; side += 2)
				{
					// Each piece is centred in its own stretch at lateral ±1.3; with S900 first,
					// the first pair sits at 450.
					GameObject wall = scene.Place(Obj("Wall", r), at + (i + 0.5f) * length / pieces, side * 1.3f);
					// The extra half metre makes neighbouring pieces overlap at their joins, which
					// matters on curves where they meet at an angle.
					wall.AddComponent<BoxCollider>().size = new Vector3(1f, 1.5f, length / pieces + 0.5f);
				}
			// The walls line up with the road only while these summed lengths match the track's
			// own.
			at += length;
		}

		scene.Place(Obj("Finish", r), track.Length - FinishBeforeEnd, 0).AddComponent<VehicleTrackData>();

		// This one explosion prefab and one sparkles prefab are shared by police, traffic,
		// gameplay and the helicopter's missiles.
		GameObject expl = Effect("explosion", 2), sparkles = Effect("dead_sparkles", 1);

		// The camera and its states.
		GameObject cam = Obj("Main Camera", null);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<LH3Camera>();
		// The player's physics gets this state machine as cameraFSM, and Describe reads its
		// current state name from it.
		FiniteStateMachine fsm = cam.AddComponent<FiniteStateMachine>();
		cam.AddComponent<FlyierController>();

		// The player's car: physics body and its visible body side by side under "player".
		GameObject player = Obj("player", r);
		// rb and the visible cube are siblings under player, so gfx does not move with rb through
		// the hierarchy; WheelGraphics is handed rb's rigidbody as its body.
		GameObject rb = Obj("veh_chassis_rb", player.transform);
		VehiclePhysics physics = Body<VehiclePhysics>(rb, 1300, new Vector3(2, 1.2f, 4.5f), LayerMask.NameToLayer("Player"));
		physics.cameraFSM = fsm;
		rb.AddComponent<KeyboardInputs>();
		rb.AddComponent<Health>();
		rb.AddComponent<Turbo>();
		rb.AddComponent<PlayerCollisionHandler>();
		rb.AddComponent<VehicleRestore>();
		rb.AddComponent<VehicleRespawner>();
		rb.AddComponent<VehicleSounds>().engineClip = Scenes.Clip("engine", 2);
		// Placing has to come before the visible cube is made, because the cube copies rb's
		// position at that moment.
		scene.Place(rb, PlayerStart, 0.5f);
		GameObject gfx = Scenes.Cube("veh_chassis", player.transform, rb.transform.position, new Vector3(2, 1.2f, 4.5f), null);
		WheelGraphics wheels = gfx.AddComponent<WheelGraphics>();
		wheels.body = rb.rigidbody;
		wheels.skid = Obj("skid", gfx.transform).AddComponent<ParticleSystem>();
		PlayerTurboFx fx = gfx.AddComponent<PlayerTurboFx>();
		fx.fxColor = new Color(1, 0.5f, 0);
		fx.defaultMaterial = Scenes.Mat("car_default");
		fx.specialMaterial = Scenes.Mat("car_special");
		fx.sparkles = new[] { Obj("sparkles_l", gfx.transform).AddComponent<ParticleSystem>(), Obj("sparkles_r", gfx.transform).AddComponent<ParticleSystem>() };
		fx.debries = Enumerable.Range(0, 4).Select(i => Obj("debris_" + i, gfx.transform).AddComponent<ParticleSystem>()).ToArray();

		// StartCam, FollowVehicleClassic and SpecialCrashCam target rb's transform, while TrapCam
		// gets the physics component.
		StartCam startCam = cam.AddComponent<StartCam>();
		startCam.target = rb.transform;
		cam.AddComponent<FollowVehicleClassic>().target = rb.transform;
		cam.AddComponent<SpecialCrashCam>().target = rb.transform;
		cam.AddComponent<TrapCam>().vehicle = physics;

		// The big truck, out of play until called.
		GameObject truck = Obj("truck", r);
		truck.layer = LayerMask.NameToLayer("BigTruck");
		BigBrotherController bb = truck.AddComponent<BigBrotherController>();
		bb.playerRef = rb;
		bb.burnedMat = Mat("burned");
		bb.horn = Scenes.Clip("truck_horn", 1.5f);
		bb.hit = Scenes.Clip("truck_hit", 0.5f);
		truck.AddComponent<BigBrotherCutscene>();
		truck.AddComponent<VehicleTrackData>();
		Rigidbody truckBody = truck.AddComponent<Rigidbody>();
		// As a kinematic, gravity-free body, the truck is not pushed by physics forces; it moves
		// only when code or its animations move it.
		truckBody.isKinematic = true;
		truckBody.useGravity = false;
		BoxCollider truckBox = truck.AddComponent<BoxCollider>();
		truckBox.size = new Vector3(3, 3.5f, 12);
		// Centring at half its 3.5 m height puts the box's bottom at the truck's origin.
		truckBox.center = new Vector3(0, 1.75f, 0);
		AudioSource engine = truck.AddComponent<AudioSource>();
		engine.clip = Scenes.Clip("truck_engine", 4);
		engine.loop = true;
		Animation anim = truck.AddComponent<Animation>();
		anim.AddClip(Engine.Clip("PlayerEnters", 2f), "PlayerEnters");
		anim.AddClip(Engine.Clip("PlayerExits", 2f), "PlayerExits");
		anim.AddClip(Engine.Clip("LeftRight", 1f), "LeftRight");
		Scenes.Part("car_cube_ref", truck.transform, new Vector3(0, 1.2f, -2), new Vector3(2, 1.2f, 4.5f), Mat("invisible"));
		Scenes.Part("smoke_sx", truck.transform, new Vector3(-1, 3.5f, 3), Vector3.one, null).AddComponent<ParticleSystem>();
		Scenes.Part("smoke_dx", truck.transform, new Vector3(1, 3.5f, 3), Vector3.one, null).AddComponent<ParticleSystem>();
		// A single wheels transform: one box spanning the truck's width.
		bb.wheels = new[] { Scenes.Part("truck_wheels", truck.transform, new Vector3(0, 0.55f, 0), new Vector3(3, 1.1f, 1.1f), Mat("tyre")).transform };

		Gameplay gameplay = Obj("gameplay", r).AddComponent<Gameplay>();
		gameplay.playerRef = rb;
		gameplay.bigBrotherRef = truck;
		gameplay.explSource = expl;

		PoliceManager police = Obj("police", r).AddComponent<PoliceManager>();
		// Police and traffic both read the player's VehicleTrackData, the one Body added to rb.
		police.playerRef = physics;
		police.playerTrackData = rb.GetComponent<VehicleTrackData>();
		// Prefabs in PoliceType order: BASE1, BASE2, SHOOTER.
		police.carPrefabs = new[]
		{
			Police(PoliceManager.PoliceType.BASE1, expl, sparkles), Police(PoliceManager.PoliceType.BASE2, expl, sparkles),
			Police(PoliceManager.PoliceType.SHOOTER, expl, sparkles)
		};
		police.spawnSetupData = SpawnSetup(level);

		TrafficManager traffic = Obj("traffic", r).AddComponent<TrafficManager>();
		traffic.playerTrackData = rb.GetComponent<VehicleTrackData>();
		TrafficCar sedan = Traffic("sedan", expl, false, false), van = Traffic("van", expl, false, false);
		TrafficCar coneCar = Traffic("cone_car", expl, false, true), tanker = Traffic("tanker", expl, true, false);
		// The pool takes these in turn and a car is taken from its front, so the tank truck comes third.
		traffic.carPrefabs = new[] { sedan, van, tanker, coneCar };

		Obj("red_and_blue_lights", r).AddComponent<RedAndBlueLights>();

		scene.player = rb;
		scene.camera = cam;
		scene.truck = truck;
		scene.explosion = expl;
		scene.sparkles = sparkles;
		scene.physics = physics;
		scene.gameplay = gameplay;
		// These run last because both read the scene fields just set, and Opponents.Build also
		// reaches the truck's BigBrotherController.
		Opponents.Build(scene);
		Traps.Build(scene);
	}

	/// <summary>Police by track progress: more cars further on, shooters from mission 2.</summary>
	static PoliceManager.SpawnSetup[] SpawnSetup(int level)
	{
		// Four stages, at 0, 25, 50 and 75% of the track. Mission 1 gets no shooters; from mission
		// 2 the later three stages get one each, and from mission 4 the last stage gets two.
		// Mission 4's last stage therefore has 3 BASE1, 2 BASE2 and 2 shooters.
		int shooters = level >= 2 ? 1 : 0;
		return new[]
		{
			new PoliceManager.SpawnSetup { trackPositionPerc = 0f, base1 = 2, base2 = 0, shooter = 0 },
			new PoliceManager.SpawnSetup { trackPositionPerc = 0.25f, base1 = 2, base2 = 1, shooter = shooters },
			new PoliceManager.SpawnSetup { trackPositionPerc = 0.5f, base1 = 3, base2 = 1, shooter = shooters },
			new PoliceManager.SpawnSetup { trackPositionPerc = 0.75f, base1 = 3, base2 = 2, shooter = shooters + (level >= 4 ? 1 : 0) }
		};
	}

	/// <summary>
	/// Heading in degrees in the XZ plane, 0 along +z and 90 along +x; adding 360 before the modulo
	/// maps Atan2's -180..180 onto 0..360, so (-1,0,0) gives -90 + 360 = 270.
	/// </summary>
	static float Heading(Vector3 d) { return (Mathf.Rad2Deg * (float)System.Math.Atan2(d.x, d.z) + 360f) % 360f; }

	/// <summary>What a person sees of the race besides the HUD.</summary>
	public static IEnumerable<string> Describe()
	{
		// Needs a live Gameplay; Host.Screen calls this only when Gameplay.Instance exists.
		Gameplay g = Gameplay.Instance;
		GameObject p = g.playerRef;
		VehicleTrackData td = p.GetComponent<VehicleTrackData>();
		VehiclePhysics vp = p.GetComponent<VehiclePhysics>();
		Turbo turbo = p.GetComponent<Turbo>();
		// The truck note says "truck out" while the truck object is active, otherwise "disabled"
		// when the gameplay flag is set, otherwise nothing.
		yield return string.Format("race: {0} | {1:F0} km/h | track {2:F0} m, finish {3:F0} m, lane {4:+0.00;-0.00;0.00} | energy {5:F0} | captured {6:F0} | turbo x{7} {8:F0}%{9} | truck {10:F0}{11}",
			g.Status, vp.Speed, td.TrackPosition, g.FinishTrackPos, td.Trasversal, p.GetComponent<Health>().Energy, g.CapturedValue,
			turbo.turboLevel, turbo.TurboPerc() * 100, vp.EngineNitroPower > 0 ? " BOOST" : "", g.BigBrotherValue,
			g.bigBrotherRef.active ? " (truck out)" : g.bigBrotherDisabled ? " (disabled)" : "");
		if (p.GetComponent<VehicleAIBase>().autopilot) yield return "autopilot drives";
		Token next = td.Token;
		// The frame the scene loads, before LH3Game builds the track, there is no road yet.
		if (next == null) yield break;
		// Looks for the next curve in 50 m steps, up to 2000 m ahead. If the car's own token is a
		// curve, the loop does not run and the line says "here"; if no curve is found, it reports
		// "straight".
		float ahead = td.TrackPosition;
		while (next.type != Token.TokenType.Curve && ahead < td.TrackPosition + 2000) { ahead += 50; next = RacingManager.Instance.track.TokenAt(ahead); }
		DALTETECVector3 at, dir;
		RacingManager.Instance.track.EvaluateAt(td.TrackBranch, ahead, 0, 7, out at, out dir);
		// A negative curveDir reads as a left bend; the road heading comes from the token tangent
		// and the car heading from its forward axis, both through Heading.
		yield return string.Format("road: {0}, heading {1:F0} deg (car {2:F0} deg)", next.type == Token.TokenType.Curve ?
			(next.curveDir < 0 ? "bends left" : "bends right") + (td.Token == next ? " here" : " in " + (ahead - td.TrackPosition).ToString("F0") + " m") : "straight",
			Heading(td.TokenTangent), Heading(p.transform.forward));
		FiniteStateMachine fsm = LH3Camera.Instance.GetComponent<FiniteStateMachine>();
		// A negative state means the machine is in no state; otherwise it indexes stateNames.
		yield return string.Format("camera: {0}, fov {1:F0}", fsm.State >= 0 ? fsm.stateNames[fsm.State] : "none", LH3Camera.Instance.camera.fieldOfView);
		foreach (string kind in new[] { "police", "traffic" })
		{
			List<string> near = new List<string>();
			// Each kind rescans every VehicleTrackData. Entries without PoliceAI must have a
			// TrafficCar, which leaves out the player, truck, finish and helicopter.
			foreach (VehicleTrackData v in (VehicleTrackData[])Object.FindObjectsOfType(typeof(VehicleTrackData)))
			{
				bool isPolice = v.GetComponent<PoliceAI>() != null;
				if ((kind == "police") != isPolice || (!isPolice && v.GetComponent<TrafficCar>() == null)) continue;
				Health h = v.GetComponent<Health>();
				// Distance is the car's track position minus the player's, so cars ahead show as
				// positive; "(Clone)" is stripped from instance names.
				near.Add(string.Format("{0}{1:+0;-0;0}m lane {2:+0.00;-0.00;0.00}{3}", v.name.Replace("(Clone)", ""), v.TrackPosition - td.TrackPosition,
					v.Trasversal, h.Energy <= 0 ? " wrecked" : ""));
			}
			yield return kind + ": " + (near.Count == 0 ? "none" : string.Join(", ", near));
		}
		foreach (string line in Opponents.Describe(p)) yield return line;
		foreach (string line in Traps.Describe()) yield return line;
	}
}
