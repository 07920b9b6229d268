/*
 * Keeps a fixed pool of traffic cars around the player and recycles them. Start creates carsCount
 * inactive cars, and InitTrafficBranches must have filled and sorted the traffic branch list
 * before any spawn, because FindBranch indexes into it. On its first frame Update spawns
 * carsOnStart cars. After that, LateUpdate spawns one more each time spawnDeltaTime of
 * master-clock time passes. SpawnCar picks a lane in turn, places the car trackPosRangeMax ahead
 * of the player on the branch under that point, activates the first unused pool car and broadcasts
 * Spawn to it. While the big truck is active or player AI is off, LateUpdate returns cars to the
 * pool once they have lived carMinLifeTime and left the window around the player.
 */
using UnityEngine;
using System.Collections.Generic;
using DALTETEC.Core;
using DALTETEC.Core.XMLSettings;
using DALTETEC.Racing;
using DALTETEC.Native.Common;

[AddComponentMenu("LH3/Traffic/TrafficManager")]
public class TrafficManager : MonoBehaviour
{
    protected static TrafficManager instance;
    /// <summary>
    /// Branches whose mask has bit 0 set are treated as traffic branches.
    /// </summary>
    public static int TrafficBranchMask = (1 << 0);
    public VehicleTrackData playerTrackData;
    /// <summary>
    /// Sets the pool size and caps how many cars can be active at once.
    /// </summary>
    public int carsCount = 10;
    /// <summary>
    /// Spawned all together on the first Update, then set to zero so it only happens once.
    /// </summary>
    public int carsOnStart = 4;
    public float spawnDeltaTime = 3.0f;
    public TrafficCar[] carPrefabs;
    /// <summary>
    /// Counts pool cars with used set; SpawnCar does nothing once this equals carsCount.
    /// </summary>
    protected int activeCarsCount = 0;

    private List<TrafficCar> carsPool = new List<TrafficCar>();
    protected List<TrackBranch> trafficBranches = new List<TrackBranch>();
    /// <summary>
    /// Master-clock time of the last timed spawn; starting at zero means the first timed spawn
    /// comes once total time reaches spawnDeltaTime.
    /// </summary>
    protected float lastSpawnTime = 0.0f;
    public float carMinLifeTime = 3.0f;
    /// <summary>
    /// Offsets from the player's track position; a car whose position falls outside [min, max] can
    /// be recycled, and max is also where new cars are placed.
    /// </summary>
    public float trackPosRangeMin = -10.0f;
    public float trackPosRangeMax = 40.0f;



    /// <summary>
    /// Goes up on every spawn attempt, including ones aborted for lack of a branch, and taken
    /// modulo 4 it gives the lane.
    /// </summary>
    protected int laneCounter = 0;


    #region properties

    public static TrafficManager Instance
    {
        get
        {
            return instance;
        }
    }
    #endregion



    /// <summary>
    /// Wraps the position onto one lap, measured from the track's start offset, then returns the
    /// traffic branch that contains it, or null when it lies in no traffic branch.
    /// </summary>
    protected TrackBranch FindBranch(float trackPos)
    {
        //-------------------------------------------------------------------
        Track track = RacingManager.Instance.track;
        //-------------------------------------------------------------------
        trackPos -= track.GetStartOffset();
        // Only one lap is added or removed: with length 1000 and offset 0, 1030 becomes 30 and -20
        // becomes 980.
        trackPos = trackPos < 0.0f ? trackPos + track.Length :
                                    (trackPos > track.Length ? trackPos - track.Length : trackPos);
        //-------------------------------------------------------------------
        TrackBranch findTrackBranch = new TrackBranch();
        findTrackBranch.startLength = trackPos;
        // Depends on the list being in the same order that Sort gave it in InitTrafficBranches,
        // and needs at least one branch.
        int branchIndex = trafficBranches.BinarySearch(findTrackBranch);
        // A negative result is the bitwise complement of the insertion index; ~ turns it back into
        // that index. An exact match counts as the insertion index after it.
        branchIndex = branchIndex >= 0 ? branchIndex + 1 : ~branchIndex;
        // With branch starts 0, 200 and 500, position 350 gives ~2, which becomes 2 and then 1,
        // the branch starting at 200; an exact hit on 200 at index 1 becomes 2 and then 1 as well.
        branchIndex = Mathf.Clamp(branchIndex - 1, 0, trafficBranches.Count - 1);
        //-------------------------------------------------------------------
        TrackBranch branch = trafficBranches[branchIndex];
        // Null when the position lies before the chosen branch's start or at or past its end, for
        // example in a gap between branches.
        return trackPos >= branch.startLength && branch.Length > (trackPos - branch.startLength) ? branch : null;
    }

