/*
 * Drives the 3D scene shown behind the front-end pages by choosing the car's material and shader
 * damage value, placing the camera, switching skies and light colour, and showing or hiding the
 * helicopter and chasing police for the current interface state. Awake registers the single
 * instance. Start applies the car id, then runs either the negative-reward setup or the default
 * setup. OnRewardFinalPage is public for outside callers. Each frame, LateUpdate eases the field
 * of view and, on the final reward page, drifts the camera toward finalCamEnd. carDamage is the
 * shared state: each setup method writes it, and SetupGfx reapplies it after swapping materials.
 */
using System.Collections.Generic;
using DALTETEC.Game;
using DALTETEC.Core;
using UnityEngine;


public class StartSceneController : MonoBehaviour
{
	/// <summary>
	/// The one live controller, set in Awake and cleared in OnDestroy; a second instance trips the
	/// assert.
	/// </summary>
	protected static StartSceneController instance;
	/// <summary>
	/// Last damage value sent to the shader, kept so SetupGfx can reapply it to whichever material
	/// ends up on the chassis.
	/// </summary>
	protected float carDamage;
	
	public Transform chassis;
	public Camera camera;
	public Material defaultMaterial;
	public Material specialMaterial;
	
	public List<GameObject> camList;
	public List<GameObject> playerList;
	public List<GameObject> playerBrokenList;
	public List<GameObject> PoliceList;
	public GameObject copterRef;
	public List<GameObject> PoliceChasingList;
	public GameObject cameraRef;
	public GameObject defCam;
	public GameObject damagedSmokeRef;
	public GameObject defaultSky;
	public GameObject finalSky;
	public GameObject finalCamStart;
	public GameObject finalCamEnd;
	public Light LightRef;
	
	protected Color LightColor = new Color(245.0f / 255.0f, 245.0f / 255.0f, 240.0f / 255.0f);
	protected Color LightRedColor = new Color(250.0f / 255.0f, 150.0f / 255.0f, 150.0f / 255.0f);

	
	
	//--------------------------------------------------------------------
	public static StartSceneController Instance
	{
		get { return instance; }
	}

	public void SetupGfx(int id)
	{
		// Car id 1 gets defaultMaterial; any other id, including 0 or negative, gets
		// specialMaterial.
		if (id == 1)
			chassis.renderer.sharedMaterial = defaultMaterial;
		else
			chassis.renderer.sharedMaterial = specialMaterial;

		// _Damage lives on the material itself, so the newly assigned material must be given the
		// current value again.
		SetupCarDamaged(carDamage);
	}

	//--------------------------------------------------------------------
	//--------------------------------------------------------------------
	private void Awake()
	{
		Asserts.Assert(null == instance);
		instance = this;
		
		// restart from frontend can't work
		// in case we are, go to default
		if (GameInterface.Instance.ExitCode < 0)
			InterfaceController.Instance.State = InterfaceController.MainPage;
	}

	
	
	private void Start()
	{
		// Awake has already run, so a negative exit code has reset the state to MainPage and Start
		// goes to OnDefaultPage.
		SetupGfx(GameInterface.Instance.CarId);
		
		if (InterfaceController.Instance.State == InterfaceController.RewardNegativePage)
		{
			OnRewardNegativePage(
				GameInterface.Instance.LevelId, 
				GameInterface.Instance.ExitCode);
		}
		else
		{
			OnDefaultPage();
		}
	}

	private void LateUpdate()
	{
		float newFov = 60f;
		float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
		
		if (InterfaceController.Instance.State == InterfaceController.ChoosePage)
			newFov = 45f;

		// Each frame closes 2.5 × deltaTime of the gap; with fov 60, target 45 and deltaTime 0.02,
		// the change is 15 × 0.05 = 0.75, giving 59.25.
		camera.fieldOfView = camera.fieldOfView + (newFov - camera.fieldOfView) * deltaTime * 2.5f;
		
		if (InterfaceController.Instance.State == InterfaceController.RewardFinalPage)
		{
			// The factor is tiny (0.02 × 0.004 = 0.00008 of the remaining distance per frame), so
			// this is a slow drift. It moves camera's transform, while the setup methods place
			// cameraRef.
			camera.transform.position = Vector3.Lerp(
				camera.transform.position, 
				finalCamEnd.transform.position, 
				deltaTime * 0.004f);
			
			camera.transform.rotation = Quaternion.Lerp(
				camera.transform.rotation,
				finalCamEnd.transform.rotation,
				deltaTime * 0.004f);
		}
	}

