/*
 * Runs a lighthouse lamp puzzle as two state machines that FixedUpdate advances. The holder's
 * state follows LightHouseBatteryHole.ballsInCenterCount: one ball starts it spinning, two raise
 * it, three power it, and fewer step it back down. Raising also waits until any screwed-in black
 * ball is seated. A black ball person that enters the trigger is pulled toward the centre. If it
 * stands there wearing the screw hat, it is screwed in, pinned to the holder and stepped through
 * its own states. Reaching Raised while the holder is powered starts the ending. SetState and
 * SetBlackBallState play sounds and animations only when the state actually changes.
 */
using System.Collections;
using UnityEngine;

public class LightHouseBulbHolder : MonoBehaviour
{
    public enum BulbHolderStates
    {
        Idle,
        Spinning,
        Raised,
        PowerOn,
        PowerOnWith8Ball
    }

    public enum BlackBallStates
    {
        NotInLamp,
        ScrewingIn,
        ScrewedIn,
        Raising,
        Raised,
        Lit
    }

    public GameObject beams;

    public GameObject bulbStandingPlace;

    public Animator SparksAnimator;

    public Transform straightOnTransform;

    private BallPerson filledWithThisPerson;

    /// <summary>
    /// Compared against the squared XZ distance (4 * 4 = 16) to decide whether the held ball is in
    /// the centre.
    /// </summary>
    private float innerHoleRadius = 4f;

    /// <summary>
    /// Holds the squared XZ distance to the held ball. Inside innerHoleRadius it is replaced by its
    /// square root before the pull force is worked out.
    /// </summary>
    private float distance;

    private float percentageOfInHole;

    public float turnSpeed = 90f;

    public float raisedY = 40f;

    public float raisingSpeed = 0.1f;

    public float targetScrewOffsetY = 3f;

    public float screwSpeed = 0.05f;

    private bool ballInCenter;

    /// <summary>
    /// Scratch vector, reused for both angles and positions within one step.
    /// </summary>
    private Vector3 tv;

    /// <summary>
    /// Taken from the holder's height at Start. Idle and Spinning ease back to this height.
    /// </summary>
    private float loweredY;

    /// <summary>
    /// Set when screwing in begins. It is read whenever the black ball state is past NotInLamp.
    /// </summary>
    private BallPerson lockedIn8Ball;

    private AudioSource audioSource;

    private AudioSource audioSourceScrewIn;

    private AudioSource audioSourceSpinLoop;

    private BlackBallStates blackBallState;

    private BulbHolderStates bulbHolderState;

    private BulbHolderStates maxBulbStateWith8Ball;

    public static LightHouseBulbHolder instance = null;

    public BulbHolderStates GetState()
    {
        return bulbHolderState;
    }

