/*
 * Turns a player ball pushing against it into press progress that completes a button. FixedUpdate
 * adds progress from the player's positive y control input while the ball touches it, lets
 * progress decay slowly, drives the push animation and vibration from it, and at 1 calls Complete,
 * which plays the finished effects and raises OnBankButtonComplete. Collisions add a push from
 * rolling balls and install a control adjuster on the player's controller; leaving starts a
 * half-second countdown after which FixedUpdate removes it. InstantFinish jumps to the finished
 * pose without raising the callback.
 */
using UnityEngine;

public class BankButton : MonoBehaviour
{
    public delegate void BankButtonCompleteDelegate(BankButton bankButton);

    private bool Openend;
    private bool completed;

    private Animator anim;

    /// <summary>
    /// Press progress; FixedUpdate completes the button once it reaches 1, and the same value is
    /// used as the normalized time of the PushIn animation.
    /// </summary>
    private float buttonPressAmount;

    private bool whiteBallPushing;

    private AudioSource audioSource;
    public BankButtonCompleteDelegate OnBankButtonComplete;

    /// <summary>
    /// Countdown in seconds after the player ball leaves; when it runs out FixedUpdate removes the
    /// control adjuster from the player's controller, and zero means no countdown is running.
    /// </summary>
    private float timeSinceTouched;

    private WhiteBallControlAdjusterPushingCoinSlot whiteBallControlAdjuster;

    // Use this for initialization
    void Awake()
    {
        anim = GetComponent<Animator>();
        completed = false;
        whiteBallControlAdjuster = new WhiteBallControlAdjusterPushingCoinSlot();
    }

    private void Start()
    {
        
    }

    void FixedUpdate()
    {
        if (completed)
        {
            return;
        }
        bool doAnimation = false;
        if (whiteBallPushing && WhiteBallController.P1.lastControlVector.y > 0)
        {
            // With full input this adds 1.55 per second against the 0.1 per second decay below, a
            // net 1.45, so about 0.69 seconds of steady pushing takes progress from zero to
            // complete.
            buttonPressAmount += WhiteBallController.P1.lastControlVector.y * Time.deltaTime * 1.55f;
            doAnimation = true;
        }
        if (buttonPressAmount > 0)
        {
            buttonPressAmount -= Time.deltaTime * 0.1f;
            if (buttonPressAmount <= 0)
            {
                buttonPressAmount = 0;
            }
            doAnimation = true;
        }
        if (!completed && buttonPressAmount >= 1)
        {
            doAnimation = false;
            Complete();
        }
        if (doAnimation)
        {
            WhiteBallController.P1.Vibrate(0, buttonPressAmount, 0.1f, 0.98f);
            // Playing at a normalized time equal to the press amount moves the animation to the
            // current press depth instead of letting it run forward.
            anim.Play("PushIn", 0, buttonPressAmount);
        }
        if (timeSinceTouched > 0)
        {
            timeSinceTouched -= Time.deltaTime;
            if (timeSinceTouched <= 0)
            {
                WhiteBallController.P1.controlAdjuster = null;
            }
        }

    }

    private void Complete()
    {
        completed = true;
        Rugs.SFXController.Play("BANK_BUTTON_FULLY_PRESSED", audioSource);
        anim.Play("Finished", 0, 0);
        WhiteBallController.P1.Vibrate(1, 1, 0, 0.92f);
        WhiteBallController.P1.controlAdjuster = null;
        timeSinceTouched = 0.5f;
        if (OnBankButtonComplete != null)
        {
            OnBankButtonComplete(this);
        }
    }

    public void InstantFinish()
    {
        completed = true;
        if (anim == null)
        {
            anim = GetComponent<Animator>();
        }
        anim.Play("Finished", 0, 0);
        timeSinceTouched = 0.5f;
    }

    private void Open()
    {
        anim.SetBool("Open", true);
    }

    private void Close()
    {
        anim.SetBool("Open", false);
    }

    private void OnCollisionEnter(Collision col)
    {
        if (completed)
        {
            return;
        }
        var b = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (b != null)
        {
            if (!b.isStanding())
            {
                // A ball that is not standing adds an impulse from its z velocity: arriving at 40
                // units per second adds 0.1.
                buttonPressAmount += b.velocityLastUpdate.z * 0.0025f;
            }
            
            if (b.playerControlled)
            {
                whiteBallPushing = true;
                b.whiteBallController.controlAdjuster = whiteBallControlAdjuster;
                // Zero cancels any pending release countdown, so the adjuster stays in place while
                // the ball keeps touching.
                timeSinceTouched = 0;
            }
        }
    }

    private void OnCollisionExit(Collision col)
    {
        var b = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (b != null && b.playerControlled)
        {
            whiteBallPushing = false;
            timeSinceTouched = 0.5f;
        }
    }
}
