/*
 * When an object carrying VehiclePhysics enters this trigger during PLAY and Gameplay's AI flag is
 * off, it gives that vehicle turbo, applies heavy damage to the parent's Health and broadcasts
 * TrafficTruckExplosion from the level root. Unless the vehicle is within the last 250 units of
 * the track, it also asks for the truck cinematic and, if that is granted, sets up TrapCam with a
 * shot placed relative to this object and switches the camera state machine to TRAP_EXEC. The
 * big-truck messages hide or show this object's mesh.
 */
using UnityEngine;

public class TrafficTruckTrigger : MonoBehaviour
{
    protected bool _aiEnabled = false;
    protected bool _bigTruckActivated = false;

    private void OnTriggerEnter(Collider collision)
    {
        VehiclePhysics player = collision.gameObject.GetComponent<VehiclePhysics>();
        // Objects without VehiclePhysics are ignored.
        bool vehicleFound = null != player;
        if (vehicleFound)
        {
            //------------------------------------------------
            if (Gameplay.Instance._aiEnabled)
            {
                return;
            }
            //------------------------------------------------
            if (Gameplay.Instance.Status != Gameplay.GameplayStatus.PLAY)
            {
                return;
            }
            //------------------------------------------------
            collision.gameObject.GetComponent<Turbo>().AddTurbo(25.0f);
            // The damage goes to the Health on the parent object, not on this trigger, with an
            // upward push.
            gameObject.transform.parent.GetComponent<Health>().ApplyDamage(10000.0f,Vector3.up*10);
            // DontRequireReceiver means the broadcast reports no error if nothing handles the
            // message.
            LevelRoot.Instance.BroadcastMessage("TrafficTruckExplosion",gameObject.transform.position, SendMessageOptions.DontRequireReceiver);

            // With a track length of 5000, the cinematic only plays while the vehicle's position
            // is below 4750.
            if (collision.gameObject.GetComponent<VehicleTrackData>().TrackPosition < RacingManager.Instance.track.Length - 250.0f)
            {

				// The call returns false when no cinematic should play, and the camera is then
				// left alone.
				bool hasSetupCamScenario = GameInterface.Instance.ShowCinematicCam(TrapBehaviour.TrapType.Truck);
				if (hasSetupCamScenario)
				{
					TrapCam camScript = LH3Camera.Instance.gameObject.GetComponent<TrapCam>();
					// The camera starts 10 units to the left, 2 up and 20 forward in this object's
					// own axes, looking at a point 0.5 up and 5 forward.
					DALTETEC.Math.DALTETECVector3 camPos = gameObject.transform.position - gameObject.transform.right * 10.0f + gameObject.transform.up * 2.0f + gameObject.transform.forward * 20.0f;
					Vector3 camTargetPos = gameObject.transform.position + gameObject.transform.up * 0.5f + gameObject.transform.forward * 5.0f;
					
					RaycastHit hit;
					// Casts down from 1000 above the camera for up to 1500 units, ignoring the
					// Ignore Raycast, BigTruck and Ramp layers, and places the camera 4 units
					// above the first hit; with no hit it keeps the computed height.
					if (Physics.Raycast(camPos+DALTETEC.Math.DALTETECVector3.up*1000.0f, DALTETEC.Math.DALTETECVector3.down, out hit, 1500.0f,~((1 << LayerMask.NameToLayer("Ignore Raycast")) | (1 << LayerMask.NameToLayer("BigTruck")) | (1 << LayerMask.NameToLayer("Ramp")))))
						camPos.y = hit.point.y+4.0f;
					
					// Over 1.25 time units the camera rises 0.5 while its target rises 1.5 and
					// moves 5 further forward, with slow motion on.
					camScript.SetInfo(camPos, camTargetPos, camPos + DALTETEC.Math.DALTETECVector3.up*0.5f, camTargetPos + Vector3.up * 1.5f + gameObject.transform.forward * 5.0f, 1.25f, true);
					FiniteStateMachine camFsm = LH3Camera.Instance.gameObject.GetComponent<FiniteStateMachine>();
					camFsm.State = (int)FiniteStateMachine.LH3CameraStates.TRAP_EXEC;
				}
            }
        }
    }



    /// <summary>
    /// Only stores a local flag; OnTriggerEnter reads Gameplay's flag instead.
    /// </summary>
    public void IsPlayerAiEnabled(bool flag)
    {
        _aiEnabled = flag;
        Debug.Log("IsPlayerAiEnabled di TRAFFICTRUCKTRIGGER " + _aiEnabled);
    }

    /// <summary>
    /// Hides this trigger's mesh; BigTruckDeactivated shows it again.
    /// </summary>
    public void BigTruckActivated()
    {
        _bigTruckActivated = true;
        gameObject.GetComponent<MeshRenderer>().enabled = false;
    }

    public void BigTruckDeactivated()
    {
        _bigTruckActivated = false;
        gameObject.GetComponent<MeshRenderer>().enabled = true;
    }
}
