/*
 * Drives a ball character through a state machine. It waits, roars when it sees an unfrozen
 * nearest white ball, runs at that ball, and launches into a roll once it is close. Update runs
 * each frame and acts on the current state. SetState does exit work for the old state and entry
 * work for the new one, and it is the only place state is assigned. CheckForWhiteBall picks
 * Roaring, RunningAtWhiteBall or LookingForWhiteBall, while the notify callbacks react to hits and
 * to the ball coming to rest. travelDir and runTo are written when a run starts and read in later
 * states.
 */
using UnityEngine;
using Rugs;

public class BallBehaviourPrisoner : BallBehaviour
{
    private Rigidbody rb;

    /// <summary>
    /// Seconds until the next sight check while looking. Roaring, rolling and hits also overwrite
    /// it.
    /// </summary>
    private float countDownToTargetCheck;

    private BallPerson runTo;

    /// <summary>
    /// Seconds after a roll during which LookingForWhiteBall skips sight checks. It only counts
    /// down in that state.
    /// </summary>
    private float calmDownTime;

    /// <summary>
    /// Unit vector toward the target, taken when the run starts. The roll launches along it, so the
    /// roll aims where the target was then, not where it is at roll time.
    /// </summary>
    private Vector3 travelDir;

    private bool screaming = false;
    private bool runningAtWhite = false;

    private BearStates state;

    public enum BearStates
    {
        LookingForWhiteBall,
        Roaring,
        RunningAtWhiteBall,
        RollingAtWhiteBall,
        Scared
    };

    public BearStates GetState()
    {
        return state;
    }

    /// <summary>
    /// Zeroed by SetState and advanced at the end of Update, so the 0.7 s and 2 s thresholds
    /// measure from state entry.
    /// </summary>
    float timeInState = 0f;

    float maxRunSpeed = 30f;
    /// <summary>
    /// Eases toward maxRunSpeed and is never reset, so speed carries over between runs. From 0 with
    /// deltaTime 0.02, the first frame gives 0.6.
    /// </summary>
    float runSpeed;
    float initialWait;

    public override void Awake(BallPerson _ballPerson)
    {
        countDownToTargetCheck = 1f;
        calmDownTime = 0f;
        ballPerson = _ballPerson;
        rb = ballPerson.rb;

        screaming = false;
        runningAtWhite = false;

        // A random 2–3 s delay before any state logic runs, staggering balls that spawn together.
        initialWait = Random.Range(2f, 3f);
    }

    

    public void SetState(BearStates s)
    {
        // exiting old state

        if (s == state)
        {
            return;
        }

        timeInState = 0f;

        switch (state)
        {
            case BearStates.LookingForWhiteBall:
                break;
            case BearStates.Roaring:
                break;
            case BearStates.RunningAtWhiteBall:
                // Deactivates the walk target so the ball stops steering after the run.
                ballPerson.currentWalkTarget.active = false;
                break;
            case BearStates.RollingAtWhiteBall:
                ballPerson.rb.mass = 1.0f;
                break;
            case BearStates.Scared:
                break;
        }

        // entering new state

        switch (s)
        {
            case BearStates.LookingForWhiteBall:
                ballPerson.rb.mass = 1.0f;
                break;
            case BearStates.Roaring:
                SFXController.Play("BALL_PRISONER_ROAR", ballPerson.audioSource, -1, -1, false);
                ballPerson.animator.Play("Scream");
                // If the roar ends with no visible target, LookingForWhiteBall checks again after
                // these 0.7 s.
                countDownToTargetCheck = 0.7f;
 
                break;
            case BearStates.RunningAtWhiteBall:
                break;
            case BearStates.RollingAtWhiteBall:
                ballPerson.currentWalkTarget.active = false;
                ballPerson.attemptKnockOver(80f, true);

                // Launches at 70 units/s along the direction captured when the run began.
                ballPerson.rb.velocity = travelDir * 70f;

                runningAtWhite = false;

                // After the roll, calmDownTime drains first; only then does this countdown start.
                countDownToTargetCheck = Random.Range(2f, 4f);

                calmDownTime = Random.Range(2f, 3f);
                break;
            case BearStates.Scared:
                ballPerson.attemptKnockOver(1.0f, true);
                ballPerson.HoldRollForXSeconds(1.0f);
                ballPerson.rb.mass = 1.0f;
                break;
        }

        state = s;
    }

