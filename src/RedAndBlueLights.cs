/*
 * Flashes red and blue point lights, with matching screen overlays, while the capture value is
 * above a threshold. This applies either during play with player AI off, or once the player is
 * captured. Start creates the two lights switched off. Update turns them on or off when that
 * condition changes and clears the overlays at each switch. While on, it keeps both lights 4 units
 * in front of the camera and alternates them on a sine of the time since they came on. OnDestroy
 * removes both lights.
 */
using UnityEngine;

public class RedAndBlueLights : MonoBehaviour {

	/// <summary>
	/// CapturedValue must be strictly above this value.
	/// </summary>
	public float captureThreshold = 85.0f;
	
	protected bool lightsActive;
	/// <summary>
	/// Time the lights came on; it sets the zero phase of the sine in Update.
	/// </summary>
	protected float lightsTimer = -1.0f;
	protected GameObject redlightGameObject;
	protected GameObject bluelightGameObject;
	protected bool _aiEnabled;
	
	
	private void Start () {
		
		lightsActive = false;
		
		redlightGameObject = new GameObject("Red Light");
		redlightGameObject.AddComponent("Light");
		redlightGameObject.light.type = LightType.Point;
		redlightGameObject.light.range = 50;
		redlightGameObject.light.intensity = 0;
		redlightGameObject.light.color = Color.red;
		redlightGameObject.active = false;		
		
		bluelightGameObject = new GameObject("Blue Light");
		bluelightGameObject.AddComponent("Light");
		bluelightGameObject.light.type = LightType.Point;
		bluelightGameObject.light.range = 50;
		bluelightGameObject.light.intensity = 0;
		bluelightGameObject.light.color = Color.blue;
		bluelightGameObject.active = false;

	}
	
	private void Update () {
		
		bool activate = (Gameplay.Instance.CapturedValue > captureThreshold && ((Gameplay.Instance.Status == Gameplay.GameplayStatus.PLAY && !_aiEnabled) || Gameplay.Instance.Status == Gameplay.GameplayStatus.CAPTURED));
		
		if (!lightsActive) {
			if (activate == true) {
				lightsActive = true;
				redlightGameObject.active = true;
				bluelightGameObject.active = true;		
				lightsTimer = TimeManager.Instance.MasterSource.TotalTime;
				InterfaceController.Instance.IngameStates.SetRedOverlaysAlpha (0.0f);
				InterfaceController.Instance.IngameStates.SetBlueOverlaysAlpha (0.0f);
			}
		} else {
			if (activate == false) {
				lightsActive = false;
				redlightGameObject.active = false;
				bluelightGameObject.active = false;						
				InterfaceController.Instance.IngameStates.SetRedOverlaysAlpha (0.0f);
				InterfaceController.Instance.IngameStates.SetBlueOverlaysAlpha (0.0f);
			}
		}			
		
		if (lightsActive) {
			Vector3 p = LH3Camera.Instance.camera.transform.TransformPoint(new Vector3(0.0f,0.0f,4.0f));
			redlightGameObject.transform.position = p;
			bluelightGameObject.transform.position = p;
			// The sine of 10 t repeats about every 0.63 s; at t = 0.157 s alpha is 1 (full red),
			// and at t = 0.47 s it is -1 (full blue).
			float alpha = Mathf.Sin((TimeManager.Instance.MasterSource.TotalTime - lightsTimer)*10.0f);
			if (alpha < 0.0f) {
				redlightGameObject.light.intensity = 0.0f;
				bluelightGameObject.light.intensity = -alpha;				
				InterfaceController.Instance.IngameStates.SetRedOverlaysAlpha (0.0f);
				// Each overlay gets a quarter of its light's intensity, so at most 0.25.
				InterfaceController.Instance.IngameStates.SetBlueOverlaysAlpha (-alpha*0.25f);
			} else {
				redlightGameObject.light.intensity = alpha;
				bluelightGameObject.light.intensity = 0.0f;						
				InterfaceController.Instance.IngameStates.SetRedOverlaysAlpha (alpha*0.25f);
				InterfaceController.Instance.IngameStates.SetBlueOverlaysAlpha (0.0f);
			}
		}	
		
	}
	
	private void OnDestroy () {		
		UnityEngine.Object.Destroy(redlightGameObject);
		UnityEngine.Object.Destroy(bluelightGameObject);
	}	
	
	/// <summary>
	/// Public setter for the player-AI flag used in the activation test.
	/// </summary>
	public void IsPlayerAiEnabled (bool flag) {
		_aiEnabled = flag;			
	}
	
}
