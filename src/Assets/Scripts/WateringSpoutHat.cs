/*
 * A hat that starts flow particles and sound when put on and stops them when taken off. It is
 * attached through the base hat's NotifyHatOn and NotifyHatOff events, which are unsubscribed on
 * destroy. While the wearer has not yet stood up, it keeps the hat on. Each frame it drags two
 * points of a pipe polygon to follow the hat.
 */
using UnityEngine;
using Rugs;

public class WateringSpoutHat : BallHat
{
    public ParticleSystem particles;

    public AudioSource flowAudioSource;
    public AudioSource fillAudioSource;

    public RugsPoly pipe;

    void Awake()
    {
        base.Awake();
    }

    // Use this for initialization
    void Start()
    {
        base.Start();

        NotifyHatOn += HatOn;
        NotifyHatOff += HatOff;

        whiteBallCanPickUpRolling = true;
    }

    void OnDestroy()
    {
        NotifyHatOn -= HatOn;
        NotifyHatOff -= HatOff;
    }

    void LateUpdate()
    {
        base.LateUpdate();

        if (wearer != null)
        {
            // The hold set in HatOn lasts only until the wearer next stands.
            if (keepOnForRoll)
            {
                if (wearer.isStanding())
                    keepOnForRoll = false;
            }
        }

        if (pipe != null)
        {
            // The targets are converted into the pipe's local space: point 2 sits 3.5 units in
            // front of the hat, and point 3 sits 1 unit in front and 1 unit up.
            pipe.MovePointTo(pipe.transform.InverseTransformPoint(transform.position + Vector3.forward * 3.5f), 2);
            pipe.MovePointTo(pipe.transform.InverseTransformPoint(transform.position + Vector3.forward * 1f + Vector3.up), 3);
        }
    }

    void HatOn()
    {
        keepOnForRoll = !wearer.isStanding();
        particles.Play();

        Rugs.SFXController.Play("GREENHOUSE_WATERING_CAN_FLOW_START", flowAudioSource);
        if (!wearer.isStanding())
        {
            // A rolling wearer loses 60% of its velocity when it picks the hat up.
            wearer.rb.velocity *= 0.4f;
        }
    }

    void HatOff()
    {
        particles.Stop();
        Rugs.SFXController.Play("GREENHOUSE_WATERING_CAN_FLOW_STOP", flowAudioSource);
    }
}
