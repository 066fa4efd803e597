/*
 * Tracks every ball person and every Sinkable found in the scene and, each physics step, tests its
 * ground position against the swamp polygons to sink it, slow it and drive its ripples, splashes
 * and sounds. Awake publishes the static instance and folds the deep swamps into the swamp list.
 * Start then builds the tracked array with ball persons first and sinkables after, and subscribes
 * to level ball events, so both update loops rely on Start having run. FixedUpdate sets each
 * entry's SwampState and depth, and Update reads that state to place cover sprites, splashes and
 * ripple emitters. Stump hits arrive through NotifyStumpHit, which records the stump and raises
 * OnStumpHit.
 */
using System.Linq;
using UnityEngine;

public class SwampController : MonoBehaviour
{
    public RugsPoly[] Swamps;
    public RugsPoly[] DeepSwamps;
    /// <summary>
    /// One entry per tracked object. Both update loops skip null slots, and AddBallToSwamp grows
    /// the array by one entry at a time.
    /// </summary>
    BallInSwamp[] ballsInSwamp;
    TreeStump[] stumps;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so the most recently awakened controller wins, and
    /// destroying any controller clears it.
    /// </summary>
    static SwampController instance;

    public GameObject rippleResource;
    TreeStump lastStumpHit;
    public GameObject SplashResource;
    public GameObject CoverSprite;

    public Color SwampColor;
    public Color DeepSwampColor;
    public Color SplashTintColor;

    public float Depth = 4;
    public float InitialDepth = 2;
    public float TimeToSink = 4;
    public float BobSpeed = 1;
    public float BobAmount = 1;
    /// <summary>
    /// In FixedUpdate this is the lower bound of the per-step velocity scale, and the two "minimum"
    /// fields are the upper bounds.
    /// </summary>
    public float MaximumVelocityMultipler = 0.2f;
    public float MinimumVeloctyMultiplier = 0.5f;
    public float MinimumVelocityMultiplierDeep = 0.3f;
    public float MinimumVelocityToRise = 20;
    /// <summary>
    /// Fraction of the sink time removed on each physics step in which the ball moves faster than
    /// MinimumVelocityToRise.
    /// </summary>
    public float RiseFactor = 0.2f;
    public float MinDepthForCover = 1;

    public bool SetCoverColor = true;

    public Color DeepSwampTintColor = new Color(0.4f, 0.4f, 0.4f);
    public Color ShallowSwampTintColor = new Color(0.5f, 0.5f, 0.5f);

    public TreeStump BlackTreeStump;
    AudioSource audioSource;

    public BallInSwamp[] BallsInSwamp { get => ballsInSwamp; }
    public TreeStump[] Stumps { get => stumps; }

    public static SwampController Instance { get => instance; }

    public TreeStump LastStumpHit { get => lastStumpHit; }

    public event System.Action<TreeStump> OnStumpHit;

    private void Awake()
    {
        instance = this;
        // Deep swamps are merged into Swamps because FixedUpdate only tests for deep water after
        // InAnySwamp has already returned true.
        Swamps = Swamps.Union(DeepSwamps).Distinct().ToArray();
        // With no deep swamps listed, the merged array is reused, so every swamp counts as deep
        // and InAnyDeepSwamp matches InAnySwamp.
        if (DeepSwamps.Length == 0)
        {
            DeepSwamps = Swamps;
        }
    }

    private void OnDestroy()
    {
        instance = null;
    }

