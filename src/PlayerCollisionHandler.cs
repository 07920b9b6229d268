/*
 * Turns physics contacts and missile blasts into damage, body deformation, hit effects and camera
 * shake for the player vehicle. Start caches Health and VehiclePhysics from the same object, and
 * both handlers depend on them. A collision causes damage only when the impact runs along the
 * travel direction. It then sends a morph amount, and a hit point past a threshold set by what was
 * struck, to the parent hierarchy.
 */
using DALTETEC.Math;
using UnityEngine;

public class PlayerCollisionHandler : MonoBehaviour
{
    protected Health healthRef;
    protected VehiclePhysics vehiclePhysics;

    private void Start()
    {
        healthRef = gameObject.GetComponent<Health>();
        vehiclePhysics = gameObject.GetComponent<VehiclePhysics>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        Vector3 normVel = vehiclePhysics.Velocity;

        // Compute relative velocity 
        float relVelocity = Vector3.Dot(collision.relativeVelocity, normVel.normalized);

        // Apply damage

        if (relVelocity > 0.0f)
        {
            // The projected speed itself is the damage amount.
            healthRef.ApplyDamage(relVelocity);

            float deformation = (100.0f - healthRef.Energy) * 0.01f;

            deformation *= 0.5f;

            // Example: Energy 60 gives (100-60)*0.01 = 0.4, halved to 0.2, so sqrt ≈ 0.447 is
            // sent; results at or below 0.01 send 0.
            transform.parent.gameObject.BroadcastMessage("SetMorph", deformation > 0.01 ? DALTETECMath.Sqrt(deformation) : 0.0f, SendMessageOptions.DontRequireReceiver);
        }

        // 300 is the fallback; checks run in order, so TrafficCar wins over PoliceAI, which wins
        // over a Wall-named collider.
        float hitThreshold = 300.0f;

        if (collision.transform != null && collision.transform.gameObject.GetComponent <TrafficCar>() != null)
        {
            hitThreshold = 8.0f;
        }
        else
            if (collision.transform != null && collision.transform.gameObject.GetComponent<PoliceAI>() != null)
            {
                hitThreshold = 4.0f;
            }
            else
                if (collision.collider.name.StartsWith("Wall"))
                {
                    hitThreshold = 35.0f;
                }

        // The absolute value lets an impact against the travel direction trigger Hit even though
        // it did no damage.
        if (System.Math.Abs(relVelocity) > hitThreshold)
        {
            transform.parent.gameObject.BroadcastMessage("Hit", collision.contacts[0].point, SendMessageOptions.DontRequireReceiver);
        }

        gameObject.SendMessage("OnCollision", collision, SendMessageOptions.DontRequireReceiver);
    }

    private void Die()
    {
        Debug.Log("Die");
    }

    public void OnMissileExplosion(Missile.MissileExplosionData info)
    {
        Vector3 offset = transform.position - info.explPos;
        float distance = offset.magnitude;

        if (distance <= info.damageRadius)
        {
            // Linear falloff: damage 50, radius 4, distance 2 applies 25.
            healthRef.ApplyDamage(info.damage * (1.0f - distance / info.damageRadius));
        }

        if (distance <= info.damageRadius * 3.0) // apply noise
        {
            FollowVehicleClassic camScript = Camera.mainCamera.GetComponent<FollowVehicleClassic>();

            if (camScript != null)
            {
                // With those numbers, 150*(1-2/12) = 125, so max clamps from 6.25 to 1 and speed
                // is 93.75.
                float shake = 3.0f * info.damage * (1.0f - (distance / (info.damageRadius * 3.0f)));

                float max = shake * 0.05f;
                if (max > 1.0f) max = 1.0f;

                float speed = shake * 0.75f;

                camScript.StartNoise(TimeManager.Instance.MasterSource.TotalTime, max, speed, true);
            }
        }
    }
}
