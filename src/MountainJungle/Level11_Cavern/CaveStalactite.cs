/*
 * Drives a stalactite that is knocked loose by a non-standing ball and later dropped, optionally
 * carrying a hat. ReleaseStalactite hides the middle mesh and sets hitAndReadyForDrop. From then
 * on FixedUpdate reacts each time the object's z rotation changes: at about 180 degrees it either
 * frees the hat to fall or starts a 4-second rumble. After the rumble it sends the top toward
 * local y 100 through the elastic easer, and MakeAHole cuts a table hole once the eased y passes
 * 10. In the hat variant, a standing WhiteBall1 is held in place while the hat is worn.
 */
using Rugs;
using UnityEngine;

public class CaveStalactite : MonoBehaviour
{
    public RugsElasticEaserVector3 elasticEase;
    private float rotationZ;
    public Transform topTransform;
    public MeshRenderer middleMeshRenderer;

    /// <summary>
    /// Set once the rumble starts; from then on the rotation checks below are skipped.
    /// </summary>
    public bool isDropping;

    // Force start of drop if white ball collides with top area
    private bool hitAndReadyForDrop;

    [HideInInspector]
    public bool madeAHole;

    /// <summary>
    /// The hat is caught and held at this world y while the stalactite is upright.
    /// </summary>
    public float dropYPosition = 14.5f;

    public ParticleSystem particleSystem;

    public ParticleSystem holeMakingParticleSystem;

    /// <summary>
    /// Seconds of rumble left; while above zero, FixedUpdate shakes the top and vibrates the
    /// controller.
    /// </summary>
    float rumbleForXSecondsBeforeDrop;

    /// <summary>
    /// Hat catching at dropYPosition only happens while this is true.
    /// </summary>
    bool upright = true;
    Vector3 tv;

    public bool containsHat;
    public BallHat hat;
    AudioSource audioSource;
    // Start is called before the first frame update
    void Start()
    {
        isDropping = false;

        if(topTransform != null)
        {
            // Seeds both current and target at the top's rest position so the easer does not
            // spring on its first update.
            elasticEase.target = elasticEase.current = topTransform.localPosition;
        }

        rotationZ = transform.eulerAngles.z;

        if( particleSystem == null)
        {
            particleSystem = GetComponentInChildren<ParticleSystem>();
        }

        hitAndReadyForDrop = false;

        madeAHole = false;

        audioSource = this.gameObject.AddComponent<AudioSource>();
    }

