/*
 * Stages race moments by hand and checks the opponents' rules. Each test starts a mission and
 * waits out the roughly 3.2 s start, then moves the player with Teleport and parks cars on the
 * road with Place. Other cops or traffic are switched off so one effect is seen alone, and the
 * test reads described world lines, energy, turbo and score. Blast imitates a missile by
 * broadcasting its explosion data to the level, so damage tests need no helicopter. Wait polls
 * until a lookup gives non-null, so conditions are written as an empty string or null.
 */
using System.Linq;
using DALTETEC.Math;
using DALTETEC.Racing;
using UnityEngine;
using Xunit;

/// <summary>The opponents: shooters, destroyed cops, police lights, traffic crashes, tank trucks, the helicopter.</summary>
public class OpponentTests : Play
{
	/// <summary>
	/// Whole turbo levels count 100 each, plus the current fill scaled by 100. A gain of 25
	/// therefore compares as one number even when it rolls into the next level.
	/// </summary>
	static float Turbo { get { Turbo t = Player.GetComponent<Turbo>(); return t.turboLevel * 100 + t.TurboPerc() * 100; } }
	static Track Road { get { return RacingManager.Instance.track; } }
	/// <summary>
	/// This is the first described line that starts with "camera: ", holding the camera mode and
	/// field of view.
	/// </summary>
	static string CameraLine { get { return Missions.Describe().First(l => l.StartsWith("camera: ")); } }

	/// <summary>Puts a car on the road some metres ahead of the player (negative: behind), moving along it at speed.</summary>
	static void Place(GameObject car, float metres, float lateral, float speed)
	{
		// The spot is the player's track position plus the offset, so a negative distance lands
		// behind. The road direction there sets both the heading and the velocity.
		DALTETECVector3 pos, dir;
		Road.EvaluateAt(null, Player.GetComponent<VehicleTrackData>().TrackPosition + metres, lateral, 7, out pos, out dir);
		car.rigidbody.position = pos;
		car.rigidbody.rotation = Quaternion.LookRotation(dir);
		car.rigidbody.velocity = (Vector3)dir * speed;
	}

	static PoliceAI[] Cops { get { return (PoliceAI[])Object.FindObjectsOfType(typeof(PoliceAI)); } }
	static int Count(PoliceManager.PoliceType type) { return Cops.Count(p => p.policeType == type); }

	/// <summary>
	/// Polls up to seconds × 10 times, 0.1 s each, and stops at the first non-null. For example, 3
	/// seconds allows at most 30 waits. It returns a last lookup, which is still null on timeout.
	/// </summary>
	static T Wait<T>(System.Func<T> found, float seconds) where T : class
	{
		for (int i = 0; i < seconds * 10 && found() == null; i++) Host.Wait(0.1f);
		return found();
	}

