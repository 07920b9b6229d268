/*
 * Keeps a pool of police cars and brings them in behind the player on a timer, sending them back
 * once they have fallen far behind. Start finds the largest count of each type over all spawn
 * setup steps and makes that many inactive copies of each prefab. LateUpdate, once every
 * spawnDeltaTime, loads the limits of the current step from the player's fraction of the track. It
 * then spawns at most one car, preferring shooters, then BASE1, then BASE2. SpawnPolice and
 * DeactivatePolice keep the active count of each type in step with the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using DALTETEC.Core;
using DALTETEC.Math;

[AddComponentMenu("LH3/PoliceManager")]
public class PoliceManager : MonoBehaviour {
	/// <summary>
	/// Set in Awake after asserting it is empty, and cleared in OnDestroy.
	/// </summary>
	protected static PoliceManager instance;
	public VehiclePhysics playerRef;
	public VehicleTrackData playerTrackData;
	public float spawnTrackPosOnInit = 50.0f;
	public float spawnDeltaTime = 0.75f;
	/// <summary>
	/// The policeType on each prefab decides how many copies Start makes; two prefabs of the same
	/// type each get the full count.
	/// </summary>
	public PoliceAI[] carPrefabs;
	public float carMinLifeTime = 4.0f;
	/// <summary>
	/// Read in array order, and each step's trackPositionPerc is compared with TrackPosition
	/// divided by track length, so 0.5 means halfway.
	/// </summary>
	public SpawnSetup[] spawnSetupData;
	/// <summary>
	/// Starts at 0, so the first spawn can happen once total time reaches spawnDeltaTime.
	/// </summary>
	protected float lastSpawnTime;
	protected int laneCounter;
	protected float trackLength;
	protected int spawnSetupDataIdx;
	
	/// <summary>
	/// Current per-type limits; all zero until a step is loaded, so nothing spawns before the first
	/// step's fraction is passed.
	/// </summary>
	protected int maxBase1;
	protected int maxBase2;
	protected int maxShooter;
	/// <summary>
	/// Active cars per type, raised only in SpawnPolice and lowered only in DeactivatePolice.
	/// </summary>
	protected int Base1Count;
	protected int Base2Count;
	protected int ShooterCount;
		
	/// <summary>
	/// Holds every instance, active or not; it only grows in Start.
	/// </summary>
	private List<PoliceAI> carsPool = new List<PoliceAI> ();
	
	[System.Serializable]
		public class SpawnSetup {
			public float trackPositionPerc;
			public int base1;
			public int base2;
			public int shooter;			
		}	
	
	protected bool _aiEnabled;
	protected bool _bigTruckActivated;
	
	public enum PoliceType {BASE1, BASE2, SHOOTER};	
	
	private void IsPlayerAiEnabled (bool flag) {
		_aiEnabled = flag;			
	}
	
	public void BigTruckActivated () {
		_bigTruckActivated = true;			
	}
	
	public void BigTruckDeactivated () {
		_bigTruckActivated = false;			
	}
	
	public static PoliceManager Instance {
		get {
			return PoliceManager.instance;
		}
	}
	
	/// <summary>
	/// Returns the first active car in pool order, or null when none is active; StartCam polls this
	/// to find a car to frame.
	/// </summary>
	public PoliceAI GetActiveCar () {
		
		foreach (PoliceAI car in carsPool) {
			if (car.gameObject.active) {
				return car;
			}		
		}	
	
		return null;	
	
	}
	
	protected void SpawnPolice (PoliceType policeType) {
		
		// At speed 0 this is 1, so the spawn point is 10 units behind the player; at speed 200 it
		// is 0.8, giving 9 behind; at 1000 it is 0, giving 5 behind.
		float vAdapt = (1.0f - playerRef.Speed*0.001f);
		
		float spawnTrackPos = playerTrackData.TrackPosition - 5.0f - vAdapt*5.0f;
		
		// During INIT, cars line up at fixed positions that move 15 units back per spawn: 50, 35,
		// 20, 5, and then -10, which the check below drops.
		if (Gameplay.GameplayStatus.INIT == Gameplay.Instance.Status) {
			spawnTrackPos = spawnTrackPosOnInit;
			spawnTrackPosOnInit -= 15.0f;
		} 
		
		// A spawn dropped here changes no count, so the same type is tried again on the next tick.
		if (spawnTrackPos < 0.0f) {
			return;
		}
		
		foreach (PoliceAI car in carsPool) {
			if (!car.gameObject.active && car.policeType == policeType) { 
				
				// Integer Random.Range excludes the upper bound, so lanes 0 to 3.
				int newLane = Random.Range(0, 4);
				
				PoliceAI.SpawnData spawnData = new PoliceAI.SpawnData();
				spawnData.roadLane = newLane;
				spawnData.trackPos = spawnTrackPos;
				
				car.spawnTime = TimeManager.Instance.MasterSource.TotalTime;
				
				car.gameObject.SetActiveRecursively(true);
				car.Spawn(spawnData);
				
				// Positive when the car is behind the player; LateUpdate recycles cars once this
				// exceeds 40.
				car.distFromPlayer = playerTrackData.TrackPosition - spawnTrackPos;
				
				
				if (policeType == PoliceType.BASE1) {
					Base1Count++;
				}
				if (policeType == PoliceType.BASE2) {
					Base2Count++;
				}
				if (policeType == PoliceType.SHOOTER) {
					ShooterCount++;
				}
				Debug.Log("SPAWN "+car.policeType); 
				
				return;
			}
		}
		
		// Reached only when no inactive car of this type is left.
		Asserts.Assert(false);	
		
	}	
	
	/// <summary>
	/// Each copy is initialised while active, then parented under the level root and switched off,
	/// so it waits in the pool until SpawnPolice uses it.
	/// </summary>
	protected void InstanziatePolice(GameObject source) {
		GameObject inst = Instantiate(source) as GameObject;

		PoliceAI pol = inst.GetComponent<PoliceAI>();
		pol.playerRef = playerRef;
		pol.Initialize();
		
		inst.GetComponent<MovableLevelObject>().Initialize();		
		
		inst.transform.parent = LevelRoot.Instance.Root;

		inst.SetActiveRecursively(false);
		
		carsPool.Add(inst.GetComponent<PoliceAI>());
		
	}
	
	/// <summary>
	/// Mirrors the count increments in SpawnPolice; LateUpdate calls it only for active cars.
	/// </summary>
	private void DeactivatePolice(PoliceAI police) {
		
		Debug.Log("DeactivatePolice "+police.policeType);
		
		police.gameObject.SetActiveRecursively(false);
		
		if (police.policeType == PoliceType.BASE1) {
			Base1Count--;
		}
		if (police.policeType == PoliceType.BASE2) {
			Base2Count--;
		}		
		if (police.policeType == PoliceType.SHOOTER) {
			ShooterCount--;
		}	
	}
	
	private void Awake () {
		Asserts.Assert (null == PoliceManager.instance);
		PoliceManager.instance = this;
	}
	
	private void Start () {
		
		int carPrefabsCount = carPrefabs.Length;
		
		Asserts.Assert (carPrefabsCount > 0);
		
		int maxBase1Tmp = 0;
		int maxBase2Tmp = 0;
		int maxShooterTmp = 0;
		
		// For example, steps with base1 of 2, 4 and 3 give 4 pooled BASE1 copies.
		foreach (SpawnSetup curSpawnSetupData in spawnSetupData) {
			if (curSpawnSetupData.base1 > maxBase1Tmp) {
				maxBase1Tmp = curSpawnSetupData.base1;
			} 			
			if (curSpawnSetupData.base2 > maxBase2Tmp) {
				maxBase2Tmp = curSpawnSetupData.base2;
			} 			
			if (curSpawnSetupData.shooter > maxShooterTmp) {
				maxShooterTmp = curSpawnSetupData.shooter;
			} 			
		}
		
		for (int i = 0; i < carPrefabs.Length; ++i) {
			GameObject source = carPrefabs[i].gameObject;
			if (PoliceType.BASE1 == source.GetComponent<PoliceAI>().policeType) {
				for (int instCount = 0; instCount < maxBase1Tmp; ++instCount) {
					InstanziatePolice(source);
				}
			} else if (source.GetComponent<PoliceAI>().policeType == PoliceType.BASE2) {
				for (int instCount = 0; instCount < maxBase2Tmp; ++instCount) {
					InstanziatePolice(source);
				}
			} else if (source.GetComponent<PoliceAI>().policeType == PoliceType.SHOOTER) {
				for (int instCount = 0; instCount < maxShooterTmp; ++instCount) {
					InstanziatePolice(source);
				}
			} 
		}
		
		// Cached for the fraction used in LateUpdate; the activation window there reads the track
		// length fresh.
		trackLength = RacingManager.Instance.track.Length;
		
	}
	
	private void Update () {
	}
		
	private void LateUpdate () {
		
		float curTime = TimeManager.Instance.MasterSource.TotalTime;
		
		bool activate = false;
		// Spawning is allowed only between position 190 and 50 units before the end of the track.
		if (playerTrackData.TrackPosition > 190 && playerTrackData.TrackPosition < RacingManager.Instance.track.Length-50.0f) {
			activate = true;
		}
		
		// Player AI outside INIT stops spawning; the big truck, checked next, overrides both of
		// these tests.
		if (_aiEnabled && Gameplay.Instance.Status != Gameplay.GameplayStatus.INIT) {
			activate = false;
		}
		
		if (_bigTruckActivated) {
			activate = true;
		}
		
		if (activate) {	
			
			float nextSpawnTime = lastSpawnTime + spawnDeltaTime;
			
			if (curTime >= nextSpawnTime) {
				
				// Updated even when nothing spawns, so there is at most one attempt per
				// spawnDeltaTime.
				lastSpawnTime = curTime;
				
				float trackPositionPerc = playerTrackData.TrackPosition/trackLength;
				
				// A step's limits load only after the player passes its fraction; until then the
				// previous limits, or zero, stay in force.
				if (spawnSetupDataIdx < spawnSetupData.Length) {
					if (spawnSetupData[spawnSetupDataIdx].trackPositionPerc < trackPositionPerc) {
						maxBase1 = spawnSetupData[spawnSetupDataIdx].base1;
						maxBase2 = spawnSetupData[spawnSetupDataIdx].base2;
						maxShooter = spawnSetupData[spawnSetupDataIdx].shooter;
					} 						
				}
				
				
				if (ShooterCount < maxShooter) {
					SpawnPolice(PoliceType.SHOOTER);
				} else if (Base1Count < maxBase1) {
					SpawnPolice(PoliceType.BASE1);
				} else if (Base2Count < maxBase2) {
					SpawnPolice(PoliceType.BASE2);
				}
				
				// The index moves on only once the player has passed the step's fraction and every
				// count exactly equals its limit, so a step with lower limits than the counts already
				// active never advances.
				if (spawnSetupDataIdx < spawnSetupData.Length && spawnSetupData[spawnSetupDataIdx].trackPositionPerc < trackPositionPerc && ShooterCount == maxShooter && Base1Count == maxBase1 && Base2Count == maxBase2) {
					spawnSetupDataIdx++;
				}
								
				
			}
	
		} 
		
		
		// Recycling runs whenever player AI is off or the big truck is on, whether or not spawning
		// is active.
		if (!_aiEnabled || _bigTruckActivated) {
			
			foreach (PoliceAI police in carsPool) {			
				if (!police.gameObject.active) {
					continue;
				}
				
				// For example, a car spawned at 10 s with carMinLifeTime 4 can be recycled after
				// 14 s, if it is more than 40 units away and the game is not in INIT.
				if (curTime > police.spawnTime + carMinLifeTime && police.distFromPlayer > 40.0f && Gameplay.Instance.Status != Gameplay.GameplayStatus.INIT) { 
					DeactivatePolice(police);
				}
			}
		
			
		} 
		
	}
	
	private void OnDestroy () {
		Asserts.Assert (this == PoliceManager.instance);
		PoliceManager.instance = null;
	}
	 
};
