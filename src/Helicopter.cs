/*
 * Flies a helicopter along the race track ahead of the player and fires missiles back at them.
 * Spawn places it on the player's track branch and marks it active. FixedUpdate then runs the
 * whole behaviour each physics step: speed control relative to the player, smoothed facing and
 * tilt, a two-phase missile launch, propeller spin and the exit check. State shared across steps
 * includes the launcher round-robin index, the per-muzzle launch timestamps and the previous
 * position used for tilt. Start must run before Spawn or FixedUpdate, because it fills the
 * component and propeller references they read.
 */
using UnityEngine;
using System;
using DALTETEC.AI;

using DALTETEC.Core;
using DALTETEC.Math;

public class Helicopter : MonoBehaviour
{
    protected static Helicopter instance;

    public GameObject player = null;

    public static Helicopter Instance
    {
        get { return instance; }
    }

    protected VehicleTrackData      playerTrackData = null;
    protected VehiclePhysics        playerPhysics = null;
    protected VehicleTrackData      trackData = null;

    protected MissileLauncher[] missileLauncher = null;
    protected int missileLauncherId = 0;
    
    protected Muzzle[]              muzzleList = null;
    /// <summary>
    /// A value of -1 means no launch is pending for that index; otherwise it holds the time the
    /// muzzle flash began.
    /// </summary>
    protected float[]               muzzleListTimer = {-1,-1};

    protected bool                  _aiEnabled = false;
    protected bool                  _bigTruckActivated = false;
    
    protected bool                  _active = false;
    protected DALTETECVector3            _pos = new DALTETECVector3();
    protected DALTETECVector3            _dir = new DALTETECVector3();
    protected DALTETECVector3            _gfxdir = new DALTETECVector3();
    protected float                 _vel = 0f;
    /// <summary>
    /// Ramps toward +1 or -1 at _accGain or _brakeGain per second, then scales a 15 units/s²
    /// velocity change.
    /// </summary>
    protected float                 _acc = 1f;
    protected float                 _accGain = 50f;
    protected float                 _brakeGain = 50f;
    protected bool                  _goOut = false;
    protected float                 _startTime;
    protected float                 _timeLenght = 55f;

    public float                    maxVel = 160.0f * VehicleUtils.ToMetersPerSecs;
    
    protected Transform             _mainPropeller = null;
    protected Transform             _backPropeller = null;
    
    protected Vector3               _prevDir;
    protected Vector3               _prevPos;
    
    protected Vector3               futureMissileDir;

    public float                    TimeLenght
    {
        get { return _timeLenght; }
        set { _timeLenght = value; }
    }

    public bool                     GoOut
    {
        get { return _goOut; }
        set { _goOut = value; }
    }
    
    /// <summary>
    /// When set to false, every launcher's LastShotTime is stamped with the current time, so their
    /// shot timing counts from this moment.
    /// </summary>
    public void IsPlayerAiEnabled(bool flag)
    {
        _aiEnabled = flag;
        
        if(!_aiEnabled)
        {
            float totalTime = TimeManager.Instance.MasterSource.TotalTime;
            
            foreach(MissileLauncher launcher in missileLauncher)
            {
                launcher.LastShotTime = totalTime;
            }
        }
    }
    
    public void BigTruckActivated()
    {
        _bigTruckActivated = true;
    }
    
    public void BigTruckDeactivated()
    {
        _bigTruckActivated = false;
    }

    public void Spawn(HelicopterSpawnController.SpawnInfo spawnInfo)
    {
        // The spawn point is evaluated on the player's own branch and mask, at offset 0, so the
        // helicopter appears on the player's route.
        RacingManager.Instance.track.EvaluateAt(playerTrackData.TrackBranch, spawnInfo.trackpos, 0f, playerTrackData.branchesMask,
                                                out _pos, out _dir);

        transform.position = _pos;
        transform.LookAt(_pos + _dir, Vector3.up);

        _startTime = TimeManager.Instance.MasterSource.TotalTime;

        _vel = spawnInfo.startVel;
        _timeLenght = spawnInfo.timeLenght;

        _gfxdir = _dir;
        gameObject.SetActiveRecursively(true);
        _goOut = false;
        
        _prevPos = _pos;
        _prevDir = transform.forward;
        
        _active = true;
        
        if(audio != null)
        {
            SoundsManager.Instance.PlaySource(audio, false);
        }
     
        Debug.Log("HELICOPTER SPAWNED");
    }

