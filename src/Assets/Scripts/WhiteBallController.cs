/*
 * Drives one player's white ball on each physics step. It reads walk, aim and button input: from
 * the player's input for a local ball, or from the aim vector set through SetFinalAimDirection for
 * a non-local one. It moves and animates the ball-person, then runs an aiming mode that shows a
 * cue, power line and predicted rebound, and finally fires the ball by setting its velocity.
 * FixedUpdate calls UpdateAim, which starts and ends aiming and calls updateAimSytem to either
 * draw the prediction or call fireBall. Aim state, power and button-release latches live in fields
 * shared by these methods, and endAiming resets most of them. Start must run before FixedUpdate,
 * because it creates the line renderers, markers, AimDisplay and AimManagerBase those steps use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InControl;
using Rugs;

public class WhiteBallController : MonoBehaviour
{
    /// <summary>
    /// Created in Start around the face's sunglasses sprite. AddSunglasses forwards to it, and a
    /// real shot in fireBall ends it.
    /// </summary>
    internal WhiteBallSunglasses sunglasses;

    private Rigidbody rb;
    [HideInInspector]
    public float facingAngle = 0f;
    [HideInInspector]
    public float targetFacingAngle = 0f;
    [HideInInspector]
    public float aimAngle;
    [HideInInspector]
    public Vector3 aimDirection;
    /// <summary>
    /// Counts up by Time.deltaTime in each FixedUpdate while control is enabled. fireBall resets it
    /// to 0 only for shots above 0.1 speed.
    /// </summary>
    [HideInInspector]
    public float timeSinceFired = 0;
    /// <summary>
    /// Incremented by updateAimSytem on every fire and zeroed in Start.
    /// </summary>
    public int ShotsTaken = 0;
    /// <summary>
    /// Scales how far walkX turns the velocity while the ball is not standing. The rotation step in
    /// FixedUpdate is skipped while this is zero.
    /// </summary>
    private float rollSteerMultiply = 0;
    public Sprite glasses;

    [HideInInspector]
    public bool invertAiming;
    /// <summary>
    /// Records whether focused aim began while autoFocusAim was set. While true, UpdateAim keeps
    /// focus until aimTurnSeverity rises above focusAimBreakOutTurnSeverity.
    /// </summary>
    private bool focusAimStartedByAutoAim;
    /// <summary>
    /// Smoothed measure of how sharply the aim stick is turning, updated by a 10% lerp in each
    /// UpdateAim.
    /// </summary>
    private float aimTurnSeverity;
    /// <summary>
    /// endAiming restores this to countDownToAutoAimAssistDefault, and a target change sets it to
    /// 1. Its ratio to the default drives the colour, position and scale of the auto-aim trail
    /// sprite.
    /// </summary>
    private float countDownToAutoAimAssist;
    private float countDownToAutoAimAssistDefault = 1f;
    private float triggerFlickSpeed = 32f;

    /// <summary>
    /// Local copies of the last Vibrate call. The strengths are capped at 0.99, and Start zeroes
    /// both.
    /// </summary>
    private float vibrate1 = 0.2f;
    private float vibrate2 = 0.2f;
    private float vibrateHold = 0.2f;
    private float vibrateEase = 0.97f;

    /// <summary>
    /// Release latches. Once set, the matching button is ignored each step until a step sees it
    /// released, which then clears the latch. This stops a held trigger from firing again straight
    /// after a shot.
    /// </summary>
    private bool triggerNeedsReleasing = false;
    private bool triggerNeedsReleasingBreak = false;
    private bool triggerNeedsReleasingFire = false;
    private bool backSpinNeedsReleasing = false;

    /// <summary>
    /// Friction passed to GetEstimatedDistanceTravelled when predicting how far a shot will travel.
    /// </summary>
    private float aimFriction = 3.35f;
    public GameObject cueObj;
    private Animator cueAnimation;
    /// <summary>
    /// Seconds left before the cue mesh is hidden. It only counts down while not aiming or while
    /// cue visuals are disabled, and the cue animation speeds up as it does.
    /// </summary>
    private float hideCueTime = 0;

    [HideInInspector]
    public Vector3 lastControlVector;
    [HideInInspector]
    public Vector2 currentControlVector;
    private Vector3 lastPosition;
    private Vector2 travelDistance;
    /// <summary>
    /// Scratch vector reused for line texture scales, so no new Vector2 is made each step.
    /// </summary>
    private Vector2 tv2 = Vector2.zero;
    private Vector3 cueRotation = Vector3.zero;

    private Vector3 startBouncePosition = Vector3.zero;
    private Vector3 bounceDisplayPos = Vector3.zero;
    private Vector3 collisionToBall = Vector3.zero;
    private Vector3 collisionDisplayRot = Vector3.zero;
    private BallCollisionData bounceToPocketCollision;

    [HideInInspector]
    public GameObject aimingAtThisGameObject;
    [HideInInspector]
    public BallPerson aimingAtThisBallPerson;
    private GameObject reboundDisplay;
    private SpriteRenderer reboundDisplaySpriteRenderer;
    private Animator animator;

    [HideInInspector]
    public BallPerson ballPerson;
    private Vector3 clickPosition;
    /// <summary>
    /// Scratch vector reused for positions and rotations in updateAimSytem and FixedUpdate.
    /// </summary>
    private Vector3 VTemp = Vector3.zero;
    /// <summary>
    /// Raw aim stick this step. FixedUpdate sets it from input or from the remote vector, and
    /// controlAdjuster may rewrite it.
    /// </summary>
    internal Vector2 aimStickPosition;
    /// <summary>
    /// Smoothed aim stick used to derive aimAngle. When not in focused aim it follows the raw stick
    /// at 10 per second while stick length holds or grows, and at 5 per second while it shrinks.
    /// </summary>
    internal Vector2 aimStickPositionEased;
    /// <summary>
    /// Seeded from the raw stick when focused aim starts, and from the forced aim in
    /// StartLockOnForced. While focused, it is what a local ball publishes as its final aim.
    /// </summary>
    internal Vector2 aimStickPositionFocusEased;
    internal Vector2 aimStickPositionEasedPrev = Vector2.zero;
    internal Vector2 aimStickPositionPrev = Vector2.zero;
    /// <summary>
    /// Aim vector shared with remote copies. A local ball writes it in each UpdateAim, and a
    /// non-local ball reads it back as its stick input in FixedUpdate.
    /// </summary>
    private Vector2 aimStickPositionFinalRemote;
    private float aimStickLength = 0;

    /// <summary>
    /// Refreshed every FixedUpdate from player input for a local ball. For a non-local ball they
    /// are forced to false, so only local balls fire from these.
    /// </summary>
    public bool buttonFireDown = false;
    public bool buttonFireLowPowerDown = false;
    public bool buttonBreakDown = false;
    public bool buttonLockOn = false;

    /// <summary>
    /// Latch for the menu button. It goes false when a pause menu is requested and only re-arms
    /// once no overlay is active and both menu and cancel are released.
    /// </summary>
    private bool pauseReleased = true;


    /// <summary>
    /// Moves 5% of the way toward the raw stick length each step. It drives fire power, the cue
    /// animation frame and the decision to enter aiming.
    /// </summary>
    [HideInInspector]
    public float aimStickLengthEased = 0;
    private float aimStickLengthEasedPrev = 0;
    private float aimStickLengthPrev = 0;
    private float fireTime = 0;
    private float fireCurrentPower = 0;
    /// <summary>
    /// Set in fireBall to true when walk input is not held at the moment of a real shot.
    /// </summary>
    internal bool walkReleasedSinceFire = false;
    /// <summary>
    /// If left empty in the inspector, Start fills it with three default colours.
    /// </summary>
    public Color[] particleColours = new Color[0];

    /// <summary>
    /// Power from 0.2 to 1 that UpdateAim derives from aimStickLengthEased.
    /// </summary>
    public float FireCurrentPower { get { return fireCurrentPower; } set { fireCurrentPower = value; } }

    public Vector2 GetFinalAimDirection()
    {
        return aimStickPositionFinalRemote;
    }

    public void SetFinalAimDirection(Vector2 newDirectionData)
    {
        aimStickPositionFinalRemote = newDirectionData;
    }

    public bool disableAim;
    public bool disableFire;
    private bool _disableCueVisuals = false;
    /// <summary>
    /// No-op when the value is unchanged. Turning visuals off while aiming schedules the cue to
    /// hide in 2 seconds. Turning them back on while aiming regrows the cue from zero scale over 1
    /// second and freezes its animation on the last frame of currentCueAnim.
    /// </summary>
    public bool disableCueVisuals { get { return _disableCueVisuals; } set { if (_disableCueVisuals == value) { return; } else { _disableCueVisuals = value; } if (_disableCueVisuals) { if (aiming) { hideCueTime = 2f; } } else { if (aiming && cueObj != null){cueObj.transform.localScale = Vector3.zero; iTween.ScaleTo(cueObj, Vector3.one, 1f); if (cueAnimation != null) { cueAnimation.speed = 0f; cueAnimation.Play(currentCueAnim, 0, 1f);}}} } }
    /// <summary>
    /// Animator state name used for all cue poses. endFocusedAim sets it back to "cue".
    /// </summary>
    private string currentCueAnim = "cue";
    [HideInInspector]
    public List<PowerUpController.PowerUpTypes> powerUps = new List<PowerUpController.PowerUpTypes>();
    [HideInInspector]
    public bool aiming;
    private bool focusedAim = false;
    private bool autoFocusAim = false;
    /// <summary>
    /// Seconds of Boost left. FixedUpdate restores normal walk speed and music pitch when it runs
    /// out.
    /// </summary>
    private float boostTimer = 0;
    [HideInInspector]
    public InputDevice inputDevice;

    [SerializeField]
    public static WhiteBallController P1;
    [SerializeField]
    public static WhiteBallController P2;

    /// <summary>
    /// Set up from the aim display at each fireBall and fed ball collisions through
    /// NotifyBallsCollided.
    /// </summary>
    ShotReboundCorrection shotReboundCorrection;
    public AimDisplay AimDisplay { get { return aimDisplay; } }
    private TrailRenderer trail;
    /// <summary>
    /// The trail's time eases toward this at a rate of 5 per second at the end of FixedUpdate. It
    /// is 0 while aiming or standing.
    /// </summary>
    private float targetTrailTime;
    private AimDisplay aimDisplay;
    private GameObject autoAimTrailRiderSprite;
    private SpriteRenderer autoAimTrailRiderSpriteRenderer;
    [HideInInspector]
    public WhiteBallControlAdjuster controlAdjuster;

    private bool _disablePlayerControl = false;
    /// <summary>
    /// Turning control off ends aiming and zeroes the eased and previous stick. While it is on,
    /// FixedUpdate returns right after hat handling.
    /// </summary>
    public bool disablePlayerControl {
        get { return _disablePlayerControl; }
        set {
            if (value != _disablePlayerControl) {
                _disablePlayerControl = value;
                if (_disablePlayerControl) {
                    endAiming();
                    // Zeroing these means that when control returns, UpdateAim starts from a
                    // centred stick instead of stale values.
                    aimStickPositionEased.x = aimStickPositionEased.y = aimStickPositionPrev.x = aimStickPositionPrev.y = 0;
                }
            }
        }
    }

    public PoolPanicPlayer player;

    /// <summary>
    /// Overwritten in Start to 1000 times the ball diameter, and in every updateAimSytem call to
    /// 1200 times the diameter.
    /// </summary>
    public float fireForceMultiplier = 1000.0f;
    public float customFireForceMultiplier = 1f;
    /// <summary>
    /// Seconds since the last jump, starting at 1 so a jump is allowed at once. Jump needs at least
    /// 0.6, and FixedUpdate stops counting at 1.2.
    /// </summary>
    private float jumpTime = 1.0f;
    public float fogDistance = 50;
    public bool canJump = true;
    public bool canRun = true;

    /// <summary>
    /// Does nothing until Start has created the sunglasses helper.
    /// </summary>
    public void AddSunglasses(WhiteBallSunglasses.SunglassesType sunglassesType)
    {
        if (sunglasses != null)
        {
            sunglasses.AddSunglasses(sunglassesType);
        }
    }

    internal void AddLife()
    {
        LevelMode.instance.AddLife(this);
    }
    /// <summary>
    /// Zeroing the time makes the trail show no history. FixedUpdate then eases it back toward
    /// targetTrailTime.
    /// </summary>
    internal void ClearTrail()
    {
        trail.time = 0;
    }

    /// <summary>
    /// Waits one frame before clearing the trail's stored points.
    /// </summary>
    IEnumerator ClearTrailCoroutine()
    {
        yield return null;
        trail.Clear();
    }

    internal void LoseSock()
    {
        LevelMode.instance.TakeLife(this);
    }

    private float aimLength = 5.0f;
    private float aimSpeed = 2.0f;
    public int playerIndex = 1;
    /// <summary>
    /// Setting the index registers ballPerson in BallPerson.WhiteBalls at slot index minus 1 and
    /// clears any other of the first four slots that still hold it, so the ball sits in one slot
    /// only. For example, changing from 2 to 1 fills slot 0 and empties slot 1. Indices 1 and 2
    /// also set the static P1/P2 and WhiteBall1/WhiteBall2 references. The player input binding is
    /// then refreshed.
    /// </summary>
    public int PlayerIndex
    {
        get { return playerIndex; }
        set
        {
            playerIndex = value;
            BallPerson.WhiteBalls[playerIndex - 1] = ballPerson;
            for (int i = 0; i < 4; ++i)
            {
                if (i == playerIndex - 1) continue;
                if (BallPerson.WhiteBalls[i] == ballPerson)
                    BallPerson.WhiteBalls[i] = null;
            }
            if (playerIndex == 1)
            {
                P1 = this;
                BallPerson.WhiteBall1 = ballPerson;
            }
            else if (playerIndex == 2)
            {
                P2 = this;
                BallPerson.WhiteBall2 = ballPerson;
            }
            UpdatePlayerControllerFromPlayerIndex();
        }
    }


    

    /// <summary>
    /// Chooses the input source. In a level that has a mode, and with the lobby hosting or joined
    /// as client, it makes a new PoolPanicPlayer(-1). In every other case it takes the player
    /// manager's player at index minus 1.
    /// </summary>
    void UpdatePlayerControllerFromPlayerIndex()
    {
        if (LevelController.instance != null && LevelController.instance.Mode != null)
        {
            if (NetLobbyManager.GetInstance().IsHost() || NetLobbyManager.GetInstance().IsClient())
            {
                player = new PoolPanicPlayer(-1);
            }
            else
            {
                player = PoolPanicGame.Instance.playerManager.GetPlayer(playerIndex - 1);
            }
        }
        else
        {
            player = PoolPanicGame.Instance.playerManager.GetPlayer(playerIndex - 1);
        }
    }

    /// <summary>
    /// Ensures a cue object exists before Start, by instantiating the CueContainer prefab when none
    /// is assigned in the inspector.
    /// </summary>
    void Awake()
    {
        customFireForceMultiplier = 1;
        disableCueVisuals = false;
        shotReboundCorrection = new ShotReboundCorrection();

        if (cueObj == null)
        {
            GameObject prefab = Resources.Load<GameObject>("_Prefabs/CueContainer");
            cueObj = GameObject.Instantiate(prefab);
        }

        tv2 = currentControlVector = Vector2.zero;
        cueRotation = startBouncePosition = bounceDisplayPos = collisionToBall = collisionDisplayRot = Vector3.zero;
    }

    /// <summary>
    /// Order matters here. ballPerson must be fetched before PlayerIndex is re-assigned, because
    /// the setter stores it in the registry. rb must exist before the trail is read from its
    /// GameObject. ballPerson.ballRadius must be known before widths and forces are scaled.
    /// </summary>
    void Start()
    {
        ShotsTaken = 0;
        powerUps = new List<PowerUpController.PowerUpTypes>();

        vibrate1 = vibrate2 = 0;

        aiming = false;
        aimStickPosition = aimStickPositionEased = aimStickPositionPrev = aimStickPositionEasedPrev = Vector2.zero;
        aimStickLengthEasedPrev = aimStickLength = aimStickLengthEased = 0;
        facingDir = WhiteBallController.FacingDir.DOWN;
        rb = GetComponentInChildren<Rigidbody>();
        lastPosition = transform.position;
        animator = GetComponent<Animator>();
  
        ballPerson = GetComponent<BallPerson>();
        triggerNeedsReleasing = false;
        backSpinNeedsReleasing = triggerNeedsReleasingBreak = triggerNeedsReleasingFire = false;
        // Re-runs the PlayerIndex setter so the inspector value is registered and the player
        // binding is resolved.
        PlayerIndex = playerIndex;

        // Two camera focus points. FixedUpdate moves aimObject ahead of the ball or onto the aim
        // target, and keeps aimObject2 at the ball when walking.
        aimObject = new GameObject();
        aimObject2 = new GameObject();

        aimDisplay = new AimDisplay(ballPerson);
        whiteClear = new Color(1f, 1f, 1f, 0f);

        CameraManager.instance.AddFocusItem(aimObject, 2);
        CameraManager.instance.AddFocusItem(aimObject2, 2);


        powerGameObject = new GameObject();
        powerGameObject.name = "powerBar";
        bounceLineObject = new GameObject();
        bounceLineObject.name = "bounceLine";

        // Two-point lines whose texture scales updateAimSytem adjusts. fireBall and endAiming
        // disable them.
        powerLine = powerGameObject.AddComponent<LineRenderer>();
        powerLine.SetVertexCount(2);
        powerLine.enabled = false;
        powerLine.SetWidth(0.4f * ballPerson.ballRadius, 0.34f * ballPerson.ballRadius);
        powerLine.SetWidth(0.8f * ballPerson.ballRadius, 0.68F * ballPerson.ballRadius);
        powerLine.SetWidth(0.5f, 0.25f);
        bounceLine = bounceLineObject.AddComponent<LineRenderer>();
        bounceLine.SetVertexCount(2);
        bounceLine.enabled = false;
        bounceLine.SetWidth(0.4f * ballPerson.ballRadius, 0.34f * ballPerson.ballRadius);
        bounceLine.SetWidth(0.8f * ballPerson.ballRadius, 0.68F * ballPerson.ballRadius);
        bounceLine.SetWidth(0.5f, 0.25f);

        color = new Color(255f, 255f, 255f, 1f);
        color2 = new Color(255f, 255f, 255f, 0.1f);

        colorInvalid = new Color(255f, 0f, 0f, 0.6f);
        colorInvalid2 = new Color(255f, 0f, 0f, 0.4f);

        powerLine.SetColors(color, color2);
        // Fills three default colours only when the inspector array is empty.
        if (particleColours.Length == 0)
        {
            particleColours = new Color[3];
            particleColours[0] = new Color(1f, 0.8f, 0.2f, 1f);    // yellow
            particleColours[1] = new Color(0.9764706f, 0.7019608f, 0.7019608f, 1f); // pink
            particleColours[2] = new Color(0.25882354f, 0.87058824f, 0.42352942f, 1f);  // green
        }
        
        powerLine.material = Resources.Load("AimGoodMaterial", typeof(Material)) as Material;
        bounceLine.material = Resources.Load("AimGoodMaterial", typeof(Material)) as Material;

        reboundDisplay = GameObject.Instantiate(Resources.Load<GameObject>("_Prefabs/reboundDisplay"));
        reboundDisplaySpriteRenderer = reboundDisplay.GetComponent<SpriteRenderer>();

        lowPowerAimMarker = GameObject.Instantiate(Resources.Load<GameObject>("_Prefabs/LowPowerAimMarker"));
        lowPowerAimMarkerSpriteRenderer = lowPowerAimMarker.GetComponent<SpriteRenderer>();

        reboundDisplaySpriteRenderer.enabled = false;
        lowPowerAimMarkerSpriteRenderer.enabled = false;

        // Both values scale with ball diameter. With a radius of 0.5, the force multiplier is 1000
        // and the aim length is 5.
        fireForceMultiplier = 1000.0f * ballPerson.ballRadius * 2;
        aimLength = 5.0f * ballPerson.ballRadius * 2;

        smokeEmitter = GetComponentInChildren<ParticleSystem>();
        var em = smokeEmitter.emission;
        em.enabled = false;
        // Reparents the smoke emitter to the ball's parent while keeping its world position. It no
        // longer moves with this transform, so FixedUpdate places it under the ball each step.
        smokeEmitter.transform.SetParent(transform.parent, true);
        SetQueueVisible(false);
        if (cueObj != null)
        {
            // Speed 0 at normalised time 1 holds the cue on the final frame of its animation until
            // aiming poses it.
            cueAnimation = cueObj.GetComponentInChildren<Animator>();
            cueAnimation.speed = 0f;
            cueAnimation.Play(currentCueAnim, 0, 1f);
        }

        hideCueTime = 0;

        // The sunglasses sprite is the face's "whiteBall_sunglasses" child. An inspector sprite
        // replaces its image, and it starts hidden.
        SpriteRenderer glasses = ballPerson.faceManager.gameObject.transform.Find("whiteBall_sunglasses").GetComponent<SpriteRenderer>();
        if(this.glasses)
        {
            glasses.sprite = this.glasses;
        }
        glasses.enabled = false;
        sunglasses = new WhiteBallSunglasses(glasses, ref sunglassesResources);

        trail = rb.gameObject.GetComponent<TrailRenderer>();
        trail.time = 0f;
        trail.sortingOrder = -1;

        // Only index 1 reads the P1 invert setting; every other index uses the P2 setting.
        if (playerIndex == 1)
        {
            invertAiming = GlobalStuff.InvertAimingP1;
        }
        else
        {
            invertAiming = GlobalStuff.InvertAimingP2;
        }


        autoAimTrailRiderSprite = GameObject.Instantiate(Resources.Load<GameObject>("_Prefabs/sparkTraiLRider"));
        autoAimTrailRiderSpriteRenderer = autoAimTrailRiderSprite.GetComponent<SpriteRenderer>();
        autoAimTrailRiderSpriteRenderer.enabled = false;

        UpdatePlayerControllerFromPlayerIndex();
        stetupAudioListeners();

        aimManager = new AimManagerBase(this);
    }

    /// <summary>
    /// Enables the AudioListener on the first white ball in BallManager order and disables it on
    /// every later white ball. Because the counter rises for each white ball, even one without a
    /// listener, a first white ball lacking a listener leaves all of them off. Skipped entirely
    /// when disableAutoListeners is set.
    /// </summary>
    public void stetupAudioListeners()
    {
        if (disableAutoListeners)
        {
            return;
        }
        int totalHumen = 0;
        for (int b = 0; b < BallManager.GetBallCount(); b++)
        {
            BallPerson ball = BallManager.GetBall(b);
            if (ball != null && ball.ballPersonType == BallPerson.BallPersonType.White)
            {
                AudioListener a = ball.sphere.GetComponent<AudioListener>();
                if (a != null)
                {
                    a.enabled = totalHumen == 0;
                }
                totalHumen++;
            }
        }
    }

    /// <summary>
    /// Re-adds both aim focus points to the camera with weight 2, as Start and EnableThisBall do.
    /// </summary>
    public void SetupCamera()
    {
        CameraManager.instance.AddFocusItem(aimObject, 2);
        CameraManager.instance.AddFocusItem(aimObject2, 2);
    }

    public bool disableAutoListeners;
    /// <summary>
    /// Returns false outside a level or with nothing queued. Otherwise it removes the front
    /// power-up and returns true. JumpSmash switches the ball-person into StatePowerSlam, and any
    /// other queued type is removed with no effect. In FixedUpdate a true result takes the place of
    /// a normal jump.
    /// </summary>
    bool UsePowerUp()
    {
        if (LevelController.instance == null)
            return false;

        if (powerUps.Count > 0)
        {
            PowerUpController.PowerUpTypes type = powerUps[0];
            switch (type)
            {
                case PowerUpController.PowerUpTypes.JumpSmash:
                    ballPerson.ballPersonState = BallPerson.BallPersonState.StatePowerSlam;
                    break;
            }
            powerUps.RemoveAt(0);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows or hides the first MeshRenderer found under the cue object.
    /// </summary>
    private void SetQueueVisible(bool value)
    {
        if (cueObj != null)
        {
            cueObj.GetComponentInChildren<MeshRenderer>().enabled = value;
        }
    }


    bool _lockOn;
    /// <summary>
    /// Changes the camera FOV only on transitions: focus when lock-on starts and unfocus when it
    /// ends.
    /// </summary>
    internal bool lockOn { get { return _lockOn; } set { if (_lockOn != value) { _lockOn = value; if (_lockOn) { CameraManager.instance.FocusFOV(); } else { CameraManager.instance.UnFocusFOV(); } } } }
    Vector3 lastLockOnPosition;
    internal Transform lockOnObject;
    internal BallPerson lockOnBallPerson;
    /// <summary>
    /// XZ angle from the lock-on target to this ball, taken when lock-on starts.
    /// </summary>
    internal float lastLockOnAngle;

    public bool FirePressed { get { return firePressed; } }

    void Update()
    {

    }

    
    internal bool hatOn;
    internal bool scaleNetPlayerHat;

    /// <summary>
    /// Step order: sync the hat identifier; stop if control is disabled; read input; walk; aim;
    /// skid smoke and trail; jump; boost expiry; fog; pause menu. UpdateAim runs after walking so
    /// aiming sees this step's walk speed and state.
    /// </summary>
    void FixedUpdate()
    {
        // hatOn mirrors whether ballPerson.hat exists and flips only when that changes. When
        // scaleNetPlayerHat is set, the network identifier hat shrinks to zero as a hat appears
        // and grows back to half size as it goes.
        if (hatOn != (ballPerson.hat != null))
        {
            hatOn = !hatOn;
            if (hatOn)
            {
                if (scaleNetPlayerHat)
                    iTween.ScaleTo(ballPerson.netPlayerHatIdent.gameObject, Vector3.zero, 0.7f);
            } else if(scaleNetPlayerHat)
            {
                iTween.ScaleTo(ballPerson.netPlayerHatIdent.gameObject, Vector3.one * 0.5f, 0.7f);
            }
        }

        if (disablePlayerControl)
            return;

        timeSinceFired += Time.deltaTime;
        
        // Cleared every step. fireBall sets it true, so it reads true only until the next
        // FixedUpdate after a shot.
        ballPerson.justFired = false;

        float walkX;
        float walkY;
        if (ballPerson.IsLocal)
        {
            walkX = player.Input.GetWalkX();
            walkY = player.Input.GetWalkY();

            aimStickPosition = player.Input.GetAim();
            buttonFireDown = player.Input.GetFireHard();
            buttonFireLowPowerDown = player.Input.GetFireSoft();
            buttonBreakDown = player.Input.GetBreaking();
            buttonLockOn = false;
        }
        else
        {
            buttonFireDown = false;
            buttonFireLowPowerDown = false;
            buttonBreakDown = false;
            buttonLockOn = false;
            aimStickPosition = aimStickPositionFinalRemote;
            walkX = walkY = 0f;
        }
        bool A = false, B = false;
        // The adjuster may rewrite walk and aim values in place. Its A and B outputs are
        // discarded.
        if(controlAdjuster != null)
        {
            controlAdjuster.Update(ref walkX, ref walkY, ref aimStickPosition.x, ref aimStickPosition.y, ref A, ref B);
        }

        if (!canRun)
        {
            walkX = walkY = 0f;
        }

        // Off the table, walk input is ignored, though aim input still applies.
        if (ballPerson.isOnTable() == false)
        {
            currentControlVector.x = 0;
            currentControlVector.y = 0;
        }
        else
        {
            currentControlVector.x = walkX;
            currentControlVector.y = walkY;
        }

        // A slowing roll ends once spin is low, the roll is not held and more than 1 second has
        // passed in that state. The velocity direction is saved with z copied into y, so it
        // matches the walk-vector layout.
        if (ballPerson.ballPersonState == BallPerson.BallPersonState.StateRolling && ballPerson.speed < 40)
        {
            if (ballPerson.rb.angularVelocity.sqrMagnitude < 100f && ballPerson.HoldRoll == false && ballPerson.timeInBallPersonState > 1f) {
                animator.Play("RollEnd");

                lastControlVector = ballPerson.rb.velocity.normalized;
                lastControlVector.y = lastControlVector.z;
            }
        }
        if (ballPerson.ballPersonState == BallPerson.BallPersonState.StateIdle || ballPerson.ballPersonState == BallPerson.BallPersonState.StateWalking || ballPerson.ballPersonState == BallPerson.BallPersonState.StateCrouching)
        {   
            // control player movement
            if (currentControlVector.sqrMagnitude > GlobalStuff.ControllerDeadZoneInActive * GlobalStuff.ControllerDeadZoneInActive)
            {
                currentControlVector.Normalize();
                lastControlVector = currentControlVector;
                lastControlVector.z = lastControlVector.y;
            }
            else
            {
                currentControlVector.x = currentControlVector.y = 0f;
            }

            float t_WhiteSpeedMagnitude;
            // Target speed is 5 diameters times the boost or aim multiplier. With radius 0.5 and
            // multiplier 1 it is 5; while aiming (0.75) it is 3.75.
            t_WhiteSpeedMagnitude = ((currentControlVector.magnitude * 5f) * ballPerson.ballRadius * 2f);
            t_WhiteSpeedMagnitude *= walkSpeedMultiplier;
            float speedDiff = t_WhiteSpeedMagnitude - ballPerson.currentWalkSpeed;

            // Speeds up at rate 6, slows at rate 8 below speed 10 and at rate 4 above. For
            // example, from 8 toward 0 with dt 0.02 the change is -8 × 0.02 × 8 = -1.28.
            if (speedDiff > 0)
            {
                ballPerson.currentWalkSpeed += (speedDiff) * Time.deltaTime * 6f;
            }else if (ballPerson.currentWalkSpeed < 10)
            {
                ballPerson.currentWalkSpeed += (speedDiff) * Time.deltaTime * 8f;
            }
            else
            {
                ballPerson.currentWalkSpeed += (speedDiff) * Time.deltaTime * 4f;
            }

            

            aimObject.transform.position = rb.position;
            aimObject2.transform.position = rb.position;

            // Below 2.5 with no acceleration the speed snaps to 0 instead of creeping down.
            if (ballPerson.currentWalkSpeed < 2.5f && speedDiff <= 0)
            {
                ballPerson.currentWalkSpeed = 0;
                animator.speed = 1f;
            } else if(lastControlVector != Vector3.zero)
            {
                // Animation plays faster with speed: at speed 45 it runs at 0.75 + 0.5 = 1.25.
                animator.speed = 0.75f + ballPerson.currentWalkSpeed / 90f;
                // Walk angle is the control vector's angle minus 90 degrees, normalised by
                // fixAngle, converted to radians, plus the avoidance offset from BallPerson.
                float angleAdjust = (PridedexUtils.getAngle(lastControlVector) - 90f);
                angleAdjust = PridedexUtils.fixAngle(angleAdjust);
                angleAdjust *= 0.017453292f;
                float AngleAdjustmentForAvoidance = ballPerson.GetAngleAdjustmentForAvoidance(lastControlVector);
                ballPerson.targetWalkAngle = angleAdjust + AngleAdjustmentForAvoidance;
                // Below speed 5 the facing snaps straight to the target angle, so there is no turn
                // animation from a near stop.
                if (ballPerson.currentWalkSpeed < 5)
                {
                    ballPerson.currentWalkAngle = ballPerson.targetWalkAngle;
                }

                // The camera point sits 3 times the walk speed ahead along the walk angle, clamped
                // onto the table when a TableManager exists.
                clickPosition = rb.position;
                clickPosition.x += (Mathf.Cos(ballPerson.targetWalkAngle) * ballPerson.currentWalkSpeed) * 3f;
                clickPosition.z += (Mathf.Sin(ballPerson.targetWalkAngle) * ballPerson.currentWalkSpeed) * 3f;
                if (TableManager.instance != null)
                {
                    clickPosition = TableManager.instance.GetNearestPointOnTable(clickPosition);
                }
                aimObject.transform.position = clickPosition;
              
                if (ballPerson.ballPersonState == BallPerson.BallPersonState.StateStrongHold)
                {
                    ballPerson.ballPersonState = BallPerson.BallPersonState.StateWalking;
                }
            }            
        }

        // UpdateAim may start, update, fire or end aiming. It returns early only from its own
        // aiming branch, so the rest of FixedUpdate still runs.
        UpdateAim();

        aimManager.UpdateBreak();
        
        // The break button is ignored while its latch is set, and the latch clears on the first
        // step the button is released.
        bool breakPressed = buttonBreakDown; 
        if (breakPressed && triggerNeedsReleasingBreak)
        {
            breakPressed = false;
        }
        else if (triggerNeedsReleasingBreak)
        {
            triggerNeedsReleasingBreak = false;
        }
        
        var em = smokeEmitter.emission;
        smokeEmitter.transform.position = rb.transform.position + Vector3.down * ballPerson.ballRadius + Vector3.forward * 0.1f;
       
        if (em.enabled)
        {
            // Skid smoke stops when break is released, the ball stands, it leaves the table or its
            // speed falls below √20 (about 4.47).
            if (!breakPressed || ballPerson.isStanding() || !ballPerson.isOnTable() || ballPerson.rb.velocity.sqrMagnitude < 20f)
            {
                smokeEmitter.simulationSpace = ParticleSystemSimulationSpace.World;
                em.enabled = false;
                ballPerson.isBreaking = false;
                ballPerson.TriggerAudio(BallAudioManager.AudioEventType.EndSkid);
            }
        }

        targetTrailTime = 0;

        if (ballPerson.isStanding() == false)
        {
            // Above speed 50, speed minus 0.5 always exceeds 1, so the trail target becomes 1;
            // otherwise it stays 0.
            if (ballPerson.speed > 50)
            {
                targetTrailTime = Mathf.Min(1f, ballPerson.speed - .5f);       
            }

            if (breakPressed && !em.enabled && ballPerson.isOnTable())
            {
                // Skidding only starts after 0.25 seconds in the current state and above the same
                // √20 speed threshold.
                if (ballPerson.rb.velocity.sqrMagnitude > 20f && ballPerson.timeInBallPersonState > 0.25f)
                {
                    em.enabled = true;
                    smokeEmitter.Stop();
                    smokeEmitter.Play();
                    smokeEmitter.simulationSpace = ParticleSystemSimulationSpace.World;
                    ballPerson.isBreaking = true;
                    ballPerson.TriggerAudio(BallAudioManager.AudioEventType.StartSkid);
                }
            }

            if (em.enabled)
            {
                // Smoke emission rate tracks half the ball speed.
                em.rate = ballPerson.speed * 0.5f;
            }

            // While moving, the camera point leads the ball by half a second of its XZ velocity.
            clickPosition = rb.position;
            clickPosition.x += rb.velocity.x * 0.5f;
            clickPosition.z += rb.velocity.z * 0.5f;
            aimObject.transform.position = clickPosition;
            // Forward or back walk input changes mass while rolling: walkY 1 gives 1.5 and walkY
            // -1 gives 0.5.
            rb.mass = 1 + (walkY * 0.5f);
            float angleV = (Time.deltaTime * -walkX * rollSteerMultiply);
            if (angleV != 0 && rollSteerMultiply != 0)
            {
                // Rotates the XZ velocity by angleV radians with a 2D rotation, keeping y, so
                // steering changes direction but not horizontal speed.
                VTemp.x = rb.velocity.x * Mathf.Cos(angleV) - rb.velocity.z * Mathf.Sin(angleV);
                VTemp.z = rb.velocity.x * Mathf.Sin(angleV) + rb.velocity.z * Mathf.Cos(angleV);
                VTemp.y = rb.velocity.y;
                rb.velocity = VTemp;
            }
        } else
        {
            // A standing ball ends any skid first. Jump input is only checked on a step with no
            // skid to end.
            if(em.enabled)
            {
                em.enabled = false;
                ballPerson.isBreaking = false;
                ballPerson.TriggerAudio(BallAudioManager.AudioEventType.EndSkid);
            }
            else if (player.Input.GetJump())
            {
                if (ballPerson.ballPersonState == BallPerson.BallPersonState.StateIdle || ballPerson.ballPersonState == BallPerson.BallPersonState.StateWalking)
                {
                    // A queued power-up replaces the jump. A plain jump also needs the ball on the
                    // table.
                    if (UsePowerUp() == false && ballPerson.isOnTable())
                    {
                        Jump();
                    }                    
                }
            }
        }

        // For the first 0.5 seconds after a jump, walk speed gets +1.2 each step; the timer stops
        // counting at 1.2.
        if(jumpTime < 1.2f)
        {
            jumpTime += Time.deltaTime;
            if(jumpTime < 0.5f)
            {
                ballPerson.currentWalkSpeed += 1.2f;
            }
        }
        lastPosition.Set(rb.position.x, rb.position.y, rb.position.z);

        ballPerson.CameraFocusStart();

        // When boost runs out, walk speed and music pitch return to 1.
        if (boostTimer > 0)
        {
            boostTimer -= Time.deltaTime;
            if (boostTimer <= 0)
            {
                walkSpeedMultiplier = 1;
                MusicController.Instance.Source.pitch = 1;
            }
        }

        if (trail != null)
        {
            trail.time += (targetTrailTime - trail.time) * Time.deltaTime * 5;
        }

        // Fog starts at the camera's distance to the ball and ends fogDistance beyond it, so fog
        // starts about where the ball is. Skipped once the stored position y is -4 or lower.
        if (Camera.main != null && ballPerson.positionStore.y > -4)
        {
            RenderSettings.fogStartDistance = Vector3.Distance(Camera.main.transform.position, ballPerson.rb.transform.position);
            RenderSettings.fogEndDistance = RenderSettings.fogStartDistance + fogDistance;
        }

        #region check pause
        // The menu opens a pause overlay only after 1.2 seconds of level time, outside loading,
        // and with no overlay open. Online or multiplayer games pick host or client menus;
        // otherwise story and endless levels pick their own. The latch closes on any such press,
        // even when no overlay type matches.
        if (pauseReleased)
        {
            
            if (player.Input.GetMenu() && Time.timeSinceLevelLoad > 1.2f)
            {
              if (!GameController.LoadingActive)
                {
                    if (OverlayMenuBaseController.GetCurrentOpenOverlay() == null)
                    {
                        pauseReleased = false;
                        if (NetLobbyManager.GetInstance().IsOnline() || GameController.Instance.GameMode == GameController.GameModes.Multiplayer)
                        {
                            if (NetLobbyManager.GetInstance().IsHost())
                            {
                                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InNetGamePause, player, false);
                            }
                            else
                            {
                                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InNetGamePauseClient, player, false);
                            }
                        }
                        else
                        {

                            if (LevelController.instance != null)
                            {
                                if (LevelController.instance.Mode is StoryMode)
                                {
                                    OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InStoryLevelPause, player, false);
                                }
                                else if (LevelController.instance.Mode is EndlessMode.EndlessMode)
                                {
                                    OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InEndlessFromStoryPause, player, false);
                                }
                            }
                        }
                    }
                }
            }
        }
        else if(OverlayMenuBaseController.overlaysActive == false && player.Input.GetMenu() == false && player.Input.GetCancel() == false){
            pauseReleased = true;
        }
        #endregion

    }

    void UpdateVibration()
    {
    }


    float focusAimBreakOutDuringAimTurnSeverity = 2.5f;
    float focusAimBreakOutTurnSeverity = 1f;

    /// <summary>
    /// Updates the smoothed aim and power, resolves the button latches, then either runs the aiming
    /// branch (focus, animation, prediction, fire or exit) or checks whether to enter aiming. Last,
    /// it runs the cue-hide countdown and stores this step's stick values for the next step.
    /// </summary>
    void UpdateAim()
    {
        float dirX = aimStickPositionPrev.x - aimStickPosition.x;
        float dirY = aimStickPositionPrev.y - aimStickPosition.y;
        float travelAngle = 0f;
        float travelAngleOld = 0f;
        float aimTurnDifference = 0f;
        float joyStickEasedDiff = Vector2.Distance(aimStickPosition, aimStickPositionEased);
        aimStickLength = aimStickPosition.magnitude;

        // look for change in direction
        if (dirX != 0 || dirY != 0)
        {
            travelAngle = PridedexUtils.getAngle(aimStickPosition);
            travelAngleOld = PridedexUtils.getAngle(aimStickPositionPrev);
            aimTurnDifference = PridedexUtils.shortestDistanceBetweenAngles(travelAngle, travelAngleOld);
        }
        
        // Severity lerps 10% toward the turn divided by 0.785. A steady turn of 0.785 per step
        // approaches 1, the focus breakout threshold.
        aimTurnSeverity = Mathf.Lerp(aimTurnSeverity, Mathf.Abs(aimTurnDifference) / 0.785f, 0.1f);

        // In focused aim, AimManagerBase steers the focus-eased aim and a local ball publishes it.
        // Otherwise the raw stick is published and the eased stick follows it.
        if(focusedAim){
           
            aimManager.updateFocusedAim(travelAngle, travelAngleOld, aimTurnDifference);
            aimDisplay.SetReboundWarningLevel(aimManager.forceAgainstBuildUp);
            if (ballPerson.IsLocal)
            {
                aimStickPositionFinalRemote = aimStickPositionFocusEased;
            }
        } else {
            if (ballPerson.IsLocal)
            {
                aimStickPositionFinalRemote = aimStickPosition;
            }
            
            if (aimStickLength - aimStickLengthPrev >= 0)
            {
                aimStickPositionEased = Vector2.Lerp(aimStickPositionEased, aimStickPosition, Time.deltaTime * 10f);
            }
            else
            {
                aimStickPositionEased = Vector2.Lerp(aimStickPositionEased, aimStickPosition, Time.deltaTime * 5f);
            }
        }
  
        // Power follows the square of the eased length between 0.2 and 1. Eased length 0 gives
        // 0.2, 0.5 gives 0.2 + 0.8 × 0.25 = 0.4, and 1 or more gives 1.
        aimStickLengthEased += (aimStickLength - aimStickLengthEased) * 0.05f;
        fireCurrentPower = Mathf.Min(1f, aimStickLengthEased);
        fireCurrentPower = Mathf.Lerp(0.2f, 1f, fireCurrentPower * fireCurrentPower);

        firePressed = buttonFireDown;
        fireBackSpinPressed = buttonFireLowPowerDown;

        // Fire and backspin go through the same release latches as break: ignored while latched,
        // and the latch clears on the first released step.
        if (firePressed && triggerNeedsReleasingFire)
        {
            firePressed = false;
        }
        else if (triggerNeedsReleasingFire)
        {
            triggerNeedsReleasingFire = false;
        }

        if(fireBackSpinPressed && backSpinNeedsReleasing)
        {
            fireBackSpinPressed = false;
        } else if(backSpinNeedsReleasing){
            backSpinNeedsReleasing = false;
        }

        if (aiming)
        {
            // Rolling or airborne balls leave aiming unless canAimRolling is set.
            if (!ballPerson.isStanding() && !ballPerson.isSitting() && !canAimRolling)
            {
                endAiming();
                return;
            }
            
            targetTrailTime = 0f;

            // With forceFocusAim at its default of true, focus starts on any aiming step where
            // disableFocusedAiming is false and the input allows focus.
            if ((forceFocusAim || buttonFireLowPowerDown || buttonLockOn || autoFocusAim) && !disableFocusedAiming && player.Input.AllowFocus())
            {
                startFocusedAim();
            }
            else if (focusAimStartedByAutoAim == false || aimTurnSeverity > focusAimBreakOutTurnSeverity)
            {
                endFocusedAim();
            }

            // True when the raw stick length is more than 0.05 below the eased length, as when the
            // stick is let go quickly.
            bool fastDecReq = aimStickLength - aimStickLengthEased < -0.05f;

            bool triggerAction = (firePressed == true || fireBackSpinPressed == true) && !disableFire;
            
            if (joyStickEasedDiff != 0 && fastDecReq){ 
                joyStickEasedDiff = joyStickEasedDiff / Time.deltaTime;
            }

            // The angle is only recomputed on steps without a shot, so a shot uses the last angle
            // from before the trigger. Example: a stick angle of 0 gives fixAngle(90) × 0.01745,
            // about 1.571 radians.
            if (triggerAction == false)
            {
                
                if (invertAiming == false)
                    aimAngle = (PridedexUtils.fixAngle(PridedexUtils.getAngle(aimStickPositionEased) + 90) * 0.017453292f);
                else aimAngle = (PridedexUtils.fixAngle((PridedexUtils.getAngle(aimStickPositionEased) -90)) * 0.017453292f);
                
                if(ballPerson.HoldRoll == false || ballPerson.isStanding())
                {
                    // On a client, or with the feedback-loop debug option, non-local balls skip
                    // animation and state changes here.
                    bool skipAnimPlay = (NetLobbyManager.GetInstance().IsClient() || NetLobbyManager.GetInstance().debugOptions.feedbackLoop) && !ballPerson.IsLocal;
                    if (!skipAnimPlay)
                    {
                        // Walking while crouched returns to Run and walking state. A stationary
                        // ball crouches unless it is rolling, already crouched or playing the Hide
                        // clip.
                        if(ballPerson.currentWalkSpeed >= 0.1f && ballPerson.ballPersonState == BallPerson.BallPersonState.StateCrouching)
                        {
                            animator.Play("Run");
                            ballPerson.ballPersonState = BallPerson.BallPersonState.StateWalking;
                        } else if(ballPerson.currentWalkSpeed == 0 && ballPerson.ballPersonState != BallPerson.BallPersonState.StateCrouching && ballPerson.ballPersonState != BallPerson.BallPersonState.StateRolling && ballPerson.currentAnimatorClipHashName != KEY.Hide)
                        {
                            animator.Play("Squat");
                            ballPerson.ballPersonState = BallPerson.BallPersonState.StateCrouching;
                        }

                        if (ballPerson.ballPersonState == BallPerson.BallPersonState.StateCrouching)
                        {
                            // A crouching ball turns to face the aim.
                            ballPerson.currentWalkAngle = this.aimAngle;
                        }
                    }
                }
            }

            updateAimSytem(triggerAction, fireBackSpinPressed);

            // Dropping the stick inside the active dead zone, or no longer standing without
            // canAimRolling, ends aiming unless a shot fires this step. The cue animation then
            // speeds up and the cue hides after 1 second.
            if (aimStickLength < GlobalStuff.ControllerDeadZoneActive || (!ballPerson.isStanding() && !canAimRolling))
            {
                if (!triggerAction)
                {
                    endAiming();
                    if (cueAnimation != null)
                    {
                        cueAnimation.speed = 1.5f;
                    }
                    hideCueTime = 1f;
                    return;
                }
            }

            // to fire aim
            if (triggerAction == true)
            {
                if (cueAnimation != null)
                {
                    cueAnimation.speed = 0.25f;
                }
                ResetTriggerStatesAfterShot();
                endAiming();

            }
        }
        else
        {
            // Entry uses the eased length, which under full tilt reaches 1 - 0.95^n after n steps,
            // for example about 0.14 after 3 steps and 0.23 after 5. A quick flick may therefore
            // never start aiming.
            if (aimStickLengthEased > GlobalStuff.ControllerDeadZoneInActive)
            {
                if (ballPerson.isStanding() || ballPerson.isSitting() || canAimRolling)
                {
                    if(ballPerson.isOnTable() == true && disableAim == false)
                    {
                        aiming = true;
                        // Latches any fire button already held as aiming starts, so a held trigger
                        // cannot fire on the first aiming step.
                        ResetTriggerStatesAfterShot();
                        startAim();
                    }
                }
            }
        }
        
        aimDisplay.UpdateNoAim();

        // Counts down the cue hide only while not aiming or with cue visuals disabled, speeding
        // the cue animation by 2 per second until the mesh is hidden at zero.
        if (!aiming || disableCueVisuals==true)
        {
            if (hideCueTime > 0)
            {
                hideCueTime -= Time.deltaTime;
                if (cueAnimation != null)
                {
                    cueAnimation.speed += Time.deltaTime*2f;
                }
                if (hideCueTime <= 0)
                {
                    SetQueueVisible(false);
                }
            }
        }

        // aimStickPositionPrev still holds last step's stick here, so the stored length is the
        // previous step's, not this step's.
        aimStickLengthPrev = aimStickPositionPrev.magnitude;
        aimStickLengthEasedPrev = aimStickLengthEased;
        aimStickPositionPrev = aimStickPosition;
        aimStickPositionEasedPrev = aimStickPositionEased;
        
    }

    /// <summary>
    /// Sets a latch for each button held now and never clears one here; UpdateAim clears them on
    /// release.
    /// </summary>
    void ResetTriggerStatesAfterShot()
    {
        triggerNeedsReleasingFire = triggerNeedsReleasingFire || firePressed;
        backSpinNeedsReleasing = backSpinNeedsReleasing || fireBackSpinPressed;
    }

    /// <summary>
    /// Locks onto a plain transform and records the XZ angle from it to this ball.
    /// </summary>
    internal void StartLockOn(Transform lockOnTransform)
    {
        lockOn = true;
        lockOnObject = lockOnTransform;
        lastLockOnAngle = PridedexUtils.getAngleXZ(ballPerson.rb.transform.position - lockOnObject.position);
    }

    /// <summary>
    /// Targets flagged ignoreWhenAiming are skipped. The lock-on sound plays only when lock-on was
    /// off. The target is made scared, and the aim display plays its lock-on flare.
    /// </summary>
    internal void StartLockOn(BallPerson _lockOnBallPerson)
    {
        if (_lockOnBallPerson != null && _lockOnBallPerson.ignoreWhenAiming)
        {
            return;
        }
        if (lockOn == false)
        {
            _lockOnBallPerson.PlaySound("BALL_LOCK_ON");
        }
        lockOn = true;
        lockOnBallPerson = _lockOnBallPerson;
        lockOnObject = _lockOnBallPerson.rb.transform;
        lastLockOnAngle = PridedexUtils.getAngleXZ(ballPerson.rb.transform.position - lockOnObject.position);

        RugsUtilities.AnimatorSetParamIfExist(_lockOnBallPerson.animator, KEY.Scared, true);

        aimDisplay.PlayLockOnFlare();
    }

    /// <summary>
    /// Requires a non-null target that is not ignored. All three aim vectors are set to the given
    /// aim, so there is no easing lag. The target is stored as aimingAtThisBallPerson, so endAiming
    /// or a target change can clear its scared flag and circle.
    /// </summary>
    internal void StartLockOnForced(BallPerson _lockOnBallPerson, Vector2 aimValue)
    {
        if(_lockOnBallPerson == null ||(_lockOnBallPerson != null && _lockOnBallPerson.ignoreWhenAiming))
        {
            return;
        }

        aimStickPosition = aimValue;
        aimStickPositionEased = aimValue;
        aimStickPositionFocusEased = aimValue;

        aimingAtThisBallPerson = _lockOnBallPerson;

        StartLockOn(_lockOnBallPerson);
        aimManager.ForceLockOn(_lockOnBallPerson);
    }

    /// <summary>
    /// Passes the life count to the animator's SockCount, and optionally vibrates.
    /// </summary>
    internal void NotifyLifeChange(int lives, bool playFlare = false)
    {
        animator.SetFloat("SockCount", lives);
        if (playFlare)
        {
            Vibrate(0.2f, 1f, 0f, 0.95f);
        }
    }

    /// <summary>
    /// Needs both jumping and running allowed, and at least 0.6 seconds since the last jump. The
    /// jump animation starts at normalised time 0.18.
    /// </summary>
    public void Jump()
    {
        if (canJump == false || canRun == false)
            return;

        if (jumpTime >= 0.6)
        {
            SFXController.Play("BALL_JUMP", ballPerson.audioSource, -1f,-1f, false);
            jumpTime = 0;
            animator.Play("WhiteJump", 0, 0.18f);
        }
    }

    /// <summary>
    /// Sends the full vibration to the player input and keeps capped local copies.
    /// </summary>
    public void Vibrate(float v1, float v2, float hold = 0.1f, float ease = 0.98f)
    {
        player.Input.Vibrate(v1, v2, hold, ease);
      
        vibrate1 = Mathf.Min(v1, 0.99f);
        vibrate2 = Mathf.Min(v2, 0.99f);
        vibrateHold = hold;
        vibrateEase = ease;
    }

    /// <summary>
    /// Acts only on the transition into focus. The focus-eased aim is seeded from the raw stick,
    /// and unless forceFocusAim is set the aim circle turns gold.
    /// </summary>
    private void startFocusedAim()
    {
        if (focusedAim == false)
        {
            focusAimStartedByAutoAim = autoFocusAim;
            aimStickPositionFocusEased = aimStickPosition;
            focusedAim = true;
          
            focusedAimMultiplier = 1f;

            if (!forceFocusAim)
            {
                color.r = 1f;
                color.g = 0.84705883f; // gold
                color.b = 0f;
                color.a = 0.6f;
                ballPerson.aimCircle.GetComponent<SpriteRenderer>().material.color = color;
            }
        }
    }

    /// <summary>
    /// Runs on every call, not only on transitions: it restores the ball's own colour at 0.6 alpha
    /// on the aim circle.
    /// </summary>
    private void endFocusedAim()
    {
        color = ballPerson.GetBallColour();
        color.a = 0.6f;
        ballPerson.aimCircle.GetComponent<SpriteRenderer>().material.color = color;

        focusedAim = false;
        currentCueAnim = "cue";
    }

    /// <summary>
    /// Does nothing unless aiming, so repeat calls are harmless. It resets walk speed, lock-on,
    /// focus, eased stick and power state, hides the aim visuals, releases the aimed-at target and
    /// schedules the cue to hide after 1 second.
    /// </summary>
    public void endAiming()
    {
        if (aiming == true)
        {
            walkSpeedMultiplier = 1;
            ballPerson.travelDirection = 0; //  Reset so turn overlay doesn't pop up 
            autoAimTrailRiderSpriteRenderer.enabled = false;
            ballPerson.aimCircleScaleTarget = 0f;

            lockOn = false;
            lockOnObject = null;
            lockOnBallPerson = null;

            endFocusedAim();
            aiming = false;
            autoFocusAim = false;

            // Restarting the countdown makes the auto-aim trail sprite begin again from its start
            // on the next aim.
            countDownToAutoAimAssist = countDownToAutoAimAssistDefault;
            aimStickLengthEased = 0f;
            aimStickPositionEased = Vector3.zero;
            aimStickPositionEasedPrev = Vector3.zero;

            if (ballPerson.ballPersonState == BallPerson.BallPersonState.StateCrouching)
            {
                // A crouched ball stands back up to idle when aiming ends.
                animator.Play("SquatExit");
                ballPerson.ballPersonState = BallPerson.BallPersonState.StateIdle;
            }

            ballPerson.lookInTravelDirection = true;

            powerLine.enabled = false;
            bounceLine.enabled = false;
            reboundDisplaySpriteRenderer.enabled = false;
            lowPowerAimMarkerSpriteRenderer.enabled = false;
            hideCueTime = 1f;
   

            // The previous target stops looking scared and its aim circle shrinks.
            if (aimingAtThisBallPerson != null)
            {
                RugsUtilities.AnimatorSetParamIfExist(aimingAtThisBallPerson.animator, KEY.Scared, false);
                aimingAtThisBallPerson.aimCircleScaleTarget = 0f;
                aimingAtThisBallPerson = null;
            }
            aimDisplay.EndAim();
            player.Input.ResetAim();

        }
    }

    /// <summary>
    /// Removes every subscriber from the three delegates, one invocation at a time.
    /// </summary>
    void onDestroy()
    {
        if (OnDelegateFire != null)
        {
            foreach (FireBallDelegate func in OnDelegateFire.GetInvocationList())
            {
                OnDelegateFire -= func;
            }
        }
        if (OnNetDelegateFire != null)
        {
            foreach (FireBallDelegate func in OnNetDelegateFire.GetInvocationList())
            {
                OnNetDelegateFire -= func;
            }
        }

        if (OnDelegateWhiteBallCueued != null)
        {
            foreach (BallCueuedDelegate func in OnDelegateWhiteBallCueued.GetInvocationList())
            {
                OnDelegateWhiteBallCueued -= func;
            }
        }
    }

    /// <summary>
    /// Raised by fireBall with a null target and the final fire vector.
    /// </summary>
    public delegate void BallCueuedDelegate(BallPerson whiteBall, BallPerson target, Vector3 firePower);
    /// <summary>
    /// Raised by fireBall for local balls before any physics is applied, with the aim angle in
    /// radians and the 0 to 1 power.
    /// </summary>
    public delegate void FireBallDelegate(BallPerson bp, float angle, float speed, bool backSpin = false);

    public BallCueuedDelegate OnDelegateWhiteBallCueued;
    public FireBallDelegate OnDelegateFire;
    public FireBallDelegate OnNetDelegateFire;


    /// <summary>
    /// Control is disabled first so aiming ends, then camera focus is removed and the GameObject
    /// deactivated.
    /// </summary>
    public void DisableThisBall()
    {
        disablePlayerControl = true;
        CameraManager.instance.RemoveFocusItem(aimObject, true);
        CameraManager.instance.RemoveFocusItem(aimObject2, true);
        ballPerson.CameraFocusEnd(true);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Reverses DisableThisBall. The object is activated before the camera focus is restored.
    /// </summary>
    public void EnableThisBall()
    {
        disablePlayerControl = false;
        gameObject.SetActive(true);
        ballPerson.CameraFocusStart(true);
        CameraManager.instance.AddFocusItem(aimObject, 2);
        CameraManager.instance.AddFocusItem(aimObject2, 2);
    }


    /// <summary>
    /// Either fires the shot or, on non-firing steps, predicts the shot and draws it. The
    /// prediction finds the first collision within the estimated travel distance, places the aim
    /// and low-power markers, and works out the target's bounce and pocket. It then updates the
    /// aimed-at target and poses the cue.
    /// </summary>
    void updateAimSytem(bool fire = false, bool backSpin = false)
    {
        SetQueueVisible(true);

        // With radius 0.5 the multiplier is 1200.
        fireForceMultiplier = 1200f * ballPerson.ballRadius * 2f;

        // Estimated travel for one step's impulse at the current power and aimFriction; it bounds
        // which collisions count as hits.
        float travelDistance = PridedexUtils.GetEstimatedDistanceTravelled(fireCurrentPower * (fireForceMultiplier * Time.deltaTime), aimFriction);
        ballPerson.facingAngle = PridedexUtils.fixAngle((aimAngle * 57.29578f) + 90);

        
       
        Vector3 src, org;
        Vector3 degSetPosition = Vector3.zero;
        bool lowPowerDeg = false;
        if (fire == true)
        {
            fireBall(aimAngle, fireCurrentPower, backSpin);
            ShotsTaken++;
        }
        else
        {
            aimLength = 5.0f;
            aimLength *= ballPerson.ballRadius * 2f;
            
            fireTime += Time.deltaTime * aimSpeed;


            // Unit aim direction in the XZ plane.
            clickPosition = Vector3.zero;
            clickPosition.x += Mathf.Cos(aimAngle);
            clickPosition.z += Mathf.Sin(aimAngle);

            aimDisplay.UpdateAim(aimAngle, aimLength);

            // work out where circle will be
            org = rb.position;
            // floorY is the floor distance plus 0.1, and the start point is pushed to the edge of
            // the aim circle.
            float floorY = 0f;
            if (TableManager.instance != null)
            {
                floorY = TableManager.instance.GetDistanceToFloor(org, ballPerson.ballRadius) + 0.1f;
                org.y = TableManager.instance.GetTableYAtXZ(org.x, org.z, org.y) + 0.2f;
            }
           
            org.y = floorY;
            org.x += (clickPosition.x * ballPerson.aimCircleRadius) * ballPerson.aimCircleScale;
            org.z += (clickPosition.z * ballPerson.aimCircleRadius) * ballPerson.aimCircleScale;
            // Scaling the unit direction by travel distance gives the predicted end offset from
            // the ball.
            clickPosition.x *= travelDistance;
            clickPosition.z *= travelDistance;

            // The low-power marker sits 37% of the way along the predicted path unless a hit moves
            // it onto the bounce.
            degSetPosition = Vector3.Lerp(org, org + clickPosition, lowPowerMarkerPercent);

            BallCollisionData data = ballPerson.NotifyDirectionChange(clickPosition);
            GameObject newColliderObjectClose = data.otherObject;

            // Hits farther than the shot can reach are dropped, so only reachable targets are
            // shown.
            if (data.collided && data.distanceFromOrigin > travelDistance)
            {
                data._otherBall = null;
                data.otherObject = null;
                data.otherAimObject = null;
                newColliderObjectClose = null;
            }

            if (data._otherBall != null && data.distanceFromOrigin <= travelDistance)
            {
                color3 = data._otherBall.GetBallColour();
                color4 = color3;
                color3.a = 0.6f; 
                color4.a = 0.1f;
                
                // Example: travel 20 with a hit at 5 gives bounceLeft 15 and distancePercent 0.25.
                // That is within 0.37, so the marker moves onto the bounce at (0.37 - 0.25) / 0.75
                // = 0.16, doubled to 0.32 for a target mass of 1.
                float bounceLeft = travelDistance - data.distanceFromOrigin;
                float distancePercent = data.distanceFromOrigin / travelDistance;
                
                float percentBounceForDeg = 1f;
                
                if (distancePercent <= lowPowerMarkerPercent && distancePercent < 1)
                {
                    lowPowerDeg = true;
                    percentBounceForDeg = (lowPowerMarkerPercent - distancePercent) / (1f - distancePercent);
                    percentBounceForDeg *= (2f / (data.otherRb.mass * data.otherRb.mass));
                    VTemp = lowPowerAimMarker.transform.rotation.eulerAngles;
                    VTemp.y = 90 - ((data.bounceAngle + aimAngle) * 57.29578f);
                }

                // The remaining bounce shrinks as collisionStraightPercent grows. At 0 it keeps
                // all 15; at 1 only 3% remains (0.45).
                bounceLeft = bounceLeft * (1 - Mathf.Abs(data.collisionStraightPercent * 0.97f));



                data._otherBall.aimCircle.GetComponent<SpriteRenderer>().material.color = color3;
                VTemp = data._otherBall.rb.transform.position;
                VTemp.y = TableManager.InstanceGetTableYAtXZ(VTemp.x, VTemp.z, VTemp.y) + 0.1f;
                
                // The bounce line starts at the edge of the target's aim circle, at floor height.
                VTemp += (data.bounceDirection * data._otherBall.aimCircleRadius * data._otherBall.aimCircleScale);
                
                startBouncePosition = VTemp;
                startBouncePosition.y = floorY;
                VTemp = data._otherBall.rb.transform.position + (data.bounceDirection * (bounceLeft));
                VTemp.y = TableManager.InstanceGetTableYAtXZ(VTemp.x, VTemp.z, VTemp.y) + 0.1f;
                // Bounce end points off the table are pulled back along the ray toward the target.
                if (TableManager.instance != null && TableManager.instance.IsOverTablePoly(VTemp) == false)
                {
                    VTemp = TableManager.instance.GetNearestPointOnTableToRay(VTemp, data._otherBall.rb.transform.position);
                }

                if (lowPowerDeg)
                {
                    degSetPosition = Vector3.Lerp(startBouncePosition, VTemp, percentBounceForDeg);
                }
                VTemp.y = floorY;
                // The texture repeats 6 times per 40 units of line; a bounce of 20 gives a scale
                // of 3.
                tv2.x = (bounceLeft / 40) * 6;
                tv2.y = 1;

                bounceLine.material.mainTextureScale = tv2;


                tv2.x = (bounceLeft / 40) * 6;
                tv2.y = 1;

                bounceLine.material.mainTextureScale = tv2;


                // The collision point's z is raised by 1 before it becomes the aim end point.
                data.collisionPoint.z ++;
                clickPosition = data.collisionPoint;
                
                bounceDisplayPos = (data.collisionPoint + ballPerson.rb.transform.position);
                bounceDisplayPos.y = TableManager.InstanceGetTableYAtXZ(bounceDisplayPos.x, bounceDisplayPos.z, ballPerson.GetY()) + 0.1f;
                collisionToBall = bounceDisplayPos - data._otherBall.rb.transform.position;
                collisionDisplayRot = reboundDisplay.transform.localEulerAngles;
                // The rebound display's yaw faces from the target toward the hit point.
                collisionDisplayRot.y = -PridedexUtils.getAngle(collisionToBall.x, collisionToBall.z);
                // Looks for a pocket along the bounce direction up to 200 units and stores it as
                // the target's bounce target, or null.
                bounceToPocketCollision = data._otherBall.GetClosestPocketCollision(data.bounceDirection, 0f, 200f);

                if (bounceToPocketCollision.collided && bounceToPocketCollision.otherObject != null)
                {
                    data._otherBall.bounceTarget = bounceToPocketCollision.otherObject;
                }
                else
                {
                    data._otherBall.bounceTarget = null;
                }
                if (autoFocusAim == false)
                {
                    // p runs from 1 toward 0 as the countdown falls. The trail sprite goes from
                    // clear and small at the aim circle edge to yellow and five times larger at
                    // the rebound display. Below p 0.5 it vibrates with strength p × 2.
                    float p = (countDownToAutoAimAssist/countDownToAutoAimAssistDefault);
                    autoAimTrailRiderSpriteRenderer.color = Color.Lerp(Color.yellow, whiteClear, p);
                    autoAimTrailRiderSprite.transform.position = Vector3.Lerp(org, reboundDisplay.transform.position, p);
                    autoAimTrailRiderSprite.transform.localScale = Vector3.Lerp(Vector3.one * 5, Vector3.zero, p);
                    autoAimTrailRiderSpriteRenderer.enabled = true;

                    if (p<0.5f)
                    {
                        Vibrate(0, p*2f, 0.1f, 0.8f);
                    }
                }
            } else if (data.otherAimObject != null)
            {
                color3 = Color.white;
                color4 = color3;
                color3.a = 0.6f;
                color4.a = 0.1f;
            
                VTemp = data.otherRb.transform.position;
                VTemp.y = TableManager.InstanceGetTableYAtXZ(VTemp.x, VTemp.z, VTemp.y) + 0.1f;
                VTemp += (data.bounceDirection * data.otherAimObject.aimCircleRadius * data.otherAimObject.aimCircleScale);
                VTemp.y = floorY;


                VTemp = data.otherRb.transform.position + (data.bounceDirection * (fireCurrentPower * aimLength));
                VTemp.y = TableManager.InstanceGetTableYAtXZ(VTemp.x, VTemp.z, VTemp.y) + 0.1f;

                VTemp.y = floorY;
                tv2.x = ((fireCurrentPower * aimLength) / 40) * 6;
                tv2.y = 1;

                bounceLine.material.mainTextureScale = tv2;


                tv2.x = ((fireCurrentPower * aimLength) / 40) * 6;
                tv2.y = 1;

                bounceLine.material.mainTextureScale = tv2;


                data.collisionPoint.z ++;
                clickPosition = data.collisionPoint;
            
                bounceDisplayPos = data.collisionPoint + ballPerson.rb.transform.position;
                bounceDisplayPos.y = TableManager.InstanceGetTableYAtXZ(bounceDisplayPos.x, bounceDisplayPos.z, bounceDisplayPos.y) + 0.1f;
                collisionToBall = bounceDisplayPos - data.otherRb.transform.position;
                collisionDisplayRot = reboundDisplay.transform.localEulerAngles;
                collisionDisplayRot.y = -PridedexUtils.getAngle(collisionToBall.x, collisionToBall.z);
            
            } else if (autoFocusAim == true)
            {
                autoFocusAim = false;
            }

            // On a target change the old target's scared flag and circle are cleared, the trail
            // countdown restarts at 1 and all white-ball listeners are told the new target.
            // Targets that are neither a ball nor an aim object are reported as null.
            if (newColliderObjectClose != aimingAtThisGameObject)
            {
                autoAimTrailRiderSpriteRenderer.enabled = false;
                countDownToAutoAimAssist = 1;

                if (aimingAtThisBallPerson != null)
                {
                    RugsUtilities.AnimatorSetParamIfExist(aimingAtThisBallPerson.animator, KEY.Scared, false);
                    aimingAtThisBallPerson.aimCircleScaleTarget = 0f;
                    aimingAtThisBallPerson = null;
                }

                aimingAtThisGameObject = newColliderObjectClose;
                if (aimingAtThisGameObject != null)
                {
                    if (data._otherBall != null)
                    {
                        ballPerson.notifyAllWhiteBallAimingAtBall(ballPerson, data._otherBall, clickPosition);
                        data._otherBall.aimCircleScaleTarget = 1f;
                        aimingAtThisBallPerson = data._otherBall;
                    }
                    else if (data.otherAimObject == null)
                    {
                        ballPerson.notifyAllWhiteBallAimingAtBall(ballPerson, null, Vector3.zero);
                    }
                }
                else
                {
                    ballPerson.notifyAllWhiteBallAimingAtBall(ballPerson, null, Vector3.zero);
                }

                // True only on the step where the aimed-at object changed.
                changedAimTargetLastUpdate = true;
            }else {
                changedAimTargetLastUpdate = false;
            }
            
            // The power line's texture repeats by length, at the same 6 per 40 units.
            float v = clickPosition.magnitude;
            tv2.x = (v / 40) * 6;
            tv2.y = 1;

            powerLine.material.mainTextureScale = tv2;

            // The end point moves into world space; the table height is sampled from a start
            // height of 1000.
            clickPosition += rb.position;
            clickPosition.y = TableManager.InstanceGetTableYAtXZ(clickPosition.x, clickPosition.z, 1000f) + 0.1f;

            // Without a low-power bounce the marker stays on the aim path and turns to match the
            // aim yaw.
            if (lowPowerDeg == false)
            {
                degSetPosition.y = TableManager.InstanceGetTableYAtXZ(degSetPosition.x, degSetPosition.z, 1000f) + 0.1f;
                VTemp = lowPowerAimMarker.transform.eulerAngles;
                VTemp.y = 90 - (aimAngle * 57.29578f);
                lowPowerAimMarker.transform.eulerAngles = VTemp;
            }
            // Aim end points off the table are pulled back along the ray toward the ball before
            // the camera point is placed there.
            if (TableManager.instance != null && TableManager.instance.IsOverTablePoly(clickPosition) == false)
            {
                clickPosition = TableManager.instance.GetNearestPointOnTableToRay(clickPosition, rb.transform.position);
            }
            clickPosition.y = floorY;
            aimObject.transform.position = clickPosition;
            degSetPosition.y = floorY;
            lowPowerAimMarker.transform.position = degSetPosition;
            clickPosition.y = floorY;

            if (cueAnimation != null && disableCueVisuals==false)
            {
                // The cue animation frame follows the eased stick length times 0.8, so full tilt
                // poses it at 80%.
                cueAnimation.Play(currentCueAnim, -1, (aimStickLengthEased*0.8f));
            }
        }

        // The cue follows the ball with yaw 180 minus the aim in degrees.
        if(cueObj != null)
        {
            cueObj.transform.position = rb.position;
            cueRotation.x = cueRotation.z = 0;
            cueRotation.y = 180 -  (aimAngle * 57.29578f);
            cueObj.transform.eulerAngles = cueRotation;
        }

    }

    void startTacticalMode()
    {

    }

    /// <summary>
    /// Starts aiming unless aim is disabled. Walk speed drops to 75%, the target is cleared, the
    /// aim circle is tinted gold or the ball's colour, the cue is scaled up from zero and rotated
    /// to the current aim, and listeners, haptics and audio are notified.
    /// </summary>
    void startAim()
    {
        if (disableAim == false)
        {
            player.Input.StartAim();
            walkSpeedMultiplier = 0.75f;
            aimingAtThisGameObject = null;

            if (focusedAim)
            {
                color.r = 1f;
                color.g = 0.84705883f; // gold
                color.b = 0f;
            }
            else
            {
                color = ballPerson.GetBallColour();
            }
                // The cue always starts at zero scale and only grows when cue visuals are enabled.
                if (cueObj != null)
            {
                cueObj.transform.localScale = Vector3.zero;
                if(disableCueVisuals==false){
                    iTween.ScaleTo(cueObj, Vector3.one, 1f);

                    if(cueAnimation != null)
                    {
                        cueAnimation.speed = 0;
                    }
                }
            }
                
            

            color.a = 0.6f;
            ballPerson.aimCircle.GetComponent<SpriteRenderer>().material.color = color;
            ballPerson.aimCircleScaleTarget = 1f;

            fireTime = 0;
            // Power starts at 1 but the next UpdateAim recalculates it from the stick.
            fireCurrentPower = 1f;

            ballPerson.notifyAllWhiteBallAiming(ballPerson);
            ballPerson.lookInTravelDirection = false;

            cueRotation.x = cueRotation.z = 0;
            cueRotation.y = 180 - (aimAngle * 57.29578f);
            if (cueObj != null)
            {
                cueObj.transform.position = rb.position;
                cueObj.transform.eulerAngles = cueRotation;
            }

            player.Input.VibrateSpecial(PPVibrateHD.OPEN_CUE);
            ballPerson.TriggerAudio(BallAudioManager.AudioEventType.CueOpen);
        }
    }

    /// <summary>
    /// Fires at the current aim angle and power without backspin.
    /// </summary>
    public void fireBall()
    {
        fireBall(this.aimAngle, this.fireCurrentPower);
    }

    public void fireBall(float angle, float speed, bool backSpin = false)
    {
        // Rebound correction is captured from the aim display before any state changes. Only local
        // balls raise OnDelegateFire.
        shotReboundCorrection.SetupFromAimDisplay(aimDisplay, ballPerson);
        if (ballPerson.IsLocal && OnDelegateFire != null)
        {
            OnDelegateFire(ballPerson, angle, speed, backSpin);
        }
        
        ballPerson.ballPersonState = BallPerson.BallPersonState.StateIdle;

        powerLine.enabled = false;
        lowPowerAimMarkerSpriteRenderer.enabled = false;
        bounceLine.enabled = false;

        ballPerson.notifyAllWhiteBallAimingEnd(ballPerson);

        // A speed of 0.1 or less plays SquatExit instead of moving the ball.
        if (speed > 0.1f)
        {
            walkReleasedSinceFire = !player.Input.IsWalking();
            // Speed is boosted by 1.2, and backspin then scales it by 0.63. With radius 0.5, a
            // full-power shot is 1200 × 1.2 × fixedDeltaTime; at a step of 0.02 that is a speed of
            // 28.8.
            speed *= 1.2f;

            Vector3 firePower = new Vector3(0f, 0f, 0f);
            firePower.x += Mathf.Cos(angle);
            firePower.z += Mathf.Sin(angle);
            if (backSpin == true)
            {
                speed *= lowPowerPercent;
                player.Input.VibrateSpecial(PPVibrateHD.HIT_CUE_SLOW);
            }
            else
            { 
                player.Input.VibrateSpecial(PPVibrateHD.HIT_CUE_FAST);
            }

            firePower = firePower * fireForceMultiplier * speed * customFireForceMultiplier;
            rb.velocity = firePower * Time.fixedDeltaTime;

            if (applyFireToLastVelocity)
            {
                ballPerson.velocityLastUpdate = rb.velocity;
            }

            // Spin is cleared so the shot starts as a clean slide.
            rb.angularVelocity = Vector3.zero;
            
            ballPerson.attemptKnockOver(speed, true);
            // Marks this player as the cause of the ball's motion, with a fresh hit counter and
            // affected-player counter.
            ballPerson.affectedByPlayerIndex = playerIndex;
            ballPerson.affectedByPlayerHitCounter = 0;
            ballPerson.affectedByPlayerCounter = ballPerson.GetNextAffectedPlayerCounter();
            ballPerson.affectedByPlayerObject = ballPerson;


            // Rumble strength scales with shot speed.
            Vibrate(0.2f * speed, 0.96f * speed, 0.2f, 0.6f);

            // Finds what the shot will hit and tells all listeners the white ball was cued, with
            // the target ball if one was found.
            BallCollisionData data = ballPerson.NotifyDirectionChange(firePower);
            aimingAtThisGameObject = data.otherObject;
            if (aimingAtThisGameObject != null)
            {
                if (data._otherBall)
                {
                    this.ballPerson.notifyAllWhiteBallCueue(ballPerson, data._otherBall, firePower);
                }
                else
                {
                    this.ballPerson.notifyAllWhiteBallCueue(ballPerson, null, firePower);
                }  
            }
            else
            {
                this.ballPerson.notifyAllWhiteBallCueue(ballPerson, null, firePower);
            }


            if (OnDelegateWhiteBallCueued != null)
            {
                OnDelegateWhiteBallCueued(this.ballPerson, null, firePower);
            }


            timeSinceFired = 0;
            
            ballPerson.TriggerAudio(BallAudioManager.AudioEventType.CueHit);
            animator.Play("RollStart");
            if (sunglasses != null)
                sunglasses.End();
        }
        else
        {
            animator.Play("SquatExit");
        }

        // Above half power the smoke emitter puffs round(3 × power) particles: 0.8 gives 2 and 1
        // gives 3.
        if(fireCurrentPower>0.5f)
            smokeEmitter.Emit((int)Mathf.Round(3f*fireCurrentPower));

        // The cue animation resets to its first frame for the strike.
        if (cueAnimation != null)
        {
            cueAnimation.Play(currentCueAnim, 0, 0f);
        }

        ballPerson.justFired = true;
    }

    public float walkSpeedMultiplier = 1f;
    private float BoostTimeDefault = 10f;
    private float BoostMultiplyDefault = 1.5f;


    /// <summary>
    /// Clears queued power-ups. An active boost is cut to 0.1 seconds, so FixedUpdate's normal
    /// expiry still resets walk speed and music pitch.
    /// </summary>
    public void KillPowerUps()
    {
        powerUps.Clear();
        if(boostTimer > 0)
        {
            boostTimer = 0.1f;
        }
    }

    /// <summary>
    /// JumpSmash is queued only while fewer than two are stored. Boost restarts the 10 second timer
    /// and multiplies walk speed by 1.5 up to 2.5: 1, then 1.5, then 2.25, then 2.5. startAim and
    /// endAiming overwrite walkSpeedMultiplier.
    /// </summary>
    public void ApplyPowerUp(PowerUpController.PowerUpTypes type)
    {
        if (powerUps.Count < 2)
        {
            switch (type)
            {
                case PowerUpController.PowerUpTypes.JumpSmash:
                    powerUps.Add(type);
                    break;
            }
        }

        switch (type)
        {
            case PowerUpController.PowerUpTypes.Boost:
                boostTimer = BoostTimeDefault;
                walkSpeedMultiplier = Mathf.Min(2.5f, walkSpeedMultiplier * BoostMultiplyDefault);
                break;
        }
    }

    /// <summary>
    /// Passes ball collisions to the rebound correction that the last shot set up.
    /// </summary>
    public void NotifyBallsCollided(BallPerson bp1, BallPerson bp2)
    {
        shotReboundCorrection.CheckCollision(bp1, bp2);
    }





    FacingDir facingDir;





    /// <summary>
    /// Maps facingAngle to a direction and plays the matching run clip only when it changes.
    /// Exactly 45 and exactly 140 both fall to RIGHT, as does everything from 220 to 315.
    /// </summary>
    private void updateFacingDir()
    {

        FacingDir newDir;
        if (facingAngle < 45 || facingAngle > 315)
        {
            newDir = FacingDir.DOWN;
        }
        else if (facingAngle > 140 && facingAngle < 220)
        {
            newDir = FacingDir.UP;
        }
        else
        {
            newDir = FacingDir.RIGHT;
        }

        if (newDir != this.facingDir)
        {
            this.facingDir = newDir;
            switch (this.facingDir)
            {
                case FacingDir.UP: animator.Play("run_back"); break;
                case FacingDir.DOWN: animator.Play("run"); break;
                case FacingDir.RIGHT: animator.Play("run_right"); break;
            }
        }
    }

    private enum FacingDir
    {
        UP, RIGHT, DOWN,
    }

    ParticleSystem smokeEmitter;

    GameObject powerGameObject;
    GameObject bounceLineObject;
    GameObject lowPowerAimMarker;
    SpriteRenderer lowPowerAimMarkerSpriteRenderer;
    [HideInInspector]
    public GameObject aimObject;
    GameObject aimObject2;

    LineRenderer powerLine;
    LineRenderer bounceLine;
    Color color;
    Color color2;
    Color color3;
    Color color4;

    Color colorInvalid;
    Color colorInvalid2;

    Color whiteClear;

    public bool canAimRolling = false;
    internal bool changedAimTargetLastUpdate;
    bool firePressed;
    bool fireBackSpinPressed;

    /// <summary>
    /// On by default, which makes focused aim start whenever focusing is allowed and keeps the aim
    /// circle from turning gold.
    /// </summary>
    public bool forceFocusAim = true;
    [HideInInspector]
    public bool disableFocusedAiming;
    private float countDownToFocusedAim;
    private float focusedAimTargetMultiplier = 0.05125f;
    [HideInInspector]
    public float focusedAimMultiplier = 1f;
    /// <summary>
    /// Backspin shots are scaled to 63% of speed. The low-power marker sits at 37% of the predicted
    /// path, or moves onto the bounce when a hit comes before that point.
    /// </summary>
    private float lowPowerPercent = 0.63f;
    private float lowPowerMarkerPercent = 0.37f;

    /// <summary>
    /// When set, fireBall copies the new velocity into the ball-person's last-update velocity.
    /// </summary>
    public bool applyFireToLastVelocity = false;

    internal AimManagerBase aimManager;

    /// <summary>
    /// Prefabs indexed by SunglassesType; End spawns the one matching the last type shown.
    /// </summary>
    public GameObject[] sunglassesResources; 
    /// <summary>
    /// Shows the face sunglasses sprite and, when it is hidden, spawns the prefab for the type last
    /// shown, if there is one.
    /// </summary>
    public class WhiteBallSunglasses
    {
        public enum SunglassesType
        {
            Canon,
            Canon3,
            DoubledIn
        }
        public GameObject[] sunglassesResources;


        /// <summary>
        /// Level time when sunglasses were last shown. It starts at -1, which places it more than 2
        /// seconds before level start.
        /// </summary>
        private float timeLastSunglasses = -1;
        private SunglassesType lastType;
        private SpriteRenderer sr;

        public WhiteBallSunglasses(SpriteRenderer _sr, ref GameObject[] _sunglassesResources)
        {
            sunglassesResources = _sunglassesResources;
            sr = _sr;
           
        }

        /// <summary>
        /// Within 2 seconds of the last sunglasses, a type equal to or above the shown one is
        /// ignored, while a lower type replaces it. For example, Canon three-quarters of a second
        /// after DoubledIn ends DoubledIn and shows Canon. After 2 seconds any type replaces the
        /// current one.
        /// </summary>
        public void AddSunglasses(SunglassesType sunglassesType)
        {
            if (sr.enabled)
            {
                if(Time.timeSinceLevelLoad - timeLastSunglasses < 2f && lastType <= sunglassesType)
                {
                    return;
                } else
                {
                    End();
                }

            }
            timeLastSunglasses = Time.timeSinceLevelLoad;
            lastType = sunglassesType;
            sr.enabled = true;
        }

        /// <summary>
        /// Does nothing if already hidden. Otherwise it hides the sprite and spawns the last type's
        /// prefab at the sprite's position, when the array has that index.
        /// </summary>
        public void End()
        {
            if (!sr.enabled)
                return;

            sr.enabled = false;
            if (sunglassesResources != null && sunglassesResources.Length > (int)lastType)
            {
                GameObject.Instantiate(sunglassesResources[(int)lastType], sr.transform.position, Quaternion.identity);
            }
        }
    }
}
