/*
 * Runs a state machine for a ball that tenses up. After a random idle delay it goes to BeginTense,
 * moves to Tense once the animator reports the tense clip, and while Tense it holds still with
 * mass 1000 and cannot be knocked over. A bump or hit while Tense leads to Bump, which keeps the
 * camera focused until its timer runs out and the ball returns to Idle. The host drives the timers
 * in Update and sends each state change from NetBuildPkts. Clients skip that logic and apply
 * received states through setState, which runs the old state's exit actions before the new state's
 * entry actions.
 */
using UnityEngine;

public class BallBehaviourMuscle : BallBehaviour
{
    private Rigidbody rb;

    public MuscleStates MuscleState;
    /// <summary>
    /// On the host this is the last state sent, compared in NetBuildPkts; on a client it is set to
    /// the last state received.
    /// </summary>
    public MuscleStates lastMuscleState;

    /// <summary>
    /// While true, Update stops counting timeBeforeStateChange down, which freezes every timed
    /// transition.
    /// </summary>
    public bool holdState;

    /// <summary>
    /// Seconds left before a timed transition. Awake overwrites it with 1–4 s, and setState or
    /// Update overwrite it per state.
    /// </summary>
    private float timeBeforeStateChange = 2.0f;
    /// <summary>
    /// Seconds of smoke emission left: notifyMuscleBallSmash sets it to 0.1 and UpdateSmoke
    /// switches emission off when it runs out.
    /// </summary>
    public float timeSmoking = 0;

    /// <summary>
    /// The rebound sprite is taken off the ReboundManager in Start and only put back while Tense.
    /// </summary>
    private Sprite reboundSprite;
    private ReboundManager reboundManager;

    private int KEY_MUSCLE_TENSE;

    /// <summary>
    /// While true, Tense never times out and only a bump ends it. Entering Bump clears it, and
    /// nothing here sets it back.
    /// </summary>
    public bool holdMuscleStateUntilHit = true;

    public enum MuscleStates
    {
        Idle,
        BeginTense,
        Tense,
        Bump
    }

