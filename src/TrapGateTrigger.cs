/*
 * Sends ChangeRoadLineEnabled false when an AI or traffic car enters the gate, and true when it
 * leaves; trigger colliders and other objects are ignored.
 */
using UnityEngine;

public class TrapGateTrigger: MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        //-------------------------------------
        if (other.collider.isTrigger)
        {
            return;
        }
        //------------------------------------------------
        bool isAiCar = other.gameObject.GetComponent<VehiclePhysicsSimple>() != null ||
            other.gameObject.GetComponent<TrafficCar>() != null;
        // Only objects with VehiclePhysicsSimple or TrafficCar receive the message.
        if (!isAiCar)
            return;
        //------------------------------------------------
        other.SendMessage("ChangeRoadLineEnabled", false);
    }

    /// <summary>
    /// Mirrors OnTriggerEnter, turning the road line back on.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        //-------------------------------------
        if (other.collider.isTrigger)
        {
            return;
        }
        //------------------------------------------------
        bool isAiCar = other.gameObject.GetComponent<VehiclePhysicsSimple>() != null ||
            other.gameObject.GetComponent<TrafficCar>() != null;
        if (!isAiCar)
            return;
        //------------------------------------------------
        other.SendMessage("ChangeRoadLineEnabled", true);
    }
}