    public void SetState(BulbHolderStates _s)
    {
        // Returning early here keeps one-off sounds, fades and the ending coroutine from firing
        // again when FixedUpdate asks for the same state.
        if (bulbHolderState == _s)
        {
            return;
        }
        switch (_s)
        {
            case BulbHolderStates.Idle:
                {
                    audioSourceSpinLoop.Stop();
                    // The spin-stop sound plays only when coming down from Spinning.
                    if (bulbHolderState == BulbHolderStates.Spinning)
                    {
                        Rugs.SFXController.Play("LIGHTHOUSE_SPIN_STOP", audioSource, -1f, -1f);
                    }
                    break;
                }
            case BulbHolderStates.Spinning:
                {
                    // The loop source is stopped before the spin loop is started on it, which
                    // replaces any powered loop that was playing there.
                    audioSourceSpinLoop.Stop();
                    Rugs.SFXController.Play("LIGHTHOUSE_SPIN_LOOP", audioSourceSpinLoop, -1f, -1f);
                    // Coming from Idle plays the spin-start sound. Coming from any other state
                    // means the holder is dropping from Raised, so the lowering sound plays.
                    if (bulbHolderState == BulbHolderStates.Idle)
                    {
                        Rugs.SFXController.Play("LIGHTHOUSE_SPIN_START", audioSource, -1f, -1f);
                    }
                    else
                    {
                        Rugs.SFXController.Play("LIGHTHOUSE_LOWERING", audioSource, -1f, -1f);
                    }
                    // The standing place fades in while spinning and fades out again in Raised.
                    iTween.FadeTo(bulbStandingPlace, 1f, 1f);
                    break;
                }
            case BulbHolderStates.Raised:
                {
                    // Raised entered from Spinning means the holder is going up. Entered from a
                    // powered state, it is coming back down.
                    if (bulbHolderState == BulbHolderStates.Spinning)
                    {
                        Rugs.SFXController.Play("LIGHTHOUSE_RAISING", audioSource, -1f, -1f);
                    }
                    else
                    {
                        Rugs.SFXController.Play("LIGHTHOUSE_LOWERING", audioSource, -1f, -1f);
                    }
                    SparksAnimator.Play("SparkOff");
                    iTween.FadeTo(bulbStandingPlace, 0f, 1f);
                    break;
                }
            case BulbHolderStates.PowerOn:
                {
                    // Full power with no black ball in the lamp plays the failure sound.
                    if (blackBallState == BlackBallStates.NotInLamp)
                    {
                        Rugs.SFXController.Play("LIGHTHOUSE_FULLY_FAIL_NO_8BALL", audioSource, -1f, -1f);
                    }
                    SparksAnimator.Play("SparkOn");
                    break;
                }
            case BulbHolderStates.PowerOnWith8Ball:
                {
                    SparksAnimator.Play("SparkOff");
                    Rugs.SFXController.Play("LIGHTHOUSE_FULLY_POWERED_START", audioSource, -1f, -1f);
                    audioSourceSpinLoop.Stop();
                    Rugs.SFXController.Play("LIGHTHOUSE_FULLY_POWERED_LOOP", audioSourceSpinLoop, -1f, -1f);
                    StartCoroutine(PlayEnding());
                    break;
                }
        }
        // The new state is stored only after the switch, so the cases above can still compare
        // against the previous state.
        bulbHolderState = _s;
    }

    public void SetBlackBallState(BlackBallStates _s)
    {
        if (blackBallState == _s)
        {
            return;
        }
        // Unlike SetState, the state is stored before the switch, because no case looks at the
        // previous value.
        blackBallState = _s;
        switch (blackBallState)
        {
            case BlackBallStates.NotInLamp:
                {
                    BallPerson.BlackBall.playFaceAnimation("LighthouseIdle");
                    break;
                }
            case BlackBallStates.ScrewingIn:
                {
                    Rugs.SFXController.Play("LIGHTHOUSE_8BALL_SCREW_IN_START", audioSource, -1f, -1f);
                    BallPerson.BlackBall.playFaceAnimation("LighthouseOhIdle");
                    // Takes the global black ball, not the held ball, and locks it in place. It is
                    // frozen, held standing, its animation speed is set to zero and it is posed in
                    // Swing.
                    lockedIn8Ball = BallPerson.BlackBall;
                    lockedIn8Ball.freeze = true;
                    lockedIn8Ball.holdStanding = true;
                    lockedIn8Ball.MakeBallStand(true);
                    lockedIn8Ball.animator.SetFloat("Speed", 0f);
                    lockedIn8Ball.playAnimation("Swing", 0);
                    break;
                }
            case BlackBallStates.ScrewedIn:
                {
                    Rugs.SFXController.Play("LIGHTHOUSE_8BALL_SCREW_IN_COMPLETE", audioSource, -1f, -1f);
                    BallPerson.BlackBall.playFaceAnimation("LighthouseHappyIdle");
                    break;
                }
            case BlackBallStates.Raising:
                {
                    BallPerson.BlackBall.playFaceAnimation("LighthouseOhIdle");
                    break;
                }
            case BlackBallStates.Raised:
                {
                    BallPerson.BlackBall.playFaceAnimation("LighthouseHappy2Idle");
                    break;
                }
            case BlackBallStates.Lit:
                {
                    BallPerson.BlackBall.playFaceAnimation("LighthouseToLit");
                    break;
                }
        }
    }

