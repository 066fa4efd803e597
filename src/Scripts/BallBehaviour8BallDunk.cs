/*
 * Holds a ball frozen until the 8 ball becomes active. After a 1.6-second delay it releases the
 * ball, sends it walking to the nearest hole, and tips it over if it is already close to that
 * hole.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Rugs;

public class BallBehaviour8BallDunk : BallBehaviour
{
	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);

		ballPerson.freeze = true;
	}

	public override void Start()
	{
	}

	public override bool Update()
	{
		return false;
	}

	public override bool notify8BallActive(BallPerson _ballPerson)
	{
		ballPerson.StartCoroutine(UnFreeze());
		return false;
	}

	public IEnumerator UnFreeze() {
		yield return new WaitForSeconds(1.6f);
		ballPerson.freeze = false;
		ballPerson.rb.isKinematic = false;
		// The hole search uses a radius of 100. A null result leaves the ball unfrozen and
		// standing where it is.
		GameObject closestHole = BallPerson.GetClosestHole(ballPerson.GetPosition(), 100);
		if (closestHole != null) {
			ballPerson.ballActions.WalkTo(ballPerson, closestHole.transform, 8, 1, false);
			// This check runs right after the walk is queued. So only a ball already within 5
			// units of the hole, on the XZ plane, is knocked over here.
			if (RugsUtilities.IsWithinRadiusXZ(closestHole.transform.position, ballPerson.GetPosition(), 5)) {
				ballPerson.KnockOver();
			}
		}
	}

	public void FreeUpWhiteBallController() {
		BallPerson.WhiteBall1.whiteBallController.canRun = true;
		BallPerson.WhiteBall1.whiteBallController.disableAim = false;
	}
}
