/*
 * Holds a two-point camera move for trap cinematics. SetInfo stores the start and end positions,
 * the start and end look targets, the duration and the slow-motion flag. OnTrapCamEnter switches
 * the vehicle to AI, snaps the camera to the start with a 32-degree field of view and can slow
 * time to half. OnTrapCamExec moves the camera and its target linearly with elapsed time and
 * returns the camera state machine to IDLE when the move is done. OnTrapCamExit restores time and
 * volumes, turns AI off and gives Turbo back. vehicle must be assigned before the enter and exit
 * handlers run.
 */
using UnityEngine;
using DALTETEC.Math;

[AddComponentMenu("LH3/TrapCam")]
public class TrapCam : MonoBehaviour
{

    #region Public data
    #endregion

    #region Protected data
    /// <summary>
    /// The time passed to OnTrapCamEnter; OnTrapCamExec measures progress from it.
    /// </summary>
    public float startCamTimer;
    public float timeLength;
    public Vector3 camPos;
    public Vector3 camTarget;
    public Vector3 camPosTo;
    public Vector3 camTargetTo;
    public bool withRallentyEffect = false;
    public VehiclePhysics vehicle = null;
    #endregion

    public void SetInfo(Vector3 pos,Vector3 targetPos,Vector3 posTo,Vector3 targetPosTo,float length, bool withRallentyEffect)
    {
		timeLength = length;
        camPos = pos;
        camTarget = targetPos;

        camPosTo = posTo;
        camTargetTo = targetPosTo;
        this.withRallentyEffect = withRallentyEffect;
    }

    private void OnTrapCamEnter( float time )
    {
        Debug.Log("OnTrapCamEnter");
        // Hands the vehicle to AI control while the shot plays.
        vehicle.gameObject.SendMessage("SetAIEnabled", true);
        this.startCamTimer = time;
        this.gameObject.transform.position = camPos;
        this.gameObject.transform.LookAt(camTarget, DALTETECVector3.up);
        this.gameObject.camera.fieldOfView = 32.0f;
        if (withRallentyEffect)
        {
            SoundsManager.Instance.ScaleVolumes(0.25f);
            LH3Sounds.Instance.PlayRallenty();
            // Game time runs at half speed until OnTrapCamExit sets it back to 1.
            TimeManager.Instance.MasterSource.TimeMultiplier = 0.5f;
        }
    }

    private void OnTrapCamExec( float time )
    {
        // Starting at 10 with length 1.25, time 10.625 gives 0.5, halfway; the value is not
        // clamped, so the last frame can go a little past the end point.
        float statePercent = ( time - this.startCamTimer ) / (this.timeLength );
        this.gameObject.transform.position = camPos + (camPosTo - camPos) * statePercent;
        this.gameObject.transform.LookAt(camTarget + (camTargetTo - camTarget) * statePercent, DALTETECVector3.up);
        if ( statePercent >= 1.0f )
        {
			FiniteStateMachine camFsm = LH3Camera.Instance.gameObject.GetComponent<FiniteStateMachine>();
			// Leaving TRAP_EXEC is what ends the shot.
			camFsm.State = (int)FiniteStateMachine.LH3CameraStates.IDLE;
        }
    }
    private void OnTrapCamExit(float time)
    {
        if ( withRallentyEffect )
        {
            SoundsManager.Instance.RestoreVolumes();
        }
        // Reset even when slow motion was not used.
        TimeManager.Instance.MasterSource.TimeMultiplier = 1.0f;
        Debug.Log("OnTrapCamExit");
        vehicle.gameObject.SendMessage("SetAIEnabled", false);
        // Undoes the forced nitro and the disabled Turbo that TrapTrigger sets when it starts a
        // cinematic.
        vehicle.EngineNitroPower = 0.0f;
        vehicle.gameObject.GetComponent<Turbo>().enabled = true;
    }
}
