/*
 * Sends "HitRamp" to any object whose name begins with "truck" when it enters this trigger;
 * receivers are optional.
 */
using UnityEngine;

public class RampTrigger : MonoBehaviour {

	protected bool _aiEnabled;


	private void OnTriggerEnter(Collider collision) {
		
		bool isTruck = collision.gameObject.name.StartsWith("truck");
		if (isTruck) {
			collision.gameObject.SendMessage("HitRamp", SendMessageOptions.DontRequireReceiver);
		}
		
		
	}

}
