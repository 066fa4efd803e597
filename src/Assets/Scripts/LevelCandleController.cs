/*
 * Tints scene furniture, the white ball and listed balls toward lightColor or darkColor depending
 * on whether their position is inside any enabled CandleFlameController's flame. Each tinted thing
 * is wrapped in a ColorController that eases its renderers' colours. Objects are registered in
 * Start or through AddTransformToLightSystem and are dropped after a ball is destroyed.
 * FixedUpdate also records whether the white ball is lit and spreads the lit state between flames
 * that are close enough. Other code can query containment with AmIWithinAFlame or gather avoidance
 * forces with PushAwayFromAllLitLights. An optional achievement handler watches pot events.
 */
using UnityEngine;
using Rugs;

//this script will colour objects as lit when a "candle" is near them
public class LevelCandleController : MonoBehaviour
{
    public static LevelCandleController instance = null;

    public Transform flameContainerTransform;

    /// <summary>
    /// A serializable flame that sizes its SpriteRenderer from a radius and tests containment on
    /// the XZ plane only.
    /// </summary>
    [System.Serializable]
    public class FlameController
    {
        public float life = 0;
        public float lifeDrain;
        Animator anim;
        public bool autoLightFromFlames = false;
        public float fullPowerRadius;
        public float lowPowerRadius;
        bool _lit;
        private bool lit
        {
            get { return _lit; }
            set
            {
                _lit = value;
            }
        }

        [SerializeField]
        private float _radius;
        /// <summary>
        /// Setting the radius rescales the sprite to radius * sprite width * 2. SetupFromSR writes
        /// the backing field directly, so reading the radius there leaves the sprite's scale
        /// unchanged.
        /// </summary>
        private float radius
        {
            get { return _radius; }
            set
            {
                _radius = value;
                sr.transform.localScale = Vector3.one * _radius * sr.sprite.bounds.size.x * 2;
            }
        }
        public SpriteRenderer sr;
        Vector3 tv;

        public void SetupFromSR(SpriteRenderer _sr)
        {
            sr = _sr;
            // The radius is half the sprite's width at its current local X scale.
            _radius = sr.transform.localScale.x * sr.sprite.bounds.size.x / 2;
        }

        /// <summary>
        /// A disabled renderer clears lit. Otherwise the sprite is turned to a random Y angle on
        /// each call.
        /// </summary>
        public void Update()
        {
            if (!sr.enabled)
            {
                lit = false;
            }
            else
            {
                tv = sr.transform.localEulerAngles;
                tv.y = UnityEngine.Random.Range(0f, 360);
                sr.transform.localEulerAngles = tv;
            }
        }

        /// <summary>
        /// Height is ignored, so a point directly above the flame counts as inside.
        /// </summary>
        public bool IsWithinFlame(Vector3 pos)
        {
            return RugsUtilities.Vector3XZSqrDistance(sr.transform.position, pos) < radius * radius;
        }
    }

    /// <summary>
    /// Holds one object's sprite and mesh renderers and eases them all toward the target colour set
    /// by the controller each FixedUpdate.
    /// </summary>
    public class ColorController
    {
        Transform transform;
        System.Collections.Generic.List<SpriteRenderer> sr;
        System.Collections.Generic.List<MeshRenderer> materials;
        Color currentColor;
        Color targetColor;
        BallPerson bp;

        /// <summary>
        /// Each Update moves 20% of the remaining way, so a change from black to white reaches 0.2,
        /// then 0.36, then 0.49.
        /// </summary>
        float colorEaseSpeed = 0.2f;

        public bool isBall { get { return bp != null; } }
        public bool isWhiteBall { get { return bp != null && bp.playerControlled; } }

        /// <summary>
        /// Set by RemoveMe. The owning controller's FixedUpdate then removes this entry from its
        /// list.
        /// </summary>
        internal bool killMeNextUpdate;

        public void SetColor(Color col)
        {
            targetColor = col;
        }

        /// <summary>
        /// The renderers come from rootTran's descendants, while lighting tests use positionTran's
        /// position. The excluded renderer is never recoloured.
        /// </summary>
        public void SetupObject(Transform rootTran, Transform positionTran, SpriteRenderer ignoreSR = null)
        {
            transform = positionTran;
            sr = new System.Collections.Generic.List<SpriteRenderer>(rootTran.GetComponentsInChildren<SpriteRenderer>());
            materials = new System.Collections.Generic.List<MeshRenderer>(rootTran.GetComponentsInChildren<MeshRenderer>());

            if (ignoreSR != null)
            {
                sr.Remove(ignoreSR);
            }

            // Everything starts black until the first Update. The .material access gives each mesh
            // renderer its own material instance in Unity.
            for (int i = 0; i < materials.Count; i++)
            {
                materials[i].material.color = Color.black;
            }
            for (int i = 0; i < sr.Count; i++)
            {
                sr[i].color = Color.black;
            }

            killMeNextUpdate = false;
        }

