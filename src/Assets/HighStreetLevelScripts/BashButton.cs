/*
 * Moves a button's child along local z with an elastic easer when something collides with it. It
 * also tells an optional delegate whether a ball person pressed it while rolling (hard) or
 * standing. A collision pushes the easer target out by bounceAmount. FixedUpdate eases the child
 * each step and returns the target to rest 0.2 seconds after the last collision exit.
 */
using UnityEngine;

public class BashButton : MonoBehaviour 
{
    public RugsElasticEaserFloat zEaser;
    public float bounceAmount;

    float startZ;
    Vector3 tv;
    public Transform child;

    public string soundWalkPress;
    public string soundRollPress;

    AudioSource audioSource;

    internal BashButtonFunction delegateOnPress;

    float timeSinceBashRelease;
    bool released = false;

    // Use this for initialization
    void Start () 
    {
        if (child == null)
            child = transform.GetChild(0);

        startZ = child.localPosition.z;

        zEaser.target = zEaser.current = startZ;

        tv = child.localPosition;

        audioSource = gameObject.AddComponent<AudioSource>();

        timeSinceBashRelease = 0;
    }

    void FixedUpdate () 
    {
        zEaser.Update();

        tv.z = zEaser.current;
        child.localPosition = tv;

        // Inside FixedUpdate, Time.deltaTime gives the fixed step, so this counts physics time
        // since the last exit.
        timeSinceBashRelease += Time.deltaTime;

        if (released && timeSinceBashRelease > 0.2f)
        {
            released = false;
            zEaser.target = startZ;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Hits are ignored for 0.2 seconds after an exit, and also for the first 0.2 seconds after
        // Start, since the timer begins at 0.
        if (timeSinceBashRelease < 0.2f)
            return;

        released = false;

        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(collision);
        if (bp != null)
        {
            if (!bp.isStanding() )
            {
                if (delegateOnPress != null)
                    delegateOnPress(this, true);

                // A rolling hit also kicks the easer's velocity for an extra bounce.
                zEaser.velocity = bounceAmount;

                Rugs.SFXController.Play(soundRollPress, audioSource);
            }
            else
            {
                if (delegateOnPress != null)
                    delegateOnPress(this, false);

                Rugs.SFXController.Play(soundWalkPress, audioSource);
            }
        }

        // The target is pushed out for any accepted collision, even one with no ball person.
        zEaser.target = bounceAmount + startZ;
    }

    void OnCollisionExit(Collision collision)
    {
        released = true;
        timeSinceBashRelease = 0;
    }

    internal delegate void BashButtonFunction(BashButton button, bool hard);
}
