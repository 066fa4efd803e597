/*
 * Registers itself as the respawn point for every ball of its Type when it starts. On respawn it
 * puts the ball here at rest, with rolling, physics and focus control switched back on.
 */
using UnityEngine;
using Rugs;



public class AutoRespawner : BallRespawnPoint
{
	public BallPerson.BallPersonType Type;

	
	
	private void OnValidate()
	{
		clearAfterUse = false;
	}

	void Start ()
	{
		for (int i = 0; i < BallManager.GetBallCount (); i++) {
			BallPerson b = BallManager.GetBall (i);
			if (b.ballPersonType == Type) {
				b.SetNewSpawnPoint (this);
			}
		}
	}


	
	public override  bool TriggerRespawn(BallPerson ballPerson)
	{
		ballPerson.rb.velocity = Vector3.zero;
		ballPerson.rb.position = this.transform.position;
		ballPerson.HoldRoll = false;
		ballPerson.rb.isKinematic = false;
		ballPerson.disableAutoFocusControl = false;

		return false;
		
	}

}