	[Fact]
	public void AShooterAheadOpensItsWindowAndShootsThePlayerButNotTheAutopilot()
	{
		// At 30% of mission 2 the police bring a shooter; it is put ahead of the player, alone.
		StartMission(2);
		Do("wait 3.2");
		Teleport(Road.Length * 0.3f, 0.25f, 45);
		PoliceAI shooter = Wait(() => Cops.FirstOrDefault(p => p.policeType == PoliceManager.PoliceType.SHOOTER), 3);
		// Every other cop is switched off, so only the shooter can fire or block.
		foreach (PoliceAI p in Cops) if (p != shooter) p.gameObject.SetActiveRecursively(false);
		Place(shooter.gameObject, 12, 0.25f, 45);
		// Under autopilot the shooter opens its window and aims, but the player's energy must stay
		// at 100.
		Player.SendMessage("SetAIEnabled", true);
		Do("wait 1.5");
		Assert.Contains("window open 75 deg, aiming", Line("shooters: "));
		Assert.Equal(100f, Energy);
		// With autopilot off, this waits up to two seconds for the first hit. It notes whether a
		// muzzle flash and a gun_shot sound showed on any step.
		Player.SendMessage("SetAIEnabled", false);
		bool flash = false, sound = false;
		for (int i = 0; i < 20 && Energy == 100f; i++)
		{
			Do("wait 0.1");
			flash |= Line("shooters: ").Contains("muzzle flash");
			sound |= Line("music ").Contains("gun_shot");
		}
		Assert.True(flash && sound);
		// A single hit costs 4 energy scaled by the player's energyCoeff.
		Assert.Equal(100f - 4f * Player.GetComponent<Health>().energyCoeff, Energy, 3);
		Assert.Contains(Player.transform.parent.GetComponentsInChildren<ParticleSystem>(), p => p.name.StartsWith("sparkles") && p.isPlaying);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>A missile blast as the missile announces it to the level.</summary>
	static void Blast(Vector3 at, float damage, float radius)
	{
		LevelRoot.Instance.BroadcastMessage("OnMissileExplosion", new Missile.MissileExplosionData { explPos = at, damage = damage, damageRadius = radius });
	}

	[Fact]
	public void ADestroyedCopExplodesScoresByTypeGivesTurboAndDropsOut()
	{
		StartMission(2);
		Do("wait 3.2");
		Teleport(Road.Length * 0.3f, 0.25f, 45);
		PoliceAI shooter = Wait(() => Cops.FirstOrDefault(p => p.policeType == PoliceManager.PoliceType.SHOOTER), 3);
		PoliceAI cop = Wait(() => Cops.FirstOrDefault(p => p.policeType == PoliceManager.PoliceType.BASE1), 3);
		// The player goes 20 m ahead of the shooter in another lane, so the blasts below reach
		// only their target.
		Teleport(shooter.GetComponent<VehicleTrackData>().TrackPosition + 20, 0.75f, 45);
		float turbo = Turbo;
		int score = G.Score;
		Blast(shooter.transform.position, 1000, 1);
		Do("wait 0.1");
		// The shooter scores 300 and the plain BASE1 cop 200, which makes the total +500 after
		// both.
		Assert.Equal(score + 300, G.Score);
		Assert.True(Shows("text \"{ingame_cop_destroyed}\"") && Shows("text \"300\""));
		// A destroyed cop adds 25 to the summed turbo.
		Assert.Equal(turbo + 25, Turbo, 3);
		Assert.Matches("police_shooter-[0-9]+m lane [-+0-9.]+ wrecked", Line("police: "));
		Assert.Matches("police_shooter-[0-9]+m off", Line("police lights: "));
		Assert.Equal(new[] { "dead_sparkles(Clone)", "dead_sparkles(Clone)", "explosion(Clone)" },
			shooter.GetComponentsInChildren<Explosion>().Select(e => e.name).OrderBy(n => n));
		Blast(cop.transform.position, 1000, 1);
		Do("wait 0.1");
		Assert.Equal(score + 500, G.Score);
		// The wrecked shooter must drop out of play within five seconds.
		Assert.NotNull(Wait(() => Count(PoliceManager.PoliceType.SHOOTER) == 0 ? "" : null, 5));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PoliceCarsFlashRedAndBlueAndNearCaptureTheScreenPulsesWithThem()
	{
		StartMission(1);
		Do("wait 3.2");
		Wait(() => Cops.FirstOrDefault(), 2);
		// This picks out the red or blue colour of the first police_base1 entry in the lights
		// line.
		System.Func<string> colour = () => System.Text.RegularExpressions.Regex.Match(Line("police lights: "), "police_base1[-+0-9]+m (red|blue)").Groups[1].Value;
		string first = colour();
		// Each 0.42 s step flips the colour, and a second step brings the first one back.
		Do("wait 0.42");
		Assert.Equal(first == "red" ? "blue" : "red", colour());
		Do("wait 0.42");
		Assert.Equal(first, colour());
		Assert.False(Shows("h_lightred") || Shows("h_lightblue"));
		NoPolice();
		// This raises the captured value to exactly 90, which makes the screen pulse red, then
		// blue. With the police gone, the value sinks below 85 within 1.5 s and the pulse stops.
		G.IncrementCaptured(90 - G.CapturedValue, Now);
		Do("wait 0.1");
		Assert.True(Shows("overlay Ingame/h_lightred"));
		Do("wait 0.3");
		Assert.True(Shows("overlay Ingame/h_lightblue") && !Shows("overlay Ingame/h_lightred"));
		Do("wait 1.5");
		Assert.True(G.CapturedValue < 85);
		Assert.False(Shows("h_lightred") || Shows("h_lightblue"));
	}

	[Fact]
	public void ACopJustAheadTurnedAcrossTheRoadRushesStraightOnForAQuarterSecond()
	{
		StartMission(1);
		Do("wait 3.2");
		PoliceAI cop = Wait(() => Cops.FirstOrDefault(), 2);
		foreach (PoliceAI p in Cops) if (p != cop) p.gameObject.SetActiveRecursively(false);
		VehicleAIBase ai = cop.GetComponent<VehicleAIBase>();
		// The cop stands still 12 m ahead, turned to face across the road.
		Place(cop.gameObject, 12, 0.5f, 0);
		cop.transform.rotation = Quaternion.LookRotation(Player.transform.right);
		Do("wait 0.04");
		// 200 km/h is 55.56 m/s. The target point lies 5 m past the cop's own nose, so it rushes
		// straight on.
		Assert.Equal(200f / 3.6f, ai.targetSpeed, 3);
		Assert.Equal(cop.transform.position + cop.transform.forward * 5, ai.targetPosition);
		// Turned half back toward the road, it keeps rushing at 0.14 s but has stopped by 0.34 s,
		// after the quarter second.
		cop.transform.rotation = Quaternion.LookRotation(Player.transform.forward + Player.transform.right);
		Do("wait 0.1");
		Assert.Equal(200f / 3.6f, ai.targetSpeed, 3);
		Do("wait 0.2");
		Assert.NotEqual(200f / 3.6f, ai.targetSpeed);
	}

	static TrafficCar Traffic(string name)
	{
		// Finds the first traffic car whose name starts with the prefix, and throws if there is
		// none.
		return ((TrafficCar[])Object.FindObjectsOfType(typeof(TrafficCar))).First(t => t.name.StartsWith(name));
	}

	[Fact]
	public void TrafficCarsAreDamagedByCrashesAndADestroyedOneExplodesShakesTheCameraAndDropsItsCone()
	{
		StartMission(1);
		// The manager is off, so the cars found here stay where the test puts them.
		TrafficManager.Instance.enabled = false;
		TrafficCar car = Traffic("sedan"), cone = Traffic("cone_car");
		Do("wait 3.2");
		NoPolice();
		Player.rigidbody.velocity = Vector3.zero;
		// With the player stopped, the sedan comes from 8 m behind at 30 and rams it. Its energy
		// must drop but not reach zero.
		Place(car.gameObject, -8, 0.5f, 30);
		Do("wait 1");
		Assert.InRange(car.GetComponent<Health>().Energy, 1, 99);
		// The camera's offset from the player is kept, so a shake shows as a changed offset after
		// the blast.
		Vector3 from = UnityEngine.Camera.mainCamera.transform.position - Player.transform.position;
		Blast(car.transform.position, 1000, 5);
		Do("wait 0.04");
		Assert.NotNull(car.transform.Find("explosion(Clone)"));
		Assert.NotEqual(from, UnityEngine.Camera.mainCamera.transform.position - Player.transform.position);

		// The cone car is parked ahead and must carry its cone until destroyed.
		Place(cone.gameObject, 20, 0.25f, 0);
		Do("wait 0.04");
		Assert.Matches("cone_car\\+[0-9]+m carries its cone", Line("cones: "));
		cone.GetComponent<Health>().ApplyDamage(1000);
		Do("wait 0.04");
		Assert.Matches("cone_car\\+[0-9]+m lost its cone", Line("cones: "));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TouchingATankTruckBlowsItUpGivesTurboHurtsTheCopsNearAndShowsTheTrapShot()
	{
		StartMission(1);
		TrafficManager.Instance.enabled = false;
		TrafficCar tank = Traffic("tanker");
		PoliceAI cop = Cops.First();
		Do("wait 3.2");
		// The tanker goes 25 m ahead at 20 and the cop 5 m ahead in the other lane at 40. The
		// player at 40 holds Up for up to 100 frames until the tanker blows.
		Place(tank.gameObject, 25, 0.5f, 20);
		Place(cop.gameObject, 5, -0.5f, 40);
		Player.rigidbody.velocity = Player.transform.forward * 40;
		float turbo = Turbo;
		for (int i = 0; i < 100 && tank.GetComponent<Health>().Energy > 0; i++) Do("press Up");
		Assert.Equal(0f, tank.GetComponent<Health>().Energy);
		// +25 for the truck, +25 for the cop caught in the blast.
		Assert.Equal(turbo + 50, Turbo, 3);
		Assert.Equal(0f, cop.GetComponent<Health>().Energy);
		Do("wait 0.1");
		// The trap shot takes the camera to field of view 32, with the player on autopilot. About
		// 2.7 s later the idle camera and control return.
		Assert.Equal("camera: TrapCam, fov 32", CameraLine);
		Assert.True(Player.GetComponent<VehicleAIBase>().autopilot);
		Do("wait 2.6");
		Assert.Equal("camera: Idle, fov 60", CameraLine);
		Assert.False(Player.GetComponent<VehicleAIBase>().autopilot);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheHelicopterComesFromBehindFiresFromAlternateLaunchersAndLeavesWhenItsTimeIsUp()
	{
		StartMission(3);
		Do("wait 3.2");
		NoPolice();
		// The player's health is switched off, so missile hits cannot end the run.
		Player.GetComponent<Health>().Enabled = false;
		// Too near the start to come from behind: the pass waits for a later frame.
		HelicopterSpawnController.Instance.spawnSetupData[0].trackposPerc = 0;
		// This starts 2 m from the start so the spawn at 0% of the road triggers but finds no room
		// behind.
		Teleport(2, 0.25f, 0);
		Do("wait 0.1");
		Assert.Equal("helicopter: none", Line("helicopter: "));
		// The long straight before the last bends.
		Teleport(3400, 0.25f, 40);
		// At 3400 m the helicopter enters behind the player, 10 m up.
		Do("wait 0.1");
		Assert.Matches("helicopter: -[0-9]+m 10 m up, flying ahead", Line("helicopter: "));
		string[] flashes = new string[2];
		int n = 0;
		// For up to 150 steps of 0.08 s, a flash is recorded only when its line lacks the side
		// last recorded, so one flash lasting several steps counts once. Each recorded launch must
		// also play missile_launch.
		for (int i = 0; i < 150 && n < 2; i++)
		{
			Do("wait 0.08");
			string h = Line("helicopter: ");
			if (h.Contains("launcher flash") && (n == 0 || !h.Contains(flashes[n - 1])))
			{
				flashes[n++] = h.Contains("left") ? "left" : "right";
				Assert.Contains("missile_launch", Line("music "));
			}
		}
		Assert.Equal(2, n);
		Assert.NotEqual(flashes[0], flashes[1]);
		Assert.NotNull(Wait(() => Line("explosions: "), 3));
		// Cutting its time to zero makes it leave within a second and vanish within eight, while
		// the game stays in play.
		Helicopter.Instance.TimeLenght = 0;
		Assert.NotNull(Wait(() => Line("helicopter: ").Contains("leaving") ? "" : null, 1));
		Assert.NotNull(Wait(() => Line("helicopter: ") == "helicopter: none" ? "" : null, 8));
		Assert.Equal(Gameplay.GameplayStatus.PLAY, G.Status);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheBigTruckSendsTheHelicopterAway()
	{
		StartMission(3);
		Do("wait 3.2");
		// At 21% of the road the helicopter is present after two seconds.
		Teleport(Road.Length * 0.21f, 0.5f, 40);
		Do("wait 2");
		// A full gauge and the V key send the helicopter away within 0.1 s.
		G.BigBrotherValue = 100;
		Do("tap V", "wait 0.1");
		Assert.Contains("leaving", Line("helicopter: "));
		Assert.NotNull(Wait(() => Line("helicopter: ") == "helicopter: none" ? "" : null, 10));
	}

	// ------------------------------------------------------------------ the rules these rest on

	[Fact]
	public void PoliceComeByTheStepsOfTheSetupEachOnceThePlayerPassesItsShareOfTheRoad()
	{
		StartMission(2);
		// After about six seconds only the two first BASE1 cops exist.
		Do("wait 3.2", "wait 3");
		System.Func<string> counts = () => Count(PoliceManager.PoliceType.BASE1) + " " + Count(PoliceManager.PoliceType.BASE2) + " " + Count(PoliceManager.PoliceType.SHOOTER);
		Assert.Equal("2 0 0", counts());
		foreach (float share in new[] { 0.3f, 0.55f })
		{
			Teleport(Road.Length * share, 0.25f, 20);
			// At 30% the counts must reach 2 BASE1, 1 BASE2 and 1 shooter; at 55% they must reach
			// 3, 1 and 1. No count may exceed its limit while the cars arrive.
			string limit = share < 0.5f ? "2 1 1" : "3 1 1";
			for (int i = 0; i < 60 && counts() != limit; i++)
			{
				Do("wait 0.1");
				string[] c = counts().Split(' '), l = limit.Split(' ');
				for (int k = 0; k < 3; k++) Assert.True(int.Parse(c[k]) <= int.Parse(l[k]), counts() + " over " + limit);
			}
			Assert.Equal(limit, counts());
		}
	}

	[Fact]
	public void ACopLeavesPlayOnlyOnceItHasLivedFourSecondsAndIsMoreThan40MetresBehind()
	{
		StartMission(1);
		// At 2.8 s both cops from the start are more than 40 m behind. Half a second later both
		// are out of play.
		Do("wait 2.8");
		PoliceAI[] grid = Cops;
		Assert.Equal(2, grid.Length);
		Assert.All(grid, p => Assert.True(p.distFromPlayer > 40));
		Do("wait 0.5");
		Assert.All(grid, p => Assert.False(p.gameObject.active));
		// A fresh cop is one spawned within the last 0.3 s.
		PoliceAI fresh = Wait(() => Cops.FirstOrDefault(p => Now - p.spawnTime < 0.3f), 2);
		float spawned = fresh.spawnTime;
		// Jumping 150 m ahead leaves the fresh cop far behind. It must still be active at 3.8 s of
		// its life.
		Teleport(Player.GetComponent<VehicleTrackData>().TrackPosition + 150, 0.5f, 45);
		// The invariant culture keeps a point as the decimal sign in the command text.
		Do("wait " + (spawned + 3.8f - Now).ToString(System.Globalization.CultureInfo.InvariantCulture));
		Assert.True(fresh.gameObject.active && fresh.distFromPlayer > 40);
		Do("wait 0.3");
		// By 4.1 s it is gone, or the same object has been spawned again with a later time.
		Assert.True(!fresh.gameObject.active || fresh.spawnTime > spawned);
	}

	[Fact]
	public void TrafficKeepsComingPastTheEndOfTheRoadWhereItsBranchLookupWrapsToTheStart()
	{
		StartMission(1);
		Do("wait 3.2");
		NoPolice();
		// The finish is moved past the road's end, so the mission keeps running there.
		G.FinishTrackPos = Road.Length + 1000;
		Teleport(Road.Length - 30, 0.5f, 0);
		// Within seven seconds a traffic car must appear beyond the road's length, no more than 30
		// m past it.
		TrafficCar beyond = Wait(() => ((TrafficCar[])Object.FindObjectsOfType(typeof(TrafficCar))).FirstOrDefault(t => t.TrackPosition > Road.Length), 7);
		Assert.NotNull(beyond);
		Assert.InRange(beyond.TrackPosition - Road.Length, 0, 30);
	}

	[Fact]
	public void TrafficOvertakesACarAheadOnlyWithTimeToAndMovesAsideOnlyForACarAboutToCatchUp()
	{
		StartMission(1);
		Do("wait 3.2");
		NoPolice();
		TrafficManager.Instance.enabled = false;
		// All traffic cars are found, including inactive ones, and switched off, so only the six
		// driven below are on the road.
		TrafficCar[] cars = LevelRoot.Instance.Root.gameObject.GetComponentsInChildren<TrafficCar>(true);
		foreach (TrafficCar t in cars) t.gameObject.SetActiveRecursively(false);
		// Lanes 2 and 3 run with the road; 3 overtakes through 2, 2 moves aside into 3. Each pair is far from the others.
		System.Action<TrafficCar, float, int, float> drive = (car, metres, lane, kmh) =>
		{
			// Min and max are set equal to fix the cruise speed, and Spawn places the car at the
			// given offset and lane.
			car.cruiseSpeedKmhMin = car.cruiseSpeedKmhMax = kmh;
			car.gameObject.SetActiveRecursively(true);
			car.SendMessage("Spawn", new TrafficCar.SpawnData { trackPos = Player.GetComponent<VehicleTrackData>().TrackPosition + metres, roadLane = lane });
		};
		// Each pair is a slow car at 80 ahead of a fast one at 140, closing at about 16.7 m/s. In
		// lane 3 the gap is 30 m and the fast car overtakes. In lane 2 a gap of 24 m leaves the
		// slow car in place, while a gap of 8 m moves it aside.
		drive(cars[0], 130, 3, 80);
		drive(cars[1], 100, 3, 140);
		drive(cars[2], 330, 2, 80);
		drive(cars[3], 306, 2, 140);
		drive(cars[4], 530, 2, 80);
		drive(cars[5], 522, 2, 140);
		Do("wait 0.1");
		Assert.True(cars[1].IsChangingLane);
		Assert.False(cars[2].IsChangingLane);
		Assert.True(cars[4].IsChangingLane);
	}

	[Fact]
	public void AMissileBlastHurtsLessTheFurtherFromItUpToItsRadius()
	{
		StartMission(1);
		TrafficManager.Instance.enabled = false;
		TrafficCar car = Traffic("sedan");
		Do("wait 3.2");
		PoliceAI cop = Wait(() => Cops.FirstOrDefault(), 2);
		// The cop stands 30 m ahead and the sedan 60 m ahead, both stopped, so each blast reaches
		// only the car it is aimed at.
		Place(cop.gameObject, 30, 0.5f, 0);
		Place(car.gameObject, 60, 0.5f, 0);
		Vector3 side = Player.transform.right;
		// Damage falls linearly to zero at the radius. At 5 m of 10 the blast costs 40 × 0.5 = 20,
		// leaving 80; it takes effect without a frame passing.
		Blast(cop.transform.position + side * 5, 40, 10);
		Assert.Equal(80f, cop.GetComponent<Health>().Energy, 2);
		// At 7.5 m the blast costs 40 × 0.25 = 10, leaving 90. At 10.01 m it is outside the radius
		// and costs nothing.
		Blast(car.transform.position + side * 7.5f, 40, 10);
		Assert.Equal(90f, car.GetComponent<Health>().Energy, 2);
		Blast(car.transform.position + side * 10.01f, 40, 10);
		Assert.Equal(90f, car.GetComponent<Health>().Energy, 2);
		// At 2.5 m the blast costs 40 × 0.75 = 30, scaled by the player's energyCoeff.
		Blast(Player.transform.position + side * 2.5f, 40, 10);
		Assert.Equal(100f - 30f * Player.GetComponent<Health>().energyCoeff, Energy, 2);
	}

	[Fact]
	public void TheTrapShotOfATankTruckShowsTheFirstTimeThenAboutOneTimeInThree()
	{
		StartMission(1);
		GameInterface gi = GameInterface.Instance;
		// The first ask always answers yes.
		Assert.True(gi.ShowCinematicCam(TrapBehaviour.TrapType.Truck));
		// Of the next 400 asks, about a third, roughly 133, must answer yes, with 110 to 170
		// allowed for chance.
		int shown = Enumerable.Range(0, 400).Count(i => gi.ShowCinematicCam(TrapBehaviour.TrapType.Truck));
		Assert.InRange(shown, 110, 170);
	}
}
