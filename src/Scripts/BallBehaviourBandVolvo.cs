/*
 * Gives a ball person a row of sock sprites, one per child of the face manager's rotating
 * transform, and keeps respawn enabled only while at least one sock remains. A hard hit from a
 * fast ball and falling into a pocket each remove one sock, hide its sprite and drop a sock
 * collectable, while AddSock shows the sprites again in order. A coroutine started in Start walks
 * an idle, standing ball toward the nearest sock within 49 units, checking every two seconds.
 * sockCount also serves as the index of the next sprite to hide or show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallBehaviourBandVolvo : BallBehaviour
{
	SpriteRenderer[] socks;
	int sockCount;

	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
	}

	public override void Start()
	{
		// Takes every child to start visible, so the child count is the starting number of socks.
		sockCount = ballPerson.faceManager.rotateChildrenIn3DSpace.transform.childCount;
		ballPerson.respawn = true;
		ballPerson.disableRespawnSockAnimation = false;
		ballPerson.autoAvoidHoles = true;
		ballPerson.autoAvoidWalls = true;

		ballPerson.StartCoroutine(SockBehaviourCheck());
	}

	IEnumerator SockBehaviourCheck()
	{
		WaitForSeconds waitForSeconds = new WaitForSeconds(2f);
		while(true)
		{	
			// The search runs only while the ball is unfrozen, standing and not already walking,
			// so it never overrides a walk already under way.
			if (!ballPerson.freeze && ballPerson.isStanding() && ballPerson.currentWalkSpeed <= 0)
			{
				SockCollectable sock = SockCollectable.GetClosestSock(ballPerson.GetPosition(), 49f);
				if (sock != null)
				{
					ballPerson.SetWalkTowards(sock.transform, 18f, 1.4f, false);
				}
			}

			yield return waitForSeconds;
		}
	}

	public override bool Update()
	{
		if (!ballPerson.isFallingDownHole)
		{
			// Skipped while falling down a hole, so the respawn value set before the fall is kept.
			ballPerson.respawn = sockCount > 0;
		}

		return false;
	}

	public override bool notify8BallActive(BallPerson _ballPerson)
	{
		return false;
	}

	public bool LoseSock()
	{
		if (sockCount <= 0)
		{
			return false;
		}

		// Decrements before hiding: with 3 socks, child 2 is hidden and 2 remain, so children 0 to
		// sockCount-1 stay the visible ones.
		sockCount--;
		ballPerson.faceManager.rotateChildrenIn3DSpace.transform.GetChild(sockCount).GetComponent<SpriteRenderer>().enabled = false;

		SockCollectable.CreateSock(ballPerson.GetPosition(), Vector3.up * 50f);

		return sockCount > 0;
	}

	public bool AddSock()
	{
		if (sockCount >= ballPerson.faceManager.rotateChildrenIn3DSpace.transform.childCount)
		{
			return false;
		}
		// Shows the child at the old count and then increments, mirroring LoseSock.
		ballPerson.faceManager.rotateChildrenIn3DSpace.transform.GetChild(sockCount).GetComponent<SpriteRenderer>().enabled = true;
		sockCount++;

		return sockCount > 0;
	}

	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		if (_ballPerson == ballPerson && _ballPerson2.isFastEnoughToKnockOver(60f) && sockCount > 0)
		{
			ballPerson.PlaySound("VOLVO_SOCK_LOSS", false);
			LoseSock();
		}
		return false;
	}

	public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
	{
		if (_aimingAt == ballPerson && ballPerson.isStanding())
		{
		}

		return false;
	}

	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		return true;
	}

	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
		// With no socks left, LoseSock returns false at once and no sock is dropped.
		LoseSock();
		return false;
	}
}
