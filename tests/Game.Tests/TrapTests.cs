/*
 * Tests traps, bonuses, ramps and the big truck by staging scenes directly and checking what the
 * game does. PutBehind places a car relative to a Transform with a heading and speed. Along turns
 * a world position into a track position through TokensManager. Lateral turns it into a lane value
 * (metres right of centre divided by 8). Until polls a condition in 0.1 s waits. Most tests start
 * mission 1 or 2, turn police off, wait 3.2 s for the autopilot to hand over, then assert on trap
 * state, camera name, music line, time multiplier and component state. RampProbe is added to
 * objects to count the HitRamp messages they get.
 */
using System.Linq;
using System.Reflection;
using DALTETEC.Math;
using DALTETEC.Racing;
using UnityEngine;
using Xunit;

/// <summary>Counts the HitRamp messages its object receives.</summary>
public class RampProbe : MonoBehaviour
{
	/// <summary>
	/// Starts at 0 when the component is added at run time.
	/// </summary>
	public int hits;
	/// <summary>
	/// HitRamp is private and nothing here calls it. It is reached by name through Unity's message
	/// system.
	/// </summary>
	void HitRamp() { hits++; }
}

/// <summary>Traps, bonuses, ramps and the big truck in the missions.</summary>
public class TrapTests : Play
{
	/// <summary>
	/// The truck object from Gameplay. It stays inactive until V is accepted with a full meter.
	/// </summary>
	static GameObject Truck { get { return G.bigBrotherRef; } }
	static float TrackPos(GameObject go) { return go.GetComponent<VehicleTrackData>().TrackPosition; }

	/// <summary>
	/// First trap of the type in the level. First throws if there is none.
	/// </summary>
	static TrapBehaviour Trap(TrapBehaviour.TrapType type)
	{
		return ((TrapBehaviour[])Object.FindObjectsOfType(typeof(TrapBehaviour))).First(t => t.trapType == type);
	}

	static TrafficCar[] Cars() { return (TrafficCar[])Object.FindObjectsOfType(typeof(TrafficCar)); }

	/// <summary>Puts a car on its wheels some metres behind a point, heading the way the point faces, at a speed.</summary>
	static void PutBehind(GameObject car, Transform at, float metres, float lateral, float kmh)
	{
		// r is f turned a quarter turn to the right about the vertical: f (0,0,1) gives r (1,0,0).
		// So a positive lateral puts the car to the right of where the point faces, and a negative
		// metres value puts it ahead.
		Vector3 f = at.forward, r = new Vector3(f.z, 0, -f.x);
		Vector3 p = at.position - f * metres + r * lateral;
		// Height is forced to 0, and speed is converted from km/h to m/s: 110 km/h becomes about
		// 30.6 m/s.
		car.rigidbody.position = new Vector3(p.x, 0, p.z);
		car.rigidbody.rotation = Quaternion.LookRotation(f);
		car.rigidbody.velocity = f * (kmh / 3.6f);
	}

	/// <summary>Drives the player's car into a trap's trigger from a few metres before it, in its own lane.</summary>
	static void DriveInto(TrapBehaviour trap, float metres)
	{
		// The sibling trap_trigger sets the place and heading. Lateral 4 puts the player on the
		// right at 110 km/h.
		PutBehind(Player, trap.transform.parent.Find("trap_trigger"), metres, 4, 110);
	}

	static float TurboTotal()
	{
		Turbo t = Player.GetComponent<Turbo>();
		// Turbo as one percentage: level 2 with 0.3 of a bar gives 130. turboLevel is treated as
		// starting at 1.
		return (t.turboLevel - 1) * 100 + t.TurboPerc() * 100;
	}

	static Bonus BonusOf(Bonus.BonusType type, float lane, float after)
	{
		// Bonuses of the type lying more than 'after' metres beyond the player, nearest first;
		// returns the first whose lane is within 0.1 of the asked lane. First throws if none
		// matches.
		return ((Bonus[])Object.FindObjectsOfType(typeof(Bonus))).Where(b => b.bonusType == type && TrackPos(Player) + after < Along(b.transform))
			.OrderBy(b => Along(b.transform)).First(b => System.Math.Abs(Lateral(b.transform) - lane) < 0.1f);
	}

	static float Along(Transform t)
	{
		TokensManager.TokenHit hit;
		// The track token under the position plus the offset along it give the position along its
		// branch.
		TokensManager.Instance.GetToken(t.position, null, out hit);
		return hit.token.TrackBranch.GetTrackPosition(hit.token, hit.longitudinal);
	}

