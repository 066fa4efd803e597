/*
 * When a ball person enters this trigger, its respawn point becomes SpawnPoint.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour {

	public BallRespawnPoint SpawnPoint;

	void OnTriggerEnter(Collider collider) {
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollider(collider);
		if (ballPerson != null) {
			ballPerson.SetNewSpawnPoint(SpawnPoint);
		}
	}
}