    private void Awake()
    {
        instance = this;
        // Two sources are used so the looping spin or powered sound on one can keep playing while
        // one-off sounds play on the other.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSourceSpinLoop = gameObject.AddComponent<AudioSource>();
    }

    private void OnDestroy()
    {
        instance = null;
    }

    private void Start()
    {
        filledWithThisPerson = null;
        ballInCenter = false;
        blackBallState = BlackBallStates.NotInLamp;
        loweredY = base.transform.position.y;
        BallPerson.BlackBall.playFaceAnimation("LighthouseIdle");
    }

    /// <summary>
    /// Timed ending, 6 seconds in all. It lights the ball's face; after 0.5 s it activates the
    /// black ball and starts a 12-second vignette fade; after 3.5 s more it shows the beams; after
    /// 1 s it cuts a hole of size 9; after a final 1 s it opens a pocket at the black ball for P1.
    /// </summary>
    private IEnumerator PlayEnding()
    {
        SetBlackBallState(BlackBallStates.Lit);
        yield return new WaitForSeconds(0.5f);
        LevelController.instance.ActivateBlackBall(true);
        if (VignetteController.instance != null)
        {
            VignetteController.instance.TweenToFullScreenOverlayColor(VignetteController.portalOpeningColor, 12f);
        }
        yield return new WaitForSeconds(3.5f);
        beams.SetActive(value: true);
        yield return new WaitForSeconds(1f);
        tv = base.transform.position;
        // The hole is placed under the lamp, at table height y = 0.
        tv.y = 0f;
        TableManager.instance.MakeHoleHere(tv, 9f);
        yield return new WaitForSeconds(1f);
        LevelController.instance.ActivatePocket(null, BallPerson.BlackBall.GetPosition(), WhiteBallController.P1);
    }

