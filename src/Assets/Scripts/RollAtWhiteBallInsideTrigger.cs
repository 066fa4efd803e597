/*
 * Counts down while the white ball stays inside this trigger, then has the closest non-frozen ball
 * person roll at the knocked-over white ball. Entering restarts the countdown and leaving cancels
 * it.
 */
using UnityEngine;

public class RollAtWhiteBallInsideTrigger : MonoBehaviour {

	bool whiteBallInside;
	public float waitTime = 6.0f;
	float currentTimer;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (whiteBallInside)
		{
			currentTimer -= Time.deltaTime;
			if(currentTimer<0f)
			{
				BallPerson player = BallPerson.GetClosestNonFrozenBall( BallPerson.WhiteBall1.positionStore, 20f, BallPerson.BallPersonType.White, BallPerson.BallPersonType.Count , null, null);
				if (player != null)
				{
					player.ballActions.Clear(false);
					BallPerson.WhiteBall1.KnockOver();
					BallPerson.WhiteBall1.HoldRollForXSeconds(0.2f);
					player.ballActions.RollTowards( BallPerson.WhiteBall1.positionStore, 300f);
				}
				// Cleared even when no player is found, so each entry makes one attempt until the
				// ball exits and re-enters.
				whiteBallInside =false;
			}
		}
	
	}
	
	void OnTriggerEnter(Collider other) { 
		// Only the white ball's sphere collider counts.
		if ( BallPerson.WhiteBall1.sphere.sphereCollider != other ) {
			return;
		}
		whiteBallInside = true;
		currentTimer = waitTime;
	}

	void OnTriggerExit(Collider other) { 
		if ( BallPerson.WhiteBall1.sphere.sphereCollider != other ) {
			return;
		}
		whiteBallInside = false;
	}
}
