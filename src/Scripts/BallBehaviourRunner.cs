/*
 * Drives a racing ball person around a race track path, giving each runner a sine-wave speed
 * offset from the others so the pack spreads out.
 */
using UnityEngine;

public class BallBehaviourRunner : BallBehaviour
{
    private float timerOffset;

    /// <summary>
    /// Shared offset handed out in Start and advanced by 2 for each runner; any runner's Awake
    /// resets it to 0.
    /// </summary>
    private static float CommunalTimerOffset;

    private float runSpeed = 30;

    public override void Awake(BallPerson _ballPerson)
    {
        CommunalTimerOffset = 0;
        base.Awake(_ballPerson);
    }

    public override void Start()
    {
        timerOffset = CommunalTimerOffset;

        CommunalTimerOffset += 2;

    }

    public void StartRace()
    {
        ballPerson.AddBallToWalkPoly(RaceTrack.instance.Poly, 20, 1, false, true, 10);
    }
    /// <summary>
    /// Speed swings by plus or minus 4 around runSpeed: at 30 it ranges from 26 to 34, and it never
    /// drops below 7. After 50 seconds runSpeed shrinks by 0.01% each frame.
    /// </summary>
    public override bool Update()
    {
        if (ballPerson.polyWalker.active)
        {
            if (Time.timeSinceLevelLoad > 50)
            {
                runSpeed *= 0.9999f;
            }
            ballPerson.polyWalker.speed = Mathf.Max(7, runSpeed + Mathf.Sin(Time.timeSinceLevelLoad + timerOffset) * 4);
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
            // A hit makes this runner hold its roll for 2 seconds.
            _ballPerson.HoldRollForXSeconds(2);
        }


        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {

        if (_aimingAt == ballPerson)
        {
            if (ballPerson.isStanding())
            {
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

    public void StopRace()
    {
        ballPerson.polyWalker.RemoveFromPoly();
    }
}
