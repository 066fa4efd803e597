/*
 * While a player-controlled ball is inside this trigger, plays water particles and a flow sound.
 * If the ball wears a watering-can hat, the hat is filled each frame. Entering records the ball
 * and hat; leaving clears them and stops the effects.
 */
using UnityEngine;
using Rugs;

public class WaterButt : MonoBehaviour
{
    public ParticleSystem WaterParticles;

    public AudioSource audioSource;

    public float WaterFillDuration = 3;

    BallPerson wetBall;
    WateringCanHat wetHat;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (wetHat != null)
        {
            // The fill rate is 1/WaterFillDuration per second. With the default of 3, each frame
            // adds deltaTime/3, so one unit takes three seconds.
            wetHat.Fill((1f / WaterFillDuration) * Time.deltaTime);
        }
    }


    private void OnTriggerEnter(Collider collider)
    {
        BallPerson p = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (p != null && p.playerControlled)
        {
            RugsUtilities.Shake(this, 0.5f);
            WaterParticles.Play();
            wetBall = p;
            // The cast gives null for any other hat, so Update skips filling.
            wetHat = p.hat as WateringCanHat;
            Rugs.SFXController.Play("GREENHOUSE_WATER_BUTT_FLOW", audioSource);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        BallPerson p = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (p != null && p.playerControlled)
        {
            WaterParticles.Stop();
            wetBall = null;
            wetHat = null;
            audioSource.Stop();
        }
    }
}
