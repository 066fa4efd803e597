/*
 * Runs a traffic-light puzzle. A knocked-over, non-player ball entering the light's trigger is
 * pinned in the green or red slot and becomes ResidentBall. A player ball hitting the lamppost
 * fires the light's Exit animation, whose BallExit event puts the resident back on the rail.
 * GreenLight starts the traffic animation. CrashMoment sends the queued crowd and the black ball
 * toward the crash and moves camera focus to the tire, which TireExplode later handles. ballPeople
 * and blackBall are gathered once in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using Rugs;
using UnityEngine;

public class TrafficPuzzleController : MonoBehaviour
{
    public Animator TrafficAnimator;

    public Animator LightAnimator;
    public SubCollider TrafficLightBox;
    public SubCollider LamppostBox;
    public BallPerson ResidentBall;
    private BallPerson[] ballPeople;
    public Transform CrashLocation;
    public Animator CrashExplosion;
    public GameObject Tire;
    private BallPerson blackBall;
    public FoodStandController CoffeeStand;

    public float KnockOutForce = 30;
    public Transform RedLightPin;
    public Transform GreenLightPin;
    public SpriteRenderer EntrySprite;
    public Color GreenColor = Color.green;
    public Color RedColor = Color.red;
    public GolfRail Rail;
    public AudioSource TrafficLightAudioSource;
    public AudioSource FastCarAudioSource;
    public AudioSource SlowCarAudioSource;
    public AudioSource TireAudioSource;
    public GameObject FastCar;
    public GameObject WaitingCar;

    void Awake()
    {
        TrafficLightBox.OnTriggerEnterDelegate += OnTrafficLightTriggerEnter;
        LamppostBox.OnCollisionEnterDelegate += OnLamppostCollisionEnter;

        TrafficLightAnimEvents animEvents = GetComponentInChildren<TrafficLightAnimEvents>();
        animEvents.BallExit += OnBallExit;
        animEvents.GreenLit += OnGreenLit;

        // An inspector-assigned resident is only sent walking to the rail, then cleared, so it
        // never counts as occupying the light.
        if (ResidentBall != null)
        {
            ResidentBall.ballActions
                .WalkTo(ResidentBall, Rail.GetComponentInChildren<Collider>().transform, 12, 4, false, true);
            ResidentBall = null;
        }

        BallPerson[] balls = FindObjectsOfType<BallPerson>();

        List<BallPerson> ballPeopleList = new List<BallPerson>();
        for (int i = 0; i < balls.Length; ++i)
        {
            BallPerson bp = balls[i];
            BallBehaviourQueuer personBehaviour = bp.GetBehaviourByType<BallBehaviourQueuer>();

            // Balls with a BallBehaviourQueuer form the crowd. A Black ball without one becomes
            // blackBall, and the last one found wins.
            if (personBehaviour != null)
            {
                ballPeopleList.Add(bp);
            }
            else if (bp.ballPersonType == BallPerson.BallPersonType.Black)
            {
                blackBall = bp;
            }
        }


        ballPeople = ballPeopleList.ToArray();
    }

    void Start()
    {
        Rail.joinedRailAtStart += OnJoinedRailAtStart;
    }

    void OnJoinedRailAtStart(BallPerson ball)
    {
        // Fires only for the ball named "Green", and only while the light is empty.
        if (ResidentBall == null && ball.name == "Green")
        {
            TrafficAnimator.SetTrigger("WaitingForGreen");
        }
    }



    void Update()
    {
        // Keyboard shortcuts force the green light ("e") and shut the coffee stand ("c").
        if (Input.GetKeyDown("e"))
        {
            GreenLight();
        }
        if (Input.GetKeyDown("c"))
        {
            CoffeeStand.Shut(true);
        }
    }

    void OnLamppostCollisionEnter(Collision collision)
    {
        Collider collider = collision.collider;

        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(collider);
        // Only a knocked-over, player-controlled ball hitting the lamppost while the light is
        // occupied sets off the exit animation.
        if (ball != null && ball.playerControlled && !ball.isStanding() && ResidentBall != null)
        {
            LightAnimator.SetTrigger("Exit");
            ball.lookAtThis = null;
            SFXController.Play("CITY_BALL_EXIT_TRAFFIC_LIGHT", TrafficLightAudioSource);
        }
    }

    void OnTrafficLightTriggerEnter(Collider collider)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (ball != null && !ball.playerControlled)
        {
            // ResidentBall is set inside InsertBall, so the check below also takes a freshly
            // inserted ball off its poly path. Any other ball arriving while the light is occupied
            // is removed from the path too.
            if (ResidentBall == null && !ball.isStanding())
            {
                ball.ballActions.Clear(false);
                ball.ClearWalkTarget();
                InsertBall(ball);
                SFXController.Play("CITY_BALL_ENTER_TRAFFIC_LIGHT", TrafficLightAudioSource);
            }
            if (ResidentBall != null)
            {
                ball.polyFollower.RemoveFromPoly();
            }
        }
    }

    void FastCarPassing()
    {
        for (int i = 0; i < ballPeople.Length; i++)
        {
            BallPerson personPlus = ballPeople[i];
            personPlus.lookAtThis = CrashLocation;
        }
        SFXController.Play("CITY_CAR_PASSING", FastCarAudioSource);
    }
    void FastCarPassed()
    {
        for (int i = 0; i < ballPeople.Length; i++)
        {
            BallPerson personPlus = ballPeople[i];
            personPlus.lookAtThis = null;
        }
    }
    void BollardsMoving()
    {
        SFXController.Play("CITY_BOLLARDS_MOVING", FastCarAudioSource);
    }

    void CrashMoment()
    {
        CrashExplosion.Play("BankExplosion", 0, 0);
        SFXController.Play("CITY_CAR_CRASH", FastCarAudioSource);
        SFXController.Play("CITY_TIRE_ROLL", TireAudioSource);
        CoffeeStand.Shut(false);

        // Frozen balls are skipped. The others leave their queue and follow a chain: wait 3, walk
        // to the crash, wait 6, then walk there again with the larger 200 argument.
        for (int i = 0; i < ballPeople.Length; i++)
        {
            BallPerson personPlus = ballPeople[i];
            if (!personPlus.freeze)
            {
                BallBehaviourQueuer queue = personPlus.GetBehaviourByType<BallBehaviourQueuer>();
                if (queue != null)
                {
                    queue.AbandonQueue();
                }

                personPlus.ballActions
                    .Wait(3)
                    .WalkTo(personPlus, CrashLocation, 16, 20)
                    .Wait(6)
                    .WalkTo(personPlus, CrashLocation, 16, 200, true);
            }
        }

        // The black ball first walks 12 units along -x from where it stands, then heads to the
        // crash. This assumes Awake found a black ball.
        blackBall.ballActions
            .WalkTo(blackBall, blackBall.GetPosition() + Vector3.left * 12, 15, 3, true, true)
            .WalkTo(blackBall, CrashLocation, 16, 20)
            .Wait(6)
            .WalkTo(blackBall, CrashLocation, 16, 200,  true);

        // Ends the CrashLocation focus added in GreenLight and follows the tire until TireExplode
        // removes it.
        CameraManager.instance.RemoveFocusItem(CrashLocation.gameObject);
        CameraManager.instance.AddFocusItem(Tire.gameObject);

        PoolPanicAchievementManager
            .SetAchievement(PoolPanicAchievementManager.PPAchievements.CAUSE_CAR_CRASH);
    }

    void TireExplode()
    {
        // Reuses the crash explosion animator by moving it to the tire and restarting
        // "BankExplosion" from the start of layer 0.
        CrashExplosion.transform.position = Tire.transform.position;
        CrashExplosion.Play("BankExplosion", 0, 0);
        TableManager.instance.MakeHoleHere(Tire.transform.position, 8, mayFall: false, createBerm: false, -1);
        CameraManager.instance.RemoveFocusItem(Tire.gameObject);
        SFXController.Play("CITY_BALL_TIRE_EXPLODE", TireAudioSource);
    }

    void GreenLight()
    {
        TrafficAnimator.SetBool("GreenLight", true);
        SFXController.Play("CITY_CAR_REVVING", SlowCarAudioSource);
        CameraManager.instance.AddFocusItem(CrashLocation.gameObject);
    }

    void RedLight()
    {
        TrafficAnimator.SetBool("RedLight", true);
        CameraManager.instance.AddFocusItem(WaitingCar);
        // The waiting car holds camera focus for 2 seconds.
        StartCoroutine(UnfocusWaitingCar());
    }

    IEnumerator UnfocusWaitingCar()
    {
        yield return new WaitForSeconds(2);
        CameraManager.instance.RemoveFocusItem(WaitingCar);
    }

    void InsertBall(BallPerson ball)
    {
        // The ball's name picks the slot. "Green" gets the green pin with Bottom off. Any other
        // ball gets the red pin with Bottom on and also triggers RedLight.
        if (ball.name == "Green")
        {
            ball.SetPinToTransform(GreenLightPin, Vector3.zero);
            ball.lookAtThis = GreenLightPin.GetChild(0);
            LightAnimator.SetBool("Bottom", false);
            EntrySprite.color = GreenColor;
        }
        else
        {
            ball.SetPinToTransform(RedLightPin, Vector3.zero);
            ball.lookAtThis = RedLightPin.GetChild(0);
            RedLight();
            LightAnimator.SetBool("Bottom", true);
            EntrySprite.color = RedColor;
        }
        ball.Hide(false, true);
        LightAnimator.SetTrigger("Enter");
        ResidentBall = ball;
    }

    void OnGreenLit()
    {
        GreenLight();
    }

    void OnBallExit()
    {
        RemoveBall();
    }

    void RemoveBall()
    {
        if (ResidentBall != null)
        {
            ResidentBall.Show(false);
            ResidentBall.RemovePin();
            ResidentBall.attemptKnockOver(500, true);
            Rail.AddBall(ResidentBall);
            // The released ball is knocked over and rejoins the rail at 86% of its travel.
            ResidentBall.polyFollower.SetTravelPercent(0.86f);
        }
        ResidentBall = null;
        // With the trigger off for 2 seconds, the ball just ejected cannot be inserted again at
        // once.
        TrafficLightBox.Collider.enabled = false;
        StartCoroutine(EnableTrafficLightBoxDelay());
    }

    IEnumerator EnableTrafficLightBoxDelay()
    {
        yield return new WaitForSeconds(2);
        TrafficLightBox.Collider.enabled = true;
    }
}