    private void FixedUpdate()
    {
        // Relies on enum order: Idle and Spinning (at or below Spinning) target loweredY, and
        // every later state targets raisedY.
        float targetY = ((bulbHolderState <= BulbHolderStates.Spinning) ? loweredY : raisedY);
        // The holder turns about y at turnSpeed degrees per second in every state except Idle.
        if (bulbHolderState != BulbHolderStates.Idle)
        {
            tv = base.transform.eulerAngles;
            tv.y += Time.deltaTime * turnSpeed;
            base.transform.eulerAngles = tv;
        }
        else
        {
            tv = base.transform.eulerAngles;
        }
        // The standing place copies the holder's yaw plus 90 degrees and is tilted 90 degrees on
        // x.
        tv.y += 90f;
        tv.x = 90f;
        bulbStandingPlace.transform.localEulerAngles = tv;
        tv = base.transform.position;
        // Measured before the lerp below, so it reports whether the holder was still more than
        // 0.05 from its target at the start of this step.
        bool isMoving = Mathf.Abs(targetY - tv.y) > 0.05f;
        // The fixed factor closes a set fraction of the remaining gap each physics step. With 0.1,
        // going from 0 to 40 moves to 4, then 7.6, then 10.84, and never exactly lands.
        tv.y = Mathf.Lerp(tv.y, targetY, raisingSpeed);
        base.transform.position = tv;
        // Forces this transform back to world-aligned every step, whatever the holder's spin.
        straightOnTransform.rotation = Quaternion.identity;
        // Moves at most one state per step. Thresholds: Idle goes up at more than 0 balls;
        // Spinning goes up at more than 1 and down below 1; Raised goes up at more than 2 and down
        // below 2; PowerOn goes down below 3. PowerOnWith8Ball has no case, so it is never left
        // here.
        switch (bulbHolderState)
        {
            case BulbHolderStates.Idle:
                {
                    if (LightHouseBatteryHole.ballsInCenterCount > 0)
                    {
                        SetState(BulbHolderStates.Spinning);
                    }
                    break;
                }
            case BulbHolderStates.Spinning:
                {
                    // The holder may rise only if the black ball is outside the lamp or its sprite
                    // offset is within 0.1 of targetScrewOffsetY. This stops it from lifting a
                    // half-screwed ball.
                    if ((LightHouseBatteryHole.ballsInCenterCount > 1 && (blackBallState == BlackBallStates.NotInLamp || (blackBallState > BlackBallStates.NotInLamp && Mathf.Abs(targetScrewOffsetY - BallPerson.BlackBall.ExtraSpriteContainerOffsetTarget.y) < 0.1f))) && (blackBallState == BlackBallStates.NotInLamp || (blackBallState > BlackBallStates.NotInLamp && Mathf.Abs(targetScrewOffsetY - BallPerson.BlackBall.ExtraSpriteContainerOffsetTarget.y) < 0.1f)))
                    {
                        SetState(BulbHolderStates.Raised);
                    }
                    else if (LightHouseBatteryHole.ballsInCenterCount < 1)
                    {
                        SetState(BulbHolderStates.Idle);
                    }

                    break;
                }
            case BulbHolderStates.Raised:
                {
                    if (LightHouseBatteryHole.ballsInCenterCount > 2)
                    {
                        SetState(BulbHolderStates.PowerOn);
                    }
                    else if (LightHouseBatteryHole.ballsInCenterCount < 2)
                    {
                        SetState(BulbHolderStates.Spinning);
                    }
                    break;
                }
            case BulbHolderStates.PowerOn:
                {
                    if (LightHouseBatteryHole.ballsInCenterCount < 3)
                    {
                        SetState(BulbHolderStates.Raised);
                    }
                    break;
                }
        }
        // Everything below runs only while a black ball is held in the trigger.
        if (!(filledWithThisPerson != null))
        {
            return;
        }
        // Height is ignored, so a ball directly above or below the centre counts as being at the
        // centre.
        distance = Rugs.RugsUtilities.Vector3XZSqrDistance(filledWithThisPerson.rb.transform.position, base.transform.position);
        if (distance < innerHoleRadius * innerHoleRadius)
        {
            distance = Mathf.Sqrt(distance);
            filledWithThisPerson.HoldRoll = false;
            // Inside the radius a player-controlled ball may aim while rolling. Outside the
            // radius, the else branch turns aiming off.
            if (filledWithThisPerson.playerControlled)
            {
                filledWithThisPerson.whiteBallController.canAimRolling = true;
            }
            // Screwing in needs the held ball to be standing and wearing the BULB_SCREW hat.
            if (filledWithThisPerson.isStanding() && filledWithThisPerson.hat != null && filledWithThisPerson.hat.HatType == BallHat.HatTypes.BULB_SCREW)
            {
                switch (blackBallState)
                {
                    case BlackBallStates.NotInLamp:
                        {
                            // Screwing can only start while the holder is spinning. It cannot
                            // start once the holder is raised.
                            if (bulbHolderState == BulbHolderStates.Spinning)
                            {
                                SetBlackBallState(BlackBallStates.ScrewingIn);
                            }
                            break;
                        }
                    case BlackBallStates.ScrewingIn:
                        {
                            // While the holder is Idle, screwing pauses. Otherwise the offset
                            // eases toward the target at screwSpeed. For example, from 0 toward 3
                            // at 0.05 it goes to 0.15, then 0.2925. It counts as screwed in once
                            // within 0.1.
                            if (bulbHolderState != BulbHolderStates.Idle)
                            {
                                lockedIn8Ball.ExtraSpriteContainerOffsetTarget.y = Mathf.Lerp(lockedIn8Ball.ExtraSpriteContainerOffsetTarget.y, targetScrewOffsetY, screwSpeed);
                                if (Mathf.Abs(targetScrewOffsetY - lockedIn8Ball.ExtraSpriteContainerOffsetTarget.y) < 0.1f)
                                {
                                    SetBlackBallState(BlackBallStates.ScrewedIn);
                                }
                            }
                            break;
                        }
                    case BlackBallStates.ScrewedIn:
                        {
                            // ScrewedIn and Raising follow whether the holder is moving
                            // vertically. When movement stops, the ball becomes Raised if the
                            // holder is Raised or beyond, and otherwise drops back to ScrewedIn at
                            // the lowered height.
                            if (isMoving)
                            {
                                SetBlackBallState(BlackBallStates.Raising);
                            }
                            break;
                        }
                    case BlackBallStates.Raising:
                        {
                            if (!isMoving)
                            {
                                if (bulbHolderState >= BulbHolderStates.Raised)
                                {
                                    SetBlackBallState(BlackBallStates.Raised);
                                }
                                else
                                {
                                    SetBlackBallState(BlackBallStates.ScrewedIn);
                                }
                            }
                            break;
                        }
                    case BlackBallStates.Raised:
                        {
                            // Reaching PowerOnWith8Ball starts PlayEnding from SetState, and the
                            // repeat guard there means it starts only once.
                            if (bulbHolderState >= BulbHolderStates.PowerOn)
                            {
                                SetState(BulbHolderStates.PowerOnWith8Ball);
                            }
                            break;
                        }
                }
                // Pins the locked ball one radius plus 0.5 above the holder so it rides up and
                // down with it, and keeps easing its sprite offset.
                if (bulbHolderState != BulbHolderStates.Idle && blackBallState != BlackBallStates.NotInLamp)
                {
                    lockedIn8Ball.rb.transform.position = base.transform.position + Vector3.up * (lockedIn8Ball.ballRadius + 0.5f);
                    lockedIn8Ball.ExtraSpriteContainerOffsetTarget.y = Mathf.Lerp(lockedIn8Ball.ExtraSpriteContainerOffsetTarget.y, targetScrewOffsetY, screwSpeed);
                }
            }
        }
        else
        {
            if (filledWithThisPerson.playerControlled)
            {
                filledWithThisPerson.whiteBallController.canAimRolling = false;
            }
            filledWithThisPerson.HoldRoll = false;
        }
        // Facing a point one radius above the centre, then pushing along local forward, pulls the
        // ball inward. Outside the radius the force is the plain distance * 50; for example a
        // squared distance of 25 gives 250. Inside, distance already holds the root, so a squared
        // distance of 9 gives sqrt(3) * 50 ≈ 86.6.
        filledWithThisPerson.rb.transform.LookAt(base.transform.position + Vector3.up * filledWithThisPerson.ballRadius);
        filledWithThisPerson.rb.AddRelativeForce(0f, 0f, Mathf.Sqrt(distance) * 50f);
    }

