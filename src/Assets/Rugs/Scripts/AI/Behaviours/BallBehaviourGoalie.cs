/*
 * Drives an AI goalie ball that guards pockets against opponent balls. Awake registers each goalie
 * in a shared static list, which is used so that only one goalie watches a given pocket or dives
 * at a given ball, and so that only the closest idle goalie reacts. Aiming and hit notifications
 * set watchBall, watchPocket, diveTarget and runningForPocket. Update then uses these to sidestep
 * toward a watched pocket, trigger a dive, and run a countdown that ends the dive.
 * notifyArrivedAtPocket is the walk-arrival callback that decides whether to rest, wait or launch
 * a dive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rugs;

public class BallBehaviourGoalie : BallBehaviour
{
    /// <summary>
    /// Shared by every goalie: Awake adds to it and OnDestroy removes from it.
    /// </summary>
    public static List<BallBehaviourGoalie> GoalieBallList = new List<BallBehaviourGoalie>();

    private Rigidbody rb;

    public BallPerson diveTarget;
    /// <summary>
    /// Seconds left in the current dive or wait. Update ends the dive when this reaches zero or
    /// below.
    /// </summary>
    private float diveCountDown;
    private float timeUntilShortMove;
    /// <summary>
    /// True from the moment a goalie commits to a ball heading for a pocket until
    /// notifyArrivedAtPocket dives or the countdown ends.
    /// </summary>
    private bool runningForPocket;

    private BallPerson watchBall;
    private GameObject watchPocket;

    public BallBehaviourGoalie() : base()
    {

    }

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);

        rb = ballPerson.rb;
        diveCountDown = 0;
        runningForPocket = false;
        timeUntilShortMove = 4;
        GoalieBallList.Add(this);
        ballPerson.autoAvoidHoles = ballPerson.autoAvoidWalls = true;
    }

    public override bool Update()
    {
        // On a client, the goalie does nothing unless the feedbackLoop debug option is on.
        if (NetLobbyManager.GetInstance().IsClient() && !NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
        {
            return true;
        }
        if (diveCountDown > 0)
        {
            // Setting the countdown to -1 makes the checks below fall through to the reset block
            // in this same frame.
            if (diveTarget == null || diveTarget.isFallingDownHole)
            {
                ballPerson.currentWalkTarget.active = false;
                diveCountDown = -1;
            }
            // During the last second of a dive or wait, the goalie is held still.
            if (diveCountDown <= 1)
            {
                rb.velocity = Vector3.zero;
            }
            diveCountDown -= Time.deltaTime;
            if (diveCountDown <= 0)
            {
                ballPerson.canNonPlayerKnockOver = false;
                ballPerson.currentWalkTarget.active = false;
                diveTarget = null;
                runningForPocket = false;
                // Undoes the mass of 250 set by notifyArrivedAtPocket for the dive.
                rb.mass = 1;
            }
        }

        if (ballPerson.currentWalkTarget.active && ballPerson.currentWalkTarget.targetType == WalkTarget.TargetType.TargetTypeGameObject)
        {
            BallPerson moveTo = ballPerson.currentWalkTarget.TargetGameObject.GetComponentInParent<BallPerson>();
            if (moveTo && moveTo.isOverHole())
            {
                ballPerson.currentWalkTarget.active = false;
            }
        }

        // Reacts only when the aimed-at ball predicts a pocket that this goalie is not already
        // watching. The early returns below also skip the rest of this Update.
        if (watchBall && watchBall.bounceTarget && watchPocket != watchBall.bounceTarget && !runningForPocket)
        {
            foreach (BallBehaviourGoalie goalie in GoalieBallList)
            {
                if (goalie.watchPocket == watchBall.bounceTarget)
                {
                    return false;
                }
            }
            // Squared XZ range is 130²; a null result also fails this test.
            if (ClosestInactiveGoalieTo(watchBall.bounceTarget.transform.position, 130) != this)
            {
                return false;
            }
            watchPocket = watchBall.bounceTarget;
            Vector3 point = watchPocket.transform.position;
            TablePoly.TableHole close = TableManager.instance.GetClosestPocket(point);
            point.y = 0;
            // For example, an XZ distance of 50 gives 35, which is then clamped to 32. When a
            // pocket is found, this value is replaced by a fixed arrival distance of 12.
            float dist = Mathf.Sqrt(PridedexUtils.Vector3XZSqrDistance(point, watchBall.positionStore));
            if (close != null)
            {
                tv = watchBall.positionStore - point;
                tv.Normalize();
                // Stands the goalie just outside the hole's rim, on the side facing the watched
                // ball.
                point = point + tv * (close.originalSize + 8);
                Debug.DrawLine(ballPerson.positionStore, point, Color.cyan, 10);
                dist = 12;
            }
            else
            {
                dist = Mathf.Clamp(dist * 0.7f, 18, 32);
            }
            ballPerson.MoveToPoint(point, dist, ballPerson.defaultWalkSpeed * 3, -1, false, null);
            // The "sideStep" name lets notifyBallHeadingForPocket override this walk.
            ballPerson.currentWalkTarget.name = "sideStep";
            timeUntilShortMove = 5;
        }

        if (runningForPocket && diveTarget)
        {
            float dist = Vector3.Distance(ballPerson.rb.transform.position, diveTarget.rb.transform.position);
            // The trigger radius grows with the square of the target's speed; a speed of 5
            // triggers within 25 units. The target must also be rolling.
            if (dist < (diveTarget.speed) * (diveTarget.speed) && diveTarget.isStanding() == false)
            {
                timeUntilShortMove = 5;
                notifyArrivedAtPocket("wooh");
            }
        }

        if (timeUntilShortMove > 0)
        {
            timeUntilShortMove -= Time.deltaTime;
            if (timeUntilShortMove <= 0 && !ballPerson.currentWalkTarget.active)
            {
                TablePoly.TableHole pocket = TableManager.instance.GetClosestPocket(ballPerson.transform.position);
                if (pocket != null)
                {
                    Vector3 pocketPos = pocket.GetGlobalPosition() - ballPerson.transform.position;

                    // Passes the offset toward the nearest pocket, so the idle goalie shuffles
                    // about relative to its pocket.
                    if (ballPerson.MoveFromPath(pocketPos, UnityEngine.Random.Range(15f, 26f), 16, true))
                    {
                        ballPerson.currentWalkTarget.name = "sideStep";
                        ballPerson.PlaySound("BALL_EXCITED_GOALIE", true);
                    }
                }
                timeUntilShortMove = UnityEngine.Random.Range(2f, 5f);
            }
        }
        if (ballPerson.isStanding() == false)
        {
            // While knocked over or rolling, the idle timer is held at 3 seconds.
            timeUntilShortMove = 3;
        }

        return false;
    }

    /// <summary>
    /// Compares squared XZ distances against maxDist². It skips disabled goalies and goalies that
    /// already have an active walk target. On equal distances, the later goalie in the list wins.
    /// Returns null if no goalie is within range.
    /// </summary>
    BallBehaviourGoalie ClosestInactiveGoalieTo(Vector3 pos, float maxDist)
    {
        maxDist = maxDist * maxDist;
        float close = maxDist;
        BallBehaviourGoalie closeGoalie = null;
        foreach (BallBehaviourGoalie goalie in GoalieBallList)
        {
            if (goalie.ballPerson.isActiveAndEnabled == false)
            {
                continue;
            }
            float dist = PridedexUtils.Vector3XZSqrDistance(goalie.ballPerson.rb.transform.position, pos);
            if (goalie.ballPerson.currentWalkTarget.active || dist > close)
            {
                continue;
            }
            closeGoalie = goalie;
            close = dist;
        }
        return closeGoalie;
    }

    public override void OnDestroy()
    {
        GoalieBallList.Remove(this);
    }

    public override bool notifyBallHeadingForPocket(BallPerson _ballPerson, TablePoly.TableHole _hole)
    {
        // Ignores this goalie's own ball and White balls. It reacts only when idle or merely
        // sidestepping.
        if (_ballPerson != ballPerson && _ballPerson.ballPersonType != BallPerson.BallPersonType.White)
        {
            if (ballPerson.currentWalkTarget.active == false || (ballPerson.currentWalkTarget.active && ballPerson.currentWalkTarget.name == "sideStep"))
            {
                if (ballPerson.isStanding())
                {
                    Vector3 target = _hole.position;
                    target.y = 0;
                    float ourdist = Vector3.Distance(ballPerson.rb.transform.position, target);
                    float theirdist = Vector3.Distance(_ballPerson.rb.transform.position, target);

                    // Gives up if this goalie is more than 1.5 times as far from the hole as the
                    // ball is (for example, 61 against a ball at 40), or if the ball's speed is
                    // under 10.
                    if (ourdist > theirdist * 1.5f || _ballPerson.rb.velocity.sqrMagnitude < 100)
                    {
                        return false;
                    }
                    foreach (BallBehaviourGoalie goalie in GoalieBallList)
                    {
                        // Only one goalie may dive at a given ball.
                        if (goalie.diveTarget == _ballPerson)
                        {
                            return false;
                        }
                    }
                    if (this != ClosestInactiveGoalieTo(target, 100))
                    {
                        return false;
                    }
                    diveTarget = _ballPerson;

                    // Runs to the hole marker at four times walk speed. Arrival within 40 units
                    // calls notifyArrivedAtPocket.
                    ballPerson.tempWalkTarget.setTarget(_hole.holeMarker);
                    ballPerson.tempWalkTarget.minDist = 40;
                    ballPerson.tempWalkTarget.speed = ballPerson.defaultWalkSpeed * 4f;
                    ballPerson.tempWalkTarget.cancelIfKnocked = false;
                    ballPerson.tempWalkTarget.notifier = notifyArrivedAtPocket;

                    ballPerson.requestChangeToCurrentWalkTarget(ballPerson.tempWalkTarget);

                    runningForPocket = true;
                }
            }
        }

        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson == ballPerson && ballPerson.currentWalkTarget.active)
        {
            // Stops when not watching any ball, or when struck by the watched ball while guarding
            // a pocket.
            if (watchBall == null || ((watchPocket != null) && (watchBall == _ballPerson2)))
            {
                ballPerson.rb.velocity = Vector3.zero;
                ballPerson.rb.angularVelocity = Vector3.zero;
                ballPerson.currentWalkTarget.active = false;
                notifyArrivedAtPocket("hit");
            }
        }
        else if (_ballPerson == ballPerson && !ballPerson.currentWalkTarget.active && _ballPerson2.isFastEnoughToKnockOver() && !_ballPerson2.playerControlled)
        {
            ballPerson.rb.velocity = Vector3.zero;
            ballPerson.rb.angularVelocity = Vector3.zero;
            ballPerson.currentWalkTarget.active = false;
            // Sets the dive fields briefly so that notifyArrivedAtPocket takes its dive path
            // against the hitter. Clearing diveTarget afterwards makes the next Update end that
            // dive at once.
            diveTarget = _ballPerson2;
            runningForPocket = true;
            notifyArrivedAtPocket("hit");
            diveTarget = null;
            runningForPocket = false;
        }

        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        if (_aimingAt != ballPerson)
        {
            watchBall = _aimingAt;
        }
        return false;
    }

    public override bool notifyWhiteBallAimingEnd(BallPerson _ballPerson)
    {
        watchBall = null;
        watchPocket = null;
        return false;
    }

    /// <summary>
    /// Walk-arrival callback and dive trigger.
    /// </summary>
    public void notifyArrivedAtPocket(string id)
    {
        ballPerson.rb.velocity = Vector3.zero;
        ballPerson.rb.angularVelocity = Vector3.zero;

        // With no dive in progress, arriving means resting.
        if (diveTarget == null || !runningForPocket)
        {
            ballPerson.notifyBehavioursBallComingToRest(ballPerson);
            return;
        }

        float dist = Vector3.Distance(ballPerson.rb.transform.position, diveTarget.rb.transform.position);
        // Too far to dive: the goalie rests and waits 2.4 seconds. runningForPocket stays set, so
        // Update's proximity check can still call this method again.
        if (dist > 30)
        {
            ballPerson.notifyBehavioursBallComingToRest(ballPerson);
            diveCountDown = 2.4f;
        }
        else if (diveTarget.isStanding())
        {
            runningForPocket = false;
            // The target has stopped, so the dive ends almost immediately.
            diveCountDown = 0.1f;
        }
        else
        {
            runningForPocket = false;
            // The heavy mass keeps the diving goalie from being shoved aside by the ball.
            rb.mass = 250;

            Vector3 intercept = diveTarget.rb.transform.position;
            // Extends the target's velocity 100 times to form a line, and writes the point on that
            // line nearest the goalie into intercept.x and intercept.z.
            PridedexUtils.getDistanceSquaredBetweenLineAndPoint(intercept.x, intercept.z,
                                                  intercept.x + diveTarget.rb.velocity.x * 100, intercept.z + diveTarget.rb.velocity.z * 100,
                                                  ballPerson.rb.transform.position.x, ballPerson.rb.transform.position.z,
                                                  ref intercept.x, ref intercept.z);

            ballPerson.tempWalkTarget.setTarget(intercept);
            ballPerson.tempWalkTarget.minDist = 3;
            ballPerson.tempWalkTarget.speed = ballPerson.defaultWalkSpeed * 10f;
            ballPerson.tempWalkTarget.cancelIfKnocked = false;
            // On arrival, runningForPocket is already false, so this callback then takes the rest
            // path.
            ballPerson.tempWalkTarget.notifier = notifyArrivedAtPocket;
            ballPerson.tempWalkTarget.easeOut = -1;

            ballPerson.requestChangeToCurrentWalkTarget(ballPerson.tempWalkTarget);

            ballPerson.playAnimation("green_dive_left", 0);
            ballPerson.canNonPlayerKnockOver = false;
            // The velocity freeze at 1 second or less leaves about 0.4 seconds of actual dive
            // movement.
            diveCountDown = 1.4f;
            ballPerson.PlaySound("BALL_GOALIE_DIVE", false);

            if (UnityEngine.Random.Range(0f, 1f) < 0.2f)
            {
            }
        }
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
}
