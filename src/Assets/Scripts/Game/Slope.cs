/*
 * Pushes every ball person inside the trigger downhill with constant force, setting HoldRoll on
 * entry and clearing it on exit.
 */
using UnityEngine;

public class Slope : MonoBehaviour {
	Vector3 downhillDirection;
	public float DownhillForce = 10.0f;

	void Awake() {
		// Projects world down onto the slope's right and forward axes, so a flat slope gives zero.
		// A 30-degree pitch gives 0.5 times forward, so steeper slopes push harder.
		downhillDirection =  
			Vector3.Dot(transform.right, Vector3.down) * transform.right +
			Vector3.Dot(transform.forward, Vector3.down) * transform.forward;
	}

	void OnTriggerStay(Collider collider) {
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollider(collider);
		if (ballPerson != null) {
			ballPerson.rb.AddForce(downhillDirection * DownhillForce);
		}
	}

	void OnTriggerEnter(Collider collider) {
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollider(collider);
		if (ballPerson != null) {
			ballPerson.HoldRoll = true;
		}
	}

	void OnTriggerExit(Collider collider) {
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollider(collider);
		if (ballPerson != null) {
			ballPerson.HoldRoll = false;
		}
	}
}
