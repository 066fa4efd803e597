/*
 * Scales a White ball person while this hat is worn and restores them when it comes off. Any other
 * wearer has the hat removed at once. DoShrink pins the wearer's rigidbody in place and drives
 * their scale and the hat's vertical offset from sizeCurve over duration seconds. It then
 * unfreezes the wearer and, for player-controlled wearers, doubles walk speed. NotifyHatOff puts
 * back the scale recorded at hat-on, resets the speed and knocks the player over. The shrinking
 * flag keeps a second wear from starting an overlapping coroutine.
 */
using System.Collections;
using Rugs;
using UnityEngine;
public class BallHatRat : MonoBehaviour
{
    public float duration = 3;
    private BallHat hat;
    public AnimationCurve sizeCurve;

    private Animator animator;
    private AudioSource audioSource;
    private int wiggleHash;
    private float startY;
    /// <summary>
    /// 6 is the scale DoShrink produces for a curve value of 1; it is replaced by the wearer's x
    /// scale on each hat-on that starts a shrink.
    /// </summary>
    private float startScale = 6;
    private bool shrinking;

    void Awake ()
    {
        hat = GetComponent<BallHat>();
        hat.NotifyHatOn = NotifyHatOn;
        hat.NotifyHatOff = NotifyHatOff;
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        wiggleHash = Animator.StringToHash("Wiggle");
    }

    private void NotifyHatOn()
    {
        if (hat.wearer.ballPersonType != BallPerson.BallPersonType.White)
        {
            hat.RemoveHat();
            return;
        }
        // While a shrink is running, a repeat hat-on neither restarts it nor overwrites
        // startScale.
        if (!shrinking)
        {
            startScale = hat.wearer.transform.localScale.x;
            animator.SetBool(wiggleHash,true);
            StartCoroutine(DoShrink());
            SFXController.Play("CHEESE_HAT_WEAR", audioSource);
        }
    }
    private void NotifyHatOff()
    {
        animator.SetBool(wiggleHash,false);
        hat.nonRotationalOffsetPosition.y = 0;
        Vector3 p = hat.wearer.rb.position;
        hat.wearer.transform.localScale = Vector3.one*startScale;
        // The wearer is shifted 6 units along negative z after being restored to full size.
        hat.wearer.rb.position += Vector3.back*6;

        hat.wearer.playAnimation("Standing", 0);
        hat.wearer.playAnimation("Idles", 1);

        hat.wearer.freeze = false;
        hat.wearer.UpdateBallRadiusFromScale();
        if (hat.wearer.playerControlled) {
            hat.wearer.whiteBallController.walkSpeedMultiplier = 1f;

         hat.wearer.KnockOver();
         hat.wearer.HoldRollForXSeconds(0.5f);
     }
        
    }

    private IEnumerator DoShrink()
    {
        shrinking = true;
        hat.wearer.playAnimation("Shake", 0);
        hat.wearer.playAnimation("ScaredStuck", 1);

        hat.wearer.freeze = true;
        float t = 0;

        // The wearer is re-pinned to this rigidbody position every frame, so it cannot move while
        // scaling.
        var startPosition = hat.wearer.rb.position;
        hat.wearer.transform.position = startPosition;
        hat.wearer.rb.transform.localPosition = Vector3.zero;
        while (t < duration)
        {
            // If the wearer goes away mid-shrink, the flag is cleared so a later wear can start
            // again.
            if (hat.wearer == null)
            {
                shrinking = false;
                yield break;
            }

            float delta = sizeCurve.Evaluate(t/duration);
            // Maps a curve value in 0..1 to a scale of 3..6; for example 0.5 gives 4.5. The hat's
            // y offset follows the same value.
            float scaledDelta = (delta*3) + 3;
            hat.nonRotationalOffsetPosition.y = scaledDelta;

            hat.wearer.transform.localScale = Vector3.one*scaledDelta;
            hat.wearer.rb.position = startPosition;
            // The loop stops once t reaches duration, so the last value sampled is for t/duration
            // just below 1.
            t += Time.deltaTime;


            yield return null;
        }

        if (hat.wearer == null)
        {
            shrinking = false;
            yield break;
        }
        hat.wearer.freeze = false;
        hat.wearer.UpdateBallRadiusFromScale();
        hat.wearer.playAnimation("Standing", 0);
        hat.wearer.playAnimation("Idles",1);

        if (hat.wearer.playerControlled) {
            // NotifyHatOff sets this back to 1.
            hat.wearer.whiteBallController.walkSpeedMultiplier = 2f;
    	}

        shrinking = false;
    }


    private void MoveHat(Vector3 hatPos)
    {
        hat.nonRotationalOffsetPosition = hatPos;
    }

    private void Update()
    {
        // This turns the wiggle back on every frame while the hat has a wearer, in case something
        // else has cleared it.
        if (hat.wearer != null && !animator.GetBool(wiggleHash))
        {
            animator.SetBool(wiggleHash, true);
        }
    }
}
