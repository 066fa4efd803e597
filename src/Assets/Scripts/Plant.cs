/*
 * Grows a plant while the player stands in its trigger or sprays it from within sprayDistance
 * while wearing a watering can. Grow adds to height, which feeds an easer that scrubs the "Grow"
 * animation. At height 1 the plant is FullyGrown and plays "Bloom" once. Fruit objects start
 * hidden, and any that are BallPersons are frozen. Methods that are not called here, such as
 * ShowFruit, EnableFruit and SwapFakeBallForBall, reveal and release these balls. A rolling player
 * hitting a bloomed plant triggers HitPlant.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public enum PlantType
{
    Small,
    Large
}

public class Plant : MonoBehaviour
{

    public float Speed = 0.2f;
    public float fluctuationSpeed = 2f;
    private Animator animator;
    public GameObject[] Fruit;
    public bool DisappearOnBloom = false;

    public bool HitToEnable = false;

    /// <summary>
    /// Fruit objects that carry a BallPerson. They stay frozen until EnableFruit or
    /// SwapFakeBallForBall releases them and clears the list.
    /// </summary>
    private List<BallPerson> Balls;

    public bool FullyGrown
    {
        get
        {
            // height is not clamped, so it can pass 1. Grow stops adding once it does.
            return height >= 1;
        }
    }

    private float height = 0;

    public float sprayDistance = 25.0f;

    int KEY_BLOOM;
    int KEY_GROW;
    Vector3 tv;
    Vector3 targetPosition;

    public RugsElasticEaserFloat Easer;

    public AudioSource growAudioSource;
    public AudioSource bloomAudioSource;
    /// <summary>
    /// Time of the last Grow. Update stops the grow sound when 0.1 seconds pass without growth.
    /// </summary>
    private float lastGrownAt;

    public PlantType Type;

    private bool growing = false;

    // for large plant -- only generate a hole if it completely grows
    public SpriteRenderer fakeBall;
    public bool createsHole = false;


    void Awake()
    {
        animator = GetComponent<Animator>();
        height = 0;

        Balls = new List<BallPerson>();
        for (int i = 0; i < Fruit.Length; i++)
        {
            GameObject fruitGO = Fruit[i];
            BallPerson ball = fruitGO.GetComponent<BallPerson>();
            if (ball != null)
            {
                ball.freeze = true;
                Balls.Add(ball);
            }
            fruitGO.SetActive(false);
        }

        if (growAudioSource == null)
        {
            // Both sources are created only when no grow source was assigned. An assigned bloom
            // source is replaced in that case.
            growAudioSource = gameObject.AddComponent<AudioSource>();
            bloomAudioSource = gameObject.AddComponent<AudioSource>();
        }
    }
    // Use this for initialization
    void Start()
    {

        KEY_BLOOM = Animator.StringToHash("Bloom");
        KEY_GROW = Animator.StringToHash("Grow");

           
    }

    // Update is called once per frame
    void Update()
    {
        // Holding the G key grows the plant by 0.1 per frame.
        if (Input.GetKey("g"))
            Grow(0.1f);


        // Only WhiteBall1 is checked, and only while it stands wearing a watering can. Each plant
        // within range then grows every frame.
        if (BallPerson.WhiteBall1.isStanding())
        {
            if (BallPerson.WhiteBall1.hat != null && BallPerson.WhiteBall1.hat.HatType == BallHat.HatTypes.WATERING_CAN)
            {
                // We have a watering can and we're outside.
                CheckDistance(sprayDistance, BallPerson.WhiteBall1.GetPosition());
            }
        }

        if (growing && Time.time - lastGrownAt > 0.1f)
        {
            growing = false;
            growAudioSource.Stop();
        }

        if (!FullyGrown)
        {
            // Animation Stages


            Easer.Update();

            // To have it loop the teeter.
            if (Easer.target < 0.95f)
            {
                // Scaling by 20/19 makes an easer value of 0.95 play the end of the Grow clip.
                // Example: 0.95 × 20/19 = 1.0. Above a 0.95 target the animation switches to the
                // looping Teeter.
                animator.Play(KEY_GROW, 0, Easer.current * (20f / 19f));
            }
            else
            {
                animator.Play("Teeter");
            }
        }
    }

    void ShowFruit()
    {
        // A plant that disappears on bloom deactivates itself. The loops below still run for this
        // call.
        if (DisappearOnBloom)
            gameObject.SetActive(false);

        for (int i = 0; i < Fruit.Length; i++)
        {
            GameObject fruitGO = Fruit[i];
            fruitGO.SetActive(true);
        }

        // only do this when we've got them attached to a plant.
        for (int i = 0; i < Balls.Count; i++)
        {
            BallPerson ball = Balls[i];
            ball.playAnimation(KEY.Sitting);
            ball.freeze = true;
        }
    }

    public void CreateHole()
    {
        TableManager.instance.MakeHoleHere(transform.position);
    }

    public void SwapFakeBallForBall()
    {
        // turn off fake ball sprite
        if (fakeBall != null)
        {
            fakeBall.enabled = false;
            CameraManager.instance.RemoveFocusItem(fakeBall.gameObject);
        }

        // swap all balls on and move to where the fake one is
        for (int i = 0; i < Balls.Count; i++)
        {
            BallPerson ball = Balls[i];

            // Each held ball is placed at the fake ball's position, unfrozen, knocked over and
            // pushed left. The list is then emptied so this happens once.
            ball.gameObject.SetActive(true);
            if (fakeBall != null)
            {
                ball.rb.transform.position = fakeBall.transform.position;
            }

            ball.freeze = false;
            ball.attemptKnockOver(1f);
            ball.rb.AddForce(Vector3.left * 100);

        }
        Balls.Clear();
    }

    void HitPlant()
    {

        // The knock animation plays only if the animator has the matching state. Plants with held
        // balls use KnockDrop; others use KnockNoDrop, plus a pocket sound when createsHole is
        // set.
        if (Balls.Count > 0)
        {
            if (animator.HasState(0, Animator.StringToHash("KnockDrop")))
            {
                Rugs.SFXController.Play("GREENHOUSE_LARGE_PLANT_HIT_FREE_PEA", bloomAudioSource);
                animator.Play("KnockDrop");
            }
        }
        else
        {
            if (animator.HasState(0, Animator.StringToHash("KnockNoDrop")))
            {
                Rugs.SFXController.Play("GREENHOUSE_PLANT_KNOCK", bloomAudioSource);
                if (createsHole)
                {
                    Rugs.SFXController.Play("GREENHOUSE_PLANT_HIT_CREATE_POCKET", bloomAudioSource);
                }
                    animator.Play("KnockNoDrop");
            }
        }
    }

    void EnableFruit()
    {
        if (Balls.Count > 0)
        {
            if (animator.HasState(0, Animator.StringToHash("KnockDrop")))
            {
                Rugs.SFXController.Play("KnockDrop", bloomAudioSource);
                animator.Play("KnockDrop");
            }
        }
        for (int i = 0; i < Balls.Count; i++)
        {
            BallPerson ball = Balls[i];
            ball.gameObject.SetActive(true);
            ball.freeze = false;
            ball.attemptKnockOver(1f, true);
        }
        Balls.Clear();
    }
    /// <summary>
    /// Only horizontal distance in X and Z is tested. Example: sprayDistance 25 gives a limit of
    /// 625. An offset of 20 and 10 gives 500, so the plant grows.
    /// </summary>
    void CheckDistance(float sprayDistance, Vector3 sprayFromPosition)
    {
        //Really just a quick-check.
        float spraySqr = sprayDistance * sprayDistance;

        tv = sprayFromPosition;


        float dx;
        float dz;

        dx = transform.position.x - sprayFromPosition.x;
        dz = transform.position.z - sprayFromPosition.z;

        float distSqr = dx * dx + dz * dz;

        if (distSqr > sprayDistance * sprayDistance)
        {
            return;
        }


        // Get factor of distance from 0->1  


        float distFact = (1.0f - (distSqr / spraySqr));


        // The growth rate does not depend on distance. With Speed 0.2, growing from 0 to full
        // takes 5 seconds of spraying.
        Grow(Speed * Time.deltaTime);
    }

    void OnTriggerStay(Collider collider)
    {
        BallPerson player = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (player != null)
        {
            // Only a standing, player-controlled ball grows the plant from inside the trigger.
            if (player.playerControlled && player.isStanding() && !FullyGrown)
            {
                Grow(Speed * Time.deltaTime);
            }
        }
    }

    private void Grow(float amount)
    {
        if (FullyGrown)
            return;

        height += amount;
        Easer.target = height;

        // The grow sound starts on the first growth after a pause. Update stops it after 0.1
        // seconds without growth.
        if (!growing)
        {
            growing = true;
            if (Type == PlantType.Small)
            {
                Rugs.SFXController.Play("GREENHOUSE_SMALL_PLANT_GROW", growAudioSource);
            }
            else if (Type == PlantType.Large)
            {
                Rugs.SFXController.Play("GREENHOUSE_LARGE_PLANT_GROW", growAudioSource);
            }

        }

        lastGrownAt = Time.time;

        // Further Grow calls return early once FullyGrown, so the bloom sound and camera focus
        // happen once.
        if (FullyGrown && animator.HasState(0, KEY_BLOOM))
        {
            Rugs.SFXController.Play("GREENHOUSE_LARGE_PLANT_BLOOM", bloomAudioSource);
            animator.Play(KEY_BLOOM);

            if (fakeBall != null)
            {
                CameraManager.instance.AddFocusItem(fakeBall.gameObject);
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        BallPerson player = BallPersonHelpers.GetBallPersonFromCollision(collision);

        // A fast enough hit from a rolling player only counts on a HitToEnable plant that has
        // finished growing and sits in its Bloomed state.
        if (player != null && !player.isStanding() && HitToEnable && FullyGrown && player.isFastEnoughToKnockOver(60))
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Bloomed"))
            {
                HitPlant();
            }
        }
    }
}