    public override void Start()
    {
        base.Start();
        // The ReboundManager may be missing from the sphere, so every use of it is null-checked.
        reboundManager = ballPerson.sphere.gameObject.GetComponent<ReboundManager>();
        if (reboundManager != null)
        {
            reboundSprite = reboundManager.sprite;
            reboundManager.sprite = null;
        }
    }

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);

        rb = ballPerson.rb;

        MuscleState = MuscleStates.Idle;
        lastMuscleState = MuscleStates.Idle;
        // The first delay is 1–4 s, shorter than the 3–6 s used after later changes.
        timeBeforeStateChange = Random.Range(1.0f, 4.0f);

        KEY_MUSCLE_TENSE = Animator.StringToHash("muscle_tense");


    }

    public override bool Update()
    {
        // Clients without feedbackLoop only run the smoke timer; their state arrives through
        // NetHandleMsg.
        if (NetLobbyManager.GetInstance().IsClient() && !NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
        {
            UpdateSmoke();
            return true;
        }


        // This runs every frame while the ball is down, so the delay keeps restarting at 3–6 s and
        // cannot expire until the ball stands again. The state is assigned directly, not through
        // setState.
        if (!ballPerson.isStanding())
        {
            MuscleState = MuscleStates.Idle;
            timeBeforeStateChange = Random.Range(3f, 6f);
        }

        if (!holdState)
        {
            timeBeforeStateChange -= Time.deltaTime;
        }

        switch (MuscleState)
        {
            case MuscleStates.Idle:
                rb.mass = 1;
                ballPerson.canNonPlayerKnockOver = true;
                ballPerson.canPlayerKnockOver = true;

                if (timeBeforeStateChange < 0.0f)
                {
                    // make tense
                    setState(MuscleStates.BeginTense);
                }
                break;

            case MuscleStates.BeginTense:
                // Velocity is zeroed each frame during the enter animation. A bump or fall cancels
                // back to Idle, and the state only advances once the current clip hash equals
                // muscle_tense.
                ballPerson.rb.velocity = Vector3.zero;
                if (ballPerson.bumpedThisFrame || !ballPerson.isStanding())
                {
                    setState(MuscleStates.Idle);
                }
                else if (ballPerson.currentAnimatorClipHashName == KEY_MUSCLE_TENSE)
                {
                    setState(MuscleStates.Tense);
                }
                break;
            case MuscleStates.Tense:
                ballPerson.rb.velocity = Vector3.zero;
                // With velocity zeroed every frame and a mass of 1000, colliding balls barely move
                // it.
                rb.mass = 1000;
                ballPerson.canNonPlayerKnockOver = false;
                ballPerson.canPlayerKnockOver = false;

                // The timeout is tested before the bump, so if both happen in the same frame the
                // ball goes to Idle.
                if (timeBeforeStateChange < 0.0f && !holdMuscleStateUntilHit)
                {
                    // make flexible
                    setState(MuscleStates.Idle);
                }
                else if (ballPerson.bumpedThisFrame)
                {
                    // bump
                    setState(MuscleStates.Bump);
                }

                break;
            case MuscleStates.Bump:
                // Camera focus is requested every frame of Bump as well as on entry.
                ballPerson.CameraFocusStart(false);
                ballPerson.rb.velocity = Vector3.zero;
                rb.mass = 1000;
                ballPerson.canNonPlayerKnockOver = false;
                ballPerson.canPlayerKnockOver = false;

                if (timeBeforeStateChange < 0.0f)
                {
                    // The state is assigned directly, so setState's exit and entry actions are
                    // skipped, and the fixed 5 s delay replaces the random 3–6 s one.
                    MuscleState = MuscleStates.Idle;
                    timeBeforeStateChange = 5.0f;
                }

                break;
        }

        UpdateSmoke();

        return false;
    }

    private void UpdateSmoke()
    {
        // Emission is switched off only on the frame the count crosses zero. At 60 fps, 0.1 s
        // lasts about six frames.
        if (timeSmoking > 0.0f)
        {
            timeSmoking -= Time.deltaTime;
            if (timeSmoking <= 0)
            {
                ballPerson.smokeEmitter.enableEmission = false;
            }
        }
    }

    /// <summary>
    /// Asking for the current state does nothing, so repeated calls replay no animation and reset
    /// no timer. Leaving Bump ends camera focus; leaving Tense hides the rebound sprite and shows
    /// the rebound angle again.
    /// </summary>
    void setState(MuscleStates s)
    {
        if (s == MuscleState)
        {
            return;
        }

        if (MuscleState == MuscleStates.Bump)
        {
            ballPerson.CameraFocusEnd(false);
        }
        else if (MuscleState == MuscleStates.Tense)
        {
            if (reboundManager != null)
            {
                reboundManager.sprite = null;
                reboundManager.showReboundAngle = true;
            }
        }

        MuscleState = s;
        // Every change clears this flag; only entering Tense sets it again.
        ballPerson.ignoreNextAimDisplayPass = false;

        switch (MuscleState)
        {
            case MuscleStates.Idle:
                rb.mass = 1;
                timeBeforeStateChange = Random.Range(3f, 6f);

                ballPerson.playAnimation("muscle_tense_exit");
                ballPerson.PlaySound("BALL_MUSCLE_TENSE_EXIT");

                break;
            case MuscleStates.BeginTense:
                ballPerson.playAnimation("muscle_tense_enter");
                ballPerson.PlaySound("BALL_MUSCLE_TENSE_ENTER");
                break;
            case MuscleStates.Tense:
                ballPerson.ignoreNextAimDisplayPass = true;
                if (reboundManager != null)
                {
                    reboundManager.sprite = reboundSprite;
                    reboundManager.showReboundAngle = false;
                }
                timeBeforeStateChange = Random.Range(3f, 6f);
                ballPerson.playAnimation("muscle_tense");
                break;
            case MuscleStates.Bump:
                holdMuscleStateUntilHit = false;
                ballPerson.CameraFocusStart(false);
                // Bump lasts 2 s, measured by Update's Bump case.
                timeBeforeStateChange = 2.0f;
                ballPerson.playAnimation("muscle_bump");
                ballPerson.PlaySound("BALL_MUSCLE_JUMPSLAM");
                break;
        }
    }

    void OnGroundSmash()
    {
    }

    public override void OnDestroy()
    {
    }

    /// <summary>
    /// Only hits on this ball while it is standing are handled. Tense cuts the other ball's
    /// velocity to a tenth and bumps. Idle bumps only if the other ball is standing. BeginTense and
    /// Bump ignore hits.
    /// </summary>
    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson != ballPerson)
        {
            return false;
        }

        if (!_ballPerson.isStanding())
        {
            return false;
        }

        if (MuscleState == MuscleStates.Tense)
        {
            _ballPerson2.rb.velocity *= 0.1f;
            setState(MuscleStates.Bump);
        }
        else if (MuscleState == MuscleStates.Idle)
        {
            if(_ballPerson2.isStanding())
            {
                // A white ball's affectedByPlayer fields pass on to this ball, with a fresh
                // counter taken from GetNextAffectedPlayerCounter.
                if(_ballPerson2.ballPersonType == BallPerson.BallPersonType.White)
                {
                    _ballPerson.affectedByPlayerObject = _ballPerson2;
                    _ballPerson.affectedByPlayerIndex = _ballPerson2.affectedByPlayerIndex;
                    _ballPerson.affectedByPlayerCounter = _ballPerson2.GetNextAffectedPlayerCounter();
                    _ballPerson.affectedByPlayerCushionCount = _ballPerson2.affectedByPlayerCushionCount;
                }
                setState(MuscleStates.Bump);
            }
        }

        return false;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }

    public override bool notifyMuscleBallSmash(BallPerson _ballPerson)
    {
        if (_ballPerson != ballPerson)
        {
            return false;
        }

        // Turns smoke on for 0.1 s; UpdateSmoke switches it off.
        ballPerson.smokeEmitter.enableEmission = true;
        timeSmoking = 0.1f;
        return true;
    }

    public override void NetInit()
    {

    }

    public override void NetReset()
    {

    }

    public override bool NetHandleMsg(ushort pktSequence, Rugs.XNet.Utility.NetMessage msg)
    {
        // Going through setState makes clients play the same animations and sounds as the host. It
        // returns true only for a muscle-state message.
        if (NetLobbyManager.GetInstance().IsClient() || NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
        {
            if (msg is MuscleBallStateNetMessage)
            {
                MuscleBallStateNetMessage m = (MuscleBallStateNetMessage)msg;

                setState(m.state);
                lastMuscleState = m.state;
            }
            else
            {
                return false;
            }
            return true;
        }

        return false;
    }

    public override void NetBuildPkts()
    {
        if (NetLobbyManager.GetInstance().IsHost())
        {
            // Direct assignments made in Update are sent too, and clients replay them through
            // setState.
            if (lastMuscleState != MuscleState)
            {
                lastMuscleState = MuscleState;

                var msg = Rugs.XNet.Utility.MemoryPoolManager.Alloc<MuscleBallStateNetMessage>(ballPerson);

                msg.state = MuscleState;

                NetLobbyManager.GetInstance().AddPriorityMessage(msg, Rugs.XNet.Utility.PacketPriority.Priority.kVeryHigh);
            }
        }
    }
}
