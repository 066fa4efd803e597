/*
 * Drives a cowboy-hat bullet through a small state machine. After being fired it flies nearly flat
 * and knocks over and unhats the first ball person it hits. It then looks for the closest hat with
 * space, runs there under force, jumps in on a computed arc and is handed to the hat. The
 * currentState setter owns every enter and leave side effect and resets timeInState, while
 * FixedUpdate decides the transitions. OnCollisionEnter shares collidedSinceFired with FixedUpdate
 * so that only the first contact after firing counts.
 */
using UnityEngine;
using Rugs;

public class BallHatCowboyBullet : MonoBehaviour {
    public enum BulletStates
    {
        InHat,
        Fired,
        LookingForHat,
        RunningToHat,
        JumpingToHat
    }

    float scale = 1;

    [HideInInspector] public Vector2 vel;

    public Vector2 targetVel = Vector2.zero;

    [HideInInspector] public Vector3 newPos;
    Vector3 startSpriteOffset;

    public bool y_is_up;

    /// <summary>
    /// Bullets have different behaviours when fired, in a hat and moving to a hat. 
    /// This handles changing those states smoothly.
    /// </summary>
    BulletStates _currentState;
    public BulletStates currentState
    {
        get { return _currentState; }
        set
        {
            // Setting the current value does nothing, so entry effects never replay and
            // timeInState is not reset.
            if(_currentState == value)
            {
                return;
            }

            //---- Leaving a state
            if (_currentState == BulletStates.InHat)
            {
                // Leaving InHat hands the body back to physics and shows the sprite again.
                rb.isKinematic = false;
                sr.enabled = true;
            }
            else if (_currentState == BulletStates.Fired)
            {

            }

            //---- Entering a state
            _currentState = value;
            switch (_currentState)
            {
                case BulletStates.JumpingToHat:
                    particlesTravelSmoke.Stop();
                    sr.enabled = true;
                    if(followThisHat != null)
                    {
                        // Stops the hat's own collider from blocking the bullet as it drops in.
                        Physics.IgnoreCollision(followThisHat.ballHat.myCollider, myCollider);
                        // The helper fills tv by reference, and tv then becomes the launch
                        // velocity that carries the bullet to the hat's position under
                        // Physics.gravity.y.
                        RugsUtilities.GetForceNeededToArriveAtTarget(ref tv, 1, followThisHat.transform.position - transform.position, Physics.gravity.y);
                        rb.velocity = tv;

                        if (followThisHat.ballHat.wearer != null)
                        {
                            followThisHat.ballHat.wearer.PlaySound("COWBOY_HAT_BULLET_JUMP", false);
                        }
                    }
                    break;
                case BulletStates.InHat:
                    // Kinematic and hidden while held in the hat.
                    rb.isKinematic = true;
                    sr.enabled = false;
                    break;
                case BulletStates.LookingForHat:
                    particlesTravelSmoke.Stop();
                    break;
                case BulletStates.RunningToHat:
                    break;
                case BulletStates.Fired:
                    particlesTravelSmoke.Play();
                    // Re-arms hit detection, so each shot can register one contact.
                    collidedSinceFired = false;
                    sr.enabled = true;
                    break;
            }

            // Each real change restarts the state timer advanced in FixedUpdate.
            timeInState = 0;
        }
    }

    [HideInInspector] public float speed;
    float dir;
    [HideInInspector] public float travelDirection;
    public float targetTravelDirection;
    [HideInInspector] public float extraFloorDistance;
    [HideInInspector] public float extraFloorDistanceQuick;
    [HideInInspector] public float extraSpeed;
    int facingDir, lastFacingDir;
    [HideInInspector] public Vector3 walkingRotation;
    [HideInInspector] public GameObject characterObject;
    public bool canWalk;

    public SpriteRenderer sr;
    [HideInInspector] public Animator anim;
    [HideInInspector] public Rigidbody rb;
    Collider myCollider;

    public Transform trackThis;
    Vector3 tv;

    public bool hideAtStart;
    public bool controlsManagedExternaly;
    AudioSource audioSource;

    public BallHatCowboy followThisHat;
    public float minDistance = 10;
    public float maxDistance = 20;
    public float startDistance = 10;
    public bool startFollowing;
    bool isFollowing = true;
    float timeSinceDirectionChange;
    float timeInState;

    public Vector3 trackThisOffset = Vector3.zero;
    public float walkSpeed = 0.97f;
    public int firedByWhiteBallIndex = -1;

    public ParticleSystem particlesTravelSmoke;
    public ParticleSystem particlesHitSpark;

