/*
 * Runs one trap. Start finds the child named "trap". For most types it caches colliders named
 * rb_box and, for Final, hides signs that do not match the current level; for PoliceBlock it
 * collects the police cars and shifts the cone instead. Gate traps also pick a random gate and
 * move the cone to it. Activate runs once: it disables the cached colliders, spawns explosions and
 * plays the sound, then either plays the trap animation or throws the police cars. Objects that
 * enter before the particles start are queued in innerGos. Once the animation passes halfway,
 * Update starts the particles and destroys the queued objects; after that, any object that enters
 * is hit at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[AddComponentMenu("LH3/TrapBehaviour")]
public class TrapBehaviour : MonoBehaviour
{
    /// <summary>
    /// Also passed to ShowCinematicCam, which is why Truck is listed even though no trap here uses
    /// it.
    /// </summary>
    public enum TrapType
    {
        Sign,
        Overpass,
        Gate,
        PoliceBlock,
        Final,
		Truck
    }

    #region public data
    public TrapType trapType = TrapType.Sign;
    public GameObject explSource = null;
    #endregion

    #region protected data
    protected bool _activated = false;
    /// <summary>
    /// Set once the activation effect has fired; until then, entering objects are queued instead of
    /// damaged.
    /// </summary>
    protected bool _particlesActivated = false;
    protected Transform trap = null;
    protected Transform trapParticles = null;
    public Material burnedMat = null;

    /// <summary>
    /// Non-trigger objects currently inside the trap that are waiting for the effect.
    /// </summary>
    protected List<GameObject> innerGos = new List<GameObject>();
    protected List<Transform> policeBlockCars = new List<Transform>();
    /// <summary>
    /// Colliders of children named rb_box, disabled when the trap activates.
    /// </summary>
    protected List<BoxCollider> rbStaticList = new List<BoxCollider>();
    /// <summary>
    /// Marker objects; one explosion is spawned at each of them.
    /// </summary>
    public List<GameObject> trapExplosionList = new List<GameObject>();

    #endregion

    #region properties
    /// <summary>
    /// The setter writes the flag directly, so setting it back to false lets Activate run again.
    /// </summary>
    public bool Activated
    {
        get
        {
            return _activated;
        }
        set
        {
            _activated = value;
        }
    }
    #endregion

    public void Activate()
    {
        // Keeps the activation effects to a single run.
        if (_activated == false)
        {
            Debug.Log("******** Activate TRAP ");
            foreach (BoxCollider box in rbStaticList)
            {
                box.enabled = false;
            }
            //-----------------------
            {
                foreach (GameObject go in trapExplosionList)
                {
                    // Each explosion appears at its marker at four times its normal scale.
                    GameObject g = GameObject.Instantiate(explSource, go.transform.position, Quaternion.identity) as GameObject;
                    g.transform.position = go.transform.position;
                    g.transform.localScale = Vector3.one * 4;
                }
            }
            //-----------------------
            if (audio != null)
            {
                // Plays this object's AudioSource when it has one.
                SoundsManager.Instance.PlaySource(audio, false);
            }
            _activated = true;
            if (trapType != TrapType.PoliceBlock)
            {
                // Plays the default clip on the trap's Animation.
                trap.animation.Play();
            }
            else
            {
                foreach (Transform child in policeBlockCars)
                {
                    Vector3 offset = new Vector3();
                    // A random offset of up to 0.9 on x and z moves the impulse off centre, so
                    // each car spins differently.
                    offset.x = UnityEngine.Random.Range(-0.9f, 0.9f);
                    offset.z = UnityEngine.Random.Range(-0.9f, 0.9f);
                    // An upward impulse of 20000 at that offset point.
                    child.rigidbody.AddForceAtPosition(Vector3.up * 20000.0f, child.position + offset, ForceMode.Impulse);
                    // Sets the material's _Damage property to 1.
                    child.gameObject.renderer.material.SetFloat("_Damage", 1.0f);
                }
            }
        }
    }
    private void Start()
    {
        Debug.Log("******** TrapCartBehaviour Start: ");
        _activated = false;
        if (trapType != TrapType.PoliceBlock)
        {
            trap = transform.Find("trap");
            // PingPong lets normalizedTime pass 0.5, which Update waits for.
            trap.animation["trap_activation"].wrapMode = WrapMode.PingPong;
            trap.animation["trap_activation"].speed = 1.0f;
            trap.animation.Stop();
            foreach (Transform t in transform)
            {
                if (t.name.StartsWith("rb_box"))
                {
                    rbStaticList.Add(t.GetComponent<BoxCollider>());
                }
            }


            if (trapType == TrapType.Final)
            {

                string levelName = string.Empty;
                // Level ids 1 to 5 each map to a name prefix for the Final trap's signs.
                switch (Gameplay.Instance.LevelId)
                {
                    case 1: levelName = "FortSumner"; break;
                    case 2: levelName = "Wichita"; break;
                    case 3: levelName = "PineBluff"; break;
                    case 4: levelName = "Madison"; break;
                    case 5: levelName = "Washington"; break;
                }

                foreach (Transform t in trap)
                {
                    if (t.name.StartsWith("signs"))
                    {
                        foreach (Transform cc in t)
                        {
                            // Within each child whose name starts with "signs", children whose
                            // names lack the level prefix are hidden.
                            if (!cc.gameObject.name.StartsWith(levelName))
                            {
                                cc.gameObject.active = false;
                            }
                        }
                    }
                }

            }

        }
        else
        {
            trap = transform.Find("trap");
            foreach (Transform t in trap)
            {
                if (t.name.StartsWith("police_chassis"))
                {
                    policeBlockCars.Add(t);
                    Debug.Log("******** police_chassis " + t.name);
                }
            }
            // Random.Range with ints gives -2 to 1, so the cone moves -7, -3.5, 0 or 3.5 along the
            // trap's right axis.
            Vector3 offset = trap.right * (UnityEngine.Random.Range(-2,2) * 3.5f);
            Transform coneGo = transform.parent.Find("trap_cone");
            coneGo.position = coneGo.transform.position+offset;
        }
        trapParticles = transform.parent.Find("trap_particles");

        if (trapType == TrapType.Gate)
        {
            // Gives 1 to 4, which places the cone at -10.5, -3.5, 3.5 or 10.5 along the trap's
            // right axis.
            int gateOpenedId = UnityEngine.Random.Range(1, 5);
            // Found only for the log line.
            Transform gateOpened = trap.FindChild("crash_gate" + gateOpenedId);
            Vector3 bonePos = trap.position + trap.right * (-17.5f+gateOpenedId*7.0f);
            Transform coneGo = transform.parent.Find("trap_cone");
            coneGo.position = bonePos;
            Debug.Log("******** gateOpenedId " + gateOpenedId+" gateOpened "+gateOpened);
        }

    }

    /// <summary>
    /// Ignores trigger colliders. On a Gate trap, an object named "truck" activates it. Otherwise
    /// an object is either hit at once or queued, depending on whether the effect has already
    /// fired.
    /// </summary>
    private void OnTriggerEnter(Collider collider)
    {
        //-----------------------
        if (collider.isTrigger)
        {
            return;
        }
        //-----------------------
        if (trapType == TrapType.Gate)
        {
            if (collider.gameObject.name.Equals("truck"))
            {
                Activate();
                return;
            }
        }
        //-----------------------
        if (_activated && _particlesActivated)
        {
            Health goh = collider.gameObject.GetComponent<Health>();
            // Objects named veh_chassis_rb are spared even when they have Health.
            if(goh!=null && goh.name!="veh_chassis_rb")
            {
                VehiclePhysicsSimple gvh = collider.gameObject.GetComponent<VehiclePhysicsSimple>();
                if (gvh != null)
                {
                    // Cuts speed to 10 percent before the lethal damage.
                    gvh.rigidbody.velocity = gvh.rigidbody.velocity * 0.1f;
                }
                goh.ApplyDamage(100000.0f, Vector3.zero);
            }
        }
        else
        {
            // Queued whether or not it has Health; the Health check happens later in Update.
            innerGos.Add(collider.gameObject);
        }
    }

    /// <summary>
    /// Removes a leaving object so that only objects still inside when the effect fires are hit.
    /// </summary>
    private void OnTriggerExit(Collider collider)
    {
        //-----------------------
        if (collider.isTrigger)
        {
            return;
        }
        //-----------------------
        innerGos.Remove(collider.gameObject);
    }

    // Update is called once per frame
    private void Update()
    {
        if (_activated)
        {
            // PoliceBlock traps have no animation, so 1 makes the effect fire on the first Update
            // after activation.
            float animValue = 1.0f;
            if (trapType != TrapType.PoliceBlock)
            {
                animValue = trap.animation["trap_activation"].normalizedTime;
            }
            // Fires once, when the animation passes halfway.
            if (_particlesActivated == false && animValue > 0.5f)
            {
                if (trapType != TrapType.PoliceBlock)
                {
                    trapParticles.particleSystem.Play();
                }
                _particlesActivated = true;

                foreach (GameObject go in innerGos)
                {
                    // Skips queued objects that were destroyed while waiting.
                    if (null == go)
                        continue;
                    Health goh = go.gameObject.GetComponent<Health>();
                    if(goh!=null && goh.name!="veh_chassis_rb")
                    {
                        VehiclePhysicsSimple gvh = go.gameObject.GetComponent<VehiclePhysicsSimple>();
                        if (gvh != null)
                        {
                            // Here speed is cut to 30 percent, not the 10 percent used in
                            // OnTriggerEnter.
                            gvh.rigidbody.velocity = gvh.rigidbody.velocity * 0.3f;
                        }
                        goh.ApplyDamage(100000.0f, Vector3.zero);
                    }
                }
                // After clearing, both flags are true, so OnTriggerEnter damages newcomers
                // directly.
                innerGos.Clear();
            }
        }
    }

}
