/*
 * Keeps a ball seated and asleep, with eyes closed, until it is hit. Once awake, each frame it
 * walks to a point on the line from the giant skull toward the white ball, looking at the white
 * ball. It does this only while the skull is idle and the white ball is not falling down a hole.
 */
using UnityEngine;

public class BallBehaviourArcheologist : BallBehaviour
{
	GiantSkullController skullController;
	public float MaxDistFromSkull = 40;
	public float MinDistFromSkull = 10;
	public float WalkSpeed = 18;
	public bool Asleep = true;
	
	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
	}

	public override void Start()
	{
		skullController = GameObject.FindObjectOfType<GiantSkullController>();
		ballPerson.playAnimation(KEY.Sitting);
		ballPerson.playFaceAnimation("EyesClosed");
		ballPerson.lookAtThis = GameObject.Find("SleepyArcheologistLookTarget").transform;
		
	}

	public void WakeUp() {
		if (Asleep) {
			Asleep = false;
			ballPerson.freeze = false;
			ballPerson.playAnimation(KEY.Standing);
			ballPerson.playFaceAnimation("Idle");
			ballPerson.lookAtThis = null;
		}
	}

	public override bool Update()
	{
		if (Asleep) {
			return false;
		}
		
		if (BallPerson.WhiteBall1.ballPersonState != BallPerson.BallPersonState.StateFallingDownHole && skullController.State == GiantSkullStates.Idle) {
			Vector3 toSkull = BallPerson.WhiteBall1.GetPosition() - skullController.transform.position;
			float distToSkull = toSkull.magnitude;
			Vector3 newPos = ballPerson.GetPosition();
			float newDist = distToSkull * 0.5f;
			// The guard stands halfway out, clamped between 10 and 40 units. Example: a white ball
			// 100 units from the skull gives 50, clamped to 40. At 12 units it gives 6, which is
			// raised to 10.
			newDist = Mathf.Clamp(newDist, MinDistFromSkull, MaxDistFromSkull);
			newPos = skullController.transform.position + (toSkull / distToSkull) * newDist;

			float walkDist = (newPos - ballPerson.GetPosition()).magnitude;
			// It only walks when the target point is more than 4 units away, so small moves of the
			// white ball leave it standing still.
			if (walkDist > 4)
			{
				ballPerson.WalkTo(newPos, WalkSpeed, 18, true, null);
			}
			else
			{
				ballPerson.ClearWalkTarget();
			}
			ballPerson.lookAtThis = BallPerson.WhiteBall1.rb.transform;
			ballPerson.lookInTravelDirection = false;
		} else {
			// When the skull is not idle or the white ball is falling, the guard stops walking and
			// drops its look target.
			ballPerson.lookAtThis = null;
			ballPerson.ClearWalkTarget();

		}
		return false;
	}

	public override bool notify8BallActive(BallPerson _ballPerson)
	{
		return false;
	}

	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		// Only a hit on this ball wakes it. WakeUp ignores repeat calls once Asleep is false.
		if (_ballPerson == ballPerson)
		{
			WakeUp();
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