    void Awake()
    {
        characterObject = transform.Find("BallBulletSprite").gameObject;
        startSpriteOffset = characterObject.transform.localPosition;
        anim = characterObject.GetComponent<Animator>();
        sr = characterObject.GetComponent<SpriteRenderer>();
        myCollider = GetComponent<Collider>();
        rb = GetComponent<Rigidbody>();
        anim.Play("idle");
        if (hideAtStart) sr.enabled = false;
        extraFloorDistance = 0;
        walkingRotation = characterObject.transform.localEulerAngles;
        // Squares the distances so they compare against sqrMagnitude; the default minDistance of
        // 10 becomes 100, so running stops within 10 units of the hat.
        minDistance *= minDistance;
        maxDistance *= maxDistance;
        // _currentState starts as InHat, the enum's zero value, so this first assignment runs the
        // leaving-InHat step and the LookingForHat entry. It needs rb and sr found above and
        // particlesTravelSmoke set in the Inspector.
        currentState = BulletStates.LookingForHat;
        audioSource = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Invoked once per registered ball-person hit, with the person struck after any horse rider
    /// swap.
    /// </summary>
    public delegate void DelegateFunctionOnBulletHit(BallPerson bp, BallHatCowboyBullet bullet);
    public DelegateFunctionOnBulletHit OnDelegateBulletHit;

    void OnDestroy()
    {
        if(Multiplayer_CowboyTownController.instance != null)
        {
            // Undoes the subscription made in Start.
            OnDelegateBulletHit -= Multiplayer_CowboyTownController.instance.OnBulletHit;
        }
    }

    void Start()
    {
        if (Multiplayer_CowboyTownController.instance != null)
        {
            // Subscribes only when the Cowboy Town controller already exists at Start.
            OnDelegateBulletHit += Multiplayer_CowboyTownController.instance.OnBulletHit;
        }
    }

    internal void setPosition(Vector3 position)
    {
        rb.position = position;
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so this counts physics time.
        timeInState += Time.deltaTime;

        //---- State handling

        switch (currentState)
        {
            case BulletStates.LookingForHat:
                // Polls every physics step until some hat has space.
                followThisHat = BallHatCowboy.GetClosestCowboyHatWithSpace(transform.position);

                //---- Switch state to RunningToHat
                if (followThisHat != null)
                {
                    currentState = BulletStates.RunningToHat;
                }
                break;

            case BulletStates.RunningToHat:
                //---- If hat has space, run towards
                if (followThisHat != null && followThisHat.HasSpace())
                {
                    // Re-picks the closest open hat each step, so the bullet switches targets when
                    // another hat becomes nearer.
                    BallHatCowboy b = BallHatCowboy.GetClosestCowboyHatWithSpace(transform.position);
                    if (b != null)
                    {
                        followThisHat = b;
                    }

                    // Only the horizontal offset drives steering: world x and z become vel.x and
                    // vel.y, which are smoothed toward the new heading at a rate of 10 per second
                    // before the facing angle is set.
                    tv = followThisHat.transform.position - transform.position;
                    tv.y = 0;
                    vel.x = tv.x;
                    vel.y = tv.z;
                    targetVel = Vector2.Lerp(targetVel, vel, Time.deltaTime * 10);
                    vel = targetVel;
                    targetTravelDirection = PridedexUtils.getAngle(-vel.x, vel.y);

                    // Compared squared: with minDistance 10 (100 squared), a hat 12 units away
                    // (144) gets a force of 70 along the unit direction, while one 9 units away
                    // (81) triggers the jump.
                    if (tv.sqrMagnitude > minDistance)
                    {
                        speed = 1;
                        tv.Normalize();
                        rb.AddForce(tv * 70);
                    }
                    else
                    {
                        speed = 0;
                        currentState = BulletStates.JumpingToHat;
                    }

                }
                //---- hat doesn't have space
                else
                {
                    currentState = BulletStates.LookingForHat;
                }

                //---- Update vizuals
                anim.SetFloat("speed", speed);


                travelDirection = Mathf.LerpAngle(travelDirection, targetTravelDirection, Time.deltaTime * 4);
                travelDirection = RugsUtilities.fixAngle(travelDirection);
                updateFacingDir();

                break;

            // Entered only from RunningToHat, where followThisHat was non-null; if the hat fills
            // up mid-air the bullet starts searching again.
            case BulletStates.JumpingToHat:
                //---- if can't land in hat anymore
                if (followThisHat.HasSpace() == false)
                {
                    currentState = BulletStates.LookingForHat;
                }
                else
                {
                    tv = followThisHat.transform.position - transform.position;
                    tv.y = 0;
                    // Within 2 units horizontally (4 squared) the bullet is handed to the hat;
                    // landing farther away sends it back to running.
                    if (tv.sqrMagnitude < 4)
                    {
                        followThisHat.AddBullet(this);
                    }
                    else if (IsOnFloor())
                    {
                        currentState = BulletStates.RunningToHat;
                    }
                }

                break;

            case BulletStates.InHat:
                break;

            case BulletStates.Fired:
                //---- float upwards while fired to make it seem like a flat shot
                if (collidedSinceFired == false)
                {
                    // Keeps 2% of vertical velocity each physics step until the first contact, so
                    // an upward speed of 10 drops to 0.2 and the shot stays nearly level.
                    tv = rb.velocity;
                    tv.y *= 0.02f;
                    rb.velocity = tv;
                }

                //---- If stopped and on the floor, start looking for a hat
                if (collidedSinceFired || (transform.position.y < 1 && rb.velocity.sqrMagnitude < 36))
                {
                    // Flight ends on the first contact, or once the bullet is below height 1 and
                    // slower than 6 (36 squared).
                    currentState = BulletStates.LookingForHat;
                }
                break;

        }
    }

    bool IsOnFloor()
    {
        // Low and descending counts as landed; a bullet still rising at low height does not.
        return transform.position.y < 2 && rb.velocity.y < 0;
    }

    /// <summary>
    /// Shared with FixedUpdate: set by the first contact and cleared on entering Fired.
    /// </summary>
    bool collidedSinceFired = false;

    void OnCollisionEnter(Collision col)
    {
        //---- Not fired yet. doesn't effect anything
        if (currentState != BulletStates.Fired)
        {
            // Contacts while not fired only set the flag, which entering Fired clears again.
            collidedSinceFired = true;
            return;
        }

        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
        // Only the first contact after firing can hurt a ball person.
        if (bp != null && collidedSinceFired == false)
        {
            //---- Horse ejection
            if (bp.ballPersonType == BallPerson.BallPersonType.Horse)
            {
                // A bullet hitting a ridden horse strikes the rider instead and dismounts them.
                BallBehaviourHorse horse = bp.GetBehaviourByType<BallBehaviourHorse>();
                if (horse != null && horse.rider != null)
                {
                    bp = horse.rider;
                    horse.RemoveRider();
                }
            }

            // Standing targets are knocked over and held rolling for half a second; the delegate
            // is invoked either way.
            if (bp.isStanding())
            {
                bp.attemptKnockOver(1f, true);
                bp.HoldRollForXSeconds(0.5f);
                if (OnDelegateBulletHit != null)
                {
                    OnDelegateBulletHit(bp, this);
                }
            }
            else
            {
                if (OnDelegateBulletHit != null)
                {
                    OnDelegateBulletHit(bp, this);
                }
            }

            // Any registered hit also knocks the target's hat off.
            if(bp.hat != null)
            {
                bp.hat.RemoveHat();
            }

            bp.PlaySound("COWBOY_HAT_BULLET_HIT_BALL", false);
            particlesHitSpark.Play();
            collidedSinceFired = true;
        }
        else if(collidedSinceFired == false && col.gameObject.layer != KEY.LAYER_FLOOR)
        {
            // Floor contacts are excluded here, so bouncing on the floor neither plays this sound
            // nor ends the flat flight.
            Rugs.SFXController.Play("COWBOY_HAT_BULLET_HIT_OBJECT", audioSource, -1f, -1f, false);
            collidedSinceFired = true;
        }
    }

    public void updateFacingDir()
    {
        // Splits degrees into eight 45-degree sectors centred on 0, 45 up to 315; for example, 100
        // falls in 67.5 to 112.5 and gives 2. An angle of exactly 112.5, 157.5, 202.5, 247.5 or
        // 292.5 matches no branch and keeps the previous facingDir.
        if (travelDirection < 22.5f || travelDirection > 337.5)
        {
            facingDir = 0;
        }
        else if (travelDirection >= 22.5f && travelDirection <= 67.5)
        {
            facingDir = 1;
        }
        else if (travelDirection > 67.5f && travelDirection < 112.5f)
        {
            facingDir = 2;
        }
        else if (travelDirection > 112.5f && travelDirection < 157.5f)
        {
            facingDir = 3;
        }
        else if (travelDirection > 157.5f && travelDirection < 202.5f)
        {
            facingDir = 4;
        }
        else if (travelDirection > 202.5f && travelDirection < 247.5)
        {
            facingDir = 5;
        }
        else if (travelDirection > 247.5f && travelDirection < 292.5f)
        {
            facingDir = 6;
        }
        else if (travelDirection > 292.5f)
        {
            facingDir = 7;
        }
        // The animator is written only when the sector changes.
        if (facingDir != lastFacingDir)
        {
            lastFacingDir = facingDir;

            anim.SetFloat("dir", facingDir);
        }
    }
}
