/*
 * Drives a waiter ball that repeatedly picks a nearby ball, walks to it and pours wine from a jug,
 * cycling Idle, WalkingToBall and PouringWine. Update checks the current state each frame.
 * ChangeState is where every transition happens: it clears the walk target, resets the stuck timer
 * and makes the jug kinematic only while pouring. It then starts the walk or the pour. Awake
 * expects JugParent, JugParent/Jug and Plate children under the ball's parent, and once the plate
 * hat is destroyed the waiter stays idle.
 */
using UnityEngine;

public class BallBehaviourWaiter : BallBehaviour
{
    /// <summary>
    /// Starts as Idle, the enum's first value, so the first Update begins a search.
    /// </summary>
    private WaiterStates state;

    /// <summary>
    /// The two most recent targets, shifted in FindNewTarget and passed to the search; prevTarget
    /// is also the ball PourWine serves.
    /// </summary>
    BallPerson prevTarget;
    BallPerson prevPrevTarget;


    public float searchRadius = 60;

    Animator jugAnimator;

    Joint plateJoint;

    Rigidbody jugBody;

    /// <summary>
    /// Anchor for stuck detection. It only moves once the ball gets 2 or more units away, and
    /// stuckDuration is reset only by ChangeState.
    /// </summary>
    Vector3 stuckPos;
    float stuckDuration = 0;

    BallHatPlate plateHat;

    public BallBehaviourWaiter()
    {

    }


    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
        jugAnimator = ballPerson.transform.parent.Find("JugParent/Jug").GetComponent<Animator>();
        jugBody = ballPerson.transform.parent.Find("JugParent").GetComponent<Rigidbody>();
        plateJoint = ballPerson.transform.parent.Find("Plate").GetComponent<Joint>();
        plateHat = ballPerson.transform.parent.Find("Plate").GetComponent<BallHatPlate>();
    }

    public override void Start()
    {

    }

    private enum WaiterStates
    {
        Idle, WalkingToBall, PouringWine
    }

    public override bool Update()
    {

        if (plateHat.isDestroyed)
        {
            if (state != WaiterStates.Idle) ChangeState(WaiterStates.Idle);
            return false;
        }

        if (state == WaiterStates.Idle)
        {
            // ChangeState clears the walk target, so after a transition the target is normally
            // null and this starts a new search at once; a failed search drops back to Idle and
            // retries next frame.
            if (ballPerson.currentWalkTarget == null || !ballPerson.currentWalkTarget.active)
            {
                ChangeState(WaiterStates.WalkingToBall);
            }
        }
        else if (state == WaiterStates.WalkingToBall)
        {
            // An inactive target also leads to pouring, aimed at whatever ball prevTarget holds.
            if (ballPerson.currentWalkTarget.arrivedAtTarget || !ballPerson.currentWalkTarget.active)
            {
                ChangeState(WaiterStates.PouringWine);
            }

            // Adds up time spent within 2 units of the anchor; more than 2 seconds of it abandons
            // the walk.
            if (Vector3.Distance(ballPerson.GetPosition(), stuckPos) < 2)
            {
                stuckDuration += Time.deltaTime;
                if (stuckDuration > 2)
                {
                    ChangeState(WaiterStates.Idle);
                }
            }
            else
            {
                stuckPos = ballPerson.GetPosition();
            }

        }
        else if (state == WaiterStates.PouringWine)
        {
            // The pour ends when layer 0 of the jug animator is back in its Idle state.
            if (jugAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                ChangeState(WaiterStates.Idle);
            }

            // The kinematic jug is pinned each frame to the plate joint's anchor, converted from
            // the plate's local space to world space.
            jugBody.position = plateJoint.transform.TransformPoint(plateJoint.anchor);
        }

        return false;
    }

    void ChangeState(WaiterStates newState)
    {
        state = newState;
        stuckDuration = 0;
        ballPerson.ClearWalkTarget();

        if (newState == WaiterStates.PouringWine)
        {
            DisableJugPhysics();
        }
        else
        {
            EnableJugPhysics();
        }

        if (newState == WaiterStates.PouringWine)
        {
            PourWine();
        }
        else if (newState == WaiterStates.WalkingToBall)
        {
            // With no target the state is set straight to Idle, bypassing ChangeState, so the jug
            // stays non-kinematic as set above.
            if (FindNewTarget() == null)
            {
                state = WaiterStates.Idle;
            }
        }


    }


    void DisableJugPhysics()
    {
        jugBody.isKinematic = true;
    }

    void EnableJugPhysics()
    {
        jugBody.isKinematic = false;
    }

    BallPerson FindNewTarget()
    {
        BallPerson newTarget = BallPerson.GetClosestBall(ballPerson, searchRadius, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Count, prevTarget, prevPrevTarget, false);
        if (newTarget != null)
        {
            prevPrevTarget = prevTarget;
            prevTarget = newTarget;
            ballPerson.WalkTo(newTarget.rb.transform, 12, 6, true);
        }

        return newTarget;
    }

    void PourWine()
    {
        // Mirrors the jug toward the target: a target at x 3 with the waiter at x 10 gives scale
        // (-1, 1, 1).
        if (prevTarget.GetPosition().x < ballPerson.GetPosition().x)
        {
            jugAnimator.transform.parent.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            jugAnimator.transform.parent.localScale = new Vector3(1, 1, 1);
        }
        prevTarget.playAnimation(KEY.Eat, 0);
        jugAnimator.Play("Pour");
    }


    public override bool notify8BallActive(BallPerson _ballPerson)
    {
        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson == ballPerson)
        {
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
