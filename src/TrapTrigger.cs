/*
 * Trigger placed before a trap. When an object with VehiclePhysics enters during PLAY, with the
 * local AI flag off and the trap not yet active, it gives turbo, activates the TrapBehaviour on
 * trapGo and deactivates its own GameObject so it fires only once. It then asks for the cinematic.
 * If that is granted, it forces nitro to full, disables Turbo, feeds TrapCam the four marker
 * positions and switches the camera to TRAP_EXEC. Final traps use a 10-unit shot without slow
 * motion; all other types use 1.75 with slow motion.
 */
using UnityEngine;

[AddComponentMenu("LH3/TrapTrigger")]
public class TrapTrigger : MonoBehaviour
{

    #region Public data
    /// <summary>
    /// Must carry a TrapBehaviour; it is looked up again on each use.
    /// </summary>
    public GameObject trapGo;
	/// <summary>
	/// Markers whose positions give the camera's start position, start target, end position and end
	/// target.
	/// </summary>
	public GameObject camSourceStart = null;
	public GameObject camTargetStar = null;
	public GameObject camSourceEnd = null;
	public GameObject camTargetEnd = null;
    #endregion

    #region Protected data
    #endregion
    protected bool _aiEnabled = false;
    protected bool _bigTruckActivated = false;

    private void OnTriggerEnter( Collider other )
    {
        // Set through IsPlayerAiEnabled.
        if (_aiEnabled)
        {
            return;
        }
        //------------------------------------------------
        if (Gameplay.Instance.Status != Gameplay.GameplayStatus.PLAY)
        {
            return;
        }
        //------------------------------------------------

        VehiclePhysics player = other.gameObject.GetComponent<VehiclePhysics>();
        //------------------------------------------------
        if ( player != null && trapGo.GetComponent<TrapBehaviour>().Activated==false)
        {
            //------------------------------------------------
            player.gameObject.GetComponent<Turbo>().AddTurbo(25.0f);
            // Activation comes before ShowCinematicCam, so the trap fires even when no cinematic
            // plays.
            trapGo.GetComponent<TrapBehaviour>().Activate();
            //------------------------------------------------
            gameObject.active = false;
            //------------------------------------------------
            bool hasSetupCamScenario = GameInterface.Instance.ShowCinematicCam(trapGo.GetComponent<TrapBehaviour>().trapType);

            //------------------------------------------------
            //------------------------------------------------
            if (hasSetupCamScenario)
            {
                // TrapCam's exit handler resets nitro to 0 and re-enables Turbo.
                player.EngineNitroPower = 1.0f;
                player.gameObject.GetComponent<Turbo>().enabled = false;
                TrapCam camScript = LH3Camera.Instance.gameObject.GetComponent<TrapCam>();
                Vector3 camPos = camSourceStart.transform.position;
                Vector3 camTargetPos = camTargetStar.transform.position;
                Vector3 camPos2 = camSourceEnd.transform.position;
                Vector3 camTargetPos2 = camTargetEnd.transform.position;
                bool rallentyEffect = true;
                float camLength = 1.75f;
                // The Final trap gets a longer shot at normal speed.
                if (trapGo.GetComponent<TrapBehaviour>().trapType == TrapBehaviour.TrapType.Final)
                {
                    camLength = 10.0f;
                    rallentyEffect = false;
                }
                camScript.SetInfo(camPos, camTargetPos, camPos2, camTargetPos2, camLength, rallentyEffect);
                FiniteStateMachine camFsm = LH3Camera.Instance.gameObject.GetComponent<FiniteStateMachine>();
                camFsm.State = (int)FiniteStateMachine.LH3CameraStates.TRAP_EXEC;
            }

        }
    }

    /// <summary>
    /// Stores the flag that OnTriggerEnter checks first.
    /// </summary>
    public void IsPlayerAiEnabled(bool flag)
    {
        _aiEnabled = flag;
    }

    public void BigTruckActivated()
    {
        _bigTruckActivated = true;
        // Hides this trigger's mesh; BigTruckDeactivated shows it again.
        gameObject.GetComponent<MeshRenderer>().enabled = false;
    }

    public void BigTruckDeactivated()
    {
        _bigTruckActivated = false;
        gameObject.GetComponent<MeshRenderer>().enabled = true;
    }
}
