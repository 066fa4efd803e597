/*
 * When the white ball aims at this standing ball, it plays "ghost_hide" and hides the ball's
 * shadow. The shadow is shown again when this ball is hit or stops standing. Every hook works on
 * the ballPerson that Awake passes to the base class.
 */
using UnityEngine;
using Rugs;

public class BallBehaviourGhost : BallBehaviour
{


	private Rigidbody rb;

	private GameObject chalkSpot;
	private float countDownToWalkBack;
	

	public BallBehaviourGhost()
	{
	}

	public override void Awake(BallPerson _ballPerson)
	{
		countDownToWalkBack = 0;
		base.Awake(_ballPerson);
		rb = ballPerson.rb;
		chalkSpot = GameObject.FindGameObjectWithTag("ChalkSpot");
	}

	public override bool Update()
	{
		if (!ballPerson.isStanding())
		{
			this.ballPerson.shadow.GetComponent<SpriteRenderer>().enabled = true;
		}

		return false;
	}

	public override void OnDestroy()
	{

	}

	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		if (_ballPerson == this.ballPerson)
		{
			this.ballPerson.shadow.GetComponent<SpriteRenderer>().enabled = true;

		}
		return false;
	}

	public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
	{
		// Aiming at any other ball, or at this ball while it is not standing, leaves the shadow
		// alone.
		if (_aimingAt == ballPerson && ballPerson.isStanding())
		{
			ballPerson.playAnimation("ghost_hide");
			ballPerson.shadow.GetComponent<SpriteRenderer>().enabled = false;
		}
		return false;
	}

	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		// This picks a fresh value between 3 and 5 each time the ball comes to rest. Unlike the
		// other hooks, this one returns true.
		countDownToWalkBack = Random.Range(3.0f, 5.0f);
		return true;
	}


	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
		return false;
	}
}
