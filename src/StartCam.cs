/*
 * Runs the intro shot before the race through enter, exec and exit callbacks. Enter sets the
 * player vehicle's DynamicStart and places the camera 1 unit above the track point 65 ahead of the
 * player, looking at the player, then fades in. Exec lifts the camera slowly and, once
 * PoliceManager reports an active car, turns it toward that car over one second. 3.5 s after that
 * turn completes the screen fades out; at 4.5 s it fades in and gameplay starts. Exit switches the
 * music.
 */
using UnityEngine;
using DALTETEC.Math;
using DALTETEC.Core;

public class StartCam : MonoBehaviour {
	
	public Transform target;

	protected float startTime;
	protected float fieldOfView;
	protected Vector3 startPos;
	protected Vector3 deltaPos;
	protected Transform targetPolice;
	
	
	protected float camIntTimer = -1.0f;
	protected float camEndTimer = -1.0f;
	protected bool endFadeStarted;
	
	private void OnStartCamEnter (float time) {
		Debug.Log("OnStartCamEnter "+GameInterface.Instance.LevelId);
		
		startTime = time;
		
		fieldOfView = 25;
		
		target.gameObject.GetComponent<VehiclePhysics>().DynamicStart = 50;
				
		VehicleTrackData trackData = target.gameObject.GetComponent<VehicleTrackData>();
		
		DALTETECVector3 position;
		DALTETECVector3 forward;
		
		// Level 2 passes +1 to EvaluateAt; every other id, listed or not, passes -1.
		float sgn = -1.0f;
		switch (GameInterface.Instance.LevelId) {
			case 1: sgn = -1.0f; break;
			case 2: sgn = 1.0f; break;
			case 3: sgn = -1.0f; break;
			case 4: sgn = -1.0f; break;
			case 5: sgn = -1.0f; break;
		}
		
		RacingManager.Instance.track.EvaluateAt(trackData.TrackBranch, trackData.TrackPosition + 65, sgn, trackData.branchesMask, out position, out forward);
		
		startPos = position + DALTETECVector3.up*1.0f;
		// The track direction at that point; exec places the camera 25 units along it.
		deltaPos = forward;
		
		gameObject.transform.position = startPos;
		gameObject.transform.LookAt(target.transform.position);
		
		UIManager.Instance.gameObject.SendMessage("StartFadeIn", 3.0f);
		
		camEndTimer = -1.0f;
		endFadeStarted = false;
		
		Debug.Log("trackData.TrackPosition "+trackData.TrackPosition);
		
	}
		
	private void OnStartCamExec (float time) {
		
		float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;

		camera.fov = camera.fov + (fieldOfView - camera.fov)*deltaTime;
				
		if (targetPolice == null) {
			PoliceAI p;
			p = PoliceManager.Instance.GetActiveCar();
			if (p != null) {
				targetPolice = p.gameObject.transform;
				camIntTimer = time;
			}
		}
		
		// Rises 0.1 per second and caps at 1 after 10 s, lifting the camera by up to 1.25 units.
		float factor = (time - startTime) * 0.1f;
		if (factor > 1.0f) {
			factor = 1.0f;	
		}

		// Rebuilt from startPos every frame, so nothing accumulates; the 25-unit forward offset
		// applies in full from the first exec frame.
		gameObject.transform.position = startPos + (factor)*Vector3.up*1.25f + deltaPos*25.0f;			
		gameObject.transform.LookAt(target.transform.position);		
		
		if (targetPolice != null && camIntTimer != -1.0f) {		
			// Squared ramp: 0.5 s after a car is found this gives 0.25, and at 1 s it gives 1.
			float factorCam = (time - camIntTimer) / 1.0f;

			factorCam = factorCam * factorCam;
			
			if (factorCam > 1.0f) {
				factorCam = 1.0f;	
			}
			
			// Records only the first frame the turn reaches 1; both timers below count from it.
			if (camEndTimer == -1.0f) {
					
				if (factorCam == 1.0f) {
					camEndTimer = time;
				}
				
			}
			
			Vector3 prevPos = gameObject.transform.position;
			
			Quaternion prevRot = gameObject.transform.rotation;
			
			gameObject.transform.LookAt(targetPolice.transform.position + targetPolice.transform.forward*2.5f);
			
			float rapp = factorCam;
			gameObject.transform.position = (Vector3.Lerp(prevPos, gameObject.transform.position, rapp));
			// Blends the rotation from facing the player to facing 2.5 units ahead of the police
			// car, by the squared ramp.
			gameObject.transform.rotation = Quaternion.Slerp (prevRot, gameObject.transform.rotation, rapp);			
						
		}
		
		if (camEndTimer != -1.0f) {
			if ((time - camEndTimer) > 3.5f && !endFadeStarted) {
				endFadeStarted = true;
				// Fades out over 1 s, ending just as the fade-in below begins at 4.5 s.
				UIManager.Instance.gameObject.SendMessage("StartFadeOut", 1.0f);
			}
			
			if ((time - camEndTimer) > 4.5f) {
				
				UIManager.Instance.gameObject.SendMessage("StartFadeIn", 1.0f);
				
				Gameplay.Instance.StartGameplay();
			}
		}
		
	}
	
	private void OnStartCamExit (float time) {
		Debug.Log("OnStartCamExit");
		
		// Leaving the intro switches to music track 1 at full volume.
		LH3Sounds.Instance.ChangeMusic (1, true);
		LH3Sounds.Instance.SetMusicVolume (1.0f);
	}	
	
}