	static float Lateral(Transform t)
	{
		DALTETECVector3 c, d;
		// Road centre and direction at the object's track position, lateral 0.
		RacingManager.Instance.track.EvaluateAt(null, Along(t), 0, 7, out c, out d);
		Vector3 dir = d;
		// Signed distance right of centre divided by 8: 6 m right gives 0.75. The tests use lanes
		// ±0.25 and ±0.75.
		return Vector3.Dot(t.position - (Vector3)c, new Vector3(dir.z, 0, -dir.x)) / 8f;
	}

	/// <summary>Waits up to some seconds for a condition, in steps of a tenth.</summary>
	void Until(System.Func<bool> condition, float seconds)
	{
		// Stops as soon as the condition holds or the time runs out. It never fails by itself, so
		// callers assert afterwards.
		for (float t = 0; t < seconds && !condition(); t += 0.1f) Do("wait 0.1");
	}

	// ------------------------------------------------------------------ jobs

	[Fact]
	public void AGateSetsOffWithTurboSoundAndTheSlowShotThenWrecksTheCarsInItsZoneAndThoseEnteringAfter()
	{
		StartMission(1);
		NoPolice();
		Do("wait 3.2");
		TrapBehaviour gate = Trap(TrapBehaviour.TrapType.Gate);
		// A traffic car is parked in the gate's zone, 6 m to the left, at rest, before the gate
		// fires.
		TrafficCar inside = Cars()[0];
		PutBehind(inside.gameObject, gate.transform, 0, -6, 0);
		float turbo = TurboTotal();
		DriveInto(gate, 8);
		Do("wait 0.4");
		Assert.True(gate.Activated);
		// The gate adds 25 turbo percentage points. Precision 1 allows float rounding across a bar
		// boundary.
		Assert.Equal(turbo + 25, TurboTotal(), 1);
		Assert.Contains("TrapCam", Line("camera: "));
		Assert.True(Line("music ").Contains("trap_gate") && Line("music ").Contains("explosion") && Line("music ").Contains("rallenty"), Line("music "));
		// The slow shot halves the master time multiplier, so the following waits span less game
		// time.
		Assert.Equal(0.5f, TimeManager.Instance.MasterSource.TimeMultiplier);
		// Cars in the zone are not wrecked at once; they reach 0 energy within the next 1.8 s.
		Assert.True(inside.GetComponent<Health>().Energy > 0);
		Do("wait 1.8");
		Assert.Equal(0f, inside.GetComponent<Health>().Energy);
		Assert.True(gate.transform.parent.Find("trap_particles").particleSystem.isPlaying);
		Do("wait 1.5");
		Assert.Contains("Idle", Line("camera: "));
		Assert.False(Player.GetComponent<VehicleAIBase>().autopilot);
		Assert.Equal(1f, TimeManager.Instance.MasterSource.TimeMultiplier);
		// The player drives through unharmed.
		Assert.True(Energy > 99);
		TrafficCar later = null;
		// Waits up to 6 s for a traffic car other than the first. The lambda assigns later as it
		// checks.
		Until(() => (later = Cars().FirstOrDefault(c => c != inside)) != null, 6);
		PutBehind(later.gameObject, gate.transform, 5, -6, 40);
		Do("wait 0.04");
		// A car entering the zone after the gate went off is wrecked within 0.04 s.
		Assert.Equal(0f, later.GetComponent<Health>().Energy);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void APoliceBlockThrowsItsCarsUpAtOnceAndThePlayerPassesUnderThem()
	{
		StartMission(1);
		NoPolice();
		Do("wait 3.2");
		TrapBehaviour block = Trap(TrapBehaviour.TrapType.PoliceBlock);
		// The block's cars are the children of its "trap" object.
		Transform[] cars = block.transform.Find("trap").Cast<Transform>().ToArray();
		DriveInto(block, 5);
		Do("wait 0.3");
		Assert.True(block.Activated);
		// Every block car must be flying up and show full damage through the shader's _Damage
		// value at the same moment.
		Assert.All(cars, c => Assert.True(c.rigidbody.velocity.y > 5 && c.renderer.material.GetFloat("_Damage") == 1f));
		float energy = Energy;
		Do("wait 4");
		// Four seconds later the player is more than 20 m past the block with energy unchanged, so
		// the cars passed overhead.
		Assert.True(TrackPos(Player) > Along(block.transform) + 20);
		Assert.Equal(energy, Energy);
	}

	[Fact]
	public void TheFinalTrapShowsOnlyTheMissionsCityAndATenSecondShotAtFullSpeed()
	{
		StartMission(2);
		NoPolice();
		Do("wait 3.2");
		TrapBehaviour final = Trap(TrapBehaviour.TrapType.Final);
		// In mission 2 only this one city sign is left active.
		Assert.Equal(new[] { "Wichita_sign" }, final.transform.Find("trap/signs_city").Cast<Transform>().Where(s => s.gameObject.active).Select(s => s.name));
		DriveInto(final, 5);
		Do("wait 0.3");
		Assert.True(final.Activated);
		Assert.Contains("TrapCam", Line("camera: "));
		// Unlike the gate's shot, the final trap keeps time at full speed.
		Assert.Equal(1f, TimeManager.Instance.MasterSource.TimeMultiplier);
		Do("wait 9.4");
		// Still on the trap camera at 9.7 s, back to idle by 10.2 s: about a ten-second shot.
		Assert.Contains("TrapCam", Line("camera: "));
		Do("wait 0.5");
		Assert.Contains("Idle", Line("camera: "));
	}

	[Fact]
	public void AGateKeepsTheCarsInsideItInTheirLanesUntilTheyLeave()
	{
		StartMission(1);
		NoPolice();
		Do("wait 3.2");
		Transform lanes = Trap(TrapBehaviour.TrapType.Gate).transform.parent.Find("gate_lanes");
		TrafficCar car = Cars()[0];
		// Reads the private lane-change flag by reflection. It must be off while the car is at the
		// gate_lanes point and on again once the car is 20 m ahead of it.
		FieldInfo laneChanges = typeof(TrafficCar).GetField("changeRoadLineEnabled", BindingFlags.Instance | BindingFlags.NonPublic);
		PutBehind(Player, lanes, 10, -4, 0);
		PutBehind(car.gameObject, lanes, 0, 6, 0);
		Do("wait 0.1");
		Assert.False((bool)laneChanges.GetValue(car));
		PutBehind(car.gameObject, lanes, -20, 6, 0);
		Do("wait 0.1");
		Assert.True((bool)laneChanges.GetValue(car));
	}

	[Fact]
	public void BonusesGiveMoneyEnergyAndTruckMeterWithBannersAndSounds()
	{
		StartMission(1);
		NoPolice();
		Do("wait 3.2");
		int score = G.Score;
		// Money bonus in lane 0.25 with no minimum distance, approached at 60 km/h from 10 m.
		Bonus money = BonusOf(Bonus.BonusType.MONEY, 0.25f, 0);
		PutBehind(Player, money.transform, 10, 0, 60);
		Do("wait 0.8");
		Assert.Equal(score + 100, G.Score);
		Assert.False(money.gameObject.active);
		// Two "100" lines are expected for the money pickup, along with its sound.
		Assert.True(Screen().Count(l => l.StartsWith("text \"100\"")) == 2 && Line("music ").Contains("bonus_money"));
		Player.GetComponent<Health>().ApplyDamage(150);
		float energy = Energy;
		Bonus health = BonusOf(Bonus.BonusType.ENERGY, -0.25f, 0);
		PutBehind(Player, health.transform, 10, 0, 60);
		Do("wait 0.8");
		Assert.Equal(energy + 50, Energy, 1);
		Assert.True(Shows("{ingame_health_restored}") && Line("music ").Contains("bonus_energy"));
		// A second energy bonus is expected to leave energy exactly at the 100 cap.
		PutBehind(Player, BonusOf(Bonus.BonusType.ENERGY, -0.25f, 0).transform, 10, 0, 60);
		Do("wait 0.8");
		Assert.Equal(100f, Energy);
		float meter = G.BigBrotherValue;
		PutBehind(Player, BonusOf(Bonus.BonusType.BIGTRUCK, -0.75f, 0).transform, 10, 0, 60);
		Do("wait 0.8");
		// 51 to 52 in 0.8 s: the bonus's share plus the roughly 2 per second the meter gains while
		// driving.
		Assert.InRange(G.BigBrotherValue - meter, 51f, 52f);
		Assert.Contains("bonus_truck", Line("music "));
	}

	[Fact]
	public void VCallsTheTruckThatCarriesTheCarWrecksWhatItHitsAndPutsTheCarBackAtSpeedAfter20Seconds()
	{
		StartMission(1);
		NoPolice();
		// V with an empty meter is ignored.
		Do("wait 3.2", "tap V");
		Assert.False(Truck.active);
		G.BigBrotherValue = 100;
		Do("wait 0.1");
		Assert.True(Shows("text \"{ingame_truck_ready}\"") && Shows("overlay Ingame/key_v"));
		// A ramp more than 900 m ahead, checked before and after the truck run.
		GameObject ramp = GameObject.FindGameObjectsWithTag("Ramps").First(r => Along(r.transform) > TrackPos(Player) + 900);
		Do("tap V");
		Assert.True(Truck.active && Line("truck: ").StartsWith("truck: coming from behind"));
		Assert.Equal(0f, G.BigBrotherValue);
		// While the truck is out this ramp's collider is off; it is on again after the truck
		// leaves.
		Assert.False(ramp.GetComponentInChildren<BoxCollider>().enabled);
		Do("wait 0.6");
		Assert.True(Shows("overlay Ingame/LRArrows"));
		Until(() => Line("truck: ").Contains("carrying the car"), 6);
		Assert.Contains("car hidden", Line("truck: "));
		float lane = Truck.GetComponent<VehicleTrackData>().Trasversal;
		// Steering left while carried must move the truck's lane down by more than 0.3, with the
		// player kept within 5 m of it.
		Do("press Left", "wait 1.5", "release Left");
		Assert.True(Truck.GetComponent<VehicleTrackData>().Trasversal < lane - 0.3f);
		Assert.True(System.Math.Abs(TrackPos(Player) - TrackPos(Truck)) < 5);
		TrafficCar car = Cars()[0];
		// Negative metres put the car 25 m ahead of the truck, at rest, in its path.
		PutBehind(car.gameObject, Truck.transform, -25, 0, 0);
		Until(() => car.GetComponent<Health>().Energy == 0, 3);
		Assert.Equal(0f, car.GetComponent<Health>().Energy);
		Assert.Contains("SpecialCrashCam", Line("camera: "));
		// The truck run lasts up to 25 s. Afterwards the car must be physical again,
		// keyboard-driven and faster than 80.
		Until(() => !Truck.active, 25);
		Assert.False(Player.rigidbody.isKinematic);
		Assert.True(Player.GetComponent<KeyboardInputs>().enabled && Player.GetComponent<VehiclePhysics>().Speed > 80);
		Assert.True(ramp.GetComponentInChildren<BoxCollider>().enabled);
		Do("wait 1");
		// The meter restarts from 0 once the truck leaves, gaining about 2 in one second.
		Assert.InRange(G.BigBrotherValue, 1.5f, 2.5f);
		Assert.Empty(Engine.Errors);
	}

	// ------------------------------------------------------------------ rules

	[Fact]
	public void VNeedsAFullMeterAndTheDriverAtTheWheelAndTheMeterHoldsWhileTheTruckIsOut()
	{
		StartMission(1);
		NoPolice();
		// A full meter during the three-second autopilot is not enough.
		G.BigBrotherValue = 100;
		Do("tap V");
		Assert.False(Truck.active);
		Do("wait 3.2");
		// 99 is not full.
		G.BigBrotherValue = 99;
		Do("tap V");
		Assert.False(Truck.active);
		G.BigBrotherValue = 100;
		Do("tap V", "wait 2");
		Assert.True(Truck.active);
		// Two seconds after a call the meter is still 0, so it does not refill while the truck is
		// out.
		Assert.Equal(0f, G.BigBrotherValue);
	}

	[Fact]
	public void WithinThe350MetresBeforeTheFinishTheTruckIsDisabledAndTheHudShowsIt()
	{
		StartMission(1);
		NoPolice();
		Do("wait 3.2");
		// 400 m before the finish the truck is still available. At 345 m it is off, the HUD sign
		// shows, the meter freezes and V is ignored.
		DriveAt(G.FinishTrackPos - 400);
		Do("wait 0.5");
		Assert.False(G.bigBrotherDisabled);
		Assert.False(Shows("overlay Ingame/h_bigtruck_sign"));
		DriveAt(G.FinishTrackPos - 345);
		Do("wait 0.1");
		Assert.True(G.bigBrotherDisabled && Shows("overlay Ingame/h_bigtruck_sign"));
		float meter = G.BigBrotherValue;
		Do("wait 1");
		Assert.Equal(meter, G.BigBrotherValue);
		G.BigBrotherValue = 100;
		Do("tap V", "wait 1");
		Assert.False(Truck.active);
	}

	/// <summary>
	/// Moves and turns the car onto the track at lane 0.5 but keeps its velocity, unlike Teleport.
	/// </summary>
	void DriveAt(float trackPos)
	{
		DALTETECVector3 pos, dir;
		RacingManager.Instance.track.EvaluateAt(null, trackPos, 0.5f, 7, out pos, out dir);
		Player.rigidbody.position = pos;
		Player.rigidbody.rotation = Quaternion.LookRotation(dir);
	}

	[Fact]
	public void UnderAutopilotNoBonusIsTakenButWhileTheTruckIsOutTheyAreAndTruckBonusesMoveOutOfReach()
	{
		StartMission(1);
		NoPolice();
		// The money bonus is reached during the autopilot (no 3.2 s wait), so it must stay active
		// with score unchanged.
		int score = G.Score;
		Bonus money = BonusOf(Bonus.BonusType.MONEY, 0.75f, 0);
		PutBehind(Player, money.transform, 15, 0, 60);
		Do("wait 1");
		Assert.True(Player.GetComponent<VehicleAIBase>().autopilot);
		Assert.True(money.gameObject.active);
		Assert.Equal(score, G.Score);
		Do("wait 2.5");
		Bonus truckBonus = BonusOf(Bonus.BonusType.BIGTRUCK, -0.75f, 0);
		// The truck bonus's first child is what drops about 50 while the truck is out and returns
		// to its height afterwards.
		Transform pickup = truckBonus.transform.Cast<Transform>().First();
		float height = pickup.position.y;
		// A money bonus more than 250 m ahead, expected to be taken while the truck carries the
		// car.
		Bonus ahead = BonusOf(Bonus.BonusType.MONEY, 0.25f, 250);
		G.BigBrotherValue = 100;
		Do("tap V", "wait 0.5");
		Assert.InRange(height - pickup.position.y, 49f, 51f);
		Until(() => !ahead.gameObject.active, 18);
		Assert.False(ahead.gameObject.active);
		Assert.True(G.Score >= score + 100);
		Until(() => !Truck.active, 25);
		Do("wait 0.1");
		Assert.InRange(height - pickup.position.y, -1f, 1f);
	}

	[Fact]
	public void EachTrapTypeShowsTheSlowShotTheFirstTimeThenOneTimeInThreeTheFinalAlwaysAndTheFlagsAreSaved()
	{
		StartMission(1);
		NoPolice();
		Do("wait 3.2");
		DriveInto(Trap(TrapBehaviour.TrapType.Sign), 8);
		Do("wait 0.3");
		Assert.Contains("TrapCam", Line("camera: "));
		// Quitting writes the prefs file. Sign's flag is true after its first showing, and Gate's
		// is still false.
		Do("quit");
		string[] saved = System.IO.File.ReadAllLines(prefs);
		Assert.Contains("_trapSign\tstring\ttrue", saved);
		Assert.Contains("_trapGate\tstring\tfalse", saved);
		Boot();
		Do("wait 1");
		GameInterface gi = GameInterface.Instance;
		// After the reboot the Sign shot is drawn about one time in three: 300 to 400 out of 1000
		// calls.
		int shown = Enumerable.Range(0, 1000).Count(i => gi.ShowCinematicCam(TrapBehaviour.TrapType.Sign));
		Assert.InRange(shown, 300, 400);
		// Gate is still unseen in the saved flags, so its first call shows the shot. Final shows
		// on every one of 100 calls.
		Assert.True(gi.ShowCinematicCam(TrapBehaviour.TrapType.Gate));
		Assert.True(Enumerable.Range(0, 100).All(i => gi.ShowCinematicCam(TrapBehaviour.TrapType.Final)));
	}

	[Fact]
	public void ARampSendsHitRampOnlyToWhatHitsItWhoseNameStartsWithTruck()
	{
		StartMission(1);
		NoPolice();
		Do("wait 3.2");
		G.BigBrotherValue = 100;
		Do("tap V");
		Until(() => Line("truck: ").Contains("carrying the car"), 6);
		RampProbe truckProbe = Truck.AddComponent<RampProbe>();
		TrafficCar car = Cars()[0];
		RampProbe carProbe = car.gameObject.AddComponent<RampProbe>();
		GameObject[] ramps = GameObject.FindGameObjectsWithTag("Ramps");
		// One ramp is placed 30 m ahead of the truck and another under the traffic car. Only the
		// truck's probe must count a hit.
		PutAhead(ramps[0], Truck.transform, 30);
		PutAhead(ramps[1], car.transform, 0);
		Do("wait 2.5");
		Assert.Equal(1, truckProbe.hits);
		Assert.Equal(0, carProbe.hits);
	}

	static void PutAhead(GameObject ramp, Transform of, float metres)
	{
		// Sets only the position, at ground height, leaving the ramp's rotation as it was.
		Vector3 p = of.position + of.forward * metres;
		ramp.transform.position = new Vector3(p.x, 0, p.z);
	}
}
