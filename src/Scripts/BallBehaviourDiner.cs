/*
 * Sends a ball to sit in a chair, at most MaxTimesSit times. Each frame it finds the nearest
 * unoccupied chair within 20 units, sits once closer than 12, and otherwise walks toward it. With
 * no chair in reach, a non-black ball runs at its set speed. For the 10 seconds after being hit it
 * stops running and looks scared. Hitting a cushion flips the direction value, at most once every
 * 2 seconds.
 */
using UnityEngine;

public class BallBehaviourDiner : BallBehaviour
{
	int MaxTimesSit = 1;
	float MaxChairDistance = 20f;
	float speed = 20;
	float direction = 1;
	float timeSinceDirectionChange = 1f;

	public Chair Chair;
	int timesSat;

	float stopRunningUntilZero;
	float lastRotation;

	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
		// The starting direction is random, -1 or 1 with equal odds.
		direction = Random.value > 0.5f ? -1f : 1f;
	}

	public override void Start()
	{
		// Hole and wall avoidance are turned on only when no TablePoints instance exists.
		ballPerson.autoAvoidHoles = ballPerson.autoAvoidWalls = TablePoints.instance == null;
		ballPerson.autoAvoidObstacles = true;
	}

	public override bool Update()
	{
		timeSinceDirectionChange += Time.deltaTime;

		bool wentTowardsChair = false;
		if (Chair == null && timesSat < MaxTimesSit) {
			// Starting minDist at MaxChairDistance limits the search to chairs closer than 20
			// units.
			var minDist = MaxChairDistance;
			Chair targetChair = null;
			for (int i = 0; i < global::Chair.AllChairs.Count; i++) {
				Chair c = global::Chair.AllChairs[i];
				if (c.Occupant == null) {
					Vector3 v = c.transform.position - ballPerson.GetPosition();
					float d = v.magnitude;
					if (d < minDist) {
						minDist = d;
						targetChair = c;
					}
				}
			}
			if (targetChair != null) {
				if (minDist < 12) {
					// We are close enough, go sit in it!
					targetChair.SitOn(ballPerson, false);
					timesSat++;
				} else {
					// Keep walking towards the chair
					ballPerson.WalkTo(targetChair.transform, 12, 18, true);
				}
				wentTowardsChair = true;
			}
		}

		if (Chair == null && !wentTowardsChair && ballPerson.ballPersonType != BallPerson.BallPersonType.Black) {
			if (stopRunningUntilZero >= 0) {
				// Returning early while the countdown runs means the walk speed is not set for
				// those 10 seconds.
				stopRunningUntilZero -= Time.deltaTime;
				return false;
			}
			ballPerson.walkAngleTimeOut = 0.5f;
			ballPerson.currentWalkSpeed = speed;
			if (lastRotation != ballPerson.targetWalkAngle) {
				lastRotation = ballPerson.targetWalkAngle;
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
			stopRunningUntilZero = 10;
			ballPerson.playFaceAnimation("Scared");
		}

		return false;
	}

	public override bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
	{
		if (_ballPerson == ballPerson && timeSinceDirectionChange > 2) {
			timeSinceDirectionChange = 0;
			direction *= -1;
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