    void Start()
    {
        Sinkable[] sinkables = FindObjectsOfType<Sinkable>();
        // Sinkables are stored after the ball persons. For example, 3 balls and 2 sinkables give
        // an array of length 5, with the sinkables at indices 3 and 4.
        int lastOffset = BallManager.Instance.ballPersonList.Count;
        ballsInSwamp = new BallInSwamp[lastOffset + sinkables.Length];
        for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];
            BallInSwamp swamped = MakeSwampBall(ball);
            ballsInSwamp[i] = swamped;
        }

        for (int i = 0; i < sinkables.Length; i++)
        {
            Sinkable sinkable = sinkables[i];
            // Sinkable entries get no ripples, cover sprite or splash, so the visual branches in
            // the update loops pass them by.
            BallInSwamp swamped = new BallInSwamp();
            swamped.sinkable = sinkable;
            swamped.TimeInSwamp = 0;
            ballsInSwamp[lastOffset + i] = swamped;
        }

        stumps = FindObjectsOfType<TreeStump>();
        LevelController.instance.OnBallEvent += OnBallEvent;

        audioSource = GetComponent<AudioSource>();
    }

    /// <summary>
    /// When a black ball is potted while BlackBallActive is false, the first stump whose Occupant
    /// is that ball is reset and the ball is seated on it again.
    /// </summary>
    private void OnBallEvent(BallEventType eventType, BallPerson ball)
    {
        if (eventType == BallEventType.Pot)
        {
            if (ball.ballPersonType == BallPerson.BallPersonType.Black)
            {
                if (!LevelController.instance.BlackBallActive)
                {
                    for (int i = 0; i < Instance.Stumps.Length; i++)
                    {
                        TreeStump stump = Instance.Stumps[i];
                        if (stump.Occupant == ball.gameObject)
                        {
                            stump.Reset();
                            stump.Sit(ball, true);
                            break;
                        }
                    }
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Update only applies visuals; it uses the SwampState and WasInSwamp values set in the
        // latest FixedUpdate.
        for (int i = 0; i < ballsInSwamp.Length; i++)
        {
            BallInSwamp swamp = ballsInSwamp[i];
            if (swamp == null)
            {
                continue;
            }

            if (swamp.CoverSprite != null)
            {
                // The cover sprite follows the entry, one unit back and 2.5 units down.
                swamp.CoverSprite.gameObject.transform.position = swamp.GetPosition() + Vector3.back + Vector3.down * 2.5f;
            }
            if (swamp.Splash != null)
            {
                if (swamp.WasInSwamp)
                {
                    Vector3 splashPosition = swamp.ball.GetPosition();
                    // The splash is moved only while the entry is in a swamp, at a fixed height of
                    // 4 and one unit forward in z.
                    splashPosition.y = 4;
                    splashPosition.z++;
                    swamp.Splash.transform.position = splashPosition;
                    // Particle modules are handles onto the system, so setting the color on this
                    // local copy changes the live splash.
                    ParticleSystem.ColorOverLifetimeModule module = swamp.Splash.colorOverLifetime;

                    if (swamp.SwampState == BallInSwamp.SwampStates.InDeep)
                    {
                        module.color = DeepSwampTintColor;
                    }
                    else
                    {
                        module.color = ShallowSwampTintColor;
                    }
                }
            }

            if (swamp.RippleParticles != null)
            {
                Vector3 splashPosition = swamp.GetPosition();
                splashPosition.y = 0;
                Quaternion rotation = Quaternion.AngleAxis(swamp.ball.facingAngle, Vector3.down);
                ParticleSystem.EmissionModule light = swamp.RippleParticles.emission;
                // Without a dark emitter, dark aliases the light module. The deep case then falls
                // through to the else branch, which leaves that single emitter enabled.
                ParticleSystem.EmissionModule dark = swamp.DarkRippleParticles != null ? swamp.DarkRippleParticles.emission : light;
                (swamp.DarkRippleParticles != null ? swamp.DarkRippleParticles : swamp.RippleParticles).transform.position = splashPosition;
                swamp.RippleParticles.transform.position = splashPosition;

                if (swamp.SwampState == BallInSwamp.SwampStates.InDeep && swamp.DarkRippleParticles != null)
                {
                    dark.enabled = true;
                    light.enabled = false;
                }
                else
                {
                    dark.enabled = false;
                    light.enabled = true;
                }

            }
        }

        // Pressing B unseats BlackTreeStump.
        if (Input.GetKeyDown(KeyCode.B))
        {
            BlackTreeStump.Unseat();
        }
    }

    void FixedUpdate()
    {
        for (int i = 0; i < ballsInSwamp.Length; i++)
        {
            BallInSwamp swamp = ballsInSwamp[i];
            if (swamp == null)
            {
                continue;
            }

            // The state is reset on every step and stays NotIn unless the entry is found on the
            // ground inside a swamp.
            swamp.SwampState = BallInSwamp.SwampStates.NotIn;

            float height = 0;
            if (swamp.ball != null)
            {
                height = swamp.ball.GetPosition().y;
            }
            else if (swamp.sinkable != null)
            {
                height = swamp.sinkable.transform.position.y;
            }
            else
            {
                // Entries with neither a ball nor a sinkable are skipped before anything else in
                // the loop runs.
                continue;
            }

            bool isInSwamp = false;
            // An entry that is off the ground counts as out of the swamp, so a jump sends it
            // through the else branch, which clears its sink progress.
            if (!swamp.IsOnGround())
            {
                isInSwamp = false;
            }
            else
            {
                isInSwamp = InAnySwamp(swamp.GetPosition());
            }

            if (isInSwamp)
            {
                bool isDeep = InAnyDeepSwamp(swamp.GetPosition());

                swamp.SwampState = isDeep ? BallInSwamp.SwampStates.InDeep : BallInSwamp.SwampStates.InShallow;

                // Shallow water halves both the time and the depth, and stones halve them again.
                // For example, with TimeToSink 4 and Depth 4, a stone in shallow water sinks 1
                // unit in 1 second.
                float computedTimeToSink = isDeep ? TimeToSink : TimeToSink * 0.5f;
                float computedDepth = isDeep ? Depth : Depth * 0.5f;

                if (swamp.ball != null && swamp.ball.ballPersonType == BallPerson.BallPersonType.Stone)
                {
                    computedTimeToSink *= 0.5f; // Sinks twice as fast
                    computedDepth *= 0.5f;
                }

                swamp.TimeInSwamp += Time.deltaTime;
                if (swamp.TimeInSwamp > computedTimeToSink)
                {
                    // Capping TimeInSwamp lets the progress reach exactly 1 and keep it there.
                    swamp.TimeInSwamp = computedTimeToSink;
                }

                float time = Mathf.Clamp01(swamp.TimeInSwamp / computedTimeToSink);

                // For example, in deep water with TimeInSwamp 2 of 4, time is 0.5 and the depth is
                // 0.5*4+2 = 4 before bobbing. InitialDepth makes an entry drop at once on
                // entering.
                float currentDepth = time * computedDepth + InitialDepth;

                // Every entry bobs except the white ball, and sinkables bob as well.
                if (swamp.ball == null || swamp.ball.ballPersonType != BallPerson.BallPersonType.White)
                {
                    currentDepth += Mathf.Sin(Time.time * BobSpeed) * BobAmount;
                }

                swamp.Sink(currentDepth);

                if (swamp.CoverSprite != null)
                {
                    // The cover is shown once the entry is deeper than MinDepthForCover, or while
                    // the ball is not standing.
                    if (currentDepth > MinDepthForCover || !swamp.ball.isStanding())
                    {
                        swamp.CoverSprite.gameObject.SetActive(true);
                    }
                    else
                    {
                        swamp.CoverSprite.gameObject.SetActive(false);
                    }
                }

                if (swamp.ball != null) swamp.ball.HideLegs();

                if (SetCoverColor)
                {
                    if (swamp.CoverSprite != null)
                    {
                        Color color = SwampColor;
                        if (isDeep)
                        {
                            color = DeepSwampColor;
                        }
                        // A SpriteRenderer is preferred; a MeshRenderer's material is tinted only
                        // when there is no sprite.
                        SpriteRenderer ren = swamp.CoverSprite.GetComponent<SpriteRenderer>();
                        MeshRenderer mesh = swamp.CoverSprite.GetComponent<MeshRenderer>();
                        if (ren != null)
                        {
                            ren.color = color;
                        }
                        else if (mesh != null)
                        {
                            mesh.material.color = color;
                        }
                    }
                }

                if (swamp.RippleParticles != null)
                {
                    // This runs only on the step of entry, because WasInSwamp is set to true later
                    // in the same step.
                    if (!swamp.WasInSwamp)
                    {
                        Rugs.SFXController.Play("SWAMP_SWAMP_WALK_START", swamp.audioSource);
                        swamp.RippleParticles.Play();
                        DoSplash(swamp);
                    }
                }

                // WasRolling holds the previous step's value, so the splash plays only on the step
                // the ball goes from standing to not standing.
                if(swamp.ball != null && !swamp.ball.isStanding() && !swamp.WasRolling)
                {
                    DoSplash(swamp);
                }

                swamp.WasRolling = swamp.ball != null && !swamp.ball.isStanding();

                if (swamp.ball != null) swamp.ball.HideShadow();
                if (swamp.ball != null && swamp.ball.ControlPhysics)
                {
                    // Fast movement lifts the ball. With TimeToSink 4 in deep water and a
                    // RiseFactor of 0.2, each step removes 0.8 seconds, down to a floor of 0. The
                    // depth for this step has already been applied; only the slowdown uses the
                    // raised value.
                    if (swamp.ball.rb.velocity.magnitude > MinimumVelocityToRise)
                    {
                        swamp.TimeInSwamp -= (computedTimeToSink * RiseFactor);
                        if (swamp.TimeInSwamp < 0)
                        {
                            swamp.TimeInSwamp = 0;
                        }
                    }
                    time = Mathf.Clamp01(swamp.TimeInSwamp / computedTimeToSink);
                    float computedSpeed = isDeep ? MinimumVelocityMultiplierDeep : MinimumVeloctyMultiplier;
                    // Stones get a floor 0.1 higher, so they lose less speed when fully sunk.
                    float maximumVelocityMultipler = (swamp.ball.ballPersonType == BallPerson.BallPersonType.Stone) ? MaximumVelocityMultipler + 0.1f : MaximumVelocityMultipler;
                    // For example, in shallow water a fresh entry has 1-0 = 1, clamped to 0.5,
                    // while a fully sunk one has 0, raised to 0.2. The result scales the velocity
                    // on every physics step.
                    float mult = Mathf.Clamp(1 - time, maximumVelocityMultipler, computedSpeed);
                    swamp.ball.rb.velocity *= mult;
                }

                swamp.WasInSwamp = true;
                if (swamp.ball != null && swamp.ball.playerControlled)
                {
                    // A player-controlled ball cannot jump while in the swamp; the else branch
                    // gives the jump back.
                    swamp.ball.whiteBallController.canJump = false;
                }
            }
            else
            {
                if (swamp.RippleParticles != null)
                {
                    swamp.RippleParticles.Stop();
                }
                if (swamp.WasInSwamp)
                {
                    // The stop sound plays only on the step the entry leaves the swamp.
                    Rugs.SFXController.Play("SWAMP_SWAMP_WALK_STOP", swamp.audioSource);
                }


                // Leaving the swamp clears all sink progress, so a new entry starts again from
                // InitialDepth.
                swamp.TimeInSwamp = 0;
                swamp.Sink(0);
                swamp.WasInSwamp = false;
                if (swamp.ball != null) swamp.ball.ShowLegs();
                if (swamp.CoverSprite != null)
                {
                    swamp.CoverSprite.gameObject.SetActive(false);
                }
                // The shadow comes back only for balls without a pin.
                if (swamp.ball != null && !swamp.ball.HasPin())
                {
                    swamp.ball.ShowShadow();
                }
                if (swamp.ball != null && swamp.ball.playerControlled)
                {
                    swamp.ball.whiteBallController.canJump = true;
                }
            }
        }
    }
    
    /// <summary>
    /// The particle splash is optional, but the splash sound is requested every time through the
    /// entry's own audio source.
    /// </summary>
    void DoSplash(BallInSwamp ball)
    {
        if (ball.Splash != null)
        {
            ball.Splash.Play();
        }
        Rugs.SFXController.Play("SWAMP_SWAMP_SPLASH", ball.audioSource);
    }

    /// <summary>
    /// Stores the stump before raising the event, so handlers can already read LastStumpHit.
    /// </summary>
    public void NotifyStumpHit(TreeStump treeStump)
    {
        lastStumpHit = treeStump;
        if (OnStumpHit != null)
        {
            OnStumpHit(treeStump);
        }
    }

    public bool InAnySwamp(Vector3 position)
    {
        return InAnySwamp(position, 0, Swamps);
    }

    public bool InAnySwamp(Vector3 position, float radius)
    {
        return InAnySwamp(position, radius, Swamps);
    }

    public bool InAnyDeepSwamp(Vector3 position)
    {
        return InAnySwamp(position, 0, DeepSwamps);
    }
    public bool InAnyDeepSwamp(Vector3 position, float radius)
    {
        return InAnySwamp(position, radius, DeepSwamps);
    }

    /// <summary>
    /// Tests only the x/z plane and returns on the first polygon that matches; an empty array gives
    /// false. With a radius above 0.01, the center and the four points at plus and minus radius
    /// along x and z must all lie inside the same polygon.
    /// </summary>
    bool InAnySwamp(Vector3 position, float radius, RugsPoly[] swamps)
    {
        for (int i = 0; i < swamps.Length; i++)
        {
            RugsPoly swamp = swamps[i];

            bool inSwamp = false;

            if (radius > 0.01f)
            {
                inSwamp = Rugs.RugsUtilities.IsPointInsidePoly2D(ref swamp.positions, position.x, position.z) &&
                Rugs.RugsUtilities.IsPointInsidePoly2D(ref swamp.positions, position.x + radius, position.z) &&
                Rugs.RugsUtilities.IsPointInsidePoly2D(ref swamp.positions, position.x - radius, position.z) &&
                Rugs.RugsUtilities.IsPointInsidePoly2D(ref swamp.positions, position.x, position.z + radius) &&
                Rugs.RugsUtilities.IsPointInsidePoly2D(ref swamp.positions, position.x, position.z - radius);
            }
            else
            {
                inSwamp = Rugs.RugsUtilities.IsPointInsidePoly2D(ref swamp.positions, position.x, position.z);
            }


            if (inSwamp)
            {
                return true;
            }
        }
        return false;
    }

    public void AddBallToSwamp(BallPerson ball)
    {
        // The array is grown by one, and the new entry goes in the last slot.
        System.Array.Resize(ref ballsInSwamp, ballsInSwamp.Length + 1);
        BallInSwamp element = MakeSwampBall(ball);
        ballsInSwamp[ballsInSwamp.Length - 1] = element;
    }

    BallInSwamp MakeSwampBall(BallPerson ball)
    {
        BallInSwamp swamped = new BallInSwamp();
        swamped.ball = ball;
        swamped.TimeInSwamp = 0;
        // A child named "Ripples" is reused as the light emitter, and no dark emitter is made for
        // it. Otherwise two emitters are instantiated under the ball, tinted for shallow and deep
        // water.
        Transform trans = ball.transform.Find("Ripples");
        if (trans != null)
        {
            swamped.RippleParticles = trans.GetComponent<ParticleSystem>();
        }
        else
        {
            GameObject newRipples = Instantiate(rippleResource, ball.transform);
            newRipples.name = "Light Gloops";
            swamped.RippleParticles = newRipples.transform.GetComponent<ParticleSystem>();
            ParticleSystem.ColorOverLifetimeModule module = swamped.RippleParticles.colorOverLifetime;
            module.color = ShallowSwampTintColor;

            GameObject dark = Instantiate(rippleResource, ball.transform);
            dark.name = "Dark Gloops";
            swamped.DarkRippleParticles = dark.transform.GetComponent<ParticleSystem>();
            ParticleSystem.ColorOverLifetimeModule module2 = swamped.DarkRippleParticles.colorOverLifetime;
            module2.color = DeepSwampTintColor;
        }

        // A cover is instantiated from the prefab, if one is assigned, whenever the entry has
        // none.
        if (swamped.CoverSprite == null)
        {
            if (CoverSprite != null)
            {
                swamped.CoverSprite = Instantiate(CoverSprite);
                SpriteRenderer ren = swamped.CoverSprite.GetComponent<SpriteRenderer>();
                // Each cover's material gets the value ballIndex+1 for "_StencilVal", which is
                // distinct for each ball index.
                ren.material.SetInt("_StencilVal", swamped.ball.ballIndex + 1);

                ren.color = SwampColor;
            }
        }

        if (SplashResource != null)
        {
            GameObject splashGameObject = Instantiate(SplashResource, ball.transform);
            swamped.Splash = splashGameObject.transform.GetComponent<ParticleSystem>();

            // An AudioSource is added to the ball only when a splash prefab exists; the swamp
            // sounds use this source.
            swamped.audioSource = swamped.ball.gameObject.AddComponent<AudioSource>();
        }


        return swamped;
    }
}
