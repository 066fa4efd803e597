/*
 * Warms up a worn keytar hat while a white ball aims at its wearer, and StrumStarted knocks that
 * aimer over. Update counts only while the hat is worn. Once timeBetweenFlare seconds pass, each
 * frame it checks the four white-ball slots for an aimer, and StrumStarted resets that timer.
 */
using Rugs;
using UnityEngine;
public class HatKeytar : MonoBehaviour
{

    BallHat ballHat;
    float timeBetweenFlare = 5;
    float timeSinceFlare = 0;
    /// <summary>
    /// Starting true means the first check with no aimer plays Idle and the warm-up end sound once.
    /// </summary>
    bool inStrum = true;

    BallPerson aimingBP;
    AudioSource audioSource;
    private void Start()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        ballHat = GetComponent<BallHat>();
    }

    void StrumStarted()
    {
        CameraManager.instance.ApplyScreenShake(1.5f);
        // Uses the aimer stored when the warm-up began.
        aimingBP.HoldRollForXSeconds(2);
        aimingBP.KnockOver();
        Rugs.SFXController.Play("KEYTAR_BIG_STRUM", audioSource);
        inStrum = false;
        timeSinceFlare = 0;
    }

    private void Update()
    {
        if (ballHat.wearer != null)
        {
            timeSinceFlare += Time.deltaTime;
            if (timeSinceFlare > timeBetweenFlare)
            {
                bool aiming = false;
                // Only a first aimer starts the warm-up. Later aimers that frame just keep aiming
                // true.
                for (int i = 0; i < 4; i++)
                {
                    BallPerson bp = BallPerson.WhiteBalls[i];
                    if (bp != null && bp.whiteBallController.aimingAtThisBallPerson == ballHat.wearer)
                    {
                        aiming = true;
                        if (!inStrum)
                        {
                            aimingBP = bp;
                            inStrum = true;
                            ballHat.anim.Play("WarmUp");
                            Rugs.SFXController.Play("KEYTAR_WARMUP", audioSource);
                        }
                    }
                }

                if (!aiming && inStrum)
                {
                    inStrum = false;
                    ballHat.anim.Play("Idle");
                    Rugs.SFXController.Play("KEYTAR_WARMUP_END", audioSource);

                }
            }
        }
    }
}
