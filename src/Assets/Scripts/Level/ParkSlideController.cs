/*
 * Runs one BallPerson through a repeating slide loop: walk to the ladder, climb the ladder poly,
 * wait at the top, roll down the slide poly, and return. Assigning slideState starts that state's
 * actions, Update makes the timed changes, and callbacks from ball actions, the poly follower and
 * collisions make the rest. A ball hit while waiting, or while still on a poly during the roll, is
 * sent along the good or bad pocket path depending on inGoodHitArea.
 */
using Rugs;
using Rugs.XNet.Unity.UI;
using UnityEngine;

public class ParkSlideController : MonoBehaviour
{
    public enum SlideUserStates
    {
        /// <summary>
        /// Ball not walking anywhere - maybe dead.
        /// </summary>
        Waiting,
        /// <summary>
        /// Ball walking to orgin of slide.
        /// </summary>
        GoingToSlide,
        /// <summary>
        /// Ball walking up ladder to slide poly.
        /// </summary>
        ClimbingSlide,
        /// <summary>
        /// PLayer has arrived at correct wait point at top of slide, ready for impact ball.
        /// </summary>
        WaitingAtTop,
        /// <summary>
        /// Ball has bene impacted by white ball, and is going down the slide, awaiting end of rail, usersite or pot.
        /// </summary>
        RollingDownSlide,
        /// <summary>
        /// Ball has gone to destination, and is off the end of slide, either by ball fling or natural end of slide.
        /// </summary>
        KnockedOffSlideKill,
        /// <summary>
        /// Declared but never assigned or given actions here.
        /// </summary>
        KnockedOffSlideMinor,
        /// <summary>
        /// Hit by ball before arrived at ideal spot ready for impact
        /// </summary>
        HitByBall,
    }

    public BallPerson ballPerson;
    public RugsPoly slideUserPoly;
    public RugsPoly slideLadderPoly;
    public RugsPoly slidePolyPotGood;
    public RugsPoly slidePolyPotBad;

    public int startRollIndex;
    public int startWaitIndex;

    Vector3 tv;

    public Transform fireZone;
    public Transform dropZone;

    bool inGoodHitArea;

    public float minDistToFireZone = 4f;

    float timeInState;

    SlideUserStates _slideState, _previousSlideState;

    SlideUserStates slideState
    {
        get
        {
            return _slideState;
        }
        set
        {
            // The timer resets only when the state changes, but the switch below runs on every
            // assignment, so setting the same state again repeats its actions.
            if (_slideState != value)
            {
                timeInState = 0;
            }

            // Updated on every assignment, so repeating HitByBall makes the previous state
            // HitByBall.
            _previousSlideState = _slideState;
            _slideState = value;

            switch (_slideState)
            {
                case SlideUserStates.Waiting:
                    break;
                case SlideUserStates.GoingToSlide:
                    inGoodHitArea = false;

                    // Route: 18 units right of the current spot, then 18 right of the ladder's
                    // first point, then that point, then the arrival callback that starts the
                    // climb.
                    ballPerson.ballActions
                        .WalkTo(ballPerson, ballPerson.GetPosition() + Vector3.right * 18f, 18f, 2f, false, true)
                        .WalkTo(ballPerson, slideLadderPoly.positions[0] + Vector3.right * 18f, 18f, 2f, false, true)
                        .WalkTo(ballPerson, slideLadderPoly.positions[0], 18f, 2f, false, true)
                        .CallFunction(ballPerson, NotifyBallArrivedAtSlide);

                    // Watches for startWaitIndex on the ladder poly to switch to WaitingAtTop.
                    ballPerson.polyFollower.OnDelegateArrivedAtPoint += NotifyBallArrivedAtPolyPoint;

                    break;
                case SlideUserStates.ClimbingSlide:
                    inGoodHitArea = false;

                    ballPerson.AddBallToPoly(slideLadderPoly, 12f, 1f, 1f, false, false, true, 3f);
                    ballPerson.MakeBallStand(true);

                    break;
                case SlideUserStates.WaitingAtTop:

                inGoodHitArea = true;

                ballPerson.MakeBallStand(true);
                // The ball stays frozen until a ball collides with it, or until RollingDownSlide
                // clears both flags after 2 s.
                ballPerson.freezeUntilBallCollide = true;
                ballPerson.freeze = true;

                break;
                case SlideUserStates.RollingDownSlide:
                ballPerson.freezeUntilBallCollide = false;
                ballPerson.freeze = false;

                ballPerson.AddBallToPoly(slideUserPoly, 15f, -1f, 0.01f, true, true, false, 3f);

                // NotifyPathComplete acts only if the state is still RollingDownSlide when the
                // path ends.
                ballPerson.polyFollower.onComplete += NotifyPathComplete;

                break;
                case SlideUserStates.KnockedOffSlideKill:
                ballPerson.ballActions.JumpTo(ballPerson, dropZone.position, 2f, false, true);
                break;
                case SlideUserStates.HitByBall:

                // Pocket paths are used only for a hit while waiting at the top, or while rolling
                // with the follower still active: speed 50 on the good path when inGoodHitArea,
                // otherwise 100 on the bad path.
                if (_previousSlideState == SlideUserStates.WaitingAtTop || (_previousSlideState == SlideUserStates.RollingDownSlide && ballPerson.polyFollower.active))
                {
                    if (inGoodHitArea)
                    {
                        ballPerson.AddBallToPoly(slidePolyPotGood, 50, 1f, 1f, true, true, false, 3f);
                    }
                    else
                    {
                        ballPerson.AddBallToPoly(slidePolyPotBad, 100, 1f, 1f, true, true, false, 3f);
                    }
                }

                break;
            }
        }
    }