        public void SetupBall(BallPerson _ballPerson, SpriteRenderer ignoreSR = null)
        {
            bp = _ballPerson;
            // The rigidbody's transform is used for position, because that is the part that moves.
            transform = bp.rb.transform;

            sr = new System.Collections.Generic.List<SpriteRenderer>(bp.transform.GetComponentsInChildren<SpriteRenderer>());
            materials = new System.Collections.Generic.List<MeshRenderer>(bp.transform.GetComponentsInChildren<MeshRenderer>());
            // Subscribing means the ball's destruction marks this entry for removal instead of
            // leaving it pointing at a dead ball.
            bp.OnDestroyDelegate += BallDestroyed;

            if (ignoreSR != null)
            {
                sr.Remove(ignoreSR);
            }

            for (int i = 0; i < materials.Count; i++)
            {
                materials[i].material.color = Color.black;
            }
            for (int i = 0; i < sr.Count; i++)
            {
                sr[i].color = Color.black;
            }

            killMeNextUpdate = false;
        }
        private void BallDestroyed(BallPerson bp)
        {
            RemoveMe();
        }

        public void Update()
        {
            currentColor = Color.Lerp(currentColor, targetColor, colorEaseSpeed);
            for (int i = 0; i < materials.Count; i++)
            {
                materials[i].material.color = currentColor;
            }
            for (int i = 0; i < sr.Count; i++)
            {
                sr[i].color = currentColor;
            }
        }

        internal Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Unsubscribes and clears bp, so isBall and isWhiteBall read false afterwards.
        /// </summary>
        void RemoveMe()
        {
            killMeNextUpdate = true;
            if (bp != null)
            {
                bp.OnDestroyDelegate -= BallDestroyed;
            }

            bp = null;
        }
    }

    public Color lightColor;
    public Color darkColor;

    /// <summary>
    /// Collected once in Start from the children of flameContainerTransform. Flames added later are
    /// not seen.
    /// </summary>
    private CandleFlameController[] flames;
    System.Collections.Generic.List<ColorController> colorControllers;

    public Transform[] sceneFurniture;
    public Transform sceneFurnitureContainer;

    public BallPerson[] litBalls;

    /// <summary>
    /// Written each FixedUpdate from the white ball's containment test.
    /// </summary>
    internal bool whiteBallInLight;

    public bool levelHasHatNotWornAchievement;
    /// <summary>
    /// Latches true the first time the white ball is seen with a hat, and never resets.
    /// </summary>
    bool whiteBallWornHat = false;

    void Awake()
    {
        instance = this;
        colorControllers = new System.Collections.Generic.List<ColorController>();
    }
    void OnDestroy()
    {
        instance = null;
    }

    void Start()
    {
        ColorController cc = new ColorController();
        // The white ball's face renderer is excluded, so only its other renderers are tinted.
        cc.SetupBall(BallPerson.WhiteBall1, BallPerson.WhiteBall1.faceRenderer as SpriteRenderer);
        colorControllers.Add(cc);

        flames = flameContainerTransform.GetComponentsInChildren<CandleFlameController>();

        for (int i = 0; i < sceneFurniture.Length; i++)
        {
            AddTransformToLightSystem(sceneFurniture[i]);
        }
        // Only the direct children of the container are registered, and each brings its own
        // descendants' renderers.
        if (sceneFurnitureContainer != null)
        {
            for (int i = 0; i < sceneFurnitureContainer.childCount; i++)
            {
                AddTransformToLightSystem(sceneFurnitureContainer.GetChild(i));
            }
        }

        for (int i = 0; i < litBalls.Length; i++)
        {
            cc = new ColorController();
            BallPerson bp = litBalls[i];
            cc.SetupBall(bp, bp.faceRenderer as SpriteRenderer);
            colorControllers.Add(cc);
        }

        // The pot handler is only subscribed when the level offers the hat-not-worn achievement.
        if (levelHasHatNotWornAchievement)
        {
            LevelController.instance.OnBallEvent += Instance_OnBallEvent;
        }
    }

