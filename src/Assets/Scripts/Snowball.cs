/*
 * Simulates one snowball on a table: it grows as it rolls, gets dribbled by ball persons, can be
 * worn as a snowman, and can explode into smaller balls or be crushed. Three static dictionaries
 * shared by every snowball track which ball person pushes, has been summoned by, or wears which
 * ball. The static AllSnowballs list doubles as a pool, so exploding balls reuse inactive
 * snowballs before cloning new ones. Each Update applies edge avoidance, then wearer, pusher or
 * pusher-search logic, then pocket detection, growth, sound and visuals. Awake must find the
 * colliders before Start calls GetSize.
 */
using Rugs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class Snowball : MonoBehaviour
{
    /// <summary>
    /// Shared by every snowball and pre-incremented when naming, so the first spawned or reused
    /// ball is named "Snowball 2".
    /// </summary>
    private static int snowballCounter = 1;

    /// <summary>
    /// Maps a ball person to the snowball it pushes; OnTriggerEnter checks it so one ball person
    /// pushes at most one snowball.
    /// </summary>
    private static Dictionary<BallPerson, Snowball> Pushers = new Dictionary<BallPerson, Snowball>();
    /// <summary>
    /// Maps a ball person to the snowball that summoned it and that snowball's distance;
    /// FindAPusher uses it so the nearer snowball wins the claim.
    /// </summary>
    private static Dictionary<BallPerson, ClosestBall> ClosestBalls = new Dictionary<BallPerson, ClosestBall>();
    /// <summary>
    /// Maps a ball person to the snowball it wears; FindAPusher skips these people.
    /// </summary>
    private static Dictionary<BallPerson, Snowball> Wearers = new Dictionary<BallPerson, Snowball>();

    public float DribbleForwardDistance = 4;
    public float DribbleForce = 1;
    [Range(0, 1)]
    public float LerpingSpeed = 0.1f;
    public float EdgePushAwayForce = 10;
    public float GrowthRate = 1;
    public float MaxSize = 20;
    public float MinSize = 2;
    public float WaveAnimSpeedFactor = 1;
    public float MinimumPushDot = 0.3f;
    public float DribbleDownForce = 1;
    public float SizeVelocityFalloff = 3;
    public float VelocityMatchBoost = 1;
    public float BallPottableSize = 3;
    /// <summary>
    /// Pillar scale per unit of ball scale: a ball localScale of 5 gives a pillar scale of (3.5,
    /// 15, 3.5).
    /// </summary>
    private Vector3 PillarRelativeScale = new Vector3(0.7f, 3f, 0.7f);
    public float BallTooBigSize = 5;
    /// <summary>
    /// World units added beyond the ball surface when Update sizes nearbyTrigger.
    /// </summary>
    public float triggerSizeDifference = 8;
    /// <summary>
    /// Explode overwrites this when many snowballs exist, and the new value stays on this instance
    /// for later explosions.
    /// </summary>
    public int NumberOfSmallBallsToExplode = 8;
    public float ExplodeForce = 10;
    public Vector3 WornOffset = Vector3.up;
    public float PauseBeforeStanding = 1;
    public float LookAheadDistance = 20;
    public float ShadowSizeFactor = 0.25f;
    public float SelfPushWobbleFrequency = 0.02f;
    public float SelfPushSpeed = 8;
    public float PausePusherAfterRoll = 5;

    public Transform Shadow;
    public Animator ShadowAnimator;
    public TrailRenderer TrailRenderer;

    private BallPerson pusher;
    private Rigidbody rb;
    private Vector3 prevPosition;
    private Vector3 direction = Vector3.forward;
    private float size;
    private SphereCollider sphereCollider;
    /// <summary>
    /// Trigger sphere that detects ball persons walking into range to push.
    /// </summary>
    private SphereCollider nearbyTrigger;
    public SubCollider Pillar;
    private CapsuleCollider PillarCapsule;
    public Transform Sprites;
    public Transform SpriteOutline;
    public SpriteRenderer[] FaceSprites;
    public Animator SnowBallAnim;
    private List<RugsPolyFilled> MudPolys;
    private List<RugsPolyFilled> GrassPolys;
    public ParticleSystem explosion;
    /// <summary>
    /// OnCollisionEnter ignores hits during the first second after this time; Reset refreshes it
    /// for reused balls.
    /// </summary>
    private float timeBorn = 0;
    private int GROW_KEY;
    private int WAVE_KEY;
    public BallPerson wearer;
    /// <summary>
    /// Time Wear was called; PauseBeforeStanding is measured from here.
    /// </summary>
    private float wornAt = 0;
    /// <summary>
    /// Ball person summoned by FindAPusher that has not yet reached the trigger.
    /// </summary>
    private BallPerson prospectivePusher;
    private AudioSource audioSource;
    /// <summary>
    /// Normalised time of the shadow wave animation, kept in [0, 1).
    /// </summary>
    private float waveAnimPlayHead;
    public bool IsCrushable;
    /// <summary>
    /// Set each Update when within 8 units of the closest pocket; other snowballs read it in
    /// GetDestination to see whether a pocket is taken.
    /// </summary>
    private bool inHole = false;
    private TablePoly.TableHole currentHole = null;

    public BallPerson Pusher { get { return pusher; } }
    public float Size { get { return size; } }

    /// <summary>
    /// Created on the first Start; it keeps inactive snowballs too, which GetNewSnowBall reuses.
    /// </summary>
    static List<Snowball> AllSnowballs;
    /// <summary>
    /// Remembers whether the roll sound has started, so start and finish sounds play only on a
    /// change.
    /// </summary>
    bool rolling = false;
    bool extraDebug;

    /// <summary>
    /// Sorts this object's sphere colliders: the trigger one becomes nearbyTrigger, the other the
    /// physical sphereCollider; if there are several of a kind, the last wins.
    /// </summary>
    private void Awake()
    {
        extraDebug = false;
        GROW_KEY = Animator.StringToHash("Grow");
        WAVE_KEY = Animator.StringToHash("Wave");

        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        SphereCollider[] colliders = GetComponents<SphereCollider>();
        foreach (SphereCollider collider in colliders)
        {
            if (collider.isTrigger)
            {
                nearbyTrigger = collider;
            }
            else
            {
                sphereCollider = collider;
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        prevPosition = transform.position;
        timeBorn = Time.time;

        // Size is the world radius, derived from the collider radius and the y scale.
        size = GetSize();

        MudPolys = new List<RugsPolyFilled>();
        GrassPolys = new List<RugsPolyFilled>();
        // Collects mud polygons once by tag; Update tests the ball position against them each
        // frame.
        RugsPolyFilled[] polys = FindObjectsOfType<RugsPolyFilled>();
        foreach (RugsPolyFilled poly in polys)
        {
            if (poly.CompareTag("Mud"))
            {
                MudPolys.Add(poly);
            }
            if (poly.CompareTag("Grass"))
            {
                GrassPolys.Add(poly);
            }
        }

        if (Pillar != null)
        {
            // Routes pillar collisions into the same OnCollisionEnter, so hits on the pillar
            // follow the same explode and crush rules.
            Pillar.OnCollisionEnterDelegate += OnCollisionEnter;
            PillarCapsule = Pillar.GetComponent<CapsuleCollider>();
        }

        if (TrailRenderer != null)
        {
            TrailRenderer.sortingOrder = -14;
        }

        // Every started snowball joins the shared list; OnDestroy removes it again.
        if (AllSnowballs == null)
        {
            AllSnowballs = new List<Snowball>();
        }
        AllSnowballs.Add(this);

        // A wearer set before start is applied at once, growing the ball to MaxSize.
        if (wearer != null)
        {
            Wear(wearer);
        }
        rolling = false;
    }

    void OnDestroy()
    {
        AllSnowballs.Remove(this);
    }

    /// <summary>
    /// Reinitialises a pooled or cloned ball for GetNewSnowBall: clears all people links, shrinks
    /// it to MinSize and rewinds the grow animation. It also reattaches the explosion, which
    /// Explode and Crush detach, and reactivates the parent. Resetting timeBorn gives new fragments
    /// the one-second collision grace.
    /// </summary>
    void Reset()
    {
        transform.localScale = Vector3.one;
        timeBorn = Time.time;
        wearer = null;
        pusher = null;
        prospectivePusher = null;
        SetSize(MinSize);
        SnowBallAnim.Play(GROW_KEY, 0, 0f);

        HideFace();
        Shadow.gameObject.SetActive(true);
        explosion.transform.SetParent(transform.parent);
        transform.parent.gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        bool inMudPatch = false;
        // Point-in-polygon test on the XZ plane; being inside any mud polygon gives the heavier
        // mass.
        for (int i = 0; i < MudPolys.Count; i++)
        {
            RugsPolyFilled poly = MudPolys[i];
            if (Rugs.RugsUtilities.IsPointInsidePoly2D(ref poly.positions, transform.position.x, transform.position.z))
            {
                inMudPatch = true;
                break;
            }
        }
        if (inMudPatch)
        {
            rb.mass = 30;
        }
        else
        {
            rb.mass = 1;
        }
        // mud patch mass

        // don't push around the table
        const float OFFSET_FACTOR = 0.8f;
        const float FORWARD_FACTOR = 2;
        // Probes one random horizontal direction per frame, of length localScale.z * 0.8 + 2; a
        // scale of 5 gives 6 units. Over many frames, probes landing off the table or over an
        // obstacle push the ball away from edges.
        Vector3 direction = Quaternion.AngleAxis(Random.value * 360, Vector3.up) * (Vector3.Scale(Vector3.forward, transform.localScale * OFFSET_FACTOR) + Vector3.forward * FORWARD_FACTOR);
        Vector3 checkPosition = transform.position + direction;
        bool outside = !TableManager.instance.IsOverTablePoly(checkPosition, true);
        if (!outside && TablePoints.instance != null)
        {
            outside = TablePoints.instance.IsPointOverObstacle(checkPosition);
        }
        if (outside)
        {
            Debug.DrawRay(transform.position, direction, Color.blue, 1.0f);
            // Force opposes the probe, so the ball is nudged back toward the table interior.
            rb.AddForce(direction * -EdgePushAwayForce);
        }

        if (wearer == null)
        {
            HideFace();
        }

        if (wearer != null)
        { // get worn by ball person

            // For the first PauseBeforeStanding seconds the ball follows only the wearer's x and z
            // and keeps its own height; after that it snaps on top with WornOffset and shows the
            // face.
            if (Time.time - wornAt > PauseBeforeStanding)
            {
                transform.position = wearer.GetPosition() + WornOffset;
                ShowFace();
            }
            else
            {
                Vector3 pos = transform.position;
                pos.x = wearer.GetPosition().x;
                pos.z = wearer.GetPosition().z;
                transform.position = pos;
            }
        }
        else if (pusher != null)
        { // ball person push
            // In the player-controlled branch below this is always 3, added to the radius as the
            // expected gap between pusher and ball surface.
            float offset = 3f;
            if (!pusher.playerControlled)
            {
                offset = -offset;
            }
            if (!pusher.playerControlled)
            {
                // AI push: the pusher is sent to a point DribbleForwardDistance behind the ball,
                // on the far side from the target, so it stands behind the ball.
                Vector3 a = GetDestination();
                Vector3 posToMoveTowards = (a - transform.position).normalized;
                Vector3 destination = transform.position - posToMoveTowards * DribbleForwardDistance;
                // The direction is normalised, so this distance equals DribbleForwardDistance;
                // with the default 4 the pusher is told to walk, and values below 4 clear its walk
                // instead.
                if ((transform.position - destination).magnitude < 4f)
                {
                    pusher.ClearWalkTowards();
                }
                else
                {
                    pusher.SetWalkTowards(destination, 12f, 0.5f, false);
                }
                float distance = (transform.position - a).magnitude;
                // A full-size ball within 12 units of its target is released, so it keeps rolling
                // on its own momentum.
                if (size >= MaxSize && distance < 12f) // ball person gets closer to the pocket when very large
                { // maybe it will go in!
                    Unpush(pusher);
                }
                // ai push
                Vector3 v = posToMoveTowards * SelfPushSpeed * (SizeVelocityFalloff / Size);
                // Speed falls with size: with defaults 8 * 3 / size gives 12 at size 2 and 1.2 at
                // size 20. The lerp blends 10% per frame toward it.
                rb.velocity = Vector3.Lerp(rb.velocity, v, LerpingSpeed);
            }
            else
            {
                // Player push: aims at a point ahead of the pusher by DribbleForwardDistance plus
                // the radius, lowered by DribbleDownForce under the ball so the ball is pressed
                // down.
                Vector3 pusherDestinationPosition = pusher.GetPosition() + pusher.FacingDirVector * (DribbleForwardDistance + size);
                pusherDestinationPosition.y = rb.position.y - DribbleDownForce; ;
                Vector3 posToMoveTowards = (pusherDestinationPosition - rb.position).normalized;
                Vector3 ballPersonToSnowball = (rb.position - pusher.GetPosition()).normalized;
                // movement torwards ball
                float ballPersonForwardDot = Vector3.Dot(ballPersonToSnowball, pusher.FacingDirVector);
                // Pushes only while the ball lies in front of the pusher: both vectors are unit
                // length, so a dot above 0.3 means within about 72 degrees of facing.
                if (ballPersonForwardDot > MinimumPushDot)
                {
                    // forward movement ratio
                    float ballPersonVelocity = pusher.rb.velocity.magnitude;
                    Vector3 force = posToMoveTowards * ballPersonVelocity * (SizeVelocityFalloff / Size);
                    // Gap between the ball surface and the pusher beyond the 3-unit offset.
                    // Example: size 4 at 9 units gives a gap of 2; with DribbleForwardDistance 4
                    // the boost is 0.5, scaling the velocity by 1.5 when VelocityMatchBoost is 1.
                    float distance = Vector3.Distance(rb.position, pusher.GetPosition()) - (size + offset);
                    float boostFactor = 1 - Mathf.Clamp01(distance / DribbleForwardDistance);
                    rb.velocity = Vector3.Lerp(rb.velocity, force * (1 + boostFactor * VelocityMatchBoost), LerpingSpeed);
                }
            }
        }
        else if (size < MaxSize)
        {
            // An unpushed ball below full size keeps trying to summon an AI pusher.
            FindAPusher();
        }

        TablePoly.TableHole closestPocket = TableManager.instance.GetClosestPocket(transform.position);
        float pocketDistance = (closestPocket.GetGlobalPosition() - transform.position).magnitude;
        // Within 8 units of the closest pocket the ball counts as in a hole; this disables its
        // trail and damps its rolling.
        if (pocketDistance < 8f)
        {
            inHole = true;
            currentHole = closestPocket;
        }
        else
        {
            inHole = false;
            currentHole = null;
        }

        // Mass tracks the size from before the refresh on the next line: size 10 with falloff 3
        // gives mass 30.
        rb.mass = size * SizeVelocityFalloff;
        size = GetSize();

        if (inHole)
        {
            if (TrailRenderer != null)
            {
                TrailRenderer.enabled = false;
            }
        }
        else
        {
            if (TrailRenderer != null)
            {
                TrailRenderer.enabled = true;
            }
        }

        // Only an unworn ball updates trail, growth, shadow and outline.
        if (!wearer)
        {
            if (TrailRenderer != null && TrailRenderer.gameObject.activeSelf)
            {
                TrailRenderer.startWidth = size * 1.2f;
                TrailRenderer.endWidth = 0;
            }


            // animation and scaling up
            if (rb.position.y < size + 0.1f)
            {
                Vector3 distance = (prevPosition - transform.position);
                distance.y = 0;
                float tempPlayHeadSpeed = rb.velocity.magnitude;
                // Near a pocket the wave stops and velocity is cut to 80% each frame, slowing the
                // ball into the pocket.
                if (inHole)
                {
                    tempPlayHeadSpeed = 0;
                    rb.velocity *= 0.8f;
                }
                if (tempPlayHeadSpeed > 0.01f)
                {
                    // Advances by speed times factor and wraps: 0.9 + 0.25 becomes 0.15.
                    waveAnimPlayHead += tempPlayHeadSpeed * WaveAnimSpeedFactor;
                    waveAnimPlayHead %= 1f;
                    ShadowAnimator.Play(WAVE_KEY, 0, waveAnimPlayHead);

                    if (size < MaxSize)
                        transform.localScale += Vector3.one * size * tempPlayHeadSpeed * GrowthRate * Time.deltaTime;

                    // Two thresholds: above 0.1 the roll sound starts once; at 0.1 or below, or at
                    // rest, the finish sound plays once.
                    if (tempPlayHeadSpeed > 0.1f)
                    {
                        if (!rolling)
                        {
                            rolling = true;
                            SFXController.Play("SNOWBALL_ROLL", audioSource);
                        }
                    }
                    else
                    {
                        if (rolling)
                        {
                            rolling = false;
                            SFXController.Play("SNOWBALL_ROLL_FINISH", audioSource);
                        }
                    }
                    prevPosition = transform.position;
                }
                else
                {
                    if (rolling)
                    {
                        rolling = false;
                        SFXController.Play("SNOWBALL_ROLL_FINISH", audioSource);
                    }
                }

                // The grow animation is scrubbed, not played: its normalised time is the size
                // fraction, so size 11 between 2 and 20 gives 0.5.
                float waveAnimSpeed = Mathf.Clamp01((size - MinSize) / (MaxSize - MinSize));
                SnowBallAnim.Play(GROW_KEY, 0, waveAnimSpeed);
            }

            if (Shadow != null)
            {
                // Shadow sits on y = 0, shifted toward -z by half the radius.
                Shadow.position = new Vector3(transform.position.x, 0, transform.position.z - size * 0.5f);
                Shadow.localScale = new Vector3(size, size, size) * ShadowSizeFactor;
            }

            // The outline keeps only the ball's z rotation, so it does not tumble with the roll.
            Vector3 euler = transform.rotation.eulerAngles;
            euler.x = 0;
            euler.y = 0;
            Quaternion withoutRotation = Quaternion.Euler(euler);

            SpriteOutline.rotation = withoutRotation;
        }

        // The pillar follows the ball and scales with it by PillarRelativeScale.
        if (Pillar != null)
        {
            Pillar.transform.position = transform.position;
            Pillar.transform.localScale = Vector3.Scale(transform.localScale, PillarRelativeScale);
        }

        Sprites.position = transform.position;

        explosion.transform.position = transform.position;
        // The explosion effect scales from 0.2 to 1 with size; Vector3.Lerp clamps the fraction to
        // [0, 1].
        float percent = (GetSize() - MinSize) / (MaxSize - MinSize);
        explosion.transform.localScale = Vector3.Lerp(Vector3.one * 0.2f, Vector3.one, percent);
        // The trigger radius is local to the scaled object, so the world radius plus the margin is
        // divided back by scale: collider radius 0.5 and scale 4 give (2 + 8) / 4 = 2.5 local, 10
        // world.
        nearbyTrigger.radius = ((sphereCollider.radius * transform.localScale.y) + triggerSizeDifference) / transform.localScale.y;

        // A ball far below the table is deactivated, which also makes it available to
        // GetNewSnowBall.
        if (transform.position.y < -20)
        {
            // this should have popped ages ago...
            transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// World radius, using the y scale on the assumption of uniform scaling.
    /// </summary>
    float GetSize()
    {
        return sphereCollider.radius * transform.localScale.y;
    }

    /// <summary>
    /// A standing ball person entering range becomes the pusher only if it pushes no other ball and
    /// this ball has none. Claims in ClosestBalls pointing at this ball are dropped so those people
    /// can be summoned elsewhere, and the summoned walker stops.
    /// </summary>
    private void OnTriggerEnter(Collider collider)
    {
        // try get ball person
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (ball != null)
        {
            if (ball.isStanding() && !Pushers.ContainsKey(ball) && pusher == null)
            {
                pusher = ball;
                Pushers[ball] = this;

                for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
                {
                    BallPerson b = BallManager.Instance.ballPersonList[i];
                    if (ClosestBalls.ContainsKey(b))
                    {
                        if (ClosestBalls[b].snowball == this)
                        {
                            ClosestBalls.Remove(b);
                        }
                    }
                }

                if (prospectivePusher != null)
                {
                    prospectivePusher.ClearWalkTarget();
                }
            }
        }
    }

    /// <summary>
    /// Only the current pusher leaving range releases the ball; Unpush also clears its walk target
    /// and Pushers entry.
    /// </summary>
    private void OnTriggerExit(Collider collider)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (ball != null)
        {
            if (ball == pusher)
            {
                pusher = null;
                Unpush(ball);
            }
        }
    }

    /// <summary>
    /// Removes the Pushers entry only when it points at this ball, so another ball's link to the
    /// same person survives.
    /// </summary>
    void Unpush(BallPerson ball)
    {
        if (pusher == ball)
        {
            pusher = null;
        }
        ball.ClearWalkTarget();
        if (Pushers.ContainsKey(ball))
        {
            if (Pushers[ball] == this)
            {
                Pushers.Remove(ball);
            }
        }
    }

    /// <summary>
    /// Converts a world radius into uniform scale: size 2 with collider radius 0.5 gives scale 4.
    /// It then scrubs the grow animation to match.
    /// </summary>
    public void SetSize(float _size)
    {
        transform.localScale = Vector3.one * (_size / sphereCollider.radius);
        size = GetSize();
        float waveAnimSpeed = Mathf.Clamp01((size - MinSize) / (MaxSize - MinSize));
        SnowBallAnim.Play(GROW_KEY, 0, waveAnimSpeed);
    }

    /// <summary>
    /// Only fallen ball persons matter, after a one-second grace. A ball above BallTooBigSize
    /// explodes when hit by the player or when already worn, else the AI person wears it. A
    /// crushable ball below BallPottableSize is crushed and the person gets the opposite impulse.
    /// Sizes in between do nothing.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {   // Collisions which cause the ball to explode

        if (Time.time - timeBorn < 1 || !gameObject.activeInHierarchy)
        {
            return;
        }

        BallPerson collisionBallPerson = BallPersonHelpers.GetBallPersonFromCollision(collision);

        if (collisionBallPerson != null && !collisionBallPerson.isStanding())
        {
            if (size > BallTooBigSize)
            {
                if (collisionBallPerson.playerControlled || wearer != null)
                {
                    Explode();
                }
                else
                {
                    Wear(collisionBallPerson);
                }
            }
            else if (size < BallPottableSize)
            {
                if (IsCrushable)
                {
                    Crush();
                    collisionBallPerson.rb.AddForce(-collision.impulse, ForceMode.Impulse);
                }
            }
        }
    }

    /// <summary>
    /// Plays the effect and sound, frees any wearer, spawns fragments from the pool, then
    /// deactivates this ball and releases its pusher.
    /// </summary>
    void Explode()
    {
        explosion.Play();
        if (Size > BallPottableSize)
        {
            SFXController.Play("SNOWBALL_EXPLODE_BIG", audioSource);
        }
        else
        {
            SFXController.Play("SNOWBALL_EXPLODE_SMALL", audioSource);
        }

        if (wearer != null)
        {
            // Restores the wearer's physics layer and body that Wear changed.
            wearer.rb.gameObject.layer = KEY.LAYER_DEFAULT;
            wearer.ballBody.SetActive(true);

            if (Wearers.ContainsKey(wearer))
            {
                Wearers.Remove(wearer);
            }
            wearer = null;
        }

        // Up to 20 balls keeps the configured count; 21 to 30 gives 2; above 30 gives 1 plus one
        // per inactive ball, capped at 3. Example: 32 balls with 5 inactive gives 6, capped to 3.
        if (AllSnowballs.Count > 20)
        {   // if there are many, only spawn one new ball
            if (AllSnowballs.Count > 30)
            {
                NumberOfSmallBallsToExplode = 1;
                // fill back up to 20
                for (int i = 0; i < AllSnowballs.Count; i++)
                {
                    if (!AllSnowballs[i].gameObject.activeInHierarchy)
                    {
                        NumberOfSmallBallsToExplode++;
                    }
                }

                if (NumberOfSmallBallsToExplode > 3)
                {
                    NumberOfSmallBallsToExplode = 3;
                }
            }
            else
            {
                NumberOfSmallBallsToExplode = 2;
            }
        }

        for (int i = 0; i < NumberOfSmallBallsToExplode; i++)
        {
            Snowball sbn = GetNewSnowBall();

            Rigidbody childrb = sbn.gameObject.GetComponentInChildren<Rigidbody>();

            // Each fragment starts MinSize away in a random whole-degree horizontal direction with
            // an outward impulse. That direction also becomes the heading its GetDestination
            // wanders along.
            Vector3 direction = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * Vector3.forward;
            childrb.position = transform.position + direction * MinSize;
            childrb.AddForce(direction * ExplodeForce, ForceMode.Impulse);
            sbn.direction = direction;
            sbn.direction.y = 0;
        }

        // Detached so the particles keep playing after the parent is deactivated; Reset reattaches
        // it.
        explosion.transform.parent = null;
        transform.parent.gameObject.SetActive(false);

        if (pusher != null)
        {
            Unpush(pusher);
        }
    }

    /// <summary>
    /// Reuses the first pooled snowball that is not active and enabled, else clones this ball's
    /// parent. Reset reactivates the reused one, so later loop passes in Explode pick different
    /// balls.
    /// </summary>
    Snowball GetNewSnowBall()
    {

        GameObject newSnowball = null;
        Snowball ball = null;
        for (int i = 0; i < AllSnowballs.Count; i++)
        {
            if (!AllSnowballs[i].isActiveAndEnabled)
            {
                ball = AllSnowballs[i];
                newSnowball = ball.transform.parent.gameObject;
                extraDebug = true;
                break;
            }
        }
        if (ball == null)
        {
            newSnowball = Instantiate(transform.parent.gameObject);
            ball = newSnowball.GetComponentInChildren<Snowball>();
        }
        newSnowball.name = "Snowball " + ++snowballCounter;
        ball.Reset();
        return ball;
    }

    /// <summary>
    /// Like Explode without sound, wearer handling or fragments.
    /// </summary>
    void Crush()
    {
        explosion.Play();
        explosion.transform.parent = null;
        transform.parent.gameObject.SetActive(false);

        if (pusher != null)
        {
            Unpush(pusher);
        }
    }

    /// <summary>
    /// Registers the wearer, stops it, and moves its rigidbody to a floor-only layer with the body
    /// hidden. It grows the ball to MaxSize, hides the shadow and starts the stand-up pause.
    /// </summary>
    void Wear(BallPerson ball)
    {
        wearer = ball;
        Wearers[ball] = this;
        wearer.ClearWalkTarget();
        wearer.rb.gameObject.layer = KEY.LAYER_FLOOR_ONLY;
        ball.ballBody.SetActive(false);
        wornAt = Time.time;
        SetSize(MaxSize);
        ball.rb.velocity = Vector3.zero;
        Shadow.gameObject.SetActive(false);
        SFXController.Play("SNOWMAN_APPEAR", audioSource);
    }


    /// <summary>
    /// The first face sprite's state stands for all of them, so FacePloop plays only when the face
    /// turns on.
    /// </summary>
    void ShowFace()
    {
        if (FaceSprites[0].gameObject.activeSelf)
        {
            return;
        }
        for (int i = 0; i < FaceSprites.Length; i++)
        {
            SpriteRenderer face = FaceSprites[i];
            face.gameObject.SetActive(true);
        }
        SnowBallAnim.Play("FacePloop");
    }

    /// <summary>
    /// Same guard as ShowFace: hides all face sprites only if the first is active.
    /// </summary>
    void HideFace()
    {
        if (!FaceSprites[0].gameObject.activeSelf)
        {
            return;
        }
        for (int i = 0; i < FaceSprites.Length; i++)
        {
            SpriteRenderer face = FaceSprites[i];
            face.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// While the summoned ball person still walks toward an active, unreached target, this waits;
    /// otherwise it releases that person and searches again.
    /// </summary>
    void FindAPusher()
    {
        if (prospectivePusher == null)
        {
        }
        else
        {
            if (prospectivePusher.currentWalkTarget == null || prospectivePusher.currentWalkTarget.arrivedAtTarget || prospectivePusher.currentWalkTarget.active == false)
            {
                // we are cool to change the prospective pusher
                prospectivePusher.ClearWalkTarget();
                prospectivePusher = null;
            }
            else
            {
                // walking towards
                return;
            }
        }

        float closestDistance = float.MaxValue;
        BallPerson closestBall = null;
        for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
        {
            BallPerson ballPerson = BallManager.Instance.ballPersonList[i];

            // Skips frozen, player-controlled, already pushing or wearing people, and those that
            // rolled within PausePusherAfterRoll seconds.
            if (ballPerson.freeze) continue;
            if (ballPerson.playerControlled == true || Pushers.ContainsKey(ballPerson) || Wearers.ContainsKey(ballPerson)) continue;
            if (Time.time - ballPerson.LastRollingAt <= PausePusherAfterRoll) continue;

            // Only idle people count: no walk target, target reached, or target inactive.
            if (ballPerson.currentWalkTarget == null || ballPerson.currentWalkTarget.arrivedAtTarget || ballPerson.currentWalkTarget.active == false)
            {
                // Drops this ball's own old claim before comparing, so its earlier distance does
                // not block it.
                if (ClosestBalls.ContainsKey(ballPerson))
                {
                    if (ClosestBalls[ballPerson].snowball == this)
                    {
                        ClosestBalls.Remove(ballPerson);
                    }
                }

                float distance = (transform.position - ballPerson.GetPosition()).magnitude;
                // if snowball is also trying to find this pusher and is closer, ignore
                if (ClosestBalls.ContainsKey(ballPerson))
                {
                    if (ClosestBalls[ballPerson].distance < distance)
                    {
                        continue;
                    }
                }

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestBall = ballPerson;
                }
            }
        }

        /* offer only closest snowball to ball persons 
         * if there are two snowballs and only one ball person, they will ignore the closer one if the far one asks first
         * so this stops that, but doesn't matter how long it takes to choose the pusher
         */

        // if there's a snowball available, tell the ball person to come get it!
        if (closestBall != null)
        {
            // This ball is at least as close, so it takes over the claim and stops the other
            // ball's walker.
            if (ClosestBalls.ContainsKey(closestBall))
            {
                ClosestBall otherClose = ClosestBalls[closestBall];
                // if another snowball already has this ball person, make them no longer eligible
                if (otherClose.snowball != this && otherClose.snowball.prospectivePusher != null)
                {
                    otherClose.snowball.prospectivePusher.ClearWalkTarget();
                    otherClose.snowball.prospectivePusher = null;
                }
            }
            closestBall.WalkTo(transform, 12f, 18f, true, null);

            prospectivePusher = closestBall;
            // Records the claim with its distance for other balls to compare against.
            ClosestBalls[closestBall] = new ClosestBall(this, closestDistance);
        }
    }

    /// <summary>
    /// A ball at 90% of MaxSize or more (18 of 20) heads for the closest pocket unless another
    /// active ball is in it. Otherwise it steers ahead along its stored heading with checks for
    /// table edges, holes and avoid points.
    /// </summary>
    Vector3 GetDestination()
    {
        // full size snowball tries to fall into a hole
        if (size >= MaxSize * 0.9f) // it's possible to push the ball into pockets at 9/10 size
        {
            TablePoly.TableHole tablePocket = TableManager.instance.GetClosestPocket(transform.position);

            bool holeOccupied = false;
            for (int i = 0; i < AllSnowballs.Count; i++)
            {
                Snowball sb = AllSnowballs[i];
                if (sb.transform.parent.gameObject.activeSelf && sb != this)
                {
                    if (sb.inHole)
                    {
                        if (sb.currentHole == tablePocket)
                        {
                            holeOccupied = true;
                        }
                    }
                }
            }

            if (!holeOccupied)
            {
                return tablePocket.GetGlobalPosition();
            }
        }

        Vector3 newDirection = direction;

        // add a bit of wobble
        Vector3 rightish = Quaternion.AngleAxis(90, Vector3.up) * newDirection;
        // Adds a sideways offset of sin(time) times SelfPushWobbleFrequency, at most 0.02 of the
        // heading with the default.
        newDirection += rightish * Mathf.Sin(Time.time) * SelfPushWobbleFrequency;

        Vector3 position = transform.position;
        Vector3 destination = position + newDirection * LookAheadDistance;

        Debug.DrawLine(position + Vector3.forward * 0.2f, destination + Vector3.forward * 0.2f, Color.blue);

        // Fallbacks run in order, each only if the previous point is off the table: half distance
        // right, half distance left, then twice back plus half right. The last choice is not
        // checked again.
        if (!TableManager.instance.IsOverTablePoly(destination, true))
        { // if out of bounds turn away enough to avoid that
            Debug.DrawLine(position, destination, Color.red, 0.1f);
            destination = position + rightish * LookAheadDistance * 0.5f;
        }
        if (!TableManager.instance.IsOverTablePoly(destination, true))
        {
            Debug.DrawLine(position, destination, Color.red, 0.1f);
            destination = position + rightish * -LookAheadDistance * 0.5f;
        }
        if (!TableManager.instance.IsOverTablePoly(destination, true))
        {
            Debug.DrawLine(position, destination, Color.red, 0.1f);
            destination = position + newDirection * -LookAheadDistance * 2 + rightish * LookAheadDistance * 0.5f;
        }
        // A path crossing holes is replaced by the half-distance right point.
        if (TableManager.instance.tablePoly.GoesOverHoles(position, destination))
        {
            Debug.DrawLine(position, destination, Color.magenta, 0.1f);
            destination = position + rightish * LookAheadDistance * 0.5f;
        }
        List<CarAvoidPoint> allAvoidPoints = CarAvoidPoint.AllAvoidPoints;
        if (allAvoidPoints != null)
        {
            for (int i = 0; i < allAvoidPoints.Count; i++)
            {
                CarAvoidPoint carAvoidPoint = allAvoidPoints[i];
                // Inside an avoid point, the destination is pushed further along its ray by
                // LookAheadDistance * radius / length: radius 5 with a 20-unit vector and
                // look-ahead 20 adds 5 units. Only the first match applies.
                if (carAvoidPoint.PointInside(destination))
                {
                    Vector3 vec = destination - position;
                    Debug.DrawRay(destination, vec, Color.magenta);
                    float dist = vec.magnitude;
                    float factor = carAvoidPoint.Radius / vec.magnitude;
                    destination += vec.normalized * LookAheadDistance * factor;
                    break;
                }
            }
        }
        Debug.DrawLine(position, destination, Color.yellow);

        // Stores the flattened heading, so the next frame's wander continues from where this
        // steering led.
        direction = (destination - transform.position).normalized;
        direction.y = 0;

        return destination;
    }
}
