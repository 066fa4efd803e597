/*
 * Plays voice sounds for one ball person. A stand-up sound plays on qualifying stand-ups 1, 4, 7
 * and so on. A potted sound plays once the ball drops below height 1; the script then lowers the
 * ball's drag, drops its reference and stops.
 */
using UnityEngine;

public class SkySkraperCheapSoundsDoneQuick : MonoBehaviour
{
    private bool stoodUp = true;
    public BallPerson sterlingBall;

    private bool potted;

    private float timeSinceStoodUp;
    private int laughCount = 0;

    // Use this for initialization
    void Start()
    {
        timeSinceStoodUp = 3;
        stoodUp = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (potted) return;

        if (stoodUp != sterlingBall.isStanding())
        {
            stoodUp = !stoodUp;
            // A stand-up counts only after more than 0.5 s without a change. timeSinceStoodUp
            // starts at 3 so the first one counts, and any change, up or down, resets it.
            if (stoodUp && timeSinceStoodUp > 0.5f)
            {
                if (laughCount % 3 == 0)
                {
                    Rugs.SFXController.Play("BALL_STOOD_STERLING", LevelController.instance.audioSourceNoneLooping);
                }
                laughCount ++;
            }
            timeSinceStoodUp = 0;
        }
        timeSinceStoodUp += Time.deltaTime;
        if (sterlingBall.positionStore.y < 1)
        {
            potted = true;
            Rugs.SFXController.Play("BALL_POTTED_STERLING", LevelController.instance.audioSourceNoneLooping);
            sterlingBall.rb.drag = 0.1f;
            sterlingBall = null;
        }
    }
}
