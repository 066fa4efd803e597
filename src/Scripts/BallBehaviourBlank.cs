/*
 * Adds nothing beyond the base setup. Update and every notification return false, except
 * notifyBallComingToRest, which returns true.
 */
using UnityEngine;

public class BallBehaviourBlank : BallBehaviour
{
	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);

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
		return false;
	}

	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		if (_ballPerson == ballPerson)
		{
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
		return false;
	}
}
