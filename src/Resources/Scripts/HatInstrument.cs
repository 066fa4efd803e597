/*
 * Drives the wearer of a BallHat toward a tracking point at a walking speed tied to the music
 * pitch, and plays sounds when the wearer stands up or is hit hard. Awake subscribes to the hat's
 * on and off events. Putting the hat on hooks the wearer's collision delegate, and taking it off
 * unhooks it and stops the main audio source. Update compares standing state between frames to
 * spot the moment the wearer stands up.
 */
using UnityEngine;
using Rugs;

public class HatInstrument : MonoBehaviour
{
    BallHat ballHat;
    public Transform trackingPoint;
    Vector3 dist;
    float walkSpeed;
    public string COLLISION_SOUND;
    public string STAND_UP_SOUND;

    bool wasStanding = true;
    bool isStanding = true;
    AudioSource audioSource;
    AudioSource audioSourceHit;
    private void Awake()
    {
        ballHat = GetComponent<BallHat>();
        ballHat.NotifyHatOn += OnHatOn;
        ballHat.NotifyHatOff += OnHatOff;
        audioSource = GetComponent<AudioSource>();
        // Hit and stand-up sounds play from this added source, which is separate from the one
        // OnHatOff stops.
        audioSourceHit = gameObject.AddComponent<AudioSource>();
        isStanding = wasStanding = true;
    }

    void Update () {
        if (ballHat.wearer != null && trackingPoint!=null)
        {
            dist = trackingPoint.position - ballHat.wearer.GetPosition();
            // Squared distances avoid a square root: beyond 12 units counts as far away, and
            // walking starts only beyond 4 units.
            bool farAway = dist.sqrMagnitude > 12 * 12;
            if (dist.sqrMagnitude > 4 * 4 && ballHat.wearer.isStanding())
            {
                // Example: pitch 1 gives 36 * 0.25 = 9, which clears the threshold of 5. A pitch
                // below about 0.56 gives no walking at all.
                walkSpeed = 36 * MusicController.Instance.Source.pitch*0.25f;
                if (farAway)
                    walkSpeed = 22f;
                if (walkSpeed > 5)
                {
                    ballHat.wearer.SetWalkTowards(trackingPoint, walkSpeed, 0.05f, false);
                    // At normal range, a speed over 13 needs pitch above about 1.44. The wearer
                    // then has a 5% chance each frame of being knocked over, once
                    // timeInBallPersonState exceeds 2.
                    if (!farAway && walkSpeed > 13 && UnityEngine.Random.value > 0.95f && ballHat.wearer.timeInBallPersonState > 2)
                    {
                        ballHat.wearer.HoldRollForXSeconds(1);
                        ballHat.wearer.KnockOver();
                    }
                }
            }
            // Keeps 80% of horizontal velocity each frame and leaves vertical velocity unchanged.
            dist = ballHat.wearer.rb.velocity;
            dist *= 0.8f;
            dist.y = ballHat.wearer.rb.velocity.y;
            ballHat.wearer.rb.velocity = dist;
        }

        isStanding = ballHat.wearer != null && ballHat.wearer.isStanding();

        // Fires only on the frame when the wearer goes from not standing to standing.
        if (isStanding && !wasStanding)
            SFXController.Play(STAND_UP_SOUND,audioSourceHit);

        wasStanding = isStanding;
        if (ballHat.anim != null)
        {
            ballHat.anim.SetBool(KEY.Standing,isStanding);
        }
	}

    void OnHatOn()
    {
        ballHat.wearer.OnDelegateCollisionEnter += OnCollisionEnter;
    }

    void OnHatOff()
    {
        ballHat.wearer.OnDelegateCollisionEnter -= OnCollisionEnter;
        audioSource.Stop();
    }

    void OnCollisionEnter( Collision col)
    {
        BallPerson otherBp = BallPersonHelpers.GetBallPersonFromCollision(col);
        // A ball person fast enough by the threshold of 60 knocks the wearer over, cuts its
        // velocity to a quarter and holds the roll for 4 seconds.
        if (ballHat.wearer != null && otherBp != null && otherBp.isFastEnoughToKnockOver(60))
        {
            ballHat.wearer.rb.velocity *= 0.25f;
            ballHat.wearer.KnockOver();
            ballHat.wearer.HoldRollForXSeconds(4);
            SFXController.Play(COLLISION_SOUND, audioSourceHit);
        }
    }
}
