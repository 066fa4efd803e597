/*
 * A castle prop that wobbles when struck by a non-standing ball and falls after countDownToFall
 * such hits. It registers with LevelCastleManager in Start and reports to it once, when it falls.
 * FixedUpdate moves it through an elastic easer and, after the fall, turns it toward
 * targetRotationEular.
 */
using Rugs;
using UnityEngine;

public class CastleCue : MonoBehaviour
{
    public RugsElasticEaserVector3 positionElastic;
    private Vector3                startPosition;

    /// <summary>
    /// Hits left before falling; 0 or below makes the first hit fell it.
    /// </summary>
    public int countDownToFall;

    Collider collider;
    Quaternion targetRotation;

    public Vector3 targetPosition;
    public Vector3 targetRotationEular;
    AudioSource audioSource;

    bool finished;

    // Start is called before the first frame update
    void Start()
    {
        startPosition     = transform.position;
        positionElastic.current = positionElastic.target = startPosition;
        collider = GetComponent<Collider>();

        finished = false;

        targetRotation = Quaternion.Euler( targetRotationEular );

        if( LevelCastleManager.instance != null)
        {
            LevelCastleManager.instance.RegisterCueProp();
        }
        audioSource = this.gameObject.AddComponent<AudioSource>();
    }

    void FixedUpdate()
    {
        positionElastic.Update();

        // Floors the eased y at the target y and reverses the y velocity, so the prop bounces off
        // its rest height instead of sinking.
        if ( positionElastic.current.y < positionElastic.target.y )
        {
            positionElastic.current.y   = positionElastic.target.y;
            positionElastic.velocity.y *= -1;
        }

        transform.position = positionElastic.current;
        if (finished)
        {
            // Moves a quarter of the way per second-scaled step, so the rotation settles gradually
            // rather than snapping.
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * 4.0f ) ;
        }
    }

    void OnCollisionEnter( Collision col )
    {
        BallPerson x = BallPersonHelpers.GetBallPersonFromCollision( col );
        if ( x != null )
        {
            if ( !x.isStanding() )
            {
                // Each hit adds a random velocity of up to 0.4 per axis to wobble the prop.
                Rugs.RugsUtilities.RandomVectorXYZ(-0.4f, 0.4f, ref positionElastic.velocity);
                countDownToFall--;
                if ( countDownToFall <= 0 )
                {
                    finished = true;
                    // The upward y velocity of 2 gives a small hop before the easer settles on
                    // targetPosition.
                    positionElastic.target   = targetPosition;
                    positionElastic.velocity.y = 2.0f;
                    // Disabling the collider stops further hits, so the fall notification and
                    // sound happen only once.
                    collider.enabled           = false;

                    if(LevelCastleManager.instance != null)
                    {
                        LevelCastleManager.instance.NotifyCuePropDown();
                    }
                    SFXController.Play("CASTLE_CUE_PROP_FALLEN", audioSource);
                }
                else
                {
                    SFXController.Play("CASTLE_CUE_PROP_KNOCKED", audioSource);
                }
            }
        }
    }
}
