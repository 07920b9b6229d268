using UnityEngine;

public class RampTrigger : MonoBehaviour {

	protected bool _aiEnabled;


	/// <summary>
	/// Only objects whose name starts with "truck" get HitRamp; a receiver is not required.
	/// </summary>
	private void OnTriggerEnter(Collider collision) {
		
		bool car = collision.gameObject.name.StartsWith("truck");
		if (car) {
			collision.gameObject.SendMessage("HitRamp", SendMessageOptions.DontRequireReceiver);
		}
		
		
	}

}
