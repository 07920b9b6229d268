using System.Collections.Generic;
using System.Linq;
using DALTETEC.Racing;
using UnityEngine;

/// <summary>
/// The mission scenes' traps, bonuses and ramps (placeholder art: boxes, silent clips). Each trap is
/// a group on the road: the object holding TrapBehaviour with its zone (a trigger), its "trap" part
/// with the "trap_activation" clip, the "rb_box" posts that block until it goes off, "trap_cone",
/// "trap_particles", the TrapTrigger the player drives into (with the trap camera's four points)
/// and, for a gate, the TrapGateTrigger that keeps cars in their lanes.
/// </summary>
public static class Traps
{
	/// <summary>Where the five road traps lie (metres along the track); each mission takes them in another order.</summary>
	public static readonly float[] TrapPositions = { 900f, 1700f, 2500f, 3300f, 4100f };
	static readonly TrapBehaviour.TrapType[] Order =
	{
		TrapBehaviour.TrapType.Gate, TrapBehaviour.TrapType.Sign, TrapBehaviour.TrapType.Overpass, TrapBehaviour.TrapType.PoliceBlock,
		TrapBehaviour.TrapType.Truck
	};
	/// <summary>The final trap lies this far before the finish.</summary>
	public const float FinalBeforeFinish = 600f;
	/// <summary>The trap's zone runs this far along the road, centred on the trap; its trigger lies at the zone's start.</summary>
	public const float ZoneLength = 30f;
	/// <summary>A police block is set off this far before its cars, so they are up in the air when the player passes.</summary>
	public const float BlockTriggerAhead = 45f;
	public const float BonusStart = 1000f, BonusStep = 150f;
	public static readonly float[] RampPositions = { 1300f, 2100f, 2900f, 3700f };
	static readonly float[] BonusLanes = { 0.75f, 0.25f, -0.25f, 0.75f, 0.25f, -0.75f };
	static readonly string[] Cities = { "FortSumner", "Wichita", "PineBluff", "Madison", "Washington" };

	/// <summary>An empty object at its parent's origin.</summary>
	static GameObject Obj(string name, Transform parent)
	{
		GameObject go = Scenes.Obj(name, parent, Vector3.zero);
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		return go;
	}

	static GameObject Point(string name, Transform parent, Vector3 local)
	{
		GameObject go = Obj(name, parent);
		go.transform.localPosition = local;
		return go;
	}

	/// <summary>A trigger box on the "Ignore Raycast" layer, as the level's triggers are.</summary>
	static BoxCollider Trigger(GameObject go, Vector3 center, Vector3 size)
	{
		go.layer = LayerMask.NameToLayer("Ignore Raycast");
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.center = center;
		box.size = size;
		return box;
	}

	public static void Build(MissionScene scene)
	{
		LH3Game game = scene.root.GetComponentInChildren<LH3Game>();
		float finish = scene.track.Length - Missions.FinishBeforeEnd;
		Transform traps = Obj("traps", scene.root).transform;
		List<float> trapAt = new List<float>();
		for (int i = 0; i < TrapPositions.Length; i++)
		{
			Trap(scene, traps, game, Order[(i + scene.level - 1) % Order.Length], TrapPositions[i]);
			trapAt.Add(TrapPositions[i]);
		}
		Trap(scene, traps, game, TrapBehaviour.TrapType.Final, finish - FinalBeforeFinish);
		trapAt.Add(finish - FinalBeforeFinish);

		Transform bonuses = Obj("bonuses", scene.root).transform;
		int k = 0;
		for (float s = BonusStart; s < finish - 100f; s += BonusStep)
		{
			// None inside a trap's stretch of road.
			if (trapAt.Any(t => System.Math.Abs(s - t) < 80f)) continue;
			Bonus.BonusType type = k % 6 == 2 ? Bonus.BonusType.ENERGY : k % 6 == 5 ? Bonus.BonusType.BIGTRUCK : Bonus.BonusType.MONEY;
			BonusAt(scene, bonuses, type, s, BonusLanes[k % BonusLanes.Length]);
			k++;
		}

		Transform ramps = Obj("ramps", scene.root).transform;
		for (int i = 0; i < RampPositions.Length; i++)
			if (RampPositions[i] < finish) Ramp(scene, ramps, RampPositions[i], i % 2 == 0 ? 0.25f : 0.75f);
	}

