/*
 * Tracks a body's energy, starting at 100. Each hit is scaled by energyCoeff, and once energy
 * falls under 1 it snaps to 0, further damage is ignored and Die is sent. The overload that takes
 * an impact force also throws the body upward, but only on the hit that empties the energy.
 */
using System;
using UnityEngine;
using AssemblyCSharp;
using DALTETEC.Physics;

public class Health : MonoBehaviour
{
  public Health()
  { 
  }
  
  protected float _energy = 100.0f;
  public float energyCoeff = 1.0f;

  public bool Enabled
  {
    get
    {
      return isEnabled;
    }
    set
    {
      isEnabled = value;
    }
  }
  
  public float Energy
  {
    get
    {
      return _energy;
    }
    
    set
    {
      _energy = value;
    }
  }
  
  public void ApplyDamage(float damage, Vector3 impactForceSum)
  {
  	// wasDead limits the upward throw to the hit that takes energy to 0. The throw is an impulse
  	// of 10.5 times the mass, applied at a randomly offset point.
  	bool wasDead = _energy == 0;
  	
  	ApplyDamage(damage);
  	
  	if (_energy == 0.0f && !wasDead) {
  		Vector3 force = new Vector3(); 
  		force.x = UnityEngine.Random.Range(-deadForceX, deadForceX);
  		
  		if (force.x < deadForceX * 0.5f) {
  			force.x = deadForceX * Math.Sign(force.x);
  		}
  		
  		force.z = UnityEngine.Random.Range(-deadForceZ, deadForceZ);
  		transform.rigidbody.AddForceAtPosition(Vector3.up * 10.5f * transform.rigidbody.mass, transform.TransformPoint(force), ForceMode.Impulse);
  	}
  }
  
	public bool isEnabled = true;
	
	public float deadForceX = 0.9f;
	public float deadForceZ = 0.9f;
	
  /// <summary>
  /// For example, with energyCoeff 0.5 a hit of 30 takes 100 down to 85. Vehicles also shake the
  /// camera with 5% of the damage, capped at 0.25, for 0.75 times the damage; a hit of 10 gives
  /// 0.25 for 7.5.
  /// </summary>
  public void ApplyDamage(float damage)
  {
    if (isEnabled)
    {
      _energy -= damage * energyCoeff;
      if (_energy < 1.0f)
      {
        _energy = 0.0f;
        isEnabled = false;
        gameObject.SendMessage("Die", SendMessageOptions.DontRequireReceiver);
      }

      if (gameObject.GetComponent<VehiclePhysics>() != null)
      {
        FollowVehicleClassic fv = Camera.mainCamera.GetComponent<FollowVehicleClassic>();

        if (fv != null)
        {
          float noise = damage * 0.05f;

          if (noise > 0.25f) noise = 0.25f;

          float time = damage * 0.75f;

          fv.StartNoise(TimeManager.Instance.MasterSource.TotalTime, noise, time, true);
        }
      }

      Debug.Log("ApplyDamage " + damage + " _energy " + _energy + " name " + gameObject.name);
    }
    
  }
}
