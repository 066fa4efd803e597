/*
 * Drives a grizzly ball through a small state machine that escorts the White ball and roars away
 * Bear balls charging at it. SetState applies each state's physics, animation and sound, and
 * resets timeInState. Update advances the current state and keeps the grizzly away from edges and
 * holes. The roar animation event, or the grizzly coming to rest, returns it to HelpingWhiteBall.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rugs;

public class BallBehaviourGrizzley : BallBehaviour
{
    public enum GrizzleyStates
    {
        Waiting,
        StartWhenWhiteBallNear,
        HelpingWhiteBall,
        Roaring,
        AttackingBear
    }

    private Rigidbody rb;
    private Vector3 velocityStore;
    private Vector3 tv2;
    private float turnDirection;

    private GrizzleyStates state;
    /// <summary>
    /// Seconds since the last SetState. Some states also read it as a cooldown.
    /// </summary>
    private float timeInState;

    /// <summary>
    /// The bear that caused the last roar, so the grizzly can roar at a different bear without
    /// waiting.
    /// </summary>
    private BallPerson lastRoarTrigger;

    public BallBehaviourGrizzley() : base()
    {

    }

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);

        rb = ballPerson.rb;
        velocityStore = default(Vector3);
        turnDirection = 1;
        state = GrizzleyStates.Waiting;
    }

    public override bool Update()
    {
        // Waiting has no case here. The grizzly only keeps clear of edges and holes until SetState
        // moves it on.
        switch (state)
        {
            case BallBehaviourGrizzley.GrizzleyStates.StartWhenWhiteBallNear:
                // A squared distance of 625 is 25 units.
                if (ballPerson.currentDistanceSqToNearestWhiteBall < 625)
                {
                    SetState(GrizzleyStates.HelpingWhiteBall);
                    // Set after SetState has zeroed the timer, so the first roar check below
                    // passes at once.
                    timeInState = 2;
                }
                break;
            case BallBehaviourGrizzley.GrizzleyStates.HelpingWhiteBall:
                {
                    if (ballPerson.currentDistanceSqToNearestWhiteBall > 625)
                    {
                        ballPerson.SetWalkTowards(BallPerson.WhiteBall1.rb.transform, 40, 0.5f, false);
                    }

                    // Finds the closest Bear within 60 units.
                    BallPerson ball = BallPerson.GetClosestBall(ballPerson, 60, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Bear);
                    if (ball != null && ball.isStanding() == false)
                    {
                        // The same bear can set off a new roar only after 2 seconds in this state.
                        if (timeInState > 2 || lastRoarTrigger != ball)
                        {
                            BallBehaviourBear bear = (BallBehaviourBear)ball.GetBehaviourByType(typeof(BallBehaviourBear));
                            if (bear.GetState() == BallBehaviourBear.BearStates.RollingAtWhiteBall || bear.GetState() == BallBehaviourBear.BearStates.RunningAtWhiteBall)
                            {
                                lastRoarTrigger = ball;
                                SetState(GrizzleyStates.Roaring);
                            }
                        }
                    }

                    break;
                }
            case BallBehaviourGrizzley.GrizzleyStates.Roaring:
                {
                    List<BallPerson> balls = BallPerson.GetBallsWithinRadius(ballPerson, 70, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Bear);
                    for (int i = 0; i < balls.Count; i++)
                    {
                        BallPerson ball = balls[i];
                        BallBehaviourBear bear = (BallBehaviourBear)ball.GetBehaviourByType(typeof(BallBehaviourBear));
                        if (ball.isStanding() == false)
                        {
                            // Bears rolling at the White ball are stopped dead before being pushed
                            // away.
                            if (bear.GetState() == BallBehaviourBear.BearStates.RollingAtWhiteBall)
                            {
                                ball.rb.velocity = Vector3.zero;
                            }

                            tv = ball.GetPosition() - ballPerson.GetPosition();
                            tv.y = 0;
                            tv.Normalize();

                            GameObject hole = ball.GetBestHole(tv);
                            if (hole != null)
                            {
                                tv2 = hole.transform.position - ball.GetPosition();
                                tv2.y = 0;
                                tv2.Normalize();
                                // If the direction to the bear's best hole lies within about 83°
                                // of the push direction (dot product above 0.125), the bear is
                                // knocked toward that hole instead.
                                if (Rugs.RugsUtilities.DotXZ(tv, tv2) > 0.125f)
                                {
                                    tv = tv2;
                                }
                            }

                            // Applied on every frame of the half-second Roaring state.
                            ball.rb.AddForce(tv * 500);
                            ball.HoldRollForXSeconds(3f);

                            bear.ScareFromPoint(ballPerson.transform);
                        }
                        else
                        {
                            // Standing bears are scared only within 15 units (225 squared).
                            if (Rugs.RugsUtilities.Vector3XZSqrDistance(ballPerson.GetPosition(), ball.GetPosition()) < 225)
                            {
                                bear.ScareFromPoint(ballPerson.transform);
                            }
                        }
                    }

                    if (timeInState > 0.5f)
                    {
                        SetState(GrizzleyStates.HelpingWhiteBall);
                    }
                    break;
                }

        }
        // The edge margin swings between 10 and 30 as timeInState grows.
        ballPerson.PushWalkDirectionAwayFromEdges(20 + Mathf.Sin(timeInState) * 10);
        ballPerson.PushWalkDirectionAwayFromHoles(10);

        timeInState += Time.deltaTime;

        return false;
    }

    /// <summary>
    /// Applies the state's entry effects before resetting the timer, so a caller that wants a
    /// different timeInState must set it after this call.
    /// </summary>
    public void SetState(GrizzleyStates s)
    {
        switch (s)
        {
            case GrizzleyStates.HelpingWhiteBall:
                {
                    ballPerson.rb.isKinematic = false;
                    break;
                }
            case GrizzleyStates.Roaring:
                {
                    // Kinematic, so the grizzly stays in place and cannot be knocked while it
                    // roars.
                    ballPerson.rb.isKinematic = true;
                    ballPerson.currentWalkSpeed = 0;
                    ballPerson.playAnimation("Roar");
                    Rugs.SFXController.Play("FOREST_GRIZZLEY_ROAR", ballPerson.audioSource);
                    break;
                }
        }
        timeInState = 0;
        state = s;
    }

    public override bool notifyBallAnimationEvent(int animationID)
    {
        // Animation event 1 marks the end of the roar.
        if (animationID == 1)
        {
            SetState(GrizzleyStates.HelpingWhiteBall);
        }
        return false;
    }

    private void dispose()
    {
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson)
        {
            SetState(GrizzleyStates.HelpingWhiteBall);
        }
        return false;
    }

    public override bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
    {
        return false;
    }

    public override bool notifyWhiteBallHit(BallPerson _ballPerson, GameObject _ballPerson2)
    {
        if (_ballPerson2 == ballPerson.gameObject)
        {
            // Flips the sign whenever the White ball hits this grizzly.
            turnDirection *= -1;
        }
        return false;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }

}
