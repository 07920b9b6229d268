using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's scenes in build order, built from code with placeholder art (unit cubes, silent
/// clips): the preload scene, scene_start, then each mission at build index LevelId * 2 followed
/// by its scene_end_N (the start scene's objects again).
/// </summary>
public static class Scenes
{
	public static string AtlasPath = Path.Combine(AppContext.BaseDirectory, "atlas.txt");

	/// <summary>
	/// The preload scene is the one GameInterface.Update compares Application.loadedLevelName with;
	/// the name is taken from that comparison (its first string) so it is written in one place only.
	/// </summary>
	public static string PreloadName
	{
		get
		{
			MethodInfo update = typeof(GameInterface).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
			byte[] il = update.GetMethodBody().GetILAsByteArray();
			for (int i = 0; i + 4 < il.Length; i++)
				if (il[i] == 0x72 && il[i + 4] == 0x70)
					return update.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
			throw new InvalidOperationException("GameInterface.Update names no scene");
		}
	}

	public static void RegisterAll()
	{
		Engine.DefineLayer(8, "Player");
		Engine.DefineLayer(9, "Traffic");
		Engine.DefineLayer(10, "Police");
		Engine.DefineLayer(11, "BigTruck");
		Engine.DefineLayer(12, "BigTruckFloor");
		Engine.DefineLayer(13, "Ramp");
		Engine.DefineLayer(14, "BranchWalls");
		Engine.RegisterScene(PreloadName, Preload);
		Engine.RegisterScene("scene_start", StartScene);
		for (int level = 1; level <= 5; level++)
		{
			int id = level;
			Engine.RegisterScene("scene_mission_" + id, () => Missions.Build(id));
			Engine.RegisterScene("scene_end_" + id, StartScene);
		}
	}

	// ------------------------------------------------------------------ helpers

