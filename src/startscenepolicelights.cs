/*
 * Flashes a police car's red and blue light children while the interface is on the choose, main,
 * reward, help or negative-reward page. On the negative-reward page it also fades screen overlays
 * in step with the flashing. Awake finds the children by name, turns both off and initialises the
 * overlays. Update then, every frame, decides whether the lights should be on, swaps colour every
 * 0.4 seconds of master total time and sets the overlay alpha. lightTimer holds the time of the
 * last swap, with -1 meaning flashing has stopped.
 */
using DALTETEC.Core;
using UnityEngine;


public class StartScenePoliceLights : MonoBehaviour
{
	//--------------------------------------------------------------------
	protected enum LightStatus
	{
		NONE,
		RED,
		BLU
	}

	protected Transform bluLight;
	protected Transform redLight;
	protected LightStatus lightStatus;
	/// <summary>
	/// -1 means not flashing; otherwise it is the master total time of the last colour swap.
	/// </summary>
	protected float lightTimer = -1.0f;
		
	//--------------------------------------------------------------------
	private void SetLigths(StartScenePoliceLights.LightStatus status)
	{
		// Turns on exactly the child that matches the status, then records the status that Update
		// tests.
		if (status == StartScenePoliceLights.LightStatus.NONE)
		{
			redLight.gameObject.active = false;
			bluLight.gameObject.active = false;
		}
		else if (status == StartScenePoliceLights.LightStatus.RED)
		{
			redLight.gameObject.active = true;
			bluLight.gameObject.active = false;
		}
		else if (status == StartScenePoliceLights.LightStatus.BLU)
		{
			redLight.gameObject.active = false;
			bluLight.gameObject.active = true;
		}
		
		lightStatus = status;
	}
	

	//-----------------------------------------------------------------
	// Monobehaviour
	//-----------------------------------------------------------------
	private void Awake()
	{
		// Only direct children are searched, matched by name substring; if no child matches, that
		// field stays null.
		foreach (Transform child in transform)
		{
			if (child.name.Contains("blu_fx"))
				bluLight = child;
			else if (child.name.Contains("red_fx"))
				redLight = child;
		}
		
		SetLigths(StartScenePoliceLights.LightStatus.NONE);
		
		InterfaceController.Instance.IngameStates.InitializeRedBlueOverlays();
	}

	private void Update()
	{
		float time = TimeManager.Instance.MasterSource.TotalTime;
		
		bool shouldLightBeOn = false;
		
		switch (InterfaceController.Instance.State)
		{
		case InterfaceController.ChoosePage:
		case InterfaceController.MainPage:
		case InterfaceController.RewardPage:
		case InterfaceController.HelpPage:
		case InterfaceController.RewardNegativePage:
			shouldLightBeOn = true;
			break;
		}
		
		if (shouldLightBeOn)
		{
			// Flashing always starts on red with a fresh timestamp; if it is already flashing, its
			// phase is left alone.
			if (lightStatus == StartScenePoliceLights.LightStatus.NONE)
			{
				SetLigths(StartScenePoliceLights.LightStatus.RED);
				lightTimer = TimeManager.Instance.MasterSource.TotalTime;
			}
		}
		else
		{
			if (lightStatus != StartScenePoliceLights.LightStatus.NONE)
			{
				SetLigths(StartScenePoliceLights.LightStatus.NONE);
				lightTimer = -1.0f;
				// Stopping clears both overlays at once, because the block below only runs while
				// flashing.
				InterfaceController.Instance.IngameStates.SetRedOverlaysAlpha(0f);
				InterfaceController.Instance.IngameStates.SetBlueOverlaysAlpha(0f);
			}
		}
		
		if (lightTimer != -1.0f)
		{
			float fade = 0.4f;
			
			// Example: timer 10.0 and time 10.45 gives an elapsed time of 0.45 > 0.4, so the
			// colour swaps and the timer becomes 10.45.
			if ((time - lightTimer) > fade)
			{
				lightTimer = time;
				if (lightStatus == StartScenePoliceLights.LightStatus.RED)
					SetLigths(StartScenePoliceLights.LightStatus.BLU);
				else
					SetLigths(StartScenePoliceLights.LightStatus.RED);
			}
			
			// overlay
			if (InterfaceController.Instance.State == InterfaceController.RewardNegativePage)
			{
				// The expression reduces to the time elapsed since the last swap, so the active
				// colour's overlay ramps from 0 to about 0.4 and then drops back to 0 at the next
				// swap.
				float overlayAlpha = fade * ((time - lightTimer) / fade);

				if (lightStatus == StartScenePoliceLights.LightStatus.RED)
				{
					InterfaceController.Instance.IngameStates.SetRedOverlaysAlpha(overlayAlpha);
					InterfaceController.Instance.IngameStates.SetBlueOverlaysAlpha(0f);
				}
				else if (lightStatus == StartScenePoliceLights.LightStatus.BLU)
				{
					InterfaceController.Instance.IngameStates.SetRedOverlaysAlpha(0f);
					InterfaceController.Instance.IngameStates.SetBlueOverlaysAlpha(overlayAlpha);
				}
			}
			else 
			{
				InterfaceController.Instance.IngameStates.SetRedOverlaysAlpha(0f);
				InterfaceController.Instance.IngameStates.SetBlueOverlaysAlpha(0f);
			}
		}
	}
}
