/*
 * Fires missiles subject to ammo and reload rules. Fire spawns a missile prefab at the launcher,
 * sets the launcher as the shooter and copies damage settings into it. It returns null when ammo
 * is gone or the reload is still running. The caller still sets the missile's direction and
 * initial velocity, and plays the launch sound.
 */
using UnityEngine;

public class MissileLauncher : MonoBehaviour
{
    public GameObject missileSource;
    public float reloadTime = 1.0f; // in seconds
    public int ammoCount = -1; // -1 means infinite ammo
    public float damage = 5.0f;
    public float damageRadius = 10.0f;

    /// <summary>
    /// -1 means no shot has been fired yet, so the first shot skips the reload check.
    /// </summary>
    private float lastShotTime = -1.0f;

    public float LastShotTime {
        get { return lastShotTime; }
        set { lastShotTime = value; }
    }

    /// <summary>
    /// The comparison is strict. With reloadTime 1 and a last shot at 5, firing is allowed only
    /// once time is past 6.
    /// </summary>
    public bool CanFire(float time) {
        return (lastShotTime == -1.0f || time > (reloadTime + lastShotTime));
    }

    public void PlayLaunchSound() {
        if(audio != null)
            SoundsManager.Instance.PlaySource(audio, false);
    }

    /// <summary>
    /// Repeats the CanFire rule using the master clock, and returns null when no missile was
    /// spawned.
    /// </summary>
    public Missile Fire() {
        Missile m = null;        
        if(ammoCount > 0 || ammoCount == -1)
        {
            float now = TimeManager.Instance.MasterSource.TotalTime;
            if(lastShotTime == -1.0f || now > (reloadTime + lastShotTime))
            {
                GameObject newObject = Instantiate(missileSource, this.transform.position, this.transform.rotation) as GameObject;
                Missile mis = newObject.GetComponent<Missile>();
                mis.SetShooter(gameObject);
                mis.Damage = damage;
                mis.DamageRadius = damageRadius;
                m = mis;
                lastShotTime = now;
                // Infinite ammo (-1) is never decremented, so it stays infinite.
                if(ammoCount != -1)
                    ammoCount --;
            }
        }	        
        return m;
    }
}