    private void Deactivate()
    {
        _active = false;
        // The object stays active and is only dropped 50 units out of view; FixedUpdate stops
        // moving it because _active is false.
        gameObject.transform.position += Vector3.up * -50;
        
        if(audio != null)
        {
            audio.Stop();
        }
    }

    public bool Activate
    {
        get { return _active; }
        set { _active = value; }
    }

    private void Awake()
    {
        // Only one helicopter may exist, because Instance is a single static slot.
        Asserts.Assert(null == instance);
        instance = this;
        transform.position -= Vector3.up * 10;
    }

    // Use this for initialization
    private void Start()
    {
        playerTrackData = player.GetComponent< VehicleTrackData >();
        playerPhysics    = player.GetComponent< VehiclePhysics >();
        trackData = gameObject.GetComponent< VehicleTrackData >();
        
        missileLauncher = gameObject.GetComponentsInChildren<MissileLauncher>();

        muzzleList = gameObject.GetComponentsInChildren<Muzzle>();

        // Only the direct children of objects whose names start with "police_copter" are searched;
        // if several match, the last one found is kept.
        foreach (Transform copter in transform)
        {
            if (copter.name.StartsWith("police_copter"))
            {
                foreach (Transform child in copter)
                {
                    if (child.name.StartsWith("MainPropeller"))
                    {
                        _mainPropeller = child;
                    }
                    else if (child.name.StartsWith("BackPropeller"))
                    {
                        _backPropeller = child;
                    }   
                }   
            }
        }
    }

