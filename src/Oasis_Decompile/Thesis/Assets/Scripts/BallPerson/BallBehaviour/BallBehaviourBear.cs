/*
 * Drives a bear ball person through a state machine: it waits, looks for a white ball it can see,
 * roars, runs at the ball and finally rolls into it with extra mass. Update advances the per-state
 * timers each frame. CheckForWhiteBall picks the target and either aims the run to one side, using
 * a hole returned by GetBestHole, or charges straight at the ball. SetState undoes the old state's
 * effects and applies the new one's. Hit and rest notifications clear the target and delay the
 * next search. On clients, state comes only from host messages built in NetBuildPkts and applied
 * in NetHandleMsg.
 */
using System;
using System.Linq;
using UnityEngine;
using Rugs;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class BallBehaviourBear : BallBehaviour
{
    /// <summary>
    /// Upper limit that runSpeed is eased toward while running at the white ball.
    /// </summary>
    float maxRunSpeed = 80;
    /// <summary>
    /// Seconds until the next search for a white ball; the roar, roll, hit and aiming paths all
    /// overwrite it.
    /// </summary>
    float countDownToTargetCheck;
    /// <summary>
    /// After a roll, a standing bear spends this many seconds calming down before
    /// countDownToTargetCheck starts counting again.
    /// </summary>
    float calmDownTime = 0;
    Rigidbody rb;

    /// <summary>
    /// White ball being chased; any hit reported for this bear clears it, and a null value ends a
    /// run on the next Update.
    /// </summary>
    BallPerson runTo;
    /// <summary>
    /// Unit vector from the bear to its aim point; entering RollingAtWhiteBall uses it for the roll
    /// velocity.
    /// </summary>
    Vector3 travelDir;

    bool runningAtWhite;

    float runSpeed;

    /// <summary>
    /// Seconds after Start during which Update runs no state logic.
    /// </summary>
    float initialWait;

    bool screaming = false;

    public enum BearStates
    {
        LookingForWhiteBall,
        Roaring,
        RunningAtWhiteBall,
        RollingAtWhiteBall
        , Scared
    }

    BearStates state = BearStates.LookingForWhiteBall;
    /// <summary>
    /// Last state sent by the host or received by a client; NetBuildPkts compares it with state so
    /// that only changes are sent.
    /// </summary>
    BearStates lastState = BearStates.LookingForWhiteBall;

    /// <summary>
    /// Seconds since the last real state change; Roaring waits 0.7 s on it and Scared waits 2 s.
    /// </summary>
    float timeInState;

    Transform scaredOfTransform = null;

    public BearStates GetState() { return state; }

    public override void Awake(BallPerson _ballPerson)
    {
        countDownToTargetCheck = 1;
        calmDownTime = 0;
        ballPerson = _ballPerson;
        rb = ballPerson.rb;
        screaming = false;

        // Every sprite is tinted dark red except the running face, which gets a light pink.
        Color col = new Color(192.0f / 255.0f, 88.0f / 255.0f, 88.0f / 255.0f, 1); //dark red
        var rt = ballPerson.GetComponentsInChildren<SpriteRenderer>();

        foreach (SpriteRenderer it in rt)
        {
            if (it.gameObject.name != "red_ball_face_run")
            {
                // The colour is reset on each pass because the else branch overwrites col with the
                // lighter tint.
                col.r = 192.0f / 255.0f; col.g = col.b = 88.0f / 255.0f;
                it.color = col;
            }
            else
            {
                col.r = 255.0f / 255.0f;  col.g = col.b = 180.0f / 255.0f;
                it.color = col;
            }
        }


        runningAtWhite = false;
    }

    public override void Start()
    {
        base.Start();
        // Outside the tavern the wait is random between 2 and 3 s; in the tavern it is fixed at 3
        // s, the same pattern used for the later timers.
        if (GameController.Instance.CurrentScene != GameController.SceneTypes.Tavern)
        {
            initialWait = UnityEngine.Random.Range(2.0f, 3.0f);
        }
        else
        {
            initialWait = 3.0f;
        }
    }

    /// <summary>
    /// Setting the current state again returns at once, so timeInState keeps running and entry
    /// effects such as the roar do not repeat. The first switch cleans up the old state and the
    /// second sets up the new one; state is assigned last so that the first switch still sees the
    /// old value.
    /// </summary>
    public void SetState(BearStates s)
    {
        if (s == state) return;
        timeInState = 0;
        switch (state)
        {
            case BearStates.LookingForWhiteBall:
                break;
            case BearStates.Roaring:
                break;
            case BearStates.RunningAtWhiteBall:
                // Leaving the run turns off the walk target so the bear stops steering toward the
                // white ball.
                ballPerson.currentWalkTarget.active = false;
                break;
            case BearStates.RollingAtWhiteBall:
                ballPerson.rb.mass = 1;
                break;
            case BearStates.Scared:
                break;
        }

        switch (s)
        {
            case BearStates.LookingForWhiteBall:
                ballPerson.rb.mass = 1;
                break;
            case BearStates.Roaring:
                Rugs.SFXController.Play("BALL_BEAR_ROAR", ballPerson.audioSource, -1, -1);
                ballPerson.animator.Play("purple_scream");
                countDownToTargetCheck = 0.7f;
                break;
            case BearStates.RunningAtWhiteBall:
                break;
            case BearStates.RollingAtWhiteBall:
                ballPerson.currentWalkTarget.active = false;
                // The bear is knocked over into a roll and given mass 20, so it shoves the white
                // ball hard, at speed 70 along travelDir.
                ballPerson.attemptKnockOver(80, true);
                ballPerson.rb.mass = 20;
                ballPerson.rb.velocity = travelDir * 70;
                runningAtWhite = false;
                if (GameController.Instance.CurrentScene != GameController.SceneTypes.Tavern)
                {
                    countDownToTargetCheck = UnityEngine.Random.Range(2.0f, 4.0f);
                    calmDownTime = UnityEngine.Random.Range(2.0f, 3.0f);
                }
                else
                {
                    countDownToTargetCheck = 3.0f;
                    calmDownTime = 3.0f;
                }
                break;
            case BearStates.Scared:
                // A gentle knock-over, held as a roll for 1 s, with normal mass.
                ballPerson.attemptKnockOver(1f, true);
                ballPerson.HoldRollForXSeconds(1);
                ballPerson.rb.mass = 1;
                break;
        }
        state = s;
    }

    override public bool Update()
    {
        // On a client, unless the feedbackLoop debug option is on, local logic is skipped and
        // state arrives only through NetHandleMsg.
        if (NetLobbyManager.GetInstance().IsClient() == true && NetLobbyManager.GetInstance().debugOptions.feedbackLoop == false)
        {
            //Network messages and behaviour updates handled by NetHandleMsg.
            return true;
        }

        if (!ballPerson.isStanding())
        {
            // 1600 is 40 squared, so a fallen bear slower than 40 units/s gets mass 1 back and no
            // longer hits like the heavy roll.
            if (ballPerson.rb.velocity.sqrMagnitude < 1600)
            {
                ballPerson.rb.mass = 1;
            }
        }

        // Returning here also keeps timeInState from advancing during the initial wait.
        if (initialWait > 0)
        {
            initialWait -= Time.deltaTime;
            return false;
        }

        if (state == BearStates.LookingForWhiteBall)
        {
            if (ballPerson.isStanding())
            {
                // The calm-down time must run out before the search countdown moves. When the
                // countdown reaches zero and no walk target is active, a check-only search can
                // switch to Roaring, and the countdown restarts at 1 s.
                if (calmDownTime > 0)
                {
                    calmDownTime -= Time.deltaTime;
                }
                else if (countDownToTargetCheck > 0)
                {
                    countDownToTargetCheck -= Time.deltaTime;
                    if (countDownToTargetCheck <= 0f)
                    {
                        if (!ballPerson.currentWalkTarget.active)
                        {
                            CheckForWhiteBall(true);
                        }
                        countDownToTargetCheck = 1.0f;
                    }
                }
            }
        }
        else if (state == BearStates.Roaring)
        {
            // After 0.7 s of roaring, a full search either starts a run or falls back to
            // LookingForWhiteBall.
            if (timeInState >= 0.7f)
            {
                CheckForWhiteBall();
            }
        }
        else if (state == BearStates.RunningAtWhiteBall)
        {
            //speed up
            if (!ballPerson.isStanding() || !ballPerson.currentWalkTarget.active || runTo == null)
            {
                // The run ends if the bear has been knocked over, the walk target has finished or
                // the target has been cleared.
                SetState(BearStates.LookingForWhiteBall);
            }
            else if (ballPerson.rb.transform.position.Vector3XZSqrDistance(runTo.rb.transform.position) < 324)
            {
                // 324 is 18 squared, so the roll starts once the bear is within 18 units of the
                // target on the XZ plane.
                SetState(BearStates.RollingAtWhiteBall);
            }
            else
            {
                // Each frame closes a fraction deltaTime of the gap to 80; for example, 20 with a
                // 0.02 s frame becomes 20 + 60 × 0.02 = 21.2.
                runSpeed = Mathf.Lerp(runSpeed, maxRunSpeed, Time.deltaTime);
                ballPerson.currentWalkTarget.speed = runSpeed;
            }
        }
        else if (state == BearStates.RollingAtWhiteBall)
        {
        }
        else if (state == BearStates.Scared)
        {
            if (!ballPerson.isStanding())
            {
                // Restarting the timer while rolling means the bear must stand for 2 s in a row
                // before it goes back to looking.
                timeInState = 0;
            }
            else if (timeInState >= 2)
            {
                SetState(BearStates.LookingForWhiteBall);
            }
        }

        timeInState += Time.deltaTime;

        return false;
    }

    public void ScareFromPoint(Transform tran)
    {
        scaredOfTransform = tran;
        SetState(BearStates.Scared);
    }

    /// <summary>
    /// checkOnly only switches to Roaring when a visible white ball is found. A full search sets up
    /// a walk target and enters RunningAtWhiteBall. In every other case, including no ball or no
    /// line of sight, the state becomes LookingForWhiteBall.
    /// </summary>
    private void CheckForWhiteBall(bool checkOnly = false)
    {
        screaming = false;
        Vector3 travelTarget = Vector3.zero;
        BallPerson nearest = BallPerson.GetClosestBall(ballPerson, 100, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.White);
        if (nearest != null && ballPerson.HasDirectLineOfSightTo(nearest))
        {
            if (checkOnly)
            {
                SetState(BearStates.Roaring);
                return;
            }

            bool doneDirect = false;
            travelTarget = nearest.rb.transform.position;
            Vector3 targetToMe = ballPerson.rb.transform.position - travelTarget;
            GameObject holeTarg = nearest.GetBestHole(targetToMe, 180);
            if (holeTarg != null)
            {
                // The angle from the white ball to the hole is compared with the bear's approach
                // angle; a difference under 75 degrees gives an aimed run.
                float holeAngle = PridedexUtils.getAngleXZ(holeTarg.transform.position - travelTarget);
                float travelAngle = PridedexUtils.getAngleXZ(travelTarget - ballPerson.rb.transform.position);
                float alignDif = PridedexUtils.shortestDistanceBetweenAngles(travelAngle, holeAngle);
                if (Mathf.Abs(alignDif) < 75)
                {
                    doneDirect = true;

                    // Swapping x and z and negating one gives a vector at right angles to the
                    // bear-to-ball line on the XZ plane.
                    Vector3 sidePoint = targetToMe;
                    sidePoint.x = targetToMe.z;
                    sidePoint.z = -targetToMe.x;

                    sidePoint.Normalize();

                    // The offset is one ball radius per 20 degrees of misalignment, capped at ±1.9
                    // radii; for example, a radius of 10 gives 15 at 30 degrees, and 60 degrees
                    // gives 30, clamped to 19.
                    float sideDist = Mathf.Clamp((alignDif / 20) * nearest.ballRadius, nearest.ballRadius * -1.9f, nearest.ballRadius * 1.9f);

                    travelTarget += sidePoint * sideDist;

                    travelDir = travelTarget - ballPerson.rb.transform.position;

                    travelDir.Normalize();

                    ballPerson.MoveToPoint(travelTarget, 1, 25);
                    ballPerson.currentWalkTarget.notifier = ArrivedAtWalkTarget;
                    ballPerson.currentWalkTarget.avoidOtherBalls = false;
                    runTo = nearest;
                    runningAtWhite = true;
                    SetState(BearStates.RunningAtWhiteBall);
                    return;
                }
            }

            if (!doneDirect)
            {
                // Without an aimed run, the bear charges straight at the ball's position with a
                // 25% chance, or always in the tavern; otherwise it keeps looking.
                if (UnityEngine.Random.value > 0.75f || GameController.Instance.CurrentScene == GameController.SceneTypes.Tavern)
                {
                    travelDir = travelTarget - ballPerson.rb.transform.position;

                    travelDir.Normalize();

                    ballPerson.MoveToPoint(nearest.GetPosition(), 1, 25, -1, true, ArrivedAtWalkTarget);
                    ballPerson.currentWalkTarget.avoidOtherBalls = false;

                    runTo = nearest;
                    runningAtWhite = true;
                    SetState(BearStates.RunningAtWhiteBall);
                    return;
                }
            }
        }
        SetState(BearStates.LookingForWhiteBall);
    }

    void ArrivedAtWalkTarget(string name)
    {
        runningAtWhite = false;
    }

    override public void OnDestroy()
    {

    }

    override public bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        // Only this bear coming to rest counts. It returns to looking unless scared, and its heavy
        // roll mass is always dropped.
        if (_ballPerson == ballPerson)
        {
            if (state != BearStates.Scared)
            {
                SetState(BearStates.LookingForWhiteBall);
            }
            ballPerson.rb.mass = 1;
        }
        return false;
    }

    override public bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson == ballPerson)
        {
            // If the rolling bear hits the ball it was chasing, that ball is knocked over and sent
            // on in its own direction at 1.3 times the bear's speed. Any hit by this bear clears
            // the target and delays the next search by 3 to 7 s, or exactly 5 s in the tavern.
            if (_ballPerson2 == runTo && !ballPerson.isStanding())
            {
                _ballPerson2.attemptKnockOver(9, true);
                _ballPerson2.rb.velocity = _ballPerson2.rb.velocity.normalized * ballPerson.rb.velocity.magnitude * 1.3f;
            }
            runTo = null;
            if (GameController.Instance.CurrentScene != GameController.SceneTypes.Tavern)
            {
                countDownToTargetCheck = UnityEngine.Random.Range(3.0f, 7.0f);
            }
            else
            {
                countDownToTargetCheck = 5.0f;
            }
        }
        return false;
    }

    override public bool notifyWhiteBallAiming (BallPerson _ballPerson)
    {
        // A white ball taking aim brings the next search forward to 0.1 s, but only when the bear
        // is not chasing anything.
        if (!screaming && runTo == null)
        {
            countDownToTargetCheck = 0.1f;
        }
        return false;
    }

    override public bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        return false;
    }

    override public bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }

    public override void NetInit()
    {
        
    }

    public override void NetReset()
    {
        
    }

    public override bool NetHandleMsg(ushort pktSequence, NetMessage msg)
    {
        if ((NetLobbyManager.GetInstance().IsClient() == true) || (NetLobbyManager.GetInstance().debugOptions.feedbackLoop == true))
        {
            if (msg is BearBallStateNetMessage)
            {
                var m = (BearBallStateNetMessage)msg;
                // lastState is set to match so that it tracks the host's last sent state.
                SetState(m.state);
                lastState = m.state;
                return true;
            }
        }

        return false;
    }

    //Called when the specific ball behaviour has something to say.
    public override void NetBuildPkts()
    {
        // Only the host sends, and only when state has changed since the last send, using a
        // high-priority pooled message.
        if (NetLobbyManager.GetInstance().IsHost() == true && lastState != state)
        {
            lastState = state;
            var msg = MemoryPoolManager.Alloc<BearBallStateNetMessage>(ballPerson, 0xffff);

            msg.state = state;
            NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
        }
    }
}