    /// <summary>
    /// Does nothing when every pool car is already active or no traffic branch lies under the spawn
    /// point.
    /// </summary>
    protected void SpawnCar()
    {
        //-----------------------------------------------------------------------------
        if (carsCount == activeCarsCount)
        {
            return;
        }
        //-----------------------------------------------------------------------------
        int roadLane = laneCounter++ % 4;
        TrafficCar.SpawnData spawnData = new TrafficCar.SpawnData();
        spawnData.roadLane = roadLane;
        float dir = TrafficCar.GetDirectionFromLane(roadLane);
        spawnData.trackPos = dir >= 0.0f ? playerTrackData.TrackPosition + trackPosRangeMax : playerTrackData.TrackPosition + trackPosRangeMax;
        spawnData.trackBranch = FindBranch(spawnData.trackPos);
        //-----------------------------------------------------------------------------
        if (null == spawnData.trackBranch)
        {
            // No car is taken and activeCarsCount is unchanged, but the lane counter has already
            // moved on.
            return;
        }
        // Because activeCarsCount is below carsCount and the pool holds carsCount cars, an unused
        // car should exist here.
        foreach (TrafficCar trafficCar in carsPool)
        {
            if (!trafficCar.used)
            {
                trafficCar.used = true;
                trafficCar.spawnTime = TimeManager.Instance.MasterSource.TotalTime;
                trafficCar.gameObject.transform.position -= Vector3.up * 10.0f;
                trafficCar.gameObject.SetActiveRecursively(true);
                // Sends Spawn to every component under the car, with the lane, position and
                // branch.
                trafficCar.gameObject.BroadcastMessage("Spawn", spawnData);
                activeCarsCount++;
                return;
            }
        }
        //Shold never be here
        Asserts.Assert(false);
    }

    /// <summary>
    /// Collects the branch of each BranchNode under the track whose mask includes
    /// TrafficBranchMask, then sorts them so FindBranch can binary-search.
    /// </summary>
    public void InitTrafficBranches()
    {
        BranchNode[] allTrackNodes = RacingManager.Instance.track.gameObject.GetComponentsInChildren<BranchNode>();
        foreach (BranchNode node in allTrackNodes)
        {
            if ((node.Branch.mask & TrafficBranchMask) != 0)
            {
                trafficBranches.Add(node.Branch);
            }
        }
        trafficBranches.Sort();
    }

    #region MonoBahaviour



    void Awake()
    {
        // Only one TrafficManager may exist at a time; Instance points at it until OnDestroy.
        Asserts.Assert(null == instance);
        instance = this;
    }


    // Use this for initialization
    void Start()
    {
        // The pool holds carsCount cars, taking the prefabs in turn.
        int trafficCarCount = carPrefabs.Length;
        Asserts.Assert(trafficCarCount > 0);
        for (int i = 0; i < carsCount; ++i)
        {
            // With 3 prefabs and 10 cars, the prefab indices run 0, 1, 2, 0, 1, 2, 0, 1, 2, 0.
            GameObject carGO = carPrefabs[i % trafficCarCount].gameObject;
            GameObject trafficCarRoot = Instantiate(carGO) as GameObject;
            carsPool.Add(trafficCarRoot.GetComponent<TrafficCar>());
            trafficCarRoot.transform.parent = LevelRoot.Instance.Root;
            // Pool cars stay inactive until SpawnCar picks them.
            trafficCarRoot.SetActiveRecursively(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Runs on the first frame, after Start has filled the pool.
        if (carsOnStart > 0)
        {

            for (int i = 0; i < carsOnStart; ++i)
            {
                SpawnCar();
            }
            carsOnStart = 0;
        }
    }


    void LateUpdate()
    {
        // If the last spawn was at 6 and the delta is 3, the next spawn happens at 9 or later;
        // storing the actual time rather than the scheduled one means a late frame does not
        // trigger catch-up spawns.
        float nextSpawnTime = lastSpawnTime + spawnDeltaTime;
        float totalTime = TimeManager.Instance.MasterSource.TotalTime;
        if (totalTime >= nextSpawnTime)
        {
            lastSpawnTime = totalTime;
            SpawnCar();
        }
        // Recycling only happens while the big truck is active or player AI is off.
        if (_bigTruckActivated || !_aiEnabled)
        {
            float minPos = playerTrackData.TrackPosition + trackPosRangeMin;
            float maxPos = playerTrackData.TrackPosition + trackPosRangeMax;
            foreach (TrafficCar trafficCar in carsPool)
            {
                if (!trafficCar.used)
                {
                    continue;
                }
                float trafficPos = trafficCar.TrackPosition;
                // A car keeps its grace period for carMinLifeTime seconds after it is spawned,
                // even when it is out of range.
                if (totalTime <= trafficCar.spawnTime + carMinLifeTime)
                {
                    continue;
                }
                //------------------------------------
                if (trafficPos <= maxPos && trafficPos >= minPos)
                {
                    continue;
                }
                // With the player at 500 and the default range, the window is 490 to 540, so a car
                // at 480 is deactivated and can be spawned again.
                trafficCar.used = false;
                trafficCar.gameObject.SetActiveRecursively(false);
                activeCarsCount--;
            }
        }
    }

    void OnDestroy()
    {
        Asserts.Assert(this == instance);
        instance = null;
    }
    #endregion


    /// <summary>
    /// Sets the flag that LateUpdate checks before recycling cars.
    /// </summary>
    private void IsPlayerAiEnabled(bool flag)
    {
        _aiEnabled = flag;
    }


    protected bool _aiEnabled = false;
    protected bool _bigTruckActivated = false;


    /// <summary>
    /// While this flag is set, LateUpdate recycles cars even when player AI is off.
    /// </summary>
    public void BigTruckActivated()
    {
        _bigTruckActivated = true;
    }

    public void BigTruckDeactivated()
    {
        _bigTruckActivated = false;
    }



}