	// ------------------------------------------------------------------ traps

	static void Trap(MissionScene scene, Transform parent, LH3Game game, TrapBehaviour.TrapType type, float trackPos)
	{
		string name = type.ToString().ToLowerInvariant();
		GameObject group = scene.Place(Obj("trap_" + name, parent), trackPos, 0);
		Transform g = group.transform;

		GameObject behaviourGo = Obj("zone", g);
		Trigger(behaviourGo, new Vector3(0, 2.5f, type == TrapBehaviour.TrapType.PoliceBlock ? -BlockTriggerAhead * 0.5f : 0),
			new Vector3(22, 5, type == TrapBehaviour.TrapType.PoliceBlock ? BlockTriggerAhead + 15f : ZoneLength));
		behaviourGo.AddComponent<AudioSource>().clip = Scenes.Clip("trap_" + name, 3);

		GameObject trap = Obj("trap", behaviourGo.transform);
		Material m = Scenes.Mat("trap_" + name);
		switch (type)
		{
			case TrapBehaviour.TrapType.Gate:
				// Four toll gates across the road, 7 m apart; one is left open (the cone marks it).
				for (int i = 1; i <= 4; i++) Scenes.Part("crash_gate" + i, trap.transform, new Vector3(-17.5f + i * 7f, 1.5f, 0), new Vector3(6.5f, 3, 0.4f), m);
				Scenes.Part("gate_roof", trap.transform, new Vector3(0, 5.5f, 0), new Vector3(30, 0.6f, 5), m);
				break;
			case TrapBehaviour.TrapType.Sign:
				Scenes.Part("sign_board", trap.transform, new Vector3(0, 6, 0), new Vector3(16, 3.5f, 0.3f), m);
				break;
			case TrapBehaviour.TrapType.Overpass:
				Scenes.Part("overpass_deck", trap.transform, new Vector3(0, 6.5f, 0), new Vector3(26, 1.2f, 10), m);
				break;
			case TrapBehaviour.TrapType.Truck:
				// A lorry beside the road that jackknifes across it.
				Scenes.Part("lorry_cab", trap.transform, new Vector3(11, 1.6f, 8), new Vector3(2.6f, 3.2f, 3), m);
				Scenes.Part("lorry_trailer", trap.transform, new Vector3(11, 1.8f, -2), new Vector3(2.6f, 3.6f, 13), m);
				break;
			case TrapBehaviour.TrapType.Final:
				Scenes.Part("final_gantry", trap.transform, new Vector3(0, 7.5f, 0), new Vector3(20, 1, 1), m);
				// The city signs: TrapBehaviour keeps only the mission's own.
				GameObject signs = Obj("signs_city", trap.transform);
				signs.transform.localPosition = new Vector3(0, 5.5f, 0);
				foreach (string city in Cities) Scenes.Part(city + "_sign", signs.transform, Vector3.zero, new Vector3(12, 3, 0.3f), Scenes.Mat("sign_" + city));
				break;
			case TrapBehaviour.TrapType.PoliceBlock:
				// A row of police cars across the lanes; they are thrown up when the trap goes off.
				int i2 = 1;
				foreach (float x in new[] { -6f, -2f, 2f, 6f })
				{
					GameObject car = Scenes.Part("police_chassis_" + i2++, trap.transform, new Vector3(x, 0.6f, 0), new Vector3(2, 1.2f, 4.5f), Scenes.Mat("police"));
					car.layer = LayerMask.NameToLayer("Police");
					car.AddComponent<BoxCollider>();
					Rigidbody rb = car.AddComponent<Rigidbody>();
					rb.mass = 1200;
					rb.angularDrag = 1f;
				}
				break;
		}
		if (type != TrapBehaviour.TrapType.PoliceBlock)
		{
			Animation anim = trap.AddComponent<Animation>();
			anim.AddClip(Engine.Clip("trap_activation", 2f), "trap_activation");
			// The posts beside the road, which block until the trap goes off.
			foreach (int side in new[] { -1, 1 })
				Scenes.Part(side < 0 ? "rb_box_l" : "rb_box_r", behaviourGo.transform, new Vector3(side * 8.8f, 3, 0), new Vector3(1, 6, 1.5f), m).AddComponent<BoxCollider>();
		}

		TrapBehaviour behaviour = behaviourGo.AddComponent<TrapBehaviour>();
		behaviour.trapType = type;
		behaviour.explSource = scene.explosion;
		behaviour.burnedMat = Scenes.Mat("burned");
		foreach (float x in new[] { -5f, 5f })
			behaviour.trapExplosionList.Add(Point("expl_point", behaviourGo.transform, new Vector3(x, 2, 0)));

		Scenes.Part("trap_cone", g, new Vector3(0, 0.5f, type == TrapBehaviour.TrapType.PoliceBlock ? -8 : 0), new Vector3(0.6f, 1, 0.6f), game.coneMaterial);
		Obj("trap_particles", g).AddComponent<ParticleSystem>();

		// The trigger across the road where the zone starts (or well before a police block), drawn with the scrolling arrows.
		float ahead = type == TrapBehaviour.TrapType.PoliceBlock ? BlockTriggerAhead : ZoneLength * 0.5f;
		GameObject triggerGo = Scenes.Part("trap_trigger", g, new Vector3(0, 1.5f, -ahead), new Vector3(20, 3, 2), game.arrowsMaterial);
		Trigger(triggerGo, Vector3.zero, Vector3.one);
		TrapTrigger trigger = triggerGo.AddComponent<TrapTrigger>();
		trigger.trapGo = behaviourGo;
		bool final = type == TrapBehaviour.TrapType.Final;
		// The shot: from beside the road ahead, looking back at the trap, closing in.
		trigger.camSourceStart = Point("cam_source_start", g, final ? new Vector3(-14, 9, 70) : new Vector3(-12, 6, 40));
		trigger.camTargetStar = Point("cam_target_start", g, new Vector3(0, 1.5f, -ahead));
		trigger.camSourceEnd = Point("cam_source_end", g, final ? new Vector3(-7, 4, 20) : new Vector3(-9, 4, 25));
		trigger.camTargetEnd = Point("cam_target_end", g, new Vector3(0, 1, 0));

		if (type == TrapBehaviour.TrapType.Gate)
		{
			GameObject lanes = Obj("gate_lanes", g);
			Trigger(lanes, new Vector3(0, 1.5f, 0), new Vector3(18, 3, ZoneLength));
			lanes.AddComponent<TrapGateTrigger>();
		}
	}