    void NotifyPathComplete(Transform transform, RugsPoly poly)
    {
        if (slideState == SlideUserStates.RollingDownSlide)
        {
            ballPerson.rb.isKinematic = false;

            // Launches the ball off the slide end at speed 100 along its last movement.
            ballPerson.rb.velocity = (ballPerson.movementSinceLastUpdate.normalized) * 100f;
        }
    }

    void Start()
    {
        slideState = SlideUserStates.GoingToSlide;

        ballPerson.OnDelegateCollisionEnter += NotifyCollisionEnter;
    }

    void Update()
    {        
        switch (slideState)
        {
            case SlideUserStates.Waiting:
                break;
            case SlideUserStates.GoingToSlide:
                break;
            case SlideUserStates.ClimbingSlide:
                break;
            case SlideUserStates.WaitingAtTop:

            // Waiting at the top lasts 2 s, then the ball rolls down on its own.
            if (timeInState > 2f)
            {
                slideState = SlideUserStates.RollingDownSlide;
            }

            break;
            case SlideUserStates.RollingDownSlide:

            // The good hit area lasts only the first 0.2 s of the roll; a hit then, or while
            // waiting at the top, uses the good pocket path.
            inGoodHitArea = timeInState < 0.2f;
            

            // After 2 s of rolling the loop restarts with the walk back to the slide.
            if (timeInState > 2f)
            {
                slideState = SlideUserStates.GoingToSlide;
            }


            break;
            case SlideUserStates.KnockedOffSlideKill:
                break;
            case SlideUserStates.KnockedOffSlideMinor:
                break;
            case SlideUserStates.HitByBall:
                // After a hit the loop waits until the ball stands again.
                if (ballPerson.isStanding())
                {
                    slideState = SlideUserStates.GoingToSlide;
                }

            break;
        }

        // Added after the switch, so the first Update in a new state sees timeInState 0.
        timeInState += Time.deltaTime;
    }

    void NotifyBallArrivedAtSlide(BallPerson bp)
    {
        slideState = SlideUserStates.ClimbingSlide;
    }

    void NotifyBallArrivedAtPolyPoint(Transform tran, RugsPoly poly, int pointIndex)
    {
        if (pointIndex == startWaitIndex && poly == slideLadderPoly)
        {
            slideState = SlideUserStates.WaitingAtTop;            
        }
    }

    void NotifyCollisionEnter(Collision col)
    {
        var ball = col.GetBallPersonFromCollision();

        if (ball != null)
        {
            // A hit below relative speed 70 while riding the slide poly reverses and damps the
            // ride, for example speed 15 becomes -12; any other ball hit becomes HitByBall.
            if (col.relativeVelocity.magnitude < 70f && ballPerson.polyFollower.active && ballPerson.polyFollower.poly == slideUserPoly)
            {
                ballPerson.polyFollower.speed *= -0.8f;
            }
            else
            {
                slideState = SlideUserStates.HitByBall;
            }

            //returning ball
            if (ball.polyFollower.active)
            {
                ball.polyFollower.speed *= -1f;
            }
        }
    }
}
