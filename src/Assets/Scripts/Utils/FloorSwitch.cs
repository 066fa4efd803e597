/*
 * Drives a two-state floor switch. An object entering the trigger picks on or off by which local-x
 * side of the switch it is on. A real change plays sounds, slows an entering ball to 1% of its
 * speed and launches every rigidbody inside one of the two side colliders. It then notifies
 * OnDelegateSwitchToggled with the new state. FixedUpdate eases the model's z rotation toward plus
 * or minus switchRotation.
 */
using UnityEngine;
using Rugs;

public class FloorSwitch : MonoBehaviour
{
    public Transform modelTransform;
    public SphereCollider ColliderOn;
    public SphereCollider ColliderOff;
    /// <summary>
    /// Fraction of the remaining rotation covered each physics step.
    /// </summary>
    private float switchLerp = 0.4f;
    public float switchRotation = 5.481f;
    public float bounceOutForce = 2000;

    public string extraSound = string.Empty;

    private bool switchOn;
    private float targetSwitchRotation;

    Vector3 easedEulerrerers;
    AudioSource audioSource;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        switchOn = false;
        targetSwitchRotation = switchRotation;
        easedEulerrerers = modelTransform.localEulerAngles;
    }

    void FixedUpdate()
    {
        // The whole Euler vector is eased toward (0,0,target), so x and y settle at 0. From 5.481
        // toward -5.481, the first step lands at 1.0962. The eased value is kept here rather than
        // read back from the transform.
        easedEulerrerers = Vector3.Lerp(easedEulerrerers, Vector3.forward * targetSwitchRotation, switchLerp);
        modelTransform.localEulerAngles = easedEulerrerers;
    }

    void OnTriggerEnter(Collider col)
    {
        // Local x ≥ 0 turns the switch on, so an object exactly on the centre line counts as on.
        bool didToggle = SetSwitchState(transform.InverseTransformPoint(col.transform.position).x >= 0);
        if (didToggle)
        {
            SFXController.Play("FACTORY_SWITCH_SWITCHED", audioSource);
            if (!string.IsNullOrEmpty(extraSound))
            {
                SFXController.Play(extraSound, audioSource);
            }
            BallPerson myBall = BallPersonHelpers.GetBallPersonFromCollider(col);
            if (myBall != null)
            {
                myBall.rb.velocity = myBall.rb.velocity * 0.01f;
            }
        }
    }

    internal bool SetSwitchState(bool _switchOn)
    {
        // Setting the current state returns false with no side effects, which keeps sounds and
        // events to real toggles.
        if (_switchOn == switchOn)
        {
            return false;
        }
        switchOn = !switchOn;
        if (switchOn) // if it's now ON, then the switchRotation is now negative.
        {
            targetSwitchRotation = -switchRotation;
            // Turning on launches whatever sits in ColliderOff; turning off launches whatever sits
            // in ColliderOn.
            FireFromCollider(ColliderOff);
            
        }
        else
        {
            targetSwitchRotation = switchRotation;
            FireFromCollider(ColliderOn);

        }

        if(OnDelegateSwitchToggled!=null)
        {
            OnDelegateSwitchToggled(switchOn);
        }

        return true;
    }

    private void FireFromCollider(SphereCollider col)
    {
        // The overlap sphere uses the collider's centre in world space and its radius scaled by
        // lossyScale.x alone.
        var things = Physics.OverlapSphere(transform.TransformPoint(col.center), col.radius * transform.lossyScale.x);
        for(int i = 0; i < things.Length; i++)
        {
            // Colliders without a rigidbody are skipped. A body with several colliders in the
            // sphere gets the upward force once for each of them.
            var body = things[i].attachedRigidbody;
            if (body != null)
            {
                body.AddForce(Vector3.up * bounceOutForce);
                BallPerson myBall = BallPersonHelpers.GetBallPersonFromCollider(things[i]);
                if (myBall != null)
                {
                    // Ball types other than these four get no bounce sound.
                    switch (myBall.ballPersonType)
                    {
                        case BallPerson.BallPersonType.Red:
                            SFXController.Play("FACTORY_SWITCHED_BOUNCED_REDBALL", audioSource);
                            break;
                        case BallPerson.BallPersonType.White:
                            SFXController.Play("FACTORY_SWITCHED_BOUNCED_WHITEBALL", audioSource);
                            break;
                        case BallPerson.BallPersonType.Black:
                            SFXController.Play("FACTORY_SWITCHED_BOUNCED_BLACKBALL", audioSource);
                            break;
                        case BallPerson.BallPersonType.Ballet:
                            SFXController.Play("FACTORY_SWITCHED_BOUNCED_BALLETBALL", audioSource);
                            break;
                    }
                }
                else
                {
                    SFXController.Play("FACTORY_SWITCH_BOUNCED_SOMETHING", audioSource);
                }
            }
        }
    }

    public delegate void FloorSwitchToggle( bool onOff);
    /// <summary>
    /// Invoked with the new state after every real toggle.
    /// </summary>
    public FloorSwitchToggle OnDelegateSwitchToggled;
}
