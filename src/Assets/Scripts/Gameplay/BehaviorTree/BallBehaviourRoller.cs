/*
 * Dodges shots: when a white ball is cued at this standing ball, it calls MoveFromPath with the
 * shot vector and a speed that grows with shot strength and closeness. It also calls
 * HoldRollForXSeconds for 4.5 s when a ball that is down hits it.
 */
using UnityEngine;

public class BallBehaviourRoller : BallBehaviour
{
    private Rigidbody rb;

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);

        rb = ballPerson.rb;
    }

    public override bool Update()
    {
        if (!ballPerson.isStanding())
        {
        }

        return false;
    }

    public override void OnDestroy()
    {
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson == ballPerson && !_ballPerson2.isStanding())
        {
            ballPerson.HoldRollForXSeconds(4.5f);
        }

        return false;
    }

    public override bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
    {
        if (_ballPerson == ballPerson)
        {
        }

        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        return false;
    }

    public override bool notifyWhiteBallCueued(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        if (_aimingAt == ballPerson && ballPerson.isStanding())
        {
            float speed = targetVector.magnitude;
            float distToRoller = Vector3.Distance(_ballPerson.rb.transform.position, ballPerson.rb.transform.position);

            // Only within 25 units is a closeness bonus of 500000 / distance added. The
            // zero-distance case is excluded, which avoids dividing by zero.
            if (distToRoller < 25.0f && distToRoller > 0.0f)
            {
                speed += (50000 / (distToRoller / 10.0f));
            }

            // Scaled down with a floor of 20. Shot 1000 at distance 10 gives (1000 + 50000) ×
            // 0.004 = 204. Far away, 1000 × 0.004 = 4 is raised to 20.
            speed = Mathf.Max(20.0f, speed * 0.004f);

            bool madeMove = ballPerson.MoveFromPath(targetVector, 12.0f, speed, false, 0.9f);
            // The dodge sound plays only when MoveFromPath reports that a move was made.
            if (madeMove)
            {
                ballPerson.PlaySound("BALL_ROLLER_DODGE");
            }
        }

        return false;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
}
