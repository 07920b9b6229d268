/*
 * Spawns the helicopter at set points along the race. Each entry in spawnSetupData gives a
 * fraction of the track length; the entries are used in order, one at a time. In LateUpdate, once
 * the player passes the next fraction, the controller places the helicopter just behind the
 * player. This only happens while player AI is off and the helicopter is inactive.
 */
using UnityEngine;
using System;

using DALTETEC.Core;
using DALTETEC.Math;

// We spawn the Helicopter.
public class HelicopterSpawnController : MonoBehaviour
{
    protected static HelicopterSpawnController instance;

    public GameObject player = null;
    public SpawnSetupData[] spawnSetupData = null;
    public Helicopter helicopter = null;

    [Serializable]
    public class SpawnSetupData
    {
        public float trackposPerc;
        public float timeLenght;
    }

    public class SpawnInfo
    {
        public float trackpos;
        public float startVel;
        public float timeLenght;
    }

    public static HelicopterSpawnController Instance
    {
        get { return instance; }
    }

    protected VehicleTrackData  playerTrackData = null;
    protected VehiclePhysics    playerPhysics = null;
    protected float             trackLength = 0f;
    protected int               spawnSetupDataIdx = 0;
    protected bool              _aiEnabled = false;

    private void IsPlayerAiEnabled(bool flag)
    {
        _aiEnabled = flag;
    }


    protected void SpawnHelicopter(SpawnSetupData spawnSetupData)
    {
        float factor = 1.0f - playerPhysics.Speed * 0.001f;
        // Example: at speed 100 the factor is 0.9, so the helicopter appears 5 + 4.5 = 9.5 units
        // behind the player.
        float trackPos = playerTrackData.TrackPosition - 5.0f - factor * 5.0f;

        // Near the start of the track the position would be negative, so nothing spawns and the
        // same entry is tried again on the next frame.
        if(trackPos < 0)
            return;
        
        SpawnInfo spawnInfo = new SpawnInfo();
        spawnInfo.trackpos = trackPos;
        // The helicopter starts at the player's speed, so it does not lag or jump at first.
        spawnInfo.startVel = playerPhysics.CurrentSpeed;
        spawnInfo.timeLenght = spawnSetupData.timeLenght;

        helicopter.BroadcastMessage("Spawn", spawnInfo);
    }

    private void Awake()
    {
        Asserts.Assert(null == instance);
        instance = this;
    }

    // Use this for initialization
    private void Start()
    {
        playerTrackData = player.GetComponent< VehicleTrackData >();
        playerPhysics   = player.GetComponent< VehiclePhysics    >();

        // A value of -1 marks the length as unread; it is fetched on the first LateUpdate.
        trackLength = -1f;
    }
    
    private void LateUpdate()
    {
        if(trackLength == -1f)
        {
            trackLength = RacingManager.Instance.track.Length;
        }

        if(_aiEnabled)
            return;

        if( helicopter.Activate )
            return;

        float trackPerc = playerTrackData.TrackPosition / trackLength;

        if(spawnSetupDataIdx < spawnSetupData.Length && spawnSetupData[spawnSetupDataIdx].trackposPerc < trackPerc)
        {
            SpawnHelicopter(spawnSetupData[spawnSetupDataIdx]);
            // The index moves on only if the spawn actually activated the helicopter, so a skipped
            // spawn is retried.
            if( helicopter.Activate )
                spawnSetupDataIdx += 1;
        }
    }

    private void OnDestroy()
    {
        Asserts.Assert(this == instance);
        instance = null;
    }
}
