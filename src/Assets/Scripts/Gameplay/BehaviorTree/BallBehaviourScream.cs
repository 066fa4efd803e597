/*
 * Hides from the white ball. When aimed at while standing and idle, the ball plays purple_scream,
 * and if another non-frozen ball lies within 150 units, it runs after 0.9 s to a point behind that
 * ball. Update ends the run after 8 s or when movement stalls. Awake sets ballPerson itself and
 * does not call base.Awake.
 */
using UnityEngine;

public class BallBehaviourScream : BallBehaviour
{
    private Rigidbody rb;

    private GameObject runFrom;

    private float countDownToWalkBack;

    private float timeRunning = 0.0f;

    private Vector3 movementChecker;

    public override void Awake(BallPerson _ballPerson)
    {
        countDownToWalkBack = 0f;
        ballPerson = _ballPerson;
        rb = ballPerson.rb;

        timeRunning = 0.0f;
    }

    public override bool Update()
    {
        if (ballPerson.currentWalkTarget.active)
        {
            // This is a decaying sum of recent movement. Below 0.2 units of length (squared 0.04)
            // the walk counts as stuck.
            movementChecker *= 0.9f;
            movementChecker += ballPerson.movementSinceLastUpdate;

            timeRunning += Time.deltaTime;

            if (timeRunning > 8f || movementChecker.sqrMagnitude < 0.04f)
            {
                ballPerson.currentWalkTarget.active = false;
            }
        }

        if (countDownToWalkBack > 0f)
        {
            countDownToWalkBack -= Time.deltaTime;

            if (countDownToWalkBack <= 0f)
            {
                // The closest ball is looked up again when the delay ends rather than reusing the
                // one found at aim time.
                BallPerson nextClosestBall = BallPerson.GetClosestNonFrozenBall(ballPerson.GetPosition(), 150.0f, BallPerson.BallPersonType.White, BallPerson.BallPersonType.Count, ballPerson);

                if (nextClosestBall)
                {
                    // The target lies four radii past the cover ball, away from the aiming ball.
                    // With the white ball at the origin, the cover ball at (10,0,0) and radius 1,
                    // it is (14,0,0).
                    Vector3 dirFromWhiteToBall = nextClosestBall.rb.transform.position - runFrom.transform.position;
                    dirFromWhiteToBall.Normalize();
                    dirFromWhiteToBall *= ballPerson.ballRadius * 4;

                    // Seeding the checker with this four-radius offset keeps the stall check from
                    // firing on the first frames.
                    movementChecker = dirFromWhiteToBall;

                    dirFromWhiteToBall += nextClosestBall.rb.transform.position;

                    ballPerson.MoveToPoint(dirFromWhiteToBall, 0.2f, ballPerson.defaultWalkSpeed * 2.0f, 0.3f);

                    timeRunning = 0.0f;
                }

                // Resetting to exactly zero lets the == 0f test in the aiming handler pass again.
                countDownToWalkBack = 0.0f;
            }
        }

        return false;
    }

    public override void OnDestroy()
    {

    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson == ballPerson)
        {
            // A hit cancels any pending run.
            countDownToWalkBack = 0f;
        }

        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        if (ballPerson.isStanding() && _aimingAt == ballPerson && !ballPerson.currentWalkTarget.active && countDownToWalkBack == 0f)
        {
            if (!ballPerson.animator.GetCurrentAnimatorStateInfo(0).IsName("purple_scream"))
            {
                runFrom = _ballPerson.rb.gameObject;

                BallPerson nextClosestBall = BallPerson.GetClosestNonFrozenBall(ballPerson.GetPosition(), 150.0f, BallPerson.BallPersonType.White, BallPerson.BallPersonType.Count, ballPerson);

                ballPerson.animator.Play("purple_scream");

                if (nextClosestBall)
                {
                    // Without a cover ball the ball only screams and no run is scheduled.
                    countDownToWalkBack = 0.9f;
                }
            }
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