	public static GameObject Obj(string name, Transform parent, Vector3 position)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		go.transform.position = position;
		return go;
	}

	/// <summary>A placeholder mesh: the unit cube scaled to size, with a material.</summary>
	public static GameObject Cube(string name, Transform parent, Vector3 position, Vector3 size, Material material)
	{
		GameObject go = Obj(name, parent, position);
		go.transform.localScale = size;
		go.AddComponent<MeshRenderer>().sharedMaterial = material;
		return go;
	}

	/// <summary>A placeholder mesh as a part of its parent, at a local position, turned with it.</summary>
	public static GameObject Part(string name, Transform parent, Vector3 local, Vector3 size, Material material)
	{
		GameObject go = Cube(name, parent, Vector3.zero, size, material);
		go.transform.localPosition = local;
		go.transform.localRotation = Quaternion.identity;
		return go;
	}

	public static Material Mat(string name) { return new Material(Shader.Find(name)); }

	/// <summary>A silent clip of the given length.</summary>
	public static AudioClip Clip(string name, float seconds)
	{
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false, false);
	}

	// ------------------------------------------------------------------ preload

	/// <summary>One object that survives level loads: GameInterface, the UI, sounds and the reward record.</summary>
	static void Preload()
	{
		GameObject go = new GameObject("GameInterface");
		go.AddComponent<GameInterface>();
		go.AddComponent<UIManager>().atlasPath = AtlasPath;
		go.AddComponent<DALTETEC.UI.FireFX>();
		LH3Sounds sounds = go.AddComponent<LH3Sounds>();
		sounds.musicClips = new[]
		{
			Clip("music_menu", 120), Clip("music_race", 180), Clip("music_win", 8), Clip("music_lose", 8), Clip("music_final", 30)
		};
		sounds.clickClips = new[] { Clip("click", 0.2f) };
		sounds.nitroIncreaseClip = Clip("nitro_increase", 1);
		sounds.rallentyClip = Clip("rallenty", 1.5f);
		sounds.losetheheat = Clip("lose_the_heat_voice", 2);
		sounds.bonMoney = Clip("bonus_money", 1);
		sounds.bonEnergy = Clip("bonus_energy", 1);
		sounds.bonTruck = Clip("bonus_truck", 1);
		go.AddComponent<RewardParameters>();
	}

	// ------------------------------------------------------------------ start scene

	/// <summary>The menu backdrop: the player's car, police with flashing lights, a helicopter, skies and camera points.</summary>
	static void StartScene()
	{
		GameObject root = Obj("start_scene", null, Vector3.zero);
		Transform r = root.transform;
		Material car1 = Mat("car_default"), car2 = Mat("car_special");

		GameObject cam = Obj("Main Camera", null, new Vector3(0, 2, -8));
		cam.tag = "MainCamera";
		Camera camera = cam.AddComponent<Camera>();
		camera.fieldOfView = 60;

		GameObject sun = Obj("sun", r, new Vector3(0, 50, 0));
		Light light = sun.AddComponent<Light>();
		light.type = LightType.Directional;

		GameObject smoke = Obj("damaged_smoke", r, Vector3.zero);
		smoke.AddComponent<ParticleSystem>();

		StartSceneController c = root.AddComponent<StartSceneController>();
		c.camera = camera;
		c.cameraRef = cam;
		c.defaultMaterial = car1;
		c.specialMaterial = car2;
		c.LightRef = light;
		c.damagedSmokeRef = smoke;
		c.defCam = Point("cam_default", r, new Vector3(0, 2, -8), Vector3.zero);
		c.finalCamStart = Point("cam_final_start", r, new Vector3(-6, 3, -10), Vector3.zero);
		c.finalCamEnd = Point("cam_final_end", r, new Vector3(6, 5, -14), Vector3.zero);
		c.defaultSky = Cube("sky_default", r, new Vector3(0, 0, 0), new Vector3(500, 500, 500), Mat("sky_day"));
		c.finalSky = Cube("sky_final", r, new Vector3(0, 0, 0), new Vector3(500, 500, 500), Mat("sky_sunset"));
		c.finalSky.active = false;

		GameObject car = Obj("player_car", r, Vector3.zero);
		c.chassis = Cube("veh_chassis", car.transform, new Vector3(0, 0.6f, 0), new Vector3(2, 1.2f, 4.5f), car1).transform;
		c.camList = new List<GameObject>();
		c.playerList = new List<GameObject>();
		c.playerBrokenList = new List<GameObject>();
		for (int level = 1; level <= 5; level++)
		{
			Vector3 spot = new Vector3(level * 12, 0, 0);
			c.camList.Add(Point("cam_level_" + level, r, spot + new Vector3(-4, 2, -7), spot));
			c.playerList.Add(Cube("car_level_" + level, r, spot + new Vector3(0, 0.6f, 0), new Vector3(2, 1.2f, 4.5f), car1));
			GameObject broken = Cube("car_broken_" + level, r, spot + new Vector3(0, 0.5f, 0), new Vector3(2, 1, 4.5f), Mat("car_burnt"));
			broken.active = false;
			c.playerBrokenList.Add(broken);
		}

		c.PoliceList = new List<GameObject>();
		for (int i = 0; i < 3; i++)
			c.PoliceList.Add(Cube("police_" + (i + 1), r, new Vector3(-5 + i * 5, 0.6f, -12), new Vector3(2, 1.2f, 4.5f), Mat("police")));
		c.PoliceChasingList = new List<GameObject>(c.PoliceList);
		c.copterRef = Cube("police_copter", r, new Vector3(0, 15, -20), new Vector3(3, 2, 8), Mat("police"));

		// On the scene root, beside the first police car: OnDefaultPage switches the chasing police on
		// recursively, which would light both colours at once if the bar were their child.
		GameObject lights = Obj("police_lights", r, new Vector3(-5, 1.4f, -12));
		lights.AddComponent<StartScenePoliceLights>();
		Obj("light_red_fx", lights.transform, new Vector3(-5.4f, 1.4f, -12)).AddComponent<Light>().color = Color.red;
		Obj("light_blu_fx", lights.transform, new Vector3(-4.6f, 1.4f, -12)).AddComponent<Light>().color = Color.blue;
	}

	static GameObject Point(string name, Transform parent, Vector3 position, Vector3 lookAt)
	{
		GameObject go = Obj(name, parent, position);
		go.transform.LookAt(lookAt);
		return go;
	}

	/// <summary>What a person sees of the start scene behind the menus.</summary>
	public static IEnumerable<string> DescribeStartScene(StartSceneController c)
	{
		Material m = c.chassis.renderer.sharedMaterial;
		yield return string.Format("car: {0} damage {1:F2}", m.name, m.GetFloat("_Damage"));
		for (int level = 1; level <= 5; level++)
			if (c.playerBrokenList[level - 1].active)
				yield return "wrecked car at mission " + level + "'s spot" + (c.damagedSmokeRef.particleSystem.isPlaying ? ", smoking" : "");
		GameObject red = GameObject.Find("light_red_fx"), blue = GameObject.Find("light_blu_fx");
		yield return "police lights: " + (red != null ? "red" : blue != null ? "blue" : "off");
		yield return "sky: " + (c.finalSky.active ? "final" : "default") + ", light " + (c.LightRef.color.g < 0.8f ? "red" : "white");
		yield return string.Format("camera fov {0:F1} at {1}", c.camera.fieldOfView, c.cameraRef.transform.position);
	}
}