    private void OnTriggerEnter(Collider col)
    {
        BallPerson ballPersonFromCollider = BallPersonHelpers.GetBallPersonFromCollider(col);
        // Only a black ball that is not already held is accepted. The holder must be Idle or
        // Spinning, and either nothing is held or the black ball state is still NotInLamp, in
        // which case the new ball replaces the old one. Its velocity is halved on capture.
        if (!(ballPersonFromCollider == filledWithThisPerson) && ballPersonFromCollider != null && ballPersonFromCollider.ballPersonType == BallPerson.BallPersonType.Black && (!(filledWithThisPerson != null) || blackBallState <= BlackBallStates.NotInLamp) && bulbHolderState <= BulbHolderStates.Spinning)
        {
            filledWithThisPerson = ballPersonFromCollider;
            filledWithThisPerson.rb.velocity *= 0.5f;
        }
    }

    private void OnTriggerExit(Collider col)
    {
        BallPerson ballPersonFromCollider = BallPersonHelpers.GetBallPersonFromCollider(col);
        // Letting go of the held ball stops the pull in FixedUpdate.
        if (filledWithThisPerson == ballPersonFromCollider)
        {
            filledWithThisPerson = null;
        }
        if (ballPersonFromCollider != null)
        {
            ballPersonFromCollider.HoldRoll = false;
            // Any ball person that leaves has its sprite offset reset to zero, which also undoes
            // any screw-in progress on that ball.
            ballPersonFromCollider.ExtraSpriteContainerOffsetTarget = Vector3.zero;
            if (ballPersonFromCollider.playerControlled)
            {
                ballPersonFromCollider.whiteBallController.canAimRolling = false;
            }
        }
    }
}