    private void FixedUpdate()
    {
        if (!_active) return;

        _dir = trackData.TokenTangent;
        float dt = Time.fixedDeltaTime;
        float totalTime = TimeManager.Instance.MasterSource.TotalTime;

        // A positive value means the player is ahead of the helicopter along the track.
        float distFromPlayer = playerTrackData.TrackPosition - trackData.TrackPosition;
        // The offset of 65 makes the helicopter settle about 65 units ahead of the player; while
        // leaving, the offset of -180 instead drives it back until the player is 180 units ahead.
        float distFromPlayerLocalNorm = distFromPlayer + 65f;

        if (_goOut)
        {
            distFromPlayerLocalNorm = distFromPlayer - 180f;
        }

        float targetVel = _vel;
        float localNormFactor = 1f;

        if(distFromPlayerLocalNorm > 0)
        {
            if(distFromPlayerLocalNorm > 50f)
            {
                distFromPlayerLocalNorm = 50;
            }

            // Example: with the helicopter 20 ahead, the value is 45, the factor is 1 + 0.85·0.9 =
            // 1.765, and at a player speed of 30 the target is 10 + 52.95 = 62.95.
            localNormFactor = 1.0f + 0.85f*(distFromPlayerLocalNorm / 50.0f);
            targetVel = 10.0f + playerPhysics.CurrentSpeed * localNormFactor;
        }
        else
        {
            if(distFromPlayerLocalNorm < -10f)
            {
                distFromPlayerLocalNorm = -10;
            }

            // Past the hold point the target falls to between 0 and -10, so the helicopter slows
            // and may move backwards along the tangent.
            localNormFactor = distFromPlayerLocalNorm / 10.0f;
            targetVel = 10.0f * localNormFactor;
        }
        
        if(playerPhysics.EngineNitroPower > 0)
        {
            targetVel *= 0.75f;
        }
        
        if(_vel < targetVel)
        {
            // At the 50 gain, a 0.02 s step changes _acc by a full 1, so it swings almost
            // immediately between the limits.
            _acc += dt * _accGain;
            
            if(_acc > 1f)
                _acc = 1f;
        }
        else if(_vel > targetVel)
        {
            _acc -= dt * _brakeGain;
            
            if(_acc < -1f)
                _acc = -1f;
        }

        _vel += _acc * 15f * dt;
        _pos += _vel * dt * _dir;

        // Update gameObject position:
        DALTETECVector3 vecNewPos = _pos;
        // Physics runs on _pos on the track; the visible model is drawn 10 units above it.
        float yAdj = 10.0f;
        vecNewPos.IncrementBy(DALTETECVector3.up * yAdj);
        gameObject.transform.position = vecNewPos;

        DALTETECVector3 desiredDir;
        // While the player is more than 2 units ahead, the helicopter faces along the track;
        // otherwise it turns toward the player, with the vertical part damped by 0.75.
        if(distFromPlayer > 2)
        {
            desiredDir = _dir;
        }
        else
        {
            Vector3 playerDir = player.transform.position - gameObject.transform.position;
            desiredDir = playerDir.normalized;
            desiredDir.y *= 0.75f;
            desiredDir.Normalize();
        }
        
        _gfxdir = DALTETECVector3.Lerp(_gfxdir, desiredDir, dt * 2.35f);
        gameObject.transform.LookAt(vecNewPos + _gfxdir, DALTETECVector3.up);
        
        // Uses the velocity since the last step, read in the new facing frame, to set pitch and
        // roll angles in degrees. LookAt resets the rotation on every step, so this tilt is
        // rebuilt each time and does not build up.
        Vector3 deltaPos = ( gameObject.transform.position - _prevPos ) / dt;
        float forwardInc = Vector3.Dot(deltaPos , -gameObject.transform.forward );
        float rightInc = Vector3.Dot(deltaPos , -gameObject.transform.right );
        
        // Guards against a NaN velocity, for example when dt is zero.
        if(float.IsNaN(forwardInc)) forwardInc = 0;
        if(float.IsNaN(rightInc)) rightInc = 0;

        forwardInc *= 0.25f;
        rightInc *= 0.35f;
        
        Quaternion myForwardRot = Quaternion.AngleAxis(forwardInc, Vector3.forward );
        Quaternion myRightRot = Quaternion.AngleAxis(rightInc, Vector3.right );

        gameObject.transform.rotation = gameObject.transform.rotation * myForwardRot * myRightRot;
        
        // Leads the target by 0.55 s of the player's rigidbody velocity.
        Vector3 futurePlayerPos = player.transform.position + playerPhysics.rigidbody.velocity*0.55f;
        Vector3 missileDir = new Vector3(futurePlayerPos.x, futurePlayerPos.y, futurePlayerPos.z) - missileLauncher[missileLauncherId].transform.position;
        missileDir = missileDir.normalized;

        // Launches happen only while the helicopter is 45 to 85 units ahead, player AI is off, and
        // the current launcher points within 5 degrees of the aim, measured in the horizontal
        // plane.
        if(distFromPlayer < -45 && distFromPlayer > -85 && !_aiEnabled)
        {
            Vector3 dirLauncher = missileLauncher[missileLauncherId].transform.forward;
            dirLauncher.y = 0;
            
            Vector3 dirMissile = missileDir;
            dirMissile.y = 0;
            
            if(Vector3.Angle(dirLauncher,dirMissile) < 5)
            {
                if(missileLauncher[missileLauncherId].CanFire(totalTime) && muzzleListTimer[missileLauncherId] == -1)
                {
                    muzzleListTimer[missileLauncherId] = totalTime;
                    muzzleList[missileLauncherId].startMuzzle(totalTime);
                    // The aim is frozen here, so the missile fired 0.5 s later follows this
                    // direction rather than the player's newer position.
                    futureMissileDir = missileDir;
                    missileLauncher[missileLauncherId].SendMessage("PlayLaunchSound");
                }       
            }
        }
        
        // This is the second phase of a launch. If Fire returns null, the timestamp stays set and
        // firing is retried on every step.
        if(muzzleListTimer[missileLauncherId] != - 1 && totalTime - muzzleListTimer[missileLauncherId] > 0.5f)
        {
            Missile m = missileLauncher[missileLauncherId].Fire();
            if(m != null)
            {
                muzzleListTimer[missileLauncherId] = -1;
                m.SetDir(futureMissileDir);
                m.Acc = 0;
                m.SetInitialVel(futureMissileDir * 100f);
                // Launchers are used in turn. The next launcher's LastShotTime is set to now, so
                // its timing starts from this shot.
                missileLauncherId++;
                if(missileLauncherId == missileLauncher.Length) missileLauncherId = 0;
                missileLauncher[missileLauncherId].LastShotTime = totalTime;
            }
        }

        _mainPropeller.RotateAroundLocal(Vector3.up, dt * 15.0f);
        _backPropeller.RotateAroundLocal(Vector3.right, dt * 10.0f);
        
        _prevPos = gameObject.transform.position;

        if (!_goOut)
        {
            // Once _timeLenght seconds have passed since Spawn, the helicopter starts to leave.
            if(totalTime - _startTime > _timeLenght)
            {
                _goOut = true;
            }
        }
        else if (distFromPlayer > 30.0f)
        {
            // While leaving, it is removed once the player is more than 30 units ahead. This
            // happens unless player AI is on and the big truck is not active.
            if (!_aiEnabled || _bigTruckActivated)
            {
                Deactivate();
            }
        }
    }

    private void OnDestroy()
    {
        Asserts.Assert(this == instance);
        instance = null;
    }
}