	// ------------------------------------------------------------------ bonuses and ramps

	static void BonusAt(MissionScene scene, Transform parent, Bonus.BonusType type, float trackPos, float lane)
	{
		string name = type == Bonus.BonusType.BIGTRUCK ? "truck" : type.ToString().ToLowerInvariant();
		GameObject go = scene.Place(Obj("bonus_" + name, parent), trackPos, lane);
		// The pickup is the spinning "bon_" child; the body lets its trigger reach the Bonus script.
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.isKinematic = true;
		rb.useGravity = false;
		GameObject bon = Scenes.Part("bon_" + name, go.transform, new Vector3(0, 1, 0), Vector3.one, Scenes.Mat("bonus_" + name));
		Trigger(bon, Vector3.zero, new Vector3(3, 2, 3));
		go.AddComponent<Bonus>().bonusType = type;
	}

	static void Ramp(MissionScene scene, Transform parent, float trackPos, float lane)
	{
		GameObject ramp = scene.Place(Obj("ramp", parent), trackPos, lane);
		ramp.tag = "Ramps";
		ramp.layer = LayerMask.NameToLayer("Ramp");
		// The ramp's own collider comes first: it is the one the big truck switches off.
		GameObject body = Scenes.Part("ramp_body", ramp.transform, new Vector3(0, 0.125f, 0), new Vector3(4, 0.25f, 6), Scenes.Mat("ramp"));
		body.layer = ramp.layer;
		body.AddComponent<BoxCollider>();
		GameObject trigger = Obj("ramp_trigger", ramp.transform);
		trigger.layer = ramp.layer;
		BoxCollider box = trigger.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.center = new Vector3(0, 1.25f, 0);
		box.size = new Vector3(4, 2.5f, 6);
		trigger.AddComponent<RampTrigger>();
	}

	// ------------------------------------------------------------------ what a person sees

	static string Offset(Transform t, float here)
	{
		float d = (float)System.Math.Round(TrackPos(t) - here);
		return d.ToString("+0;-0") + "m";
	}