	private void OnDestroy()
	{
		Asserts.Assert(this == instance);
		instance = null;
	}

	public void SetupCarDamaged(float damage)
	{
		// Sets the value on the shared material, so every renderer using that material shows the
		// same damage.
		chassis.renderer.sharedMaterial.SetFloat("_Damage", damage);
	}

	//--------------------------------------------------------------------
	//--------------------------------------------------------------------
	public void OnRewardNegativePage (
		int levelId, 
		int exitCode)
	{
		Debug.Log("StartSceneController OnRewardNegativePage levelId " + levelId + " exitCode " + exitCode);
		LightRef.color = LightColor;
		
		if (defaultSky != null)
			defaultSky.active = true;
		
		if (finalSky != null)
			finalSky.active = false;
		
		// levelId is 1-based, so level 1 reads index 0. All three lists must follow the same level
		// order and hold at least levelId entries.
		GameObject camObj = camList[levelId - 1];
		GameObject playerObj = playerList[levelId - 1];
		GameObject playerBrokenObj = playerBrokenList[levelId - 1];
		
		// Any exit code other than caught or the two escapes leaves the models, smoke and damage
		// as they were; only the camera moves.
		if (exitCode == (int)GAMEOVER_RESULT.CAUGHT)
		{
			playerObj.SetActiveRecursively(false);
			playerBrokenObj.SetActiveRecursively(true);
			
			damagedSmokeRef.transform.position = playerBrokenObj.transform.position;
			damagedSmokeRef.GetComponent<ParticleSystem>().Play();

			Debug.Log("********** SETTO DAMAGE a 1.0f");
			
			carDamage = 1.0f;
			SetupCarDamaged(carDamage);
		}
		else if ((exitCode == (int)GAMEOVER_RESULT.PERFECT_ESCAPE) ||
		         (exitCode == (int)GAMEOVER_RESULT.GOOD_ESCAPE))
		{
			playerObj.SetActiveRecursively(true);
			playerBrokenObj.SetActiveRecursively(false);
			
			damagedSmokeRef.GetComponent<ParticleSystem>().Stop();
			
			carDamage = 0f;
			SetupCarDamaged(carDamage);
			
			Debug.Log("********** SETTO DAMAGE a 0.0f");
		}
		
		// Runs for every exit code and snaps the camera to the level's viewpoint.
		cameraRef.transform.position = camObj.transform.position;
		cameraRef.transform.rotation = camObj.transform.rotation;
	}

	public void OnDefaultPage()
	{
		LightRef.color = LightColor;
		
		if (defaultSky != null)
			defaultSky.active = true;
		
		if (finalSky != null)
			finalSky.active = false;
		
		if (defCam != null)
		{
			cameraRef.transform.position = defCam.transform.position;
			cameraRef.transform.rotation = defCam.transform.rotation;
		}
		
		if (copterRef != null)
			copterRef.SetActiveRecursively(true);

		foreach (GameObject obj in PoliceChasingList)
		{
			// Null entries in the list are skipped.
			if (obj != null)
				obj.SetActiveRecursively(true);
		}
		
		Debug.Log("OnDefaultPage");

		carDamage = 0f;
		SetupCarDamaged(carDamage);
		
		Debug.Log("********** SETTO DAMAGE a 0.0f");
	}

	public void OnRewardFinalPage (
		bool firstTime)
	{
		LightRef.color = LightRedColor;
		
		if (defaultSky != null)
			defaultSky.active = false;
		
		if (finalSky != null)
			finalSky.active = true;

		Debug.Log("***OnRewardFinalPage***");
		
		// Only the first call snaps the camera to the start point; later calls keep its position
		// so the LateUpdate drift can continue.
		if (firstTime)
		{
			cameraRef.transform.position = finalCamStart.transform.position;
			cameraRef.transform.rotation = finalCamStart.transform.rotation;
		}
		
		copterRef.SetActiveRecursively(false);
		
		foreach (GameObject obj in PoliceChasingList)
			obj.SetActiveRecursively(false);
		
		
		carDamage = 0f;
		SetupCarDamaged(carDamage);
	}
}
