/*
 * Drives the table's motorbikes: each instance moves itself in FixedUpdate, either from the
 * player's control vector, toward a tracker transform, or along a scripted crash timeline once it
 * loses its rider. Balls become riders through trigger or collision contact and are thrown off by
 * collisions, walls, cue shots or losing their pin, and every thrown ball joins a static
 * crashedBalls list. The first bike started is the lead one and alone pushes crashed balls off the
 * table. It pots them or, for the player or a qualifying black ball, takes a life and respawns it
 * on a parked crashed bike. Static fields are shared by all bikes and cleared when the last one is
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MotorbikeController : MonoBehaviour
{
    /// <summary>
    /// X position a parked bike is moved back to when it is reused for a respawned ball.
    /// </summary>
    private float RestartX = 230f;
    /// <summary>
    /// Once a dropping bike passes this X it is parked with bikeOnHold and may be reused by
    /// GetDeadBike.
    /// </summary>
    private float DeadzoneX = 265f;
    /// <summary>
    /// Crashed balls past this X are potted or, if they qualify, start the life-loss timer.
    /// </summary>
    private float BallDeadzoneX = 320f;

    /// <summary>
    /// Half-width of the road in Z; beyond it a restoring force is applied and off-road effects
    /// play.
    /// </summary>
    private float maxZ = 50f;

    /// <summary>
    /// Bounds on the player rider's X; going outside them adds a force back toward the bound.
    /// </summary>
    private float playerMaxX = 115f;
    private float playerMinX = -115f;

    public BallPerson rider;
    public Transform attachmentTransform;
    public Transform lookAtTransform;
    public Transform bikeTracker;
    private Rigidbody rb;
    private Animator anim;
    private Vector3 tv;
    private float verticalMovement;
    private float maxVelocity = 100f;
    /// <summary>
    /// Seconds since the rider last changed; it also serves as the clock for the drop timeline in
    /// FixedUpdate.
    /// </summary>
    private float timeSinceSwap;

    /// <summary>
    /// Counts down after a vehicle bump and clears lastBumpedBy at zero; negative means idle.
    /// </summary>
    private float clearLastBumpedTimer = -1f;
    
    /// <summary>
    /// The ball last thrown off, ignored as a new rider for 0.5 s and forgotten after 1 s.
    /// </summary>
    private BallPerson lastSwapBall;
    private bool bikeDropping;
    private bool playedBikeDropAnim;
    private bool whiteBallStartedOnThisBike;

    /// <summary>
    /// True only while Start runs, so a rider set in the inspector gets no landing sound and sits
    /// with no offset.
    /// </summary>
    private bool startingUpSoDontPlaySounds = true;
    /// <summary>
    /// Delay before an accelerate or brake sound, restarted each time the rounded accelerator
    /// changes.
    /// </summary>
    private float countdownToSoundTrigger = -1f;

    
    private Collider[] colliderList;    
    /// <summary>
    /// Every live bike; shared by GetDeadBike and IsBallOnABike.
    /// </summary>
    private static List<MotorbikeController> bikes;
    /// <summary>
    /// Balls thrown off bikes still on the table; a null value at Start marks the first bike, which
    /// creates both lists.
    /// </summary>
    private static List<BallPerson> crashedBalls = null;
    /// <summary>
    /// The bike the player-controlled ball currently rides, or null.
    /// </summary>
    public static MotorbikeController whiteBallBike = null;
    /// <summary>
    /// The vehicle that last bumped this bike in the past 3 seconds, used to award it a wheely if
    /// this bike then hits a death wall.
    /// </summary>
    public MotorbikeController lastBumpedBy = null;
    /// <summary>
    /// Only the lead bike runs UpdateAllBalls, so the shared list is processed once per physics
    /// step.
    /// </summary>
    private bool leedBike = false;

    [HideInInspector]
    public bool bikeOnHold = false;

    private float timeSinceStandCheck;

    /// <summary>
    /// Shared time a qualifying crashed ball has spent past BallDeadzoneX; after 1.5 s a life is
    /// taken.
    /// </summary>
    private static float timeSinceWhiteBallFell;

    public ParticleSystem frontParticles;
    public ParticleSystem backParticles;
    
    AudioSource audioSource;
    AudioSource audioSourceLoop;

    private SpriteRenderer spriteBody;

    private float accelerator;
    /// <summary>
    /// Rounded accelerator, so in practice -1, 0 or 1; a change triggers a delayed accelerate or
    /// brake sound.
    /// </summary>
    private int speed;
    private int lastSpeed;
    private int PLAY_THIS_SOUND_WHEN_ON_SCREEN = -1;

    /// <summary>
    /// Set by the outro coroutine; the player bike then steers itself off instead of reading input.
    /// </summary>
    private static bool driveWhiteBallOffScreen = false;
    private static bool playingOutro = false;

    private bool startedEngineSounds;

    /// <summary>
    /// Sound ids are hashes of their names, computed once in Start.
    /// </summary>
    private int MOTORBIKE_CRASH;
    private int MOTORBIKE_DRIVERLESS_DRIVE_LOOP;
    private int MOTORBIKE_COLLIDED;
    private int MOTORBIKE_HIT_WALL;
    private int MOTORBIKE_WHEELY;
    private int MOTORBIKE_KNOCKED_BALL_OFF_BIKE;
    private int MOTORBIKE_BALL_LANDED_ON_BIKE;
    private int MOTORBIKE_DRIVE_LOOP;
    private int MOTORBIKE_WHEELY_LONG;
    private int MOTORBIKE_BREAK;
    private int MOTORBIKE_ACCELERATE;
    private int MOTORBIKE_DRIVE_OFFROAD_END;
    private int MOTORBIKE_DRIVE_OFFROAD_START;
    private int MOTORBIKE_DRIVE_OFFROAD_LOOP;

    private void Start()
    {
        driveWhiteBallOffScreen = false;
        playingOutro = false;
        startingUpSoDontPlaySounds = true;
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSourceLoop = gameObject.AddComponent<AudioSource>();

        audioSourceLoop.dopplerLevel = 0f;
        audioSource.dopplerLevel = 0f;

        audioSourceLoop.spatialBlend = 1f;
        audioSource.spatialBlend = 1f;
        
        // The first bike to start finds the lists null and becomes the lead; later bikes reuse
        // them.
        if (crashedBalls == null)
        {
            crashedBalls = new List<BallPerson>();
            bikes = new List<MotorbikeController>();
            leedBike = true;
        }
        else
        {
            leedBike = false;
        }
        bikes.Add(this);

        // Colliders are cached before attaching a rider, since AttachBallToBike walks this list to
        // ignore collisions.
        colliderList = GetComponents<Collider>();


        if (rider != null)
        {
            // Rider is cleared before attaching, otherwise AttachBallToBike would see the same
            // ball and return early.
            BallPerson tempRider = rider;
            whiteBallStartedOnThisBike = rider.playerControlled;
            rider = null;
            AttachBallToBike(tempRider);
        }
        playedBikeDropAnim = false;
        verticalMovement = 0f;
        anim = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();
        bikeDropping = false;
        timeSinceWhiteBallFell = 0f;
        startingUpSoDontPlaySounds = false;
        startedEngineSounds = false;
        
        MOTORBIKE_CRASH = Animator.StringToHash("MOTORBIKE_CRASH");
        MOTORBIKE_DRIVERLESS_DRIVE_LOOP = Animator.StringToHash("MOTORBIKE_DRIVERLESS_DRIVE_LOOP");
        MOTORBIKE_COLLIDED = Animator.StringToHash("MOTORBIKE_COLLIDED");
        MOTORBIKE_HIT_WALL = Animator.StringToHash("MOTORBIKE_HIT_WALL");
        MOTORBIKE_WHEELY = Animator.StringToHash("MOTORBIKE_WHEELY");
        MOTORBIKE_KNOCKED_BALL_OFF_BIKE = Animator.StringToHash("MOTORBIKE_KNOCKED_BALL_OFF_BIKE");
        MOTORBIKE_BALL_LANDED_ON_BIKE = Animator.StringToHash("MOTORBIKE_BALL_LANDED_ON_BIKE");
        MOTORBIKE_DRIVE_LOOP = Animator.StringToHash("MOTORBIKE_DRIVE_LOOP");
        MOTORBIKE_WHEELY_LONG = Animator.StringToHash("MOTORBIKE_WHEELY_LONG");
        MOTORBIKE_BREAK = Animator.StringToHash("MOTORBIKE_BREAK");
        MOTORBIKE_ACCELERATE = Animator.StringToHash("MOTORBIKE_ACCELERATE");
        MOTORBIKE_DRIVE_OFFROAD_END = Animator.StringToHash("MOTORBIKE_DRIVE_OFFROAD_END");
        MOTORBIKE_DRIVE_OFFROAD_START = Animator.StringToHash("MOTORBIKE_DRIVE_OFFROAD_START");
        MOTORBIKE_DRIVE_OFFROAD_LOOP = Animator.StringToHash("MOTORBIKE_DRIVE_OFFROAD_LOOP");

        spriteBody = GetComponentInChildren<SpriteRenderer>();
        // The engine loop only starts if the sprite is visible; otherwise FixedUpdate starts it
        // later when it comes on screen.
        if (spriteBody.isVisible)
        {
            Rugs.SFXController.Play(MOTORBIKE_DRIVE_LOOP, audioSourceLoop, -1f, -1f, true);
            startedEngineSounds = true;
        }
    }

    /// <summary>
    /// Outro after the black ball is potted: the bike moves to the floor-only layer and the
    /// achievement is set if the player started on it. After 4 s input is disabled and the bike
    /// wheelies off; after 4 more s the white ball is potted.
    /// </summary>
    private IEnumerator PlayEnding()
    {
        playingOutro = true;
        gameObject.layer = KEY.LAYER_FLOOR_ONLY;
        if (whiteBallStartedOnThisBike)
        {
            PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.EASY_RIDER);
        }
        yield return new WaitForSeconds(4f);

        BallPerson.WhiteBall1.whiteBallController.disablePlayerControl = true;
        driveWhiteBallOffScreen = true;
        
        anim.SetLayerWeight(1, 1f);
        anim.Play("WheelyEnding");

        if (rider != null)
        {
            Rugs.SFXController.Play(MOTORBIKE_WHEELY_LONG, rider.audioSource, -1f, -1f, false);
        }
        yield return new WaitForSeconds(4f);

        BallPerson.WhiteBall1.BallPottedStart(false);
    }

    /// <summary>
    /// The last bike destroyed resets the static state so the next level's first bike becomes lead
    /// again.
    /// </summary>
    private void OnDestroy()
    {
        bikes.Remove(this);
        if (bikes.Count == 0)
        {
            bikes = null;
            crashedBalls.Clear();
            crashedBalls = null;
            whiteBallBike = null;
        }
    }

    /// <summary>
    /// Time.deltaTime here returns the fixed step, so all timers advance once per physics step.
    /// </summary>
    private void FixedUpdate()
    {
        timeSinceSwap += Time.deltaTime;
        UpdateAllBalls();

        if (!startedEngineSounds && spriteBody.isVisible)
        {
            Rugs.SFXController.Play(MOTORBIKE_DRIVE_LOOP, audioSourceLoop, -1f, -1f, true);
            startedEngineSounds = true;
        }

        if (PLAY_THIS_SOUND_WHEN_ON_SCREEN != -1 && spriteBody.isVisible)
        {
            Rugs.SFXController.Play(PLAY_THIS_SOUND_WHEN_ON_SCREEN, audioSource, -1f, -1f, false);
            PLAY_THIS_SOUND_WHEN_ON_SCREEN = -1;
        }

        if (bikeOnHold)
        {
            rb.velocity = Vector3.zero;
            return;
        }

        // Ridden bike: the rider's pin offset eases toward zero by 30% per step, sliding a newly
        // landed ball into the seat.
        if (rider != null && !bikeDropping)
        {
            rider.pinToTransformOffset = Vector3.Lerp(rider.pinToTransformOffset, Vector3.zero, 0.3f);

            if (rider.playerControlled)
            {
                // playingOutro keeps the coroutine from starting again on later steps.
                if (LevelController.instance.isBlackBallPotted && !playingOutro)
                {
                    StartCoroutine(PlayEnding());
                }

                if (driveWhiteBallOffScreen)
                {
                    // While driving off, accelerator eases to -1 for a constant -70 X force, and
                    // the Z force of minus the rider's Z pulls it toward the centre line.
                    accelerator = Mathf.Lerp(accelerator, -1f, 0.1f);
                    rb.AddForce(accelerator * (70f), 0f, -rider.GetZ());
                }
                else
                {
                    accelerator = Mathf.Lerp(accelerator, rider.whiteBallController.currentControlVector.x, 0.1f);
                    rb.AddForce(rider.whiteBallController.currentControlVector.x * (70f), 0f, rider.whiteBallController.currentControlVector.y * (60f));
                }

                verticalMovement = Mathf.Lerp(verticalMovement, -rider.whiteBallController.currentControlVector.y, Time.deltaTime * 5f);
            }
            else
            {
                // AI bike: it heads for its tracker, unless the player's bike is ahead in Z and
                // within 30 units (900 is 30 squared), when it aims at that bike with three times
                // the force.
                if (whiteBallBike != null && !LevelBikerRoadController.instance.PropHasPassedWhiteBall)
                {
                    if (whiteBallBike.transform.position.z > transform.position.z && Rugs.RugsUtilities.Vector3XZSqrDistance(whiteBallBike.transform.position, transform.position) < 900f)
                    {
                        tv = whiteBallBike.transform.position - transform.position;
                        tv *= 3f;
                    }
                    else
                    {
                        tv = bikeTracker.position - transform.position;
                    }
                }
                else
                {
                    tv = bikeTracker.position - transform.position;
                }
                rb.AddForce(tv);

                // Normalising only after the force leaves accelerator and steering in the -1..1
                // range regardless of the distance.
                tv.Normalize();
                accelerator = Mathf.Lerp(accelerator, tv.x, 0.1f);
                verticalMovement = Mathf.Lerp(verticalMovement, -tv.z, Time.deltaTime * 5f);
            }

            // Example: accelerator 0.6 rounds to 1; if lastSpeed was 0 the sound countdown
            // restarts at 0.4 s.
            speed = (int)Mathf.Round(accelerator);
            if (speed != lastSpeed)
            {
                countdownToSoundTrigger = 0.4f;
                lastSpeed = speed;
            }

            // Every 6 seconds a rider found standing is lifted 4 units and made to sit again, the
            // offset easing back down above.
            timeSinceStandCheck += Time.deltaTime;
            if (timeSinceStandCheck > 6f)
            {
                timeSinceStandCheck = 0f;
                if (rider.currentAnimatorClipHashName == KEY.Standing)
                {
                    rider.pinToTransformOffset = Vector3.up * 4f;
                    rider.playAnimation("Sitting");
                }
            }
            // If the rider is no longer pinned to this seat it is released with no vertical push.
            if (!rider.HasPin(attachmentTransform))
            {
                removeRider(0);
            }
        }
        else if (bikeDropping)
        {
            // Drop timeline keyed on time since the rider left: from 2 s the crash plays once with
            // a small +X push, from 2.75 s a larger push, from 3.5 s a strong push until the bike
            // passes DeadzoneX and is parked.
            if (timeSinceSwap > 3.5f)
            {
                gameObject.layer = KEY.LAYER_FLOOR_ONLY;
                rb.AddForce(1100f, 0f, 0f);
                if (transform.position.x > DeadzoneX)
                {
                    bikeOnHold = true;
                }
            }
            else if (timeSinceSwap > 2.75f)
            {
                rb.AddForce(300f, 0f, 0f);
            }
            else if (timeSinceSwap > 2.0f)
            {
                if (!playedBikeDropAnim)
                {
                    playedBikeDropAnim = true;
                    anim.SetLayerWeight(1, 0f);
                    anim.Play("Crash");

                    audioSourceLoop.Stop();
                    Rugs.SFXController.Play(MOTORBIKE_CRASH, audioSource, -1f, -1f, false);
                }
                rb.AddForce(100f, 0f, 0f);
            }
        }
        else
        {
            // No rider and not yet dropping: start the drop timeline.
            DropBike();
        }
        tv = Vector3.zero;

        // Off-road restoring force is ten times the overshoot. Example: Z = 60 gives -60, plus 50
        // is -10, times 10 is -100; Z = -55 gives 55 - 50 = 5, force 50.
        if (Mathf.Abs(transform.position.z) > maxZ)
        {
            tv.z = -transform.position.z;
            if (tv.z > 0f)
            {
                tv.z -= maxZ;
            }
            else
            {
                tv.z += maxZ;
            }
            tv.z *= 10f;
            // Off-road particles and sounds start on the first step outside and stop with the
            // matching end sound on the first step back inside.
            if (!frontParticles.isPlaying)
            {
                frontParticles.Play();
                backParticles.Play();

                audioSourceLoop.Stop();
                Rugs.SFXController.Play(MOTORBIKE_DRIVE_OFFROAD_LOOP, audioSourceLoop, -1f, -1f, false);
                Rugs.SFXController.Play(MOTORBIKE_DRIVE_OFFROAD_START, audioSource, -1f, -1f,false);
            }
        }
        else
        {
            if (frontParticles.isPlaying)
            {

                audioSourceLoop.Stop();
                Rugs.SFXController.Play(MOTORBIKE_DRIVE_LOOP, audioSourceLoop, -1f, -1f, false);

                Rugs.SFXController.Play(MOTORBIKE_DRIVE_OFFROAD_END, audioSource, -1f, -1f,false);

                frontParticles.Stop();
                backParticles.Stop();
            }
           
        }

        if (rider != null && rider.playerControlled)
        {
            if (rider.GetX() > playerMaxX)
            {
                tv.x = playerMaxX - rider.GetX();
            }
            else if (rider.GetX() < playerMinX)
            {
                tv.x = playerMinX - rider.GetX();
            }
        }
        rb.AddForce(tv);

        anim.SetFloat("Steering", verticalMovement);
        // The speed cap of 100 is compared squared; it is lifted once the crash animation has
        // played so the off-screen pushes are not limited.
        if (!playedBikeDropAnim)
        {
            if (rb.velocity.sqrMagnitude > maxVelocity * maxVelocity)
            {
                rb.velocity = rb.velocity.normalized * maxVelocity;
            }
        }

        if (clearLastBumpedTimer > 0f)
        {
            clearLastBumpedTimer -= Time.deltaTime;
            if (clearLastBumpedTimer <= 0f)
            {
                lastBumpedBy = null;
            }
        }
        if (timeSinceSwap > 1f && lastSwapBall != null)
        {
            lastSwapBall = null;
        }

        if (countdownToSoundTrigger > 0f)
        {
            countdownToSoundTrigger -= Time.deltaTime;
            if (countdownToSoundTrigger <= 0f)
            {
                if (rider != null)
                {
                    // The sound plays only for the white ball or a rider within 50 units of a
                    // white ball (2500 is 50 squared); a distance of zero is excluded.
                    if (rider.ballPersonType == BallPerson.BallPersonType.White || (rider.currentDistanceSqToNearestWhiteBall < 2500f && rider.currentDistanceSqToNearestWhiteBall > 0f))
                    {
                        if (speed == -1)
                        {                            
                            Rugs.SFXController.Play(MOTORBIKE_ACCELERATE, audioSource, -1f, -1f, false);
                        }
                        else if (speed == 1)
                        {
                            Rugs.SFXController.Play(MOTORBIKE_BREAK, audioSource, -1f, -1f, false);
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Walks crashedBalls backwards so RemoveAt and the removal inside AttachBallToBike do not
    /// shift entries still to be visited. Balls on the table are pushed +X until past
    /// BallDeadzoneX.
    /// </summary>
    private void UpdateAllBalls()
    {
        if (leedBike)
        {
            int count = crashedBalls.Count;
            while (--count >= 0)
            {
                BallPerson ball = crashedBalls[count];
                if (ball.isOnTable())
                {
                    ball.rb.AddForce(150f, 0f, 0f);
                    if (ball.positionStore.x > BallDeadzoneX)
                    {
                        // Player balls and a black ball that is not magic, when
                        // ballsPottedToActivateBlackBall is non-zero, wait for a parked bike
                        // instead of being potted.
                        if (ball.playerControlled || (ball.ballPersonType == BallPerson.BallPersonType.Black && !ball.isMagic && StoryMode.StoryInstance.ballsPottedToActivateBlackBall != 0))
                        {
                            timeSinceWhiteBallFell += Time.deltaTime;
                            if (timeSinceWhiteBallFell > 1.5f)
                            {
                                // With no parked bike the timer keeps growing and the check
                                // repeats each step until one appears.
                                MotorbikeController bikeController = GetDeadBike();
                                if (bikeController != null)
                                {
                                    // When a life is taken the bike is reset before attaching,
                                    // because AttachBallToBike refuses bikes whose crash animation
                                    // has played; then it is pushed -X back onto the road.
                                    if (LevelMode.instance.TakeLife(ball.whiteBallController))
                                    {
                                        bikeController.ResetJustOffScreen();
                                        bikeController.AttachBallToBike(ball);
                                        bikeController.rb.AddForce(-1000f, 0f, 0f);
                                    }
                                    else
                                    {
                                        if (crashedBalls.Contains(ball))
                                        {
                                            crashedBalls.Remove(ball);
                                        }
                                    }          
                                }
                            }                            
                        }
                        else
                        {
                            // Every other ball past the line is potted and dropped from the list.
                            ball.BallPottedStart(false);
                            crashedBalls.RemoveAt(count);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first parked bike in start order, or null if none is parked.
    /// </summary>
    public MotorbikeController GetDeadBike()
    {
        for (int i = 0; i < bikes.Count; i++)
        {
            MotorbikeController bike = bikes[i];
            if (bike.bikeOnHold)
            {
                return bike;
            }
        }
        return null;
    }

    /// <summary>
    /// Readies a parked bike at RestartX with the drop flags cleared and the shared fall timer
    /// reset. The engine loop restarts in FixedUpdate once the bike is visible.
    /// </summary>
    public void ResetJustOffScreen()
    {
        timeSinceWhiteBallFell = 0f;
        transform.position = Vector3.right * RestartX;
        gameObject.layer = KEY.LAYER_SPECIAL_ITEM;
        playedBikeDropAnim = false;
        bikeDropping = false;
        bikeOnHold = false;
        anim.SetLayerWeight(1, 1f);
        anim.Play("DriveStart");

        audioSourceLoop.Stop();
        startedEngineSounds = false;
        
        Rugs.SFXController.Play(MOTORBIKE_WHEELY_LONG, audioSource, -1f, -1f, false);
    }

    /// <summary>
    /// Seats a ball, first throwing off any other rider; a bike that has played its crash
    /// animation, or already carries this ball, is left as it is. Attaching cancels an ongoing drop
    /// and removes the ball from the crashed list.
    /// </summary>
    public void AttachBallToBike(BallPerson bp)
    {
        if (playedBikeDropAnim)
        {
            return;
        }

        if (rider != null)
        {
            if (rider == bp)
            {
                return;
            }
            removeRider();
        }
        timeSinceStandCheck = 0f;
        if (bikeDropping)
        {
            bikeDropping = false;
            audioSourceLoop.Stop();
            Rugs.SFXController.Play(MOTORBIKE_DRIVE_LOOP, audioSourceLoop, -1f, -1f, false);
        }
        timeSinceSwap = 0f;
        if (crashedBalls.Contains(bp))
        {
            crashedBalls.Remove(bp);
        }
        rider = bp;
        rider.HideShadow();


        if (!startingUpSoDontPlaySounds)
        {                       
            Rugs.SFXController.Play(MOTORBIKE_BALL_LANDED_ON_BIKE, audioSource, -1f, -1f, false);
            // The pin offset starts at the ball's current position relative to the seat, so
            // FixedUpdate eases it in instead of snapping it.
            rider.SetPinToTransform(attachmentTransform, rider.positionStore - attachmentTransform.position);
        }
        else
        {
            rider.SetPinToTransform(attachmentTransform, Vector3.zero);
        }
        
        rider.HoldRoll = false;
        rider.lookAtThis = lookAtTransform;
        rider.speed = 0f;
        rider.animator.SetFloat(KEY.Speed, 0f);
        rider.ballPersonState = BallPerson.BallPersonState.StateIdle;
        rider.playAnimation("Sitting");
        rider.forceIsOnTableTrue = true;
        // Ball and bike colliders ignore each other while seated; removeRider restores this.
        for (int i = 0; i < colliderList.Length; i++)
        {
            Physics.IgnoreCollision(rider.sphere.sphereCollider, colliderList[i]);
        }
        // Player riders subscribe to cue events so a shot throws them off, and mark this as the
        // player's bike.
        if (rider.playerControlled)
        {
            rider.whiteBallController.OnDelegateWhiteBallCueued += OnWhiteBallCueued;
            whiteBallBike = this;
        }
    }

    /// <summary>
    /// Throws the rider off at the bike's Z, offset by 1.1 ball radii in the given direction, with
    /// a vertical force of 500 times that direction; 0 gives no offset or push. The ball joins
    /// crashedBalls and is knocked over.
    /// </summary>
    public void removeRider(int prefferedZMotion = 0)
    {
        if (whiteBallBike == this)
        {
            whiteBallBike = null;
        }
        if (rider != null)
        {
            timeSinceSwap = 0f;
            lastSwapBall = rider;
            rider.RemovePin();
            tv = rider.positionStore;
            tv.z = transform.position.z;
            tv.z += rider.ballRadius * prefferedZMotion * 1.1f;
            rider.rb.transform.position = tv;
            rider.rb.AddForce(0f, prefferedZMotion * 500f, 0f);
            for (int i = 0; i < colliderList.Length; i++)
            {
                Physics.IgnoreCollision(rider.sphere.sphereCollider, colliderList[i], false);
            }
            if (rider.playerControlled)
            {
                rider.whiteBallController.OnDelegateWhiteBallCueued -= OnWhiteBallCueued;
            }
            crashedBalls.Add(rider);
            rider.HoldRoll = true;
            rider.attemptKnockOver(1f, true);
            rider = null;
        }
    }

    /// <summary>
    /// Starts the drop timeline. A quick drop sets the clock to 3 s and plays the crash from 60%
    /// in, so the bike reaches the strongest push after about half a second; otherwise a driverless
    /// loop plays and the crash comes at 2 s.
    /// </summary>
    private void DropBike(bool quickDrop = false, int removeRiderDirectionZ = 0)
    {
        bikeDropping = true;
        removeRider(removeRiderDirectionZ);
        if (quickDrop)
        {
            timeSinceSwap = 3f;
            playedBikeDropAnim = true;
            anim.SetLayerWeight(1, 0f);
            anim.Play("Crash", 0, 0.6f);
            Rugs.SFXController.Play(MOTORBIKE_CRASH, audioSource, -1f, -1f, false);
        }
        else
        {
            audioSourceLoop.Stop();
            Rugs.SFXController.Play(MOTORBIKE_DRIVERLESS_DRIVE_LOOP, audioSourceLoop, -1f, -1f, false);
        }
    }

    public void OnWhiteBallCueued(BallPerson whiteBall, BallPerson aimingAt, Vector3 power)
    {
        if (rider)
        {
            // The rider is thrown toward the side of the shot's Z; a Z of exactly zero counts as
            // -1.
            DropBike(false, power.z > 0 ? 1 : -1);
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        
        BallPerson bp = col.GetBallPersonFromCollider();

        // A player-ridden bike never swaps riders on contact.
        if (rider != null && rider.playerControlled)
        {
            return;
        }
        //recently swapped, don't swap back to that person
        if (timeSinceSwap < 0.5f && lastSwapBall == bp)
        {
            return;
        }

        // A ball already riding any bike cannot be taken; the current rider is thrown in the
        // direction of the incoming ball's Z velocity.
        if (bp != null && rider != bp && !IsBallOnABike(bp))
        {
            if (rider != null)
            {
                Rugs.SFXController.Play(MOTORBIKE_KNOCKED_BALL_OFF_BIKE, audioSource, -1f, -1f, false);

                removeRider(bp.rb.velocity.z > 0 ? 1 : -1);
            }
            AttachBallToBike(bp);
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        // Bikes bumping each other are pushed apart with 1500 along the line between them, and the
        // bumper is remembered for 3 seconds.
        if (col.gameObject.CompareTag("Vehicle"))
        {
            clearLastBumpedTimer = 3f;
            lastBumpedBy = col.transform.GetComponent<MotorbikeController>();
            rb.AddForce((transform.position - col.transform.position).normalized * 1500f);
            Rugs.SFXController.Play(MOTORBIKE_COLLIDED, audioSource, -1f, -1f, false);
            return;
        }
        if (col.gameObject.CompareTag("DeathWall"))
        {
            // The rider is saved first because DropBike clears it.
            BallPerson bp = rider;
            Rugs.SFXController.Play(MOTORBIKE_HIT_WALL, audioSource, -1f, -1f, false);
            // If the player's bike was driven into the wall by a bike that still has a rider, that
            // bike plays a wheely.
            if (whiteBallBike == this && lastBumpedBy != null)
            {
                if (lastBumpedBy.rider != null && !lastBumpedBy.bikeDropping)
                {
                    Rugs.SFXController.Play(MOTORBIKE_WHEELY, lastBumpedBy.audioSource, -1f, -1f, false);

                    lastBumpedBy.anim.Play("Wheely");
                }
            }
            DropBike(true);
            rb.AddForce(1100f, 0f, 0f);
            if (bp != null)
            {
                bp.attemptKnockOver(1f, true);
                bp.rb.AddForce(1100f, 0f, 0f);
                // removeRider has already added the ball, so the check avoids a second entry.
                if (!crashedBalls.Contains(bp))
                {
                    crashedBalls.Add(bp);
                }
            }
            return;
        }

        // The same swap rules as OnTriggerEnter, for balls reaching the bike by physical contact.
        BallPerson bp2 = col.GetBallPersonFromCollision();

        if (rider != null && rider.playerControlled)
        {
            return;
        }
        //recently swapped, don't swap back to that person
        if (timeSinceSwap < 0.5f && lastSwapBall == bp2)
        {
            return;
        }
        if (bp2 != null && rider != bp2 && !IsBallOnABike(bp2))
        {
            if (rider != null)
            {
                Rugs.SFXController.Play(MOTORBIKE_KNOCKED_BALL_OFF_BIKE, audioSource, -1f, -1f, false);
                removeRider(bp2.rb.velocity.z > 0f ? 1 : -1);
            }
            AttachBallToBike(bp2);
        }


    }

    /// <summary>
    /// Linear scan over every live bike's rider.
    /// </summary>
    public bool IsBallOnABike(BallPerson bp)
    {
        for (int i = 0; i < bikes.Count; i++)
        {
            MotorbikeController bike = bikes[i];
            if (bike.rider == bp)
            {
                return true;
            }
        }
        return false;
    }
}