    public override bool Update()
    {
        // While knocked over and slower than 40 units/s (compared squared, against 1600), mass
        // goes back to 1. This runs even during the initial wait.
        if (!ballPerson.isStanding())
        {
            if (ballPerson.rb.velocity.sqrMagnitude < 40f * 40f)
            {
                ballPerson.rb.mass = 1.0f;
            }
        }

        if (initialWait > 0.0f)
        {
            initialWait -= Time.deltaTime;
            return false;
        }

        switch (state)
        {
            case BearStates.LookingForWhiteBall:

                if (!ballPerson.isStanding())
                {
                    break;
                }

                // Walks toward the white ball at speed 8 only when it is more than 20 units away
                // on the XZ plane.
                if (ballPerson.nearestWhiteBall != null && !RugsUtilities.IsWithinRadiusXZ(ballPerson.GetPosition(), ballPerson.nearestWhiteBall.GetPosition(), 20.0f))
                {
                    ballPerson.SetWalkTowards(ballPerson.nearestWhiteBall.rb.transform, 8f, 0.1f, false);
                }

                if (calmDownTime > 0f)
                {
                    calmDownTime -= Time.deltaTime;
                }
                else if (countDownToTargetCheck > 0f)
                {
                    countDownToTargetCheck -= Time.deltaTime;

                    if (countDownToTargetCheck <= 0f)
                    {
                        // The sight check is skipped while a walk target is active, but the
                        // countdown still restarts at 1 s.
                        if (!ballPerson.currentWalkTarget.active)
                        {
                            // In check-only mode a visible ball switches to Roaring; otherwise the
                            // ball stays looking.
                            CheckForWhiteBall(true);
                        }

                        countDownToTargetCheck = 1.0f;
                    }
                }
                break;

            case BearStates.Roaring:
                // After 0.7 s of roaring, a full check starts the run if the target is still
                // visible, or returns to looking.
                if (timeInState >= 0.7f)
                {
                    CheckForWhiteBall(false);
                }
                break;

            case BearStates.RunningAtWhiteBall:

                // The run is abandoned if the ball is knocked over, its walk target is cleared, or
                // runTo was cleared by a hit.
                if (!ballPerson.isStanding() || !ballPerson.currentWalkTarget.active || runTo == null)
                {
                    SetState(BearStates.LookingForWhiteBall);
                }
                else if (PridedexUtils.Vector3XZSqrDistance(ballPerson.rb.transform.position, runTo.rb.transform.position) < 24f * 24f)
                {
                    // Within 24 XZ units (576 squared), the ball switches to the roll.
                    SetState(BearStates.RollingAtWhiteBall);
                }
                else
                {
                    runSpeed = Mathf.Lerp(runSpeed, maxRunSpeed, Time.deltaTime);
                    ballPerson.currentWalkTarget.speed = runSpeed;
                }
                break;

            case BearStates.RollingAtWhiteBall:
                // Rolling has no per-frame logic. It ends through notifyBallComingToRest or a
                // state change from elsewhere.
                break;

            case BearStates.Scared:
                // The timer restarts while the ball is down, so the 2 s count only standing time.
                if (!ballPerson.isStanding())
                {
                    timeInState = 0f;
                }
                else if (timeInState >= 2.0f)
                {
                    SetState(BearStates.LookingForWhiteBall);
                }
                else if (scaredOfTransform != null)
                {
                }
                break;
        }

        timeInState += Time.deltaTime;

        return false;
    }

    Transform scaredOfTransform;
    public void ScareFromPoint(Transform tran)
    {
        // Stored before SetState, and Update reads it in the Scared state.
        scaredOfTransform = tran;
        SetState(BearStates.Scared);
    }

    private void CheckForWhiteBall(bool checkOnly = false)
    {
        screaming = false;
        Vector3 targetPos = Vector3.zero;

        if (ballPerson.nearestWhiteBall != null)
        {
            // Needs both line of sight and an unfrozen target; otherwise control falls to the
            // looking state.
            if (ballPerson.HasDirectLineOfSightTo(ballPerson.nearestWhiteBall) && !ballPerson.nearestWhiteBall.freeze)
            {
                if (checkOnly)
                {
                    SetState(BearStates.Roaring);
                    return;
                }
                else
                {
                    targetPos = ballPerson.nearestWhiteBall.rb.transform.position;

                    Vector3 dirFromWhiteToBall = ballPerson.rb.transform.position - targetPos;
                    bool shouldScream = false;

                    travelDir = targetPos - ballPerson.rb.transform.position;
                    travelDir.Normalize();

                    ballPerson.MoveToPoint(ballPerson.nearestWhiteBall.GetPosition(), 1.0f, 25.0f, -1, true, ArrivedAtWalkTarget);
                    // Disabling avoidance lets the run go straight through other balls.
                    ballPerson.currentWalkTarget.avoidOtherBalls = false;

                    // Set before entering the run, because RunningAtWhiteBall drops back to
                    // looking whenever runTo is null.
                    runTo = ballPerson.nearestWhiteBall;

                    runningAtWhite = true;

                    SetState(BearStates.RunningAtWhiteBall);

                    return;
                }
            }
        }


        // Reached when there is no nearest white ball or it is hidden or frozen.
        SetState(BearStates.LookingForWhiteBall);
    }

    void ArrivedAtWalkTarget(string name)
    {
        runningAtWhite = false;
    }

    public override void OnDestroy()
    {
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson)
        {
            // Coming to rest ends any state except Scared, which leaves on its own 2 s timer.
            if (state != BearStates.Scared)
                SetState(BearStates.LookingForWhiteBall);
            ballPerson.rb.mass = 1.0f;
        }

        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson == ballPerson)
        {
            if (state == BearStates.RollingAtWhiteBall)
            {
                _ballPerson2.KnockOver();
                // The struck ball keeps its direction, but its speed becomes 1.3 times this ball's
                // last-update speed; 50 becomes 65.
                _ballPerson2.rb.velocity = _ballPerson2.rb.velocity.normalized * ballPerson.velocityLastUpdate.magnitude * 1.3f;
            }
            if (_ballPerson2 == runTo)
            {
                if (!ballPerson.isStanding())
                {
                }
            }

            // Any hit clears the target and delays the next sight check by 3–7 s.
            runTo = null;

            countDownToTargetCheck = Random.Range(3f, 7f);
        }

        return false;
    }

    public override bool notifyWhiteBallAiming(BallPerson _ballPerson)
    {
        if (!screaming)
        {
            if (runTo == null)
            {
            }
        }
        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        // Returns false, like the other callbacks here.
        return false;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
}
