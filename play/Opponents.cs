/*
 * Adds the police helicopter to missions that have helicopter passes, and describes the opponents
 * for Host's screen text. Build returns at once when a mission has no passes. Otherwise it makes
 * the helicopter with two launchers sharing one missile prefab, links it to the player and to the
 * truck's BigBrotherController, and turns the flat setup array into spawn entries for a
 * HelicopterSpawnController. Describe finds police, traffic, missiles and explosions by component
 * type and picks out their parts by the child names Missions and Build gave them. It places each
 * one relative to the player's heading through Ahead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The mission scenes' opponents beyond the police and traffic pools: from mission 3 the police
/// helicopter, its two missile launchers with their muzzle flashes, the missile prefab and the
/// spawn points along the track.
/// </summary>
public static class Opponents
{
	/// <summary>Helicopter passes by mission: fraction of the track the player passes, seconds alongside.</summary>
	public static readonly float[][] HelicopterSetups =
	{
		new float[0], new float[0], new[] { 0.2f, 20f }, new[] { 0.15f, 20f, 0.55f, 20f }, new[] { 0.1f, 25f, 0.5f, 25f }
	};

	static GameObject Child(string name, Transform parent, Vector3 local, Vector3 size, string material)
	{
		return Scenes.Part(name, parent, local, size, Scenes.Mat(material));
	}

	static GameObject Missile(GameObject explosion)
	{
		// Cube's scale is one, so the collider size set below is the missile's size in metres.
		GameObject go = Scenes.Cube("missile", null, Vector3.zero, Vector3.one, Scenes.Mat("missile"));
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.mass = 10f;
		// With gravity off, only forces applied from code move the missile.
		rb.useGravity = false;
		go.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 1.6f);
		go.AddComponent<ParticleSystem>();
		go.AddComponent<AudioSource>().clip = Scenes.Clip("missile_flight", 3);
		go.AddComponent<Missile>().explSource = explosion;
		return Engine.Asset(go);
	}

	public static void Build(MissionScene scene)
	{
		// Indexed by level - 1, so level must be 1 to 5; missions 1 and 2 have empty setups and
		// get no helicopter.
		float[] setups = HelicopterSetups[scene.level - 1];
		if (setups.Length == 0) return;

		// Flies out of sight (below the road) until its first pass; it has no collider, so its own
		// missiles leave it freely.
		GameObject heli = Scenes.Obj("helicopter", scene.root, Vector3.zero);
		heli.AddComponent<VehicleTrackData>();
		AudioSource rotor = heli.AddComponent<AudioSource>();
		rotor.clip = Scenes.Clip("helicopter_rotor", 2);
		rotor.loop = true;
		GameObject body = Child("police_copter", heli.transform, new Vector3(0, 0, 0), new Vector3(2.4f, 2.2f, 7), "police_copter");
		Child("MainPropeller", body.transform, new Vector3(0, 0.6f, 0), new Vector3(4, 0.05f, 0.1f), "propeller");
		Child("BackPropeller", body.transform, new Vector3(0.6f, 0.1f, -0.5f), new Vector3(0.05f, 0.6f, 0.05f), "propeller");
		GameObject missile = Missile(scene.explosion);
		// The left launcher is built first at x -0.6, then the right at +0.6; Describe labels the
		// first Muzzle it finds as left.
		for (int side = -1; side <= 1; side += 2)
		{
			GameObject launcher = Scenes.Obj(side < 0 ? "launcher_l" : "launcher_r", heli.transform, Vector3.zero);
			launcher.transform.localPosition = new Vector3(side * 0.6f, -0.9f, 1.5f);
			launcher.AddComponent<AudioSource>().clip = Scenes.Clip("missile_launch", 1);
			MissileLauncher ml = launcher.AddComponent<MissileLauncher>();
			// Both launchers fire copies of the one prefab made above, which carries the shared
			// explosion prefab.
			ml.missileSource = missile;
			// A direct hit is a crash at the missile's speed: a few seconds between missiles leave room to dodge.
			ml.reloadTime = 4f;
			Muzzle muzzle = Child("muzzle", launcher.transform, new Vector3(0, 0, 0.8f), Vector3.one, "muzzle_flash").AddComponent<Muzzle>();
			muzzle.TimeLength = 0.5f;
			muzzle.ScaleFactor = 2f;
		}
		Helicopter helicopter = heli.AddComponent<Helicopter>();
		helicopter.player = scene.player;
		// The truck must already exist; Missions.Build creates it before calling here.
		scene.truck.GetComponent<BigBrotherController>().helicopterRef = helicopter;

		HelicopterSpawnController spawner = Scenes.Obj("helicopter_spawn", scene.root, Vector3.zero).AddComponent<HelicopterSpawnController>();
		spawner.player = scene.player;
		spawner.helicopter = helicopter;
		// Setups hold pairs, so there are length / 2 entries: mission 4's {0.15, 20, 0.55, 20}
		// becomes passes at 15% and 55% of the track, 20 s each.
		spawner.spawnSetupData = new HelicopterSpawnController.SpawnSetupData[setups.Length / 2];
		for (int i = 0; i < setups.Length / 2; i++)
			spawner.spawnSetupData[i] = new HelicopterSpawnController.SpawnSetupData { trackposPerc = setups[i * 2], timeLenght = setups[i * 2 + 1] };
	}

	/// <summary>Metres ahead of the player's car along its heading (negative behind).</summary>
	static float Ahead(GameObject player, Vector3 p)
	{
		Vector3 f = player.transform.forward;
		// Height is dropped from forward before normalising, so a pitched car still measures along
		// the ground; a point 10 m in front and 3 m to the side gives +10.
		f.y = 0;
		return Vector3.Dot(p - player.transform.position, f.normalized);
	}

	static string At(GameObject player, Vector3 p) { return string.Format("{0:+0;-0;0}m", Ahead(player, p)); }

	/// <summary>What a person sees of the opponents besides the list of cars: lights, shooters, cones, the helicopter, missiles and blasts.</summary>
	public static IEnumerable<string> Describe(GameObject player)
	{
		List<string> lights = new List<string>(), shooters = new List<string>(), cones = new List<string>(), tanks = new List<string>();
		// Each police car adds a lights entry; only cars with a glass child, the shooters, also
		// add a shooters entry.
		foreach (PoliceAI p in (PoliceAI[])Object.FindObjectsOfType(typeof(PoliceAI)))
		{
			string name = p.name.Replace("(Clone)", "") + At(player, p.transform.position);
			// Finds the first child whose name contains "chassis", which is police_chassis or
			// police_chassis_3 as Missions.Police names them; the wheels and shadow built before
			// it do not match.
			Transform chassis = p.transform.Cast<Transform>().First(t => t.name.Contains("chassis"));
			GameObject red = chassis.Find("red_fx").gameObject, blue = chassis.Find("blu_fx").gameObject;
			float turned = Vector3.Angle(player.transform.forward, p.transform.forward);
			// Red wins when both lights are active; a car turned more than 60 degrees from the
			// player's heading gets its angle listed.
			lights.Add(name + " " + (red.active ? "red" : blue.active ? "blue" : "off") + (turned > 60 ? string.Format(", turned {0:F0} deg", turned) : ""));
			Transform glass = chassis.Find("glass"), muzzle = chassis.Find("fx_muzzle");
			if (glass == null) continue;
			// The glass's angle away from its built rotation, the identity; under 1 degree counts
			// as shut.
			float open = Quaternion.Angle(Quaternion.identity, glass.localRotation);
			// A flash shows while the muzzle material's tint alpha is above 0.01.
			bool flash = muzzle.renderer.material.GetColor("_TintColor").a > 0.01f;
			shooters.Add(name + ": " + (!glass.gameObject.active ? "no window" : open < 1 ? "window shut" : string.Format("window open {0:F0} deg", open)) +
				(p.GetComponent<ShooterFake>().ShootEnabled ? ", aiming" : "") + (flash ? ", muzzle flash" : ""));
		}
		foreach (TrafficCar t in (TrafficCar[])Object.FindObjectsOfType(typeof(TrafficCar)))
		{
			string name = t.name.Replace("(Clone)", "") + At(player, t.transform.position);
			Transform cone = t.transform.Find("trap_cone");
			if (cone != null) cones.Add(name + (cone.gameObject.active ? " carries its cone" : " lost its cone"));
			// Tankers are recognised by their tank_trigger child.
			if (t.transform.Find("tank_trigger") != null)
				tanks.Add(string.Format("{0} in lane {1:+0.00;-0.00;0.00}{2}{3}", name, t.GetComponent<VehicleTrackData>().Trasversal, t.Direction < 0 ? " oncoming" : "",
					t.GetComponent<Health>().Energy <= 0 ? ", blown up" : ""));
		}
		// Each list yields a line only when it is non-empty, so a mission with no shooters prints
		// no shooters line.
		if (lights.Count > 0) yield return "police lights: " + string.Join(", ", lights);
		if (shooters.Count > 0) yield return "shooters: " + string.Join(", ", shooters);
		if (cones.Count > 0) yield return "cones: " + string.Join(", ", cones);
		if (tanks.Count > 0) yield return "tank trucks: " + string.Join(", ", tanks);
		Helicopter heli = Helicopter.Instance;
		// Helicopter.Instance is null in missions that built none; a helicopter that exists but is
		// not Activate prints "none".
		if (heli != null)
		{
			Vector3 h = heli.transform.position;
			Muzzle[] flashes = heli.GetComponentsInChildren<Muzzle>();
			// The two launcher muzzles are the only Muzzle components under the helicopter, so
			// index 0 and 1 map to left and right; a launcher that is not flashing adds nothing.
			string fire = string.Join("", flashes.Select((m, i) => m.renderer.material.GetColor("_TintColor").a > 0.01f ? (i == 0 ? ", left" : ", right") + " launcher flash" : ""));
			// The helicopter is reported as facing the car when the dot product of the two forward
			// axes is negative.
			yield return "helicopter: " + (!heli.Activate ? "none" : string.Format("{0} {1:F0} m up, {2}{3}{4}", At(player, h), h.y,
				Vector3.Dot(heli.transform.forward, player.transform.forward) < 0 ? "facing the car" : "flying ahead", heli.GoOut ? ", leaving" : "", fire));
		}
		List<string> missiles = new List<string>(), blasts = new List<string>();
		foreach (Missile m in (Missile[])Object.FindObjectsOfType(typeof(Missile)))
			if (m.renderer.enabled) missiles.Add(string.Format("{0} {1:F0} m up", At(player, m.transform.position), m.transform.position.y));
		foreach (Explosion e in (Explosion[])Object.FindObjectsOfType(typeof(Explosion)))
			if (e.name.StartsWith("explosion") && e.particleSystem.isPlaying) blasts.Add(At(player, e.transform.position));
		if (missiles.Count > 0) yield return "missiles: " + string.Join(", ", missiles);
		if (blasts.Count > 0) yield return "explosions: " + string.Join(", ", blasts);
	}
}
