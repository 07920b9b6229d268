/*
 * Flies a missile that speeds up along a set direction until it hits something or its lifetime
 * runs out. The launcher or caller sets the shooter, direction and initial velocity before Start
 * runs. Start gives the rigidbody that velocity and ignores collisions with the shooter. On the
 * first collision the missile spawns an explosion, broadcasts the damage data to the level root,
 * hides itself, and destroys itself four seconds later.
 */
using UnityEngine;

public class Missile : MonoBehaviour
{
    /// <summary>
    /// The payload sent with the OnMissileExplosion broadcast to everything under the level root.
    /// </summary>
    public struct MissileExplosionData
    {
        public Vector3 explPos, dir;
        public float damage;
        public float damageRadius;
    };

    public GameObject explSource;

    /// <summary>
    /// Seconds of flight, measured on the master clock, before the missile removes itself
    /// unexploded.
    /// </summary>
    public float lifeTime = 10.0f;
    public float damage = 5.0f;
    public float damageRadius = 10.0f;
    /// <summary>
    /// Scaled by 500 and the frame delta in Update before it is applied as force.
    /// </summary>
    public float acc = 10000.0f;
    private float startTime;
    
    private Vector3 _initialVel = new Vector3(0,0,0);

    private Rigidbody _rb;

    public float Damage {
        get { return damage; }
        set { damage = value; }
    }
    public float DamageRadius {
        get { return damageRadius; }
        set { damageRadius = value; }
    }
    public Vector3 Dir {
        get { return _dir; }
        set { _dir = value; }
    }
    public float Acc {
        get { return acc; }
        set { acc = value; }
    }
    public Rigidbody Rb {
        get { return _rb; }
    }

    public GameObject Shooter {
        get { return _shooterRef; }
        set { _shooterRef = value; }
    }

    public void SetDir(Vector3 dir) {
        _dir = dir;
    }

    public void SetShooter(GameObject shooter) {
        _shooterRef = shooter;
    }

    public void SetInitialVel(Vector3 initialVel) {
        _initialVel = initialVel;
    }

    private Vector3 _dir;

    private  GameObject _shooterRef;

    /// <summary>
    /// _shooterRef must be set before this runs, because its collider is read without a null check
    /// on the shooter itself.
    /// </summary>
    void Start ()
    {
        startTime = TimeManager.Instance.MasterSource.TotalTime;
        _rb = gameObject.GetComponent<Rigidbody>();
        _rb.velocity = _initialVel;
        if(_shooterRef.collider != null)
            Physics.IgnoreCollision(_rb.collider, _shooterRef.collider);
        // -1 marks the missile as not yet exploded. OnCollisionEnter and Update both branch on it.
        explTime = -1;
        if(audio != null)
            SoundsManager.Instance.PlaySource(audio, false);
    }

    void OnCollisionEnter(Collision collision) {
        // Only the first collision triggers an explosion. Later contacts while the hidden object
        // lingers are ignored.
        if(explTime != -1)
            return;
        float now = TimeManager.Instance.MasterSource.TotalTime;
        GameObject newObject = Instantiate(explSource, this.transform.position, this.transform.rotation) as GameObject;
        Explosion expl = newObject.GetComponent<Explosion>();
        expl.TimeLength = 1.5f;
        expl.ScaleFactor = 100.0f;
        expl.startExpl(now);
        MissileExplosionData dat = new MissileExplosionData();
        dat.damage = Damage;
        dat.damageRadius = DamageRadius;
        dat.explPos = transform.position;
        dat.dir = _dir;
        // Every component under the level root that has an OnMissileExplosion method receives the
        // damage data.
        LevelRoot.Instance.BroadcastMessage("OnMissileExplosion", dat);

        explTime = now;
        // The object is hidden and its particles stopped rather than destroyed, and Update removes
        // it four seconds after the explosion.
        gameObject.GetComponent<MeshRenderer>().enabled = false;
        gameObject.GetComponent<ParticleSystem>().Stop();
        if(audio != null)
            audio.Stop();
    }

    private float explTime;

	void Update ()
	{
        float now = TimeManager.Instance.MasterSource.TotalTime;
        if(explTime == -1) {
            // With acc 10000 and a 0.02-second frame, 10000 × 500 × 0.02 gives 100000 units of
            // force along _dir in that frame.
            _rb.AddForce(_dir * acc * 500 * TimeManager.Instance.MasterSource.DeltaTime);
            gameObject.transform.LookAt(gameObject.transform.position + _dir);
            if(now - startTime > lifeTime ) {
                gameObject.SetActiveRecursively(false);            
                Destroy(gameObject);        
            }            
        } else {
            if(now - explTime > 4.0f) {
                gameObject.SetActiveRecursively(false);            
                Destroy(gameObject);        
            }            
        }
	}
}
