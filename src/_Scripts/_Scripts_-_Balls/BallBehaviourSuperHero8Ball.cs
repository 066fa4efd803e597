/*
 * Gives a ball a charge attack at most every 2.5 s: it picks the closest ball within 70 units that
 * it can see, that is standing and has been in its state for over 3 s. Beyond 30 units it walks
 * toward that ball; within 30 it smiles, waits one second, then knocks itself over and launches
 * horizontally at the target.
 */
using UnityEngine;

public class BallBehaviourSuperHero8Ball : BallBehaviour
{

	private Vector3 tv;
	private float timeSinceAttack;
	/// <summary>
	/// -1 means no windup is running; any other value is the seconds left before the launch.
	/// </summary>
	private float timeUntilAttack = -1;

	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
	}
	public override void Start()
	{
		timeSinceAttack = 0;
	}
	public override bool Update()
	{
		timeSinceAttack += Time.deltaTime;
		if (timeSinceAttack < 2.5f)
		{
			return false;
		}
		BallPerson bp = BallPerson.GetClosestBall(ballPerson, 70, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Thief);
		if (bp != null && ballPerson.HasDirectLineOfSightTo(bp) && bp.isStanding() && bp.timeInBallPersonState > 3)
		{
			tv = bp.GetPosition() - ballPerson.GetPosition();
			// Compares squared lengths, so this is a 30-unit range.
			if (tv.sqrMagnitude < 30 * 30)
			{
				if (timeUntilAttack == -1)
				{
					timeUntilAttack = 1;
					ballPerson.playFaceAnimation("Happy");
				}
				else if (timeUntilAttack <= 0)
				{
					// Flattening the direction keeps the launch horizontal.
					tv.y = 0;
					ballPerson.KnockOver();
					ballPerson.rb.AddForce(tv.normalized * 5000);
					timeUntilAttack = -1;
					timeSinceAttack = 0;
				}
				else
				{
					// The windup counts down only on updates when the target still qualifies and
					// is within range.
					timeUntilAttack -= Time.deltaTime;
				}
			}
			else
			{
				ballPerson.SetWalkTowards(bp.rb.transform, 18, .5f, false);
			}

		}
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