    private void Instance_OnBallEvent(BallEventType eventType, BallPerson bp)
    {
        if (eventType == BallEventType.Pot)
        {
            // The achievement needs a magic black ball potted while the white ball has no hat now
            // and has never had one this level.
            if (bp.ballPersonType == BallPerson.BallPersonType.Black && bp.isMagic && BallPerson.WhiteBall1.hat == null
                && levelHasHatNotWornAchievement && !whiteBallWornHat)
            {
                PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.DARK_NO_CANDLE);
            }
        }
    }

    public void AddTransformToLightSystem(Transform t)
    {
        ColorController cc = new ColorController();
        cc.SetupObject(t, t);
        colorControllers.Add(cc);
    }

    /// <summary>
    /// Asks each flame in turn. Among those that contain the position, it keeps the direction with
    /// the smallest squared length and writes it back only if at least one flame matched.
    /// </summary>
    public bool AmIWithinAFlame(Vector3 position, ref Vector3 directionToCenter, float buffer)
    {
        Vector3 shortestDirectionToCenter = Vector3.zero;
        // Large starting value, so the first matching flame always becomes the nearest.
        float shortestDist = 1e13f;
        bool isInFlame = false;

        for (int i = 0; i < flames.Length; i++)
        {
            CandleFlameController candleFlame = flames[i];
            if (candleFlame.IsWithinFlame(position, ref directionToCenter, buffer))
            {
                isInFlame = true;
                if (directionToCenter.sqrMagnitude < shortestDist)
                {
                    shortestDist = directionToCenter.sqrMagnitude;
                    shortestDirectionToCenter = directionToCenter;
                }
            }
        }

        if (isInFlame)
        {
            directionToCenter = shortestDirectionToCenter;
        }
        return isInFlame;
    }

    /// <summary>
    /// Adds to pushAwayForce instead of replacing it, so callers can sum several sources. Each lit
    /// flame within maxDistance of its edge adds a radial push away from it and a smaller sideways
    /// push.
    /// </summary>
    public void PushAwayFromAllLitLights(
        Vector3 position,
        ref Vector3 pushAwayForce,
        Vector3 currentDirection,
        float force = 500,
        float maxDistance = 80,
        float pushAlongNormalForce = 0.3f
        )
    {
        Vector3 diff = Vector3.zero;
        Vector3 normal = Vector3.zero;

        float m;


        {
            for (int i = 0; i < flames.Length; i++)
            {
                CandleFlameController candleFlame = flames[i];
                if (!candleFlame.lit)
                {
                    continue;
                }

                // Only flames within maxDistance of their edge, measured on XZ, contribute.
                m = maxDistance + candleFlame.radius;
                if (RugsUtilities.Vector3XZSqrDistance(candleFlame.lightSR.transform.position, position) < m * m)
                {
                    diff = (position - candleFlame.lightSR.transform.position);
                    diff.y = 0;
                    float distance = diff.magnitude;
                    diff /= distance;

                    // The distance is measured from the flame's edge and clamped at 0 inside it,
                    // so alpha is 1 there. With maxDistance 80, radius 20 and a centre distance of
                    // 60, alpha is 0.5 and the radial push is 250 at the default force.
                    distance -= candleFlame.radius;
                    if (distance < 0)
                    {
                        distance = 0;
                    }

                    float alpha = 1 - (distance / maxDistance);
                    pushAwayForce += alpha * force * diff;

                    // IsOnLeft tests the flame against a long ray along currentDirection. The unit
                    // direction is then turned by RotateVector390XZ toward the side given by the
                    // negated result and scaled by pushAlongNormalForce.
                    bool onRight = RugsUtilities.IsOnLeft(position, position + currentDirection * 1000, candleFlame.lightSR.transform.position);
                    RugsUtilities.RotateVector390XZ(ref diff, !onRight);
                    pushAwayForce += alpha * pushAlongNormalForce * diff;
                }
            }
        }
    }

    void FixedUpdate()
    {
        // Latches the hat state that the achievement check relies on.
        if (levelHasHatNotWornAchievement && !whiteBallWornHat && BallPerson.WhiteBall1.hat != null)
        {
            whiteBallWornHat = true;
        }

        // The loop runs backward so that RemoveAt does not skip the next entry.
        for (int i = colorControllers.Count - 1; i >= 0; i--)
        {
            if (colorControllers[i].killMeNextUpdate)
            {
                colorControllers.RemoveAt(i);
                continue;
            }            
            bool inFlame = false;
            for (int j = 0; j < flames.Length; j++)
            {
                CandleFlameController candleFlame = flames[j];
                
                if (!candleFlame.enabled)
                {
                    continue;
                }

                // Stops at the first enabled flame that contains the position. Only the yes or no
                // result is needed.
                inFlame = candleFlame.IsWithinFlame(colorControllers[i].GetPosition());
                if (inFlame)
                {
                    break;
                }
            }
            if (colorControllers[i].isWhiteBall)
            {
                whiteBallInLight = inFlame;
            }

            // The target colour is refreshed every step, so leaving a flame fades the object back
            // toward darkColor.
            colorControllers[i].SetColor(inFlame ? lightColor : darkColor);
            colorControllers[i].Update();
        }

        // Each unordered pair of enabled flames is checked once. If exactly one of the pair is lit
        // and their XZ squared distance is below the product of their litFromDistance values, both
        // become lit. For example, values of 10 and 20 light within √200 ≈ 14.1 units.
        for (int i = 0; i < flames.Length; i++)
        {
            CandleFlameController candleFlame = flames[i];
            if (!candleFlame.enabled)
            {
                continue;
            }

            for (int j = i + 1; j < flames.Length; j++)
            {
                CandleFlameController flame2 = flames[j];

                // Pairs already in the same state, or with a disabled second flame, are skipped.
                if (candleFlame.lit == flame2.lit || !flame2.enabled)
                {
                    continue;
                }

                if (RugsUtilities.Vector3XZSqrDistance(candleFlame.transform.position, flame2.transform.position) < candleFlame.litFromDistance * flame2.litFromDistance)
                {
                    candleFlame.lit = true;
                    flame2.lit = true;
                }
            }
        }
    }
}
