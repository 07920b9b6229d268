/*
 * Simulates gunfire at a target by chance rather than by aim. While ShootEnabled is true, Update
 * alternates shooting and pause phases of random length. During a shooting phase it fires once
 * every _shootFreq seconds. Each shot damages the target's Health unless it misses, starts the
 * muzzle flash if there is one, and sends DoShoot for the sound.
 */
using UnityEngine;

public class ShooterFake : MonoBehaviour {

	public GameObject targetRef;
	public float _shootFreq = 0.35f;
	/// <summary>
	/// Percent chance that a shot misses: each shot draws from 0 to 100 and misses below this
	/// value, so 40 means about 40 shots in 100 miss.
	/// </summary>
	public float _shootProb = 40.0f;
	public float damage = 4.0f;

	protected bool _shooting;
	/// <summary>
	/// Starting at -1 means the first enabled Update with player AI off begins a shooting phase at
	/// once.
	/// </summary>
	protected float _shootTimer = -1.0f;
	protected float _lastShootTime = -1.0f;

	private bool _shootEnabled;
	private bool _aiEnabled;
	
	public bool ShootEnabled {
		get {
			return _shootEnabled;
		} set {
			_shootEnabled = value;
		}
	}
	
	public GameObject TargetRef {
		get {
			return targetRef;
		} set {
			targetRef = value;
		}
	}
	
	private void IsPlayerAiEnabled (bool value) {
		_aiEnabled = value;
	}
	
	public void Update () {
		
		if (!_shootEnabled) {
			return;
		}
		
		float curTime = TimeManager.Instance.MasterSource.TotalTime;
		
		if (_shooting) {
			// Alternates shooting and pausing phases, each 2 to 6 seconds long; player AI ends a
			// burst at once and starts none.
			if (curTime - _shootTimer > 0.0f || _aiEnabled) {
				_shooting = false;
				_shootTimer = curTime + 2.0f + Random.Range(0.0f, 4.0f);
			}
		} else if (curTime - _shootTimer > 0.0f && !_aiEnabled) {
			_shooting = true;
			_shootTimer = curTime + 2.0f + Random.Range(0.0f, 4.0f);
		}
		
		// This is checked per frame, so with 0.35 there are at most about three shots a second.
		if (_shooting && curTime - _lastShootTime > _shootFreq) {
			_lastShootTime = curTime;
			
			bool missed = Random.Range(0.0f, 100.0f) < _shootProb;
			if (!missed) {
				targetRef.GetComponent<Health>().ApplyDamage(damage);
				// The hit notice is broadcast from the target's parent, so the target must have a
				// parent transform.
				targetRef.transform.parent.gameObject.BroadcastMessage("Shooted");
			}
			
			Muzzle muzzle = gameObject.GetComponentInChildren<Muzzle>();
			if (muzzle != null) {
				muzzle.startMuzzle(curTime);
			}
			
			gameObject.SendMessage("DoShoot");
		}
		
	}
	
}
