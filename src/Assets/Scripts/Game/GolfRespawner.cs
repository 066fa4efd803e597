/*
 * Respawns a ball by placing it here, launching it upward at 50 and clearing HoldRoll.
 */
using UnityEngine;

public class GolfRespawner : BallRespawnPoint {

	void Awake() {
		clearAfterUse = false;
	}
	
	public override bool TriggerRespawn(BallPerson ballPerson) {
		ballPerson.rb.velocity = Vector3.up * 50;
		ballPerson.rb.position = transform.position;
		ballPerson.HoldRoll = false;
		ballPerson.rb.isKinematic = false;

		return false;
	}
}
