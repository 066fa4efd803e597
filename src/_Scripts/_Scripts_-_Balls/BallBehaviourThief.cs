/*
 * Makes thief balls run in bursts, walking at speed 18 for 10 s and then stopping for 1.5 s, but
 * only while no walk target is active and at least 7 s have passed since unfreezing. A thief
 * wearing the THIEF3 hat becomes the leader and can shout, knocking over every standing ball that
 * GetBallsWithinRadius returns within 70 units. The leader shouts when the white ball aims at it,
 * or once it is standing if it started frozen. Shouts share a 5 s cooldown that coming to rest
 * restarts.
 */
using System.Collections;
using UnityEngine;

public class BallBehaviourThief : BallBehaviour
{
    private float timeRunning;
    private float timeSinceUnfrozen;
    private bool leader;
    private bool callEveryBodyDownAutomatically;
    /// <summary>
    /// Starting at 4 allows the first shout after 1 s.
    /// </summary>
    private float timeSinceLastEveryBodyDown = 4;

    public override void Awake(BallPerson _ballPerson)
    {
        leader = false;
        base.Awake(_ballPerson);
    }

    public override void Start()
    {
        if (!ballPerson.freeze)
        {
            // A ball that starts unfrozen skips the 7 s delay; a frozen one counts up from 0.
            timeSinceUnfrozen = 10;
            callEveryBodyDownAutomatically = false;
        }

        ballPerson.autoAvoidWalls = true;
        ballPerson.autoAvoidObstacles = true;
        ballPerson.StartCoroutine(LeaderCheck());
    }

    public IEnumerator LeaderCheck()
    {
        // The hat is checked 0.2 s after Start rather than immediately.
        yield return new WaitForSeconds(0.2f);
        if(ballPerson.hat != null && ballPerson.hat.HatType == BallHat.HatTypes.THIEF3)
        {
            leader = true;
            if(ballPerson.freeze)
            {
                callEveryBodyDownAutomatically = true;
            }
        }
    }

    public IEnumerator EveryBodyDown()
    {
        // Shouts are refused until 5 s have passed since the last shout or rest.
        if(timeSinceLastEveryBodyDown < 5)
        {
            yield break;
        }
        ballPerson.CameraFocusStart(false);
        timeSinceLastEveryBodyDown = 0;
        // Setting 10 puts the run cycle into its stopped phase while shouting.
        timeRunning = 10;
        ballPerson.playFaceAnimation("Shout");
        ballPerson.PlaySound("THIEF_BALL_EVERYBODY_DOWN");
        
        yield return new WaitForSeconds(1);
        // Update has advanced the timer by about 1 s during the wait, so resetting it to 10 gives
        // another full 1.5 s pause.
        timeRunning = 10;
        ballPerson.CameraFocusEnd(false);
        // If the leader was knocked down during the shout, no one is knocked over.
        if (!ballPerson.isStanding())
        {
            yield break ;
        }
        var nearbyBalls = BallPerson.GetBallsWithinRadius(ballPerson, 70, BallPerson.BallPersonType.Thief, BallPerson.BallPersonType.Count);
        for(int i = 0; i < nearbyBalls.Count; i++)
        {
            var bp = nearbyBalls[i];
            if (bp.isStanding())
            {
                // AI balls are held down for 5 s and player-controlled balls for 2 s.
                if (!bp.playerControlled)
                {
                    bp.HoldRollForXSeconds(5);
                }
                else
                {
                    bp.HoldRollForXSeconds(2);
                }
                bp.KnockOver();
            }
        }
    }

    public override bool Update()
    {
        timeSinceUnfrozen += Time.deltaTime;
        timeSinceLastEveryBodyDown += Time.deltaTime;

        if (ballPerson.currentWalkTarget.active || timeSinceUnfrozen < 7)
        {
            return false;
        }

        if(callEveryBodyDownAutomatically && ballPerson.isStanding())
        {
            callEveryBodyDownAutomatically = false;
            ballPerson.StartCoroutine(EveryBodyDown());
        }
        
        timeRunning += Time.deltaTime;
        // From 10 s to 11.5 s the walk speed is 0, then the cycle restarts at 0.
        if (timeRunning > 10)
        {
            ballPerson.currentWalkSpeed = 0;
            if (timeRunning > 11.5f)
            {
                timeRunning = 0;
            }

        }
        else
        {
            ballPerson.currentWalkSpeed = 18;
        }
        return false;
    }

    public override bool notify8BallActive(BallPerson _ballPerson)
    {
        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        // A hit fast enough, as judged by isFastEnoughToKnockOver(60), stops the run and holds the
        // roll for 8 s.
        if (_ballPerson == ballPerson && _ballPerson2.isFastEnoughToKnockOver(60))
        {
            timeRunning = 10;
            ballPerson.HoldRollForXSeconds(8);
        }
        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        if(_aimingAt == ballPerson && leader && ballPerson.isStanding())
        {
            ballPerson.StartCoroutine(EveryBodyDown());
        }
        return false;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson)
        {
            // Coming to rest restarts the shout cooldown, so there is no shout within 5 s of
            // resting.
            timeSinceLastEveryBodyDown = 0;
        }
        return true;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
}
