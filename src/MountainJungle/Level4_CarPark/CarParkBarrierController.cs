/*
 * A car park barrier catches a ball rolling faster than 10, pins it to ballTracker, and plays the
 * bash animation. It fires the ball back along -x when a special-item object hits the barrier,
 * which also opens it, or when a 4-second timer runs out. Potting the last fired ball sets an
 * achievement through the level's ball events. NotifyBarrierClosed re-arms catching after the
 * barrier has been opened.
 */
using Rugs;
using UnityEngine;

public class CarParkBarrierController : MonoBehaviour
{
    Animator anim;
    int      specialItemLayer;

    public GameObject ballTracker;
    bool      barrierOpen;
    BallPerson lockedBallPerson;
    BallPerson lastFiredBall;
    Collider   collider;

    float      countDownToForceRelease;
    AudioSource audioSource;
    // Start is called before the first frame update
    void Start()
    {
        collider = GetComponent<Collider>();
        this.anim           = GetComponent<Animator>();
        specialItemLayer    = LayerMask.NameToLayer( "SpecialItem" );
        barrierOpen         = false;


        LevelController.instance.OnBallEvent += this.Instance_OnBallEvent;

        audioSource = this.GetComponent<AudioSource>();
    }

    private void Instance_OnBallEvent(BallEventType ballEvent, BallPerson ball)
    {
        // The check needs the exact ball that was fired; lastFiredBall is cleared once the
        // achievement is set.
        if(lastFiredBall != null)
        {
            if(ballEvent == BallEventType.Pot)
            {
                if(ball == lastFiredBall)
                {
                    PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.CARPARK_GATE_POT);

                    lastFiredBall = null;
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if ( countDownToForceRelease > 0 )
        {
            // Started at 4 seconds when a ball is caught and not reset by a special-item release.
            // On expiry it clears lastFiredBall, then fires whatever is still locked.
            countDownToForceRelease -= Time.deltaTime;
            if(countDownToForceRelease <= 0 )
            {
                lastFiredBall = null;
                NotifyFireBall();
            }
        }
    }

    public void NotifyBarrierClosed()
    {
        barrierOpen = false;
    }

    /// <summary>
    /// Does nothing when no ball is locked. Otherwise it unpins the ball, restores its collision
    /// with the barrier, knocks it over and pushes it with -6000 along x.
    /// </summary>
    public void NotifyFireBall()
    {
        if(lockedBallPerson != null)
        {
            lockedBallPerson.RemovePin();

            Physics.IgnoreCollision(lockedBallPerson.sphere.sphereCollider, collider, false);
            lockedBallPerson.KnockOver();
            lockedBallPerson.rb.AddForce( -6000 , 0, 0 );
            lastFiredBall = lockedBallPerson;
            lockedBallPerson = null;
        }
    }

    void OnCollisionEnter( Collision collision )
    {
        BallPerson ballPerson =  BallPersonHelpers.GetBallPersonFromCollision( collision );

        if ( ballPerson != null )
        {
            // If ball isn't in a locked state, and barrier is closed, lock ball
            if( !ballPerson.isStanding() && ballPerson.speed > 10 )
            {
                if ( ( lockedBallPerson == null ) && ( barrierOpen == false ) )
                {
                    lockedBallPerson = ballPerson;
                    lockedBallPerson.freeze = true;
                    ballTracker.transform.position = ballPerson.rb.transform.position;
                    lockedBallPerson.SetPinToTransformAutoOffset( ballTracker.transform );
                    // The pinned ball ignores the barrier so it is not pushed out by contact while
                    // held.
                    Physics.IgnoreCollision(lockedBallPerson.sphere.sphereCollider, collider);
                    anim.Play( "carparkBarrierBash" );
                    SFXController.Play("CARPARK_BARRIER_BUMPER", audioSource);
                    countDownToForceRelease = 4.0f;
                }
            }
        }
        else if( collision.gameObject.layer == KEY.LAYER_SPECIAL_ITEM )
        {
            barrierOpen = true;
            anim.Play("carparkBarrierOpen");
            SFXController.Play("CARPARK_COACHHORNBEEP", audioSource);

            // A ball already held is released immediately when the barrier opens.
            if(lockedBallPerson != null)
            {
                NotifyFireBall();
            }

        }
    }
}
