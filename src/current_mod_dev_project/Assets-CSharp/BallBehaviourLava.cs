/*
 * Keeps a ball frozen and standing in a "Stone" animation until its own ball is first hit hard
 * enough, then unfreezes it and plays "Transform". The hit notification is the only path out of
 * the frozen state.
 */
using UnityEngine;

public class BallBehaviourLava : BallBehaviour
{
	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
		this.startingHit = true;
	}

	public override void Start()
	{
		this.runUpdateDuringFreeze = true;
		this.ballPerson.holdStanding = true;
		this.ballPerson.freeze = true;
		this.ballPerson.playAnimation("Stone", 0);
	}

	public override bool Update()
	{
		return false;
	}

	public override bool notify8BallActive(BallPerson _ballPerson)
	{
		return false;
	}

	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		// Fires at most once: startingHit is cleared inside, and both checks need this ball to be
		// the one hit, by a ball fast enough at the 60 threshold.
		if (_ballPerson == this.ballPerson && this.startingHit && _ballPerson2.isFastEnoughToKnockOver(60f))
		{
			this.startingHit = false;
			this.ballPerson.freeze = false;
			this.ballPerson.holdStanding = false;
			this.ballPerson.playAnimation("Transform", 0);
			// Drops any velocity the hit gave, so the ball stays where it was struck.
			this.ballPerson.rb.velocity = Vector3.zero;
		}
		return false;
	}

	public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
	{
		return false;
	}

	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		// Coming to rest is the only notification here that returns true.
		return true;
	}

	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
		return false;
	}

	private bool startingHit = true;
}
