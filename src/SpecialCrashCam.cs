/*
 * Runs a slow-motion crash shot through enter, exec and exit callbacks. Enter halves time speed,
 * lowers volumes, plays a slow-motion sound and puts the target under AI. Exec places the camera
 * at one of five offsets around the target, turns it halfway toward the crash object and eases the
 * field of view toward 40. After 1.5 s it sets the main camera state machine to IDLE. Exit
 * restores volumes, time speed and control. SetupSpecialCrashCam must supply the type and crash
 * object before the shot begins.
 */
using UnityEngine;
using DALTETEC.Math;
using DALTETEC.Core;

public class SpecialCrashCam : MonoBehaviour {
	
	public Transform target;
	/// <summary>
	/// Values 1 to 5 select the offsets in exec; any other value keeps the offsets from the
	/// previous frame.
	/// </summary>
	protected int specialCrashType = 1;
	
	protected GameObject crashGameobject;
	
	protected float startTime;
	protected float fieldOfView;
	protected Transform targetCrash;
	protected DALTETECVector3 camSourceOffset;
	protected DALTETECVector3 camTargetOffset;
	protected bool firstTime;
	
	protected float camIntTimer = -1.0f;
	
	public void SetupSpecialCrashCam (int type, GameObject g) {
		specialCrashType = type;
		crashGameobject = g;
	}
	
	private void OnSpecialCrashCamEnter (float time) {
		Debug.Log("OnSpecialCrashCamEnter");		
		
		startTime = time;
		
		fieldOfView = 40;
		
		SoundsManager.Instance.ScaleVolumes(0.25f);
		LH3Sounds.Instance.PlayRallenty();
		TimeManager.Instance.MasterSource.TimeMultiplier = 0.5f;
		
		target.gameObject.SendMessage("SetAIEnabled", true);
		
		firstTime = true;
	}
	
	private void OnSpecialCrashCamExec (float time) {
		
		float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;

		// Each frame the field of view moves a deltaTime fraction toward its target; for example,
		// 60 with deltaTime 0.02 becomes 60 + (40 - 60) * 0.02 = 59.6.
		camera.fov = camera.fov + (fieldOfView - camera.fov)*deltaTime;
		
		Quaternion oldRot = gameObject.transform.rotation;
		
		switch (specialCrashType) {
			case 1:
				camSourceOffset = new DALTETECVector3(1.3f,0.10f,2.0f);
				camTargetOffset = new DALTETECVector3(1.4f,0.35f,-1.0f);						
				break;
			case 2:
				camSourceOffset = new DALTETECVector3(1.25f,-0.10f,2.25f);
				camTargetOffset = new DALTETECVector3(1.4f,0.25f,-1.0f);				
				break;
			case 3:
				camSourceOffset = new DALTETECVector3(0.0f,0.50f,3.20f);
				camTargetOffset = new DALTETECVector3(0.0f,0.30f,-1.0f);				
				break;
			case 4:
				camSourceOffset = new DALTETECVector3(-1.3f,0.10f,2.0f);
				camTargetOffset = new DALTETECVector3(-1.4f,0.35f,-1.0f);				
				break;
			case 5:
				camSourceOffset = new DALTETECVector3(-1.25f,-0.10f,2.25f);
				camTargetOffset = new DALTETECVector3(-1.45f,0.25f,-1.0f);				
				break;
		}

		// The offsets are in the target's local space, so the camera turns with the car.
		gameObject.transform.position = target.transform.TransformPoint(camSourceOffset);
		gameObject.transform.LookAt(target.transform.TransformPoint(camTargetOffset));
		
		Quaternion startRot = gameObject.transform.rotation;
		
		gameObject.transform.LookAt(crashGameobject.transform.position);
		
		Quaternion endRot = gameObject.transform.rotation;
		
		// Aims midway between the view along the car and the view toward the crash object.
		gameObject.transform.rotation = Quaternion.Slerp (startRot, endRot, 0.5f);
		
		// The first frame snaps to the new rotation; later frames move 80 percent of the way from
		// the previous rotation, which damps jitter.
		if (!firstTime) {
			gameObject.transform.rotation = Quaternion.Slerp (oldRot, gameObject.transform.rotation, 0.8f);
		}
		firstTime = false;
		
		// After 1.5 seconds of scaled time returns the main camera state machine to the idle state, which
		// triggers exit.
		if ((time - startTime) > 1.5f) {
			FiniteStateMachine fsm = LH3Camera.Instance.gameObject.GetComponent<FiniteStateMachine>();
			fsm.State = (int)FiniteStateMachine.LH3CameraStates.IDLE;
		}
		
	}
	
	private void OnSpecialCrashCamExit (float time) {
		Debug.Log("OnSpecialCrashCamExit");
		
		SoundsManager.Instance.RestoreVolumes();
		TimeManager.Instance.MasterSource.TimeMultiplier = 1.0f;
		target.gameObject.SendMessage("SetAIEnabled", false);
	}	
	
}
