/*
 * Moves a ball along the "CentiPath" polyline as one segment of a centipede, setting its walk
 * speed each frame from the gap to the ball ahead. The poly walker's arrival callback records the
 * current point index. A hit at points 11–12 against a segment past point 23 turns off collision
 * for that pair. Those collisions come back once the segment reaches a point outside 11–12 and
 * 23–26, or once a non-black segment is no longer standing. A ball that comes to rest is put back
 * on the path at speed 28.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class BallBehaviourCentipiece : BallBehaviour
{
    RugsPoly myPath;
    float speed;
    float targetSpeed;
    internal int currentPointIndex;
	/// <summary>
	/// Colliders whose collision with this ball is currently ignored, kept so they can all be
	/// turned back on together.
	/// </summary>
	private List<Collider> disabledCollisions;
	private float maxDistFromInfront = 10;

    public override void Awake(BallPerson _ballPerson)
    {
		base.Awake(_ballPerson);
		disabledCollisions = new List<Collider>();
    }

    public override void Start()
	{
		GameObject go = GameObject.Find("CentiPath");
		myPath = go.GetComponent<RugsPoly>();
		ballPerson.AddBallToWalkPoly(myPath, 28f, 1, true, true, 3f);
		targetSpeed = speed = 28;
		ballPerson.polyWalker.turnSpeed = 1;
		ballPerson.polyWalker.turnDampening = 0;
        ballPerson.polyWalker.avoidOtherBalls = false;
		ballPerson.polyWalker.OnDelegateArrivedAtPoint += PolyWalkerNotifier;
	}

    private void PolyWalkerNotifier(BallPerson _ballPerson, int pointIndex)
    {
        currentPointIndex = pointIndex;

		//Subject to tweaking
		if (pointIndex < 11 || pointIndex > 26  ||  (pointIndex > 12 && pointIndex < 23))
		{
			ClearDisabledCollisions();
		}
    }

	private void AddToPath()
	{
        ballPerson.AddBallToWalkPoly(myPath, 28f, 1, true, true, 3f);
		targetSpeed = speed = 28;
        ballPerson.polyWalker.turnSpeed = 1;
        ballPerson.polyWalker.turnDampening = 0;
	}

    public override bool Update()
    {
		BallPerson bp; //ball person that will be searched for, central to the behaviour

		bool hitCenti = false;
		float distToGoFwd = 20;

		Vector3 tv;

		// Black balls speed up to 42 when a ball found ahead along the walk direction is within 10
		// units (squared distance under 100). Otherwise they hold at 22.
		if (ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
		{
			bp = ballPerson.GetBestBall(ballPerson.CurrentWalkAngleVector, BallPerson.BallPersonType.White, BallPerson.BallPersonType.Count);

			if (bp != null)
			{
				tv = ballPerson.GetPosition() - bp.GetPosition();
				if (tv.sqrMagnitude < 100f)
				{
					hitCenti = true;
				}
			}

			bp = ballPerson.GetBestBall(-ballPerson.CurrentWalkAngleVector, BallPerson.BallPersonType.White, BallPerson.BallPersonType.Count);
		}
		else
		{
			bp = ballPerson.GetBestBall(ballPerson.CurrentWalkAngleVector, BallPerson.BallPersonType.White, BallPerson.BallPersonType.Count);

			if (!ballPerson.isStanding())
			{
				ClearDisabledCollisions();
			}
		}
			

        if (bp != null)
        {
			tv = ballPerson.GetPosition() - bp.GetPosition();
			distToGoFwd = tv.magnitude - (ballPerson.ballRadius + bp.ballRadius);
        }

		if (hitCenti)
		{
			targetSpeed = 42;
		}
		else if (ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
		{
			targetSpeed = 22;
		}
		else
		{
            // Example: a 5-unit gap becomes 4, giving 28 + 2.6 = 30.6. With no ball ahead the gap
            // stays 20, giving 40.35. A gap of 0 becomes -1, then -2, giving 26.7. The clamp keeps
            // the result between 5 and 80.
            distToGoFwd -= 1;
            if (distToGoFwd < 0)
            {//override the clamping down, go faster as we go down
                distToGoFwd *= 2;
            }
            targetSpeed = Mathf.Clamp(28f + distToGoFwd * 0.65f, 5f, 80f);
		}

		// Moves 20% of the way toward the target each frame, so speed changes are spread over
		// several frames.
		speed = Mathf.Lerp(speed, targetSpeed, 0.2f);
		ballPerson.polyWalker.speed = speed;

        return false;
    }

	private void ClearDisabledCollisions()
	{
		for (int i = 0; i < disabledCollisions.Count; i++)
		{
			Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, disabledCollisions[i], false);
		}
		disabledCollisions.Clear();
	}

    public override bool notify8BallActive(BallPerson _ballPerson)
    {
        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
		if (_ballPerson == ballPerson && currentPointIndex >= 11 && currentPointIndex <= 12 && 
                                        _ballPerson.isStanding() && _ballPerson2.isStanding())
		{
            var b = _ballPerson2.GetBehaviourByType<BallBehaviourCentipiece>();
            // The other ball must carry this behaviour and be past point 23. If GetBehaviourByType
            // returns null, collisions are left alone.
            if (b != null && b.currentPointIndex > 23)
            {
				Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, _ballPerson2.sphere.sphereCollider);
				disabledCollisions.Add(_ballPerson2.sphere.sphereCollider);
			}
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
		if (_ballPerson == ballPerson)
		{
            AddToPath();
		}

		return true;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
		return false;
    }
}