    void FixedUpdate()
    {
        if(!isDropping)
        {
            // Comparing against the last seen angle means these checks run once per rotation
            // change, not every step.
            if ( rotationZ != transform.eulerAngles.z )
            {
                rotationZ = transform.eulerAngles.z;

                if ( containsHat == true )
                {
                    // With a hat, being upside down after release frees the hat (rotation frozen,
                    // physics on) so it falls; any other angle after release counts as upright
                    // again.
                    if ( rotationZ.FastApproximately( 180.0f, 0.001f ) )
                    {
                        if ( hitAndReadyForDrop == true )
                        {
                            hat.rb.constraints = RigidbodyConstraints.FreezeRotation;
                            hat.rb.isKinematic = false; 
                        }
                        upright = false;
                    }
                    else if ( hitAndReadyForDrop == true )
                    {
                        upright = true;
                    }
                }
                else
                {
                    // Without a hat, being upside down after release starts the drop with a
                    // 4-second rumble.
                    if ( rotationZ.FastApproximately( 180.0f, 0.001f ) && hitAndReadyForDrop && !isDropping)
                    {
                        isDropping = true;
                        rumbleForXSecondsBeforeDrop = 4.0f;

                        SFXController.Play("STALACTITE_DROPPING", audioSource);
                    }
                }

                // Cancels the inherited rotation so the particles keep a fixed world orientation.
                particleSystem.transform.rotation = Quaternion.identity;
            }
        }

        if ( ( containsHat == true ) && ( upright == true ) )
        {
            if ( hat.transform.position.y < dropYPosition )
            {
                if ( hat.wearer == null )
                {
                    // The landing sound plays only while the hat is still physical, so it sounds
                    // once on landing rather than every step it is held.
                    if( hat.rb.isKinematic == false)
                    {
                        SFXController.Play("STALACTITE_HAT_LANDED", audioSource);
                    }

                    hat.rb.constraints = RigidbodyConstraints.FreezeAll;
                    hat.rb.isKinematic = true;
                    tv = hat.transform.position;
                    tv.y = dropYPosition;
                    hat.transform.position = tv;
                }
            }

        }

        // Before release, a standing WhiteBall1 is pinned to the stalactite's x and z (its own y
        // kept) and made kinematic. When it stops standing, it is let go with zero velocity, the
        // hat is unfrozen and the stalactite is released.
        if ( ( containsHat == true ) && ( hat.wearer != null ) )
        {
            if ( hitAndReadyForDrop == false )
            {
                if(BallPerson.WhiteBall1.isStanding())
                {
                    tv = transform.position;
                    tv.y = BallPerson.WhiteBall1.rb.transform.position.y;
                    BallPerson.WhiteBall1.rb.transform.position = tv;
                    BallPerson.WhiteBall1.rb.isKinematic = true;
                }
                else
                {
                    hat.rb.constraints             = RigidbodyConstraints.FreezeRotation;
                    BallPerson.WhiteBall1.rb.isKinematic = false;
                    BallPerson.WhiteBall1.rb.velocity    = Vector3.zero;
                    hat.rb.isKinematic                   = false;
                    ReleaseStalactite();
                }
            }
            // Stop hat knock off if ball is standing
            else if ( BallPerson.WhiteBall1.isStanding() )
            {
                // After release, a standing ball clears keepOnForRoll, so rolling no longer keeps
                // the hat on.
                hat.keepOnForRoll = false;
            }
        }
        if ( rumbleForXSecondsBeforeDrop > 0 )
        {
            WhiteBallController.P1.Vibrate( 0.2f, 0.1f , 0, 0.98f);
            rumbleForXSecondsBeforeDrop -= Time.deltaTime;
            // Random shake of up to 0.1 per axis in x and z only; tv is re-randomised every step.
            Rugs.RugsUtilities.RandomVectorXYZ(-0.1f, 0.1f , ref tv);
            tv.y = 0;

            if ( rumbleForXSecondsBeforeDrop <= 0 )
            {
                // When the countdown ends, the easer restarts from rest and its target y jumps to
                // 100, which moves the top; the heavy vibration and particles mark the drop.
                elasticEase.current        = elasticEase.target;
                elasticEase.target.y = 100;
                elasticEase.velocity       = Vector3.zero;
                elasticEase.v1             = 0.001f;

                WhiteBallController.P1.Vibrate( 0.1f, 0.8f, 0.1f, 0.98f );
                particleSystem.Play();
            }
            else
            {
                elasticEase.current        = elasticEase.target + tv;
            }
        }

        if(topTransform != null)
        {
            elasticEase.Update();
            topTransform.localPosition = elasticEase.current;
        }
        // madeAHole makes this a one-shot once the eased y passes 10.
        if(isDropping && !madeAHole)
        {
            if(elasticEase.current.y > 10)
            {
                MakeAHole();
            }
        }
    }

    /// <summary>
    /// Converts the top's position to table-relative coordinates at table height and cuts a hole of
    /// radius 9.1 there.
    /// </summary>
    void MakeAHole()
    {
        SFXController.Play("STALACTITE_MADE_HOLE", audioSource);
        WhiteBallController.P1.Vibrate(0.1f, 0.8f, 0.1f, 0.98f);

        madeAHole = true;
        holeMakingParticleSystem.Play();
        // Make a hole in table
        tv = topTransform.position;
        tv.y = TableManager.instance.GetTableY();
        tv -= TableManager.instance.tablePoly.transform.position;
        TableManager.instance.MakeHoleHere( tv , 9.1f, true );
    }

    void OnCollisionEnter( Collision col )
    {
        BallPerson x = BallPersonHelpers.GetBallPersonFromCollision( col );
        if ( ( x != null ) && !x.isStanding() )
        {
            ReleaseStalactite();
        }
    }

    /// <summary>
    /// The first call breaks the stalactite free: it hides the middle mesh, arms the drop and lets
    /// the hat be picked up. Later calls only play the crunch sound. Every call gives the easer a
    /// random horizontal unit velocity so the top wobbles.
    /// </summary>
    public void ReleaseStalactite()
    {

        if(middleMeshRenderer.enabled == true)
        {
            SFXController.Play("STALACTITE_CRUNCH_FREE", audioSource);
            middleMeshRenderer.enabled = false;
            hitAndReadyForDrop         = true; 
            if ( containsHat )
            {
                hat.autoPickup = true;
                hat.rb.constraints = RigidbodyConstraints.FreezeRotation;
            }

        }
        else
        {
            SFXController.Play("STALACTITE_CRUNCH", audioSource);
        }


        Rugs.RugsUtilities.RandomVectorXYZ(-1.0f, 1.0f, ref elasticEase.velocity);
        elasticEase.velocity.y = 0;
        // Normalize makes the kick length 1 whatever random xz was drawn; a near-zero draw gives
        // no kick.
        elasticEase.velocity.Normalize();

        particleSystem.Play();
    }
}