	static float TrackPos(Transform t)
	{
		TokensManager.TokenHit hit;
		TokensManager.Instance.GetToken(t.position, null, out hit);
		return hit.token.TrackBranch.GetTrackPosition(hit.token, hit.longitudinal);
	}

	/// <summary>Lateral value -1..1 of a point on the road (right of the direction of travel is positive).</summary>
	static float Lane(Transform t)
	{
		DALTETEC.Math.DALTETECVector3 c, d;
		RacingManager.Instance.track.EvaluateAt(null, TrackPos(t), 0, 7, out c, out d);
		Vector3 dir = d;
		return Vector3.Dot(t.position - (Vector3)c, new Vector3(dir.z, 0, -dir.x)) / 8f;
	}

	/// <summary>The traps, bonuses and ramps near the player, and the big truck while it is out.</summary>
	public static IEnumerable<string> Describe()
	{
		Gameplay g = Gameplay.Instance;
		float here = g.playerRef.GetComponent<VehicleTrackData>().TrackPosition;
		Transform root = LevelRoot.Instance.Root;
		List<string> near = new List<string>();
		foreach (TrapBehaviour t in root.GetComponentsInChildren<TrapBehaviour>())
		{
			float d = TrackPos(t.transform) - here;
			if (d < -150 || d > 600) continue;
			Animation anim = t.transform.Find("trap").animation;
			bool sprung = t.Activated && (anim == null || anim["trap_activation"].normalizedTime > 0.5f);
			string parts = "";
			int burned = 0;
			foreach (Transform s in t.transform.Find("trap"))
			{
				if (s.name.StartsWith("signs"))
					foreach (Transform c in s)
						if (c.gameObject.active) parts += " " + c.name;
				if (s.name.StartsWith("police_chassis") && s.renderer.sharedMaterial.name == "burned") burned++;
			}
			if (burned > 0) parts += " (" + burned + " cars burned by the truck)";
			near.Add(t.trapType.ToString().ToLowerInvariant() + " " + Offset(t.transform, here) + (sprung ? " sprung" : t.Activated ? " going off" : " armed") + parts);
		}
		yield return "traps: " + (near.Count == 0 ? "none near" : string.Join(", ", near));
		near.Clear();
		foreach (Bonus b in root.GetComponentsInChildren<Bonus>())
		{
			Transform bon = b.transform.Cast<Transform>().First(c => c.name.StartsWith("bon_"));
			float d = TrackPos(b.transform) - here;
			if (d < -20 || d > 300) continue;
			near.Add(bon.name.Substring(4) + " " + Offset(b.transform, here) + " lane " + Lane(b.transform).ToString("+0.00;-0.00") +
				(bon.position.y < -10 ? " (out of reach)" : ""));
		}
		yield return "bonuses: " + (near.Count == 0 ? "none near" : string.Join(", ", near));
		near.Clear();
		foreach (GameObject ramp in GameObject.FindGameObjectsWithTag("Ramps"))
		{
			float d = TrackPos(ramp.transform) - here;
			if (d < -150 || d > 400) continue;
			near.Add(Offset(ramp.transform, here) + (ramp.GetComponentInChildren<BoxCollider>().enabled ? " raised" : " lowered"));
		}
		yield return "ramps: " + (near.Count == 0 ? "none near" : string.Join(", ", near));
		if (g.bigBrotherRef.active)
		{
			BigBrotherCutscene cut = g.bigBrotherRef.GetComponent<BigBrotherCutscene>();
			string what;
			switch (cut.state)
			{
				case BigBrotherCutscene.State.Start: what = "coming from behind"; break;
				case BigBrotherCutscene.State.PlayerEnters: what = "the car drives in"; break;
				case BigBrotherCutscene.State.PlayerPlays: what = "carrying the car, the arrows steer"; break;
				case BigBrotherCutscene.State.PlayerExits: what = "the car drives out"; break;
				default: what = "leaving"; break;
			}
			VehicleTrackData td = g.bigBrotherRef.GetComponent<VehicleTrackData>();
			bool shown = g.playerRef.transform.parent.GetComponentsInChildren<MeshRenderer>().Any(r => r.enabled);
			yield return string.Format("truck: {0} | {1:+0;-0}m, lane {2:+0.00;-0.00} | car {3}", what, System.Math.Round(td.TrackPosition - here), td.Trasversal,
				shown ? "shown" : "hidden");
		}
	}
}
