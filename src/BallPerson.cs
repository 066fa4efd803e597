/*
 * Runs one ball character on a pool table. Each ball owns a Rigidbody, an Animator, a shadow, an
 * aim circle and a list of BallBehaviour plug-ins, and drives them from Awake, Start, FixedUpdate
 * and LateUpdate. The core is the ballPersonState machine: FixedUpdate walks, rolls, slows, pulls
 * into pockets and respawns the body, then hands the step to the behaviours from last added to
 * first until one returns true. Collisions and triggers feed pocket tracking, knock-overs and the
 * affectedByPlayer blame chain, and the notifyAll methods broadcast each event over BallManager's
 * shared list so every ball's behaviours can react. NetBuildPkts sends state, aim, spawn, kill,
 * pot and zombie messages, NetHandleMsg applies the incoming ones, and static helpers search the
 * shared list and the table pockets by squared distance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rugs.XNet.Utility;
using Rugs.XNet.Unity;
using Rugs;

[SelectionBase]
public partial class BallPerson : MonoBehaviour, INetMessageHandler
{
	/// <summary>
	/// Looked up once in Awake. GetUniqueBallObjIndex falls back to NET_ID_NULL when this component
	/// is missing.
	/// </summary>
	private NetworkObjID networkObjID;
	/// <summary>
	/// Shared by every instance. GetClosestBallCollision tests these targets after the ball list,
	/// so aim prediction can also stop on non-ball objects.
	/// </summary>
	public static List<AimableItemController> OtherAimItems = new List<AimableItemController>();

	/// <summary>
	/// Set by SetupBallType for a Black ball. A later Black ball overwrites it, and OnDestroy
	/// clears it only while it still points at the dying instance.
	/// </summary>
	public static BallPerson BlackBall = null;
	/// <summary>
	/// SetupBallType puts the first White ball with PlayerIndex 1 here. Any other White ball,
	/// including a second one with index 1, is written to WhiteBall2 instead.
	/// </summary>
	public static BallPerson WhiteBall1 = null;
	public static BallPerson WhiteBall2 = null;

	/// <summary>
	/// Created on first use with four slots indexed by PlayerIndex - 1, so PlayerIndex is expected
	/// to be 1 to 4. A slot keeps its first owner, and OnDestroy clears it only for that owner.
	/// </summary>
	public static BallPerson[] WhiteBalls = null;

    public static float  floorPosY = -5.78f;
    /// <summary>
    /// Used as a height offset in LateUpdate's shadow scale formula. At this height the shadow is
    /// drawn at full shadowScale.
    /// </summary>
    public static float  sphereFloorPos = -3.268921f;

	/// <summary>
	/// The pocket is null when the ball fell below the table with no pocket recorded.
	/// </summary>
	public delegate void NotifyPottedHandler(BallPerson ballPerson, TablePoly.TableHole pocket = null);
    public delegate void Notifier(string message);
	public delegate void AnimationEventDelegate(BallPerson ballPerson, int index);
	public delegate void TriggerDelegate(Collider other);
    public delegate void CollisionDelegate(Collision collision);
	public delegate void DoubleBallPersonDelegate(BallPerson ballPerson, BallPerson ballPerson2);
    public delegate void BallPersonDelegate(BallPerson ballPerson);
	public delegate void PolyDelegate(BallPerson ball, RugsPoly poly);

	/// <summary>
	/// Chosen in OnCollisionEnter. A collider that belongs to a BallPerson gives Ball, or
	/// BallPlayer when that ball is player-controlled. Cushion and HoleBack come from tags, and
	/// anything else is Other, which reports an impact of zero to walk targets.
	/// </summary>
	public enum BallCollisionType { Ball, BallPlayer, Cushion, HoleBack, Other }

    /// <summary>
    /// Animator layer used by playFaceAnimation. BaseLayerHasFaceAnimations and
    /// BaseLayerHasNoFaceAnimations set the weight of layer 1 by number, which is this same layer.
    /// </summary>
    public const int FACE_LAYER = 1;

    /// <summary>
    /// The state setter writes the numeric value of each new state to the Animator's BallState
    /// integer, so reordering these members changes the numbers the Animator receives.
    /// </summary>
    public enum BallPersonState { StateIdle, StateWalking,StateRolling, StateCrouching, StateFallingDownHole, StateStrongHold, StatePowerSlam, StateJump, StateSitting }

    public enum FacingDirs {DOWN,LEFT,UP,RIGHT}

	/// <summary>
	/// The numeric value indexes BallPersonTypeNames and BallPersonTypeColours and is sent to the
	/// Animator's BallType float, so inserting a member shifts all three. Count sizes both lookup
	/// arrays and is also the "no filter" value for ignoreType and onlyType in the search helpers.
	/// </summary>
	public enum BallPersonType { White, Red, Yellow, Muscle, Pink, Roller, Goalie, Scream, Ghost, Black, Ballet, Bear, Fish, Critter, Skeleton, Grizzley, Survivor, Stone, Wrestler, Jawa, Spider, Horse, Unused1, Chicken, Prisoner, Lava, Mushroom, Electro, Knight, Rat, Thief, Pea, BandVolvo, Bonus, New14, New15, New16, New17, New18, New19, Count};

    /// <summary>
    /// Written by OnTableCheck: true when the surface found under the ball carries the Sphere tag,
    /// false when nothing is hit.
    /// </summary>
    private bool _isOnBall = false;
    public bool IsOnBall
    {
        get
        {
            return _isOnBall;
        }
    }

    /// <summary>
    /// The cast turns a miss into null. A subclass of T does not match, because the lookup compares
    /// exact runtime types.
    /// </summary>
    internal T GetBehaviourByType<T>() where T : BallBehaviour
    {
        return (T)GetBehaviourByType(typeof(T));
    }

    /// <summary>
    /// Linear search for the first behaviour whose runtime type equals the argument. Returns null
    /// when there is none; derived types are not matched.
    /// </summary>
    internal BallBehaviour GetBehaviourByType(System.Type ballBehaviourType)
    {
        for (int i = 0; i < ballBehaviours.Count; i++)
        {
            if (ballBehaviours[i].GetType() == ballBehaviourType)
            {
                return ballBehaviours[i];
            }
        }
        return null;
    }

    public bool disableShadow = false;
    /// <summary>
    /// When true, FixedUpdate skips UpdateBehaviours and the frozen path skips its behaviour loop.
    /// Event notifications such as notifyBehavioursBallHit still reach the behaviours.
    /// </summary>
    public bool disableBehaviours = false;
    /// <summary>
    /// Makes isOverHole report false even inside a hole trigger. That turns off the pocket pull,
    /// the falling-down-hole state and the hole-floor bounce for this ball.
    /// </summary>
    public bool ignorePockets = false;

    /// <summary>
    /// Consumed on the next NetBuildPkts. It is cleared on every peer, but only the host sends the
    /// spawn message.
    /// </summary>
    [HideInInspector]
    public bool generateSpawnMessage;
    /// <summary>
    /// BallPottedStart sets this on the online host. NetBuildPkts then sends a kill message, marks
    /// the ball killed and destroys it.
    /// </summary>
    [HideInInspector]
    public bool generateDestroyedMessage;

    /// <summary>
    /// Stored only while online. While it is set, the host sends its CutOffValue on every packet
    /// build, and incoming ZombieBallStateMessages write into it.
    /// </summary>
    private ZombieConversionObject_Net zombieConversionObject = null;
    private bool isaNetZombie = false;

    /// <summary>
    /// Removes player control at once. The conversion object is kept only online, where
    /// NetBuildPkts and NetHandleMsg keep its cut-off value in step.
    /// </summary>
    internal void NotifyBecomingZombie(ZombieConversionObject_Net zco)
    {
        if (NetLobbyManager.GetInstance().IsOnline())
        {
            zombieConversionObject = zco;
        }

        if (whiteBallController != null)
        {
            whiteBallController.disablePlayerControl = true;
        }
    }

    /// <summary>
    /// Acts only after NotifyBecomingZombie has stored an object. It sets isaNetZombie, which stops
    /// a client from sending state for this ball, and drops the BallBehaviourWhite entry. Index 0
    /// always holds the base BallBehaviour added first by SetupBallType, so a found
    /// BallBehaviourWhite sits above zero.
    /// </summary>
    internal void NotifySwapToZombieBall()
    {
        if (zombieConversionObject != null)
        {
            zombieConversionObject = null;
            isaNetZombie = true;

            if (whiteBallController != null)
            {
                int cueStickIndex = ballBehaviours.FindIndex(x => x.GetType() == typeof(BallBehaviourWhite));
                if (cueStickIndex > 0)
                {
                    ballBehaviours.RemoveAt(cueStickIndex);
                }
            }
            
            // Retypes the ball as Red without re-running SetupBallType, so every behaviour already
            // added stays in place.
            ballPersonType = BallPersonType.Red;
        }
    }

    /// <summary>
    /// Compares the unit vector toward the position with the unit velocity; a minDot of 0.7 accepts
    /// headings within about 45 degrees. A zero velocity normalises to zero and gives a dot of 0,
    /// so a still ball passes only when minDot is negative.
    /// </summary>
    internal bool IsTravelingTowards(Vector3 position, float minDot)
    {
        tv = position - GetPosition();
        return Vector3.Dot(tv.normalized, rb.velocity.normalized) > minDot;
    }

    internal bool isBlackOrWhite()
    {
        return ballPersonType == BallPersonType.White || ballPersonType == BallPersonType.Black;
    }

    /// <summary>
    /// Read by NetBuildPkts, which sends a potted or respawn message on the next build and clears
    /// the flag.
    /// </summary>
    private bool generateBallPotted = false;
    private bool generateBallRespawn = false;
    private float generateBallRespawnForceMultiplier = 0;

    /// <summary>
    /// Mirrors whether the roll animation is running, as reported by notifyStateEnter.
    /// HandleBallPersonStateMsg uses it to end a remote roll once the reported speed drops below
    /// 31.
    /// </summary>
    private bool netIsRolling = false;
    /// <summary>
    /// Set first thing in OnDestroy, so FixedUpdate and GetNetPredictVelocity stop touching the
    /// Rigidbody afterwards.
    /// </summary>
    internal bool isDestroyed = false;

    /// <summary>
    /// Awake sets this true only when offline; nothing in this class sets it true while online.
    /// IsRemoteWhiteBall, the breaking damping and client-side state sending all read it.
    /// </summary>
    public bool IsLocal;

    /// <summary>
    /// Result of the downward raycast in OnTableCheck. The first unfrozen step forces it true
    /// before any raycast has run.
    /// </summary>
    private bool _isOnTable = false;
    [HideInInspector]
    public bool playerControlled = false;
    /// <summary>
    /// Incremented by each Floor collision entry and reset to 0 by any Floor exit, so it is not an
    /// exact count of current contacts.
    /// </summary>
    int _touchesOnSurface = 0;
    /// <summary>
    /// The affectedByPlayer fields carry blame along a chain of hits. notifyAllBallHit copies them
    /// from the ball with the newer counter to the other ball, and entering StateIdle clears the
    /// index, hit count, cushion count and owner.
    /// </summary>
    [HideInInspector]
    public int affectedByPlayerIndex = 0;
    /// <summary>
    /// notifyAllBallHit compares these to decide whose blame is newer. New values come from the
    /// shared static counter, so a larger number always means a later hit.
    /// </summary>
    [HideInInspector]
    public int affectedByPlayerCounter = 0;
    /// <summary>
    /// Grows by one at each hand-off. BallPottedStart rewards a potted ball's blamed player when
    /// this is above 1, and more so above 2.
    /// </summary>
    [HideInInspector]
    public int affectedByPlayerHitCounter = 0;
    internal int affectedByPlayerCushionCount = 0;
    [HideInInspector]
    public BallPerson affectedByPlayerObject;
    public bool useCustomHighlightColor = false;
    public Color customHighlightColor;
    [HideInInspector]
    public BallHat hat = null;
    /// <summary>
    /// DoRespawn resets this to 0 when the ball stood up since its last respawn and increments it
    /// otherwise. At 1 or more DoRespawn looks up the closest pocket if none is recorded, and at 2
    /// or more it uses a more restrictive layer for the throw-in.
    /// </summary>
    internal int failedRespawnCount = 0;

    public bool doNotTrackWithCamera = false;
    /// <summary>
    /// While true, FixedUpdate turns gravity off, zeroes both velocities every step, follows any
    /// pin target and skips the whole movement state machine.
    /// </summary>
    public bool freeze = false;
    /// <summary>
    /// With respawn off, BallPottedStart freezes the ball and sets frozenFromPot instead of
    /// destroying it.
    /// </summary>
    public bool dontDestroyJustFreeze = false;
    internal bool frozenFromPot = false;

    /// <summary>
    /// Set on entering the falling-down-hole state and cleared on leaving it. While it is true, a
    /// moving ball removes itself from camera focus each step instead of adding itself.
    /// </summary>
    public bool ignoreFocus = false;

    public bool focusOnStart = false;

    /// <summary>
    /// Set by the SetBallMagic overloads. RemoveMagic clears it only when the flare controller's
    /// RemoveColor returns true.
    /// </summary>
    [HideInInspector]
    public bool isMagic = false;

    /// <summary>
    /// Found by name in Awake. UpdateSprites rewrites its position from positionStore plus the
    /// offsets in LateUpdate and in the frozen step, so it is placed each frame rather than carried
    /// by the Rigidbody.
    /// </summary>
    public GameObject spriteContainer;

    /// <summary>
    /// When set and the ball is idle or sitting, LookTowardsLookTargetOrClosestWhiteBall faces this
    /// instead of the nearest white ball, with a wider clamp of plus or minus 160 degrees.
    /// </summary>
    [HideInInspector]
    public Transform lookAtThis;

    public AnimationEventDelegate OnDelegateAnimationEvent;
    public TriggerDelegate OnDelegateTriggerEnter;
    public TriggerDelegate OnDelegateTriggerExit;

    public CollisionDelegate OnDelegateCollisionEnter;

    public CollisionDelegate OnDelegateCollisionStay;

    /// <summary>
    /// Invoked at the end of notifyAllBallHit with both balls, after every ball's behaviours have
    /// been told.
    /// </summary>
    public DoubleBallPersonDelegate OnDelegateHitOtherBall;

    /// <summary>
    /// Scratch vector shared by many methods. Its value is only meaningful within the call that
    /// just wrote it.
    /// </summary>
    private Vector3 tv;

    public CollisionDelegate OnDelegateCollisionExit;

    /// <summary>
    /// Invoked in OnDestroy, just before ClearDelegates removes every subscriber.
    /// </summary>
    public BallPersonDelegate OnDestroyDelegate;

    public BallPersonDelegate OnStartDelegate;

	/// <summary>
	/// Invoked by FollowPolyFinished after the body has been made non-kinematic and any launch
	/// velocity applied.
	/// </summary>
	public PolyDelegate OnPolyFollowEnd;

    /// <summary>
    /// Called through NotifyPotted. The fall check calls it once per fall because
    /// playedPottingSound gates it, and BallPottedStart calls it only if that has not already
    /// happened.
    /// </summary>
    public NotifyPottedHandler notifyPottedHandler;

    /// <summary>
    /// Tracks !isOnTable() and is written to the Animator's IsInAir bool only when it changes.
    /// </summary>
    private bool inAir = false;

    /// <summary>
    /// 0.65 for Black, 0.35 for White and 0 otherwise. OnCollisionEnter adds the other ball's
    /// value, and its blamed player's value, into pocketAimCorrectionBuildUp, capped at 1.
    /// </summary>
    [HideInInspector]
    public float pocketAimCorrection = 0;
    /// <summary>
    /// Reset to 0 when a roll starts or ends in notifyStateEnter, so only hits within one roll
    /// accumulate.
    /// </summary>
    [HideInInspector]
    public float pocketAimCorrectionBuildUp = 0;
    /// <summary>
    /// When true, a ball that falls through a pocket creates a callout at that pocket in its
    /// highlight colour. Start sets it true.
    /// </summary>
    [HideInInspector]
    public bool allowPocketCallout = false;

    [HideInInspector]
    public WhiteBallController whiteBallController;

    /// <summary>
    /// Cleared at each unfrozen physics step. The ball that plays a collision sound sets its own
    /// flag; the other ball of the pair checks that flag on its partner and stays silent, so one
    /// hit plays one sound.
    /// </summary>
    [HideInInspector]
    public bool otherBallAlreadyTriggeredSound;

    [HideInInspector]
    public AudioSource audioSource;

    /// <summary>
    /// Created in Awake and updated at the end of every unfrozen physics step. OnDestroy ends its
    /// looping sounds and nulls it, which is why TriggerAudio checks for null.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    internal BallAudioManager audioManager;

    private Vector3 offset;

    internal SpriteRenderer spotLightSpriteRenderer;

    [HideInInspector]
    public SpriteRenderer Legs;

    /// <summary>
    /// Newest packet sequence accepted for state messages. HandleBallPersonStateMsg drops older
    /// packets with a wrap-around comparison.
    /// </summary>
    private ushort latestSequence;

    /// <summary>
    /// Set before destruction in BallPottedStart, NetBuildPkts and on a received kill message, so
    /// the ball is never destroyed or reported twice by these paths.
    /// </summary>
    internal bool hasBeenKilled;

    /// <summary>
    /// Optional spawn point set by SetNewSpawnPoint. DoRespawn asks it first, forgets it if
    /// clearAfterUse is set, and stops if it returns false.
    /// </summary>
    private BallRespawnPoint respawner;

    [HideInInspector]
    public FaceManager faceManager;

    [HideInInspector]
    public Renderer faceRenderer;

    /// <summary>
    /// When set, Awake collects every renderer under the face renderer's parent so that
    /// SetStencilValues writes the stencil value to all of them.
    /// </summary>
    public bool setStencilOnFaceSiblings;

    internal Renderer[] faceRendererSiblings;

    /// <summary>
    /// The Animator's state-machine behaviour that reports state entries. It is fetched again on
    /// enable and on controller change, so that notifyStateEnter keeps receiving them.
    /// </summary>
    private BallPersonAnimationManager animationManager;

    [HideInInspector]
    public GameObject ballBody;

    internal Renderer ballBodyRenderer;

    [HideInInspector]
    public GameObject bounceTarget;

    [HideInInspector]
    public GameObject shadow;

    public GameObject hatContainer;

    /// <summary>
    /// Shadow position computed in LateUpdate. Its height is re-sampled from the table only when
    /// the ball moved, and updateAimCircle places the aim circle at the same point.
    /// </summary>
    private Vector3 shadowPos;

    public BallPersonState startState;

    private RaycastHit rayCastHitTemp;

    private Vector3 vector3Temp;

    /// <summary>
    /// While true, and holdFacingAngle is false, FixedUpdate copies travelDirection into
    /// facingAngle. Looking at a target sets it false, and every Animator state entry sets it true
    /// again.
    /// </summary>
    [HideInInspector]
    public bool lookInTravelDirection;

    [HideInInspector]
    public bool holdFacingAngle;

    /// <summary>
    /// Blocks unforced knock-overs. The first collision with another BallPerson clears it and also
    /// clears freeze.
    /// </summary>
    public bool freezeUntilBallCollide;

    internal bool isBeingPotted;

    internal bool ignoreNextAimDisplayPass;

    /// <summary>
    /// Makes the first unfrozen step skip the ground raycast and assume the ball is on the table.
    /// </summary>
    private bool firstUpdate = true;
    /// <summary>
    /// Forces the first LateUpdate to sample the table height for the shadow even if the ball has
    /// not moved.
    /// </summary>
    private bool firstLateUpdate = true;
    /// <summary>
    /// Countdown read by NetBuildPkts. The state message is marked forced on the build where this
    /// equals 0, and the value counts down while above -1, so -1 means never force.
    /// </summary>
    private int generateBallStateForced = -1;
    /// <summary>
    /// Pocket index sent in the potted message. While it is not -1, NetBuildPkts sends the
    /// non-interactive position message instead of the normal state message.
    /// </summary>
    private int generateBallPottedPocketIndex = -1;
    /// <summary>
    /// Set by OnTableCheck when the ray finds ground. A standing white ball that is off the table
    /// and still moving jumps once, then waits for the next landing before it can jump again.
    /// </summary>
    private bool touchedGroundSinceJump = true;

    /// <summary>
    /// Awake replaces this with (0, 0.4, 0.02) times the collider diameter; for example a radius of
    /// 0.5 gives a diameter of 1 and an offset of (0, 0.4, 0.02). UpdateSprites adds it to the
    /// sprite container's local position.
    /// </summary>
    private Vector3 SpriteContainerOffset = new Vector3(0f, 2.5f, 2f);

    public float walkBumpMultiplier = 0.1f;

    public float aimCircleRadius = 3.28f;

    [HideInInspector]
    public bool applyForceToBallOnPolyFollowEnd = true;

    /// <summary>
    /// Fraction of the remaining turn applied per physics step. It drifts back toward 0.1 by 40% of
    /// the gap each step, and PushWalkDirectionAwayFromHoles raises it for a step when the ball is
    /// very close to a pocket.
    /// </summary>
    private float walkAngleEase = 0.1f;

    /// <summary>
    /// Layer name for the special tracker object. Empty means KEY.LAYER_IGNORE_BALL is used.
    /// </summary>
    public string layerToUseForBallTracker = string.Empty;

    /// <summary>
    /// Seconds since the last collision with another BallPerson. It starts at 10, above the 4.4 s
    /// threshold, so the quick-swap check in the state setter is active from the start.
    /// </summary>
    internal float timeSinceBallCollision = 10f;

    public bool includeInPotCount = true;

    public float specialTrackerRelativeScale = 1f;

    public BallPersonType ballPersonType = BallPersonType.Red;

    /// <summary>
    /// Counts rapid flips between idle and rolling. After more than 10 the ball is respawned and
    /// the count set to -10, so at least 21 further flips in a row are needed before another forced
    /// respawn.
    /// </summary>
    private int quickSwapBetweenIdleAndRollCount = 0;
    
    private BallPersonState _ballPersonState = BallPersonState.StateIdle;
    /// <summary>
    /// Assigning the current value does nothing. Otherwise the setter runs three steps in order:
    /// undo the old state's side effects, detect a stuck ball flipping between idle and rolling,
    /// then record the new state, push it to the Animator and apply the new state's entry effects.
    /// </summary>
    public BallPersonState ballPersonState
    {
        get
        {
            return _ballPersonState;
		}
        set
        {
			// ignore if existing state is same as new.
            if (_ballPersonState == value) return;

            // Exit effects. The two heavy states restore mass 1 and play Standing, and leaving the
            // hole fall allows camera focus again.
            switch (_ballPersonState)
            {
                case (BallPersonState.StateStrongHold):
                    rb.mass = 1;
                    playAnimation(KEY.Standing, 0);
                    break;
                case (BallPersonState.StatePowerSlam):
                    rb.mass = 1;
                    playAnimation(KEY.Standing, 0);
                    break;
                case BallPersonState.StateFallingDownHole:
                    ignoreFocus = false;
                    break;
            }

            bool quickSwapDetected = false;

            // The stuck check is skipped while something else holds the ball on purpose: forced on
            // the table, holding a roll, frozen, pinned, or within 4.4 s of a ball collision.
            if (!forceIsOnTableTrue && !holdRoll && !freeze && !HasPin() && timeSinceBallCollision > 4.4f)
            {
                // A white ball is checked only when its player cannot aim while rolling and has
                // not fired for 4.2 s.
                if (whiteBallController == null || (!(whiteBallController.canAimRolling) && (whiteBallController.timeSinceFired > 4.2f)))
                {
                    // A flip either way counts only if the old state lasted under 2 s. For
                    // example, idle for 0.5 s and then rolling adds one.
                    if ( (_ballPersonState == BallPersonState.StateRolling && value == BallPersonState.StateIdle && (timeInBallPersonState < 2f)) ||
                        (_ballPersonState == BallPersonState.StateIdle && value == BallPersonState.StateRolling && (timeInBallPersonState < 2f)))
                    {
                        quickSwapDetected = true;
                        quickSwapBetweenIdleAndRollCount++;

                        if (quickSwapBetweenIdleAndRollCount > 10)
                        {
                            quickSwapBetweenIdleAndRollCount = -10;
                            DoRespawn();
                        }
                    }
                }
            }

            // Any other transition ends the run of flips.
            if (!quickSwapDetected)
            {
                quickSwapBetweenIdleAndRollCount = 0;
            }

            // timeInBallPersonState restarts here, and FixedUpdate adds Time.deltaTime to it each
            // unfrozen step.
            timeInBallPersonState = 0;
            _ballPersonState = value;
            animator.SetInteger(KEY.BallState, (int)value);

            // Entry effects for the new state.
            switch (value)
            {
                case BallPersonState.StateRolling:
                    faceManager.startRolling();
                    break;
                case BallPersonState.StateFallingDownHole:
                    CameraFocusEnd();
                    ignoreFocus = true;
                    notifyAllBallFallingInPocket(this);
                    // When travel direction updates are allowed, it is set to 90 + 180 = 270
                    // degrees, and both facing angles to 0.
                    if(updateTravelDirection) travelDirection = 90 + 180;
                    facingAngle = 0;
                    targetFacingAngle = 0;
                    break;
                case BallPersonState.StateStrongHold:
                    // A mass of 1000 makes the ball hard to push until the exit step restores mass
                    // 1.
                    rb.mass = 1000;
                    playAnimation(KEY.Squat, 0);
                    break;
                case BallPersonState.StatePowerSlam:
                    rb.mass = 1000;
                    playAnimation(KEY.PowerSlam, 0);
                    break;
                case BallPersonState.StateJump:
                    animator.SetFloat(KEY.Speed, 0f);
                    break;
                case BallPersonState.StateSitting:
                    animator.Play(KEY.Sitting); // setting start animation
                    animator.SetBool(KEY.Standing, false);// unsetting default standing
                    break;
                // Coming to idle clears the blame chain from earlier hits, so a later pot is not
                // credited to an old shot.
                case BallPersonState.StateIdle:
                    affectedByPlayerIndex = -1;
                    this.affectedByPlayerHitCounter = 0;
                    this.affectedByPlayerCushionCount = 0;
                    affectedByPlayerObject = null;
                    break;
            }
        }
    }

    /// <summary>
    /// Assigned from the shared ballIndexCount in Awake. The counter starts at 4, so the first ball
    /// gets 5. It also seeds the stencil value.
    /// </summary>
    private int _ballIndex = 0;

    public int ballIndex
    {
        get
        {
            return _ballIndex;
        }
    }

    /// <summary>
    /// Short name hash of the last base-layer state entered, or the last one played on layer 0 by
    /// playAnimation(int). attemptKnockOver compares it with Roll to avoid retriggering the roll.
    /// </summary>
    private int _currentAnimatorClipHashName = 0;

    public int currentAnimatorClipHashName
    {
        get {
            return _currentAnimatorClipHashName;
		}
        private set {
            _currentAnimatorClipHashName = value;
		}
    }

    [HideInInspector]
    public BallPersonSphere sphere;
    public bool holdStanding = false;
    /// <summary>
    /// Factor chosen in OnCollisionEnter when the ball bounces off a floor over a hole.
    /// </summary>
    float holeCollisionDampening = 0;

    /// <summary>
    /// Seconds of free walking left after SetWalkTowards. -1 means no limit, and reaching zero
    /// stops the walk.
    /// </summary>
    [HideInInspector]
    public float walkAngleTimeOut = -1f;
    /// <summary>
    /// Set to 1 s when the ball hits the floor over a hole. The downward and toward-pocket push in
    /// FixedUpdate keeps running while this is above zero, even after the hole trigger is left, and
    /// it only counts down while ControlPhysics is on.
    /// </summary>
    float additionalPocketForceTimer = 0;

    #region poly
    [HideInInspector]
    public RugsPolyFollower polyFollower;
    [HideInInspector]
    public RugsPolyBallWalker polyWalker;
    #endregion
    
    #region pinning
    /// <summary>
    /// Rigidbody velocity saved at the end of each unfrozen physics step. isFastEnoughToKnockOver
    /// reads it, and OnCollisionEnter reads it on the hitting ball.
    /// </summary>
    [HideInInspector]
    public Vector3 velocityLastUpdate;
    /// <summary>
    /// Set by DisableCollisionControlUntilLand. The next Floor collision away from a hole turns
    /// ControlPhysics back on.
    /// </summary>
    internal bool returnControlOfPhysicsOnLand;

    /// <summary>
    /// While set, FixedUpdate, Update and LateUpdate each move the body to the pin target plus
    /// pinToTransformOffset. A frozen ball carried below y = -12 is unpinned automatically.
    /// </summary>
    private Transform pinToTransform = null;

    [HideInInspector]
    public Vector3 pinToTransformOffset;

    /// <summary>
    /// Pinning also freezes the ball, and the freeze is what makes the frame loops follow the pin.
    /// </summary>
    public void SetPinToTransform(Transform pinToThis, Vector3 offset = default)
    {
        pinToTransform = pinToThis;
        pinToTransformOffset = offset;
        freeze = true;
    }

    /// <summary>
    /// Keeps the current offset to the target, so the ball does not jump when pinned.
    /// </summary>
    public void SetPinToTransformAutoOffset(Transform pinToThis)
    {
        SetPinToTransform(pinToThis, GetPosition() - pinToThis.position);
    }

    /// <summary>
    /// Also unfreezes the ball, even if it was frozen for another reason before pinning.
    /// </summary>
    public void RemovePin()
    {
        pinToTransform = null;
        freeze = false;
    }

    public bool HasPin()
    {
        return pinToTransform != null;
    }

    /// <summary>
    /// Passing null returns true when the ball has no pin.
    /// </summary>
    public bool HasPin(Transform checkAgainst)
    {
        return pinToTransform == checkAgainst;
    }
    #endregion

    /// <summary>
    /// Motion applied by PlatformMoveBy since the last step. FixedUpdate subtracts it from the
    /// measured movement, so riding a platform does not count as speed, and then clears it.
    /// </summary>
    Vector3 platformMotion;

    public bool ignoreWhenAiming = false;

    public bool disableAutoFocusControl = false;

    public bool updateTravelDirection = true;

    /// <summary>
    /// Skips the sock jump effect in DoRespawn; the jump itself still runs.
    /// </summary>
    [HideInInspector]
    public bool disableRespawnSockAnimation;

    /// <summary>
    /// Held by FreezeAndRememberVelocity until UnFreezeAndResume restores it.
    /// </summary>
    private Vector3 savedVelocity;

	public bool AddSpecialItemBallTracker = false;

    static Transform trackerParent = null;
	
	/// <summary>
	/// Collider on a separate kinematic object that follows the Rigidbody. SetupSpecialTracker
	/// creates it when AddSpecialItemBallTracker is set.
	/// </summary>
	internal SphereCollider specialTrackerSphereCollider = null;

    /// <summary>
    /// Set once LevelController has registered this ball. Start registers the ball itself when this
    /// is still false.
    /// </summary>
    [HideInInspector]
    public bool registered = false;

    [HideInInspector]
    public float timeSinceRoll;

	/// <summary>
	/// Cached bitmask of every layer the body's layer collides with. UpdateLayerMask rebuilds it
	/// only when the body changes layer.
	/// </summary>
	private int currentPhysicsLayerMask = 0;
	/// <summary>
	/// Suspends both the poly walker and the current walk target's update.
	/// </summary>
	internal bool pauseWalkersIncludingPolyWalker = false;
    /// <summary>
    /// Lets a ball that has just been fired knock others over even if it has barely moved this
    /// step.
    /// </summary>
    internal bool justFired = false;

    public string alternateTypeName; //set this if we have run out of balltypes in the prefab


    /// <summary>
    /// Sets up everything other components may read before Start: children found by name, the
    /// Rigidbody and its sphere collider, audio, the face renderer, the poly helpers, the type
    /// behaviours and the stencil values. It also adds the ball to BallManager and takes a new ball
    /// index. SetupBallType runs before the first state assignment, and both use components fetched
    /// earlier in this method.
    /// </summary>
    void Awake()
    {
        // Fills the five message objects that HandleBallPersonStateMsg reuses in turn.
        for (int i = 0; i < ballPersonStateNetMessages.Length; ++i)
        {
            ballPersonStateNetMessages[i] = new BallPersonStateNetMessage();
        }

        networkObjID = GetComponent<NetworkObjID>();

        KEY.Init();

        //aimArrow movement to walkAngle - easemeasurement
        walkAngleEase = 0.1f;

        // Online, every ball starts as non-local.
        IsLocal = NetLobbyManager.GetInstance().IsOnline() ? false : true;
    
		ignorePockets = false;

        ignoreNextAimDisplayPass = false;

        updateTravelDirection = true;

        // The lookups below assume this child exists; hats and the net identifiers are optional
        // and checked for null.
        spriteContainer = transform.Find("BallSprites").gameObject;

        //the following is a bit hacky, because we have ball with different sprite structures.
        Transform hatHolder = spriteContainer.transform.Find("BallHead/HatContainer");
        if (hatHolder != null)
        {
            hatContainer = hatHolder.gameObject;
        }
        else
        {
            hatContainer = null;
        }

        ballBody = transform.Find("BallSprites/BallHead/BallBody").gameObject;


        Transform netPreIdentTrans = spriteContainer.transform.Find("netPlayerIndentifier");
        if (netPreIdentTrans != null)
        {
            netPlayerColourIdent = netPreIdentTrans.GetComponent<SpriteRenderer>();
            if (netPlayerColourIdent != null)
            {
                // The identifier sprites are shown only in multiplayer mode.
                netPlayerColourIdent.enabled = GameController.HasInstance() && GameController.Instance.GameMode == GameController.GameModes.Multiplayer;
            }
        }

		frozenFromPot = false;

        Transform netPlayerHatTransform = spriteContainer.transform.Find("BallHead/netPlayerHat");
        if (netPlayerHatTransform != null)
        {
            netPlayerHatIdent = netPlayerHatTransform.GetComponent<SpriteRenderer>();
            if (netPlayerHatIdent != null)
            {
                netPlayerHatIdent.enabled = GameController.HasInstance() && GameController.Instance.GameMode == GameController.GameModes.Multiplayer;
            }
        }

        ballCollisionDataTemp = new BallCollisionData();

        // The first Rigidbody in the children. The sphere component and the added AudioSource live
        // on that same object.
        rb = GetComponentInChildren<Rigidbody>();

        sphere = rb.GetComponent<BallPersonSphere>();

        sphere.SetupCollider();

        animator = GetComponent<Animator>();
        
        audioSource = rb.gameObject.AddComponent<AudioSource>();

        audioManager = new BallAudioManager();
        audioManager.Start(this);

        faceManager = GetComponentInChildren<FaceManager>();

        // Each ball gets its own aim circle instance, which Start parents to the ball at zero
        // scale.
        aimCircle = Instantiate<GameObject>(Resources.Load<GameObject>("_Prefabs/aimCircle"));
        
        //get the start position of the ball person, used to set unique ID for ballPerson.
        UniqueStartPosition = Mathf.Floor(GetX()) * 1000 + Mathf.Floor(GetZ()) + Mathf.Floor(GetY()) * 0.001f;

		// Combines the floored start x, y and z into one number; for example (12.7, -3.2, 5.9)
		// gives 12*1000 + 5 + (-4)*0.001 = 12004.996. SetupBallType sets playerControlled later in
		// Awake, so here only a value already stored on the object applies the offset.
		if(playerControlled)
		{
			UniqueStartPosition -= 1000000000;
		}

        ballActions.bp = this;
        // Adds the ball to the shared list used by every static search and notifyAll broadcast.
        BallManager.AddToBallList(this);
        isMagic = false;

        // ballIndexCount is shared by all instances and only grows.
        ballIndexCount++;
        _ballIndex = ballIndexCount;

        // Starts from an empty list, so the base BallBehaviour that SetupBallType adds first sits
        // at index 0.
        ballBehaviours.Clear();

        {
            // Only direct children of the sprite container are checked, and the last one whose
            // name contains "leg" wins.
            for (int i = 0; i < spriteContainer.transform.childCount; i++)
            {
                Transform child = spriteContainer.transform.GetChild(i);

                if (child.name.Contains("leg"))
                {
                    Legs = child.GetComponent<SpriteRenderer>();
                }
            }
        }

        // Diameter in the collider's local units; lossy scale is not applied here.
        float ballSize = sphere.sphereCollider.radius * 2f;


        SpriteContainerOffset.Set(0f, 0.4f, 0.02f);
        SpriteContainerOffset *= ballSize;

        SetupBallType();

        // The backing field already starts at StateIdle, so this assignment returns at the
        // setter's first check and none of its effects run.
        ballPersonState = BallPersonState.StateIdle;
		velocityLastUpdate = Vector3.zero;

        // Walks the face manager's children and keeps the first Renderer found.
        Transform faceRendererTransform = faceManager.gameObject.transform.GetChild(0);
        // face bit work out properly
        for(int i = 0;i < faceManager.gameObject.transform.childCount;i++)
        {
            faceRendererTransform = faceManager.gameObject.transform.GetChild(i);
            if (faceRendererTransform)
            {
                faceRenderer = faceRendererTransform.gameObject.GetComponent<Renderer>();
                if (faceRenderer != null)
                {
                    break;
                }
            }
        }

        if (faceRendererTransform == null)
        {
            faceRenderer = faceManager.gameObject.GetComponent<Renderer>();
        }

        if (setStencilOnFaceSiblings)
        {
            // The face renderer is a child of that parent, so it is included in the list.
            faceRendererSiblings = faceRenderer.transform.parent.GetComponentsInChildren<Renderer>();
        }

        ballBodyRenderer = ballBody.GetComponent<Renderer>();

		// Both poly helpers move the Rigidbody's transform and are updated during each unfrozen
		// step.
		polyFollower = new RugsPolyFollower(rb.transform);
		polyWalker = new RugsPolyBallWalker(this);

        rayTemp = new Ray();
        
        // Runs after the face renderer lookup above, which provides the renderers it writes to.
        SetStencilValues();
        SetupSpecialTracker();
    }
	
	/// <summary>
	/// Builds a second collider that follows the ball. Its radius is the body collider in world
	/// units times specialTrackerRelativeScale; for example radius 0.5 at scale 6 with relative
	/// scale 1.5 gives 4.5. The object is kinematic, hands the Rigidbody's transform to a
	/// TrackTransform, and ignores collisions with the ball's own sphere.
	/// </summary>
	public void SetupSpecialTracker()
    {
		if(AddSpecialItemBallTracker)
		{
			GameObject newTrackerLoc = new GameObject(gameObject.name + " - tracker");
			
			specialTrackerSphereCollider = newTrackerLoc.AddComponent<SphereCollider>();

            specialTrackerSphereCollider.radius = sphere.sphereCollider.radius * sphere.sphereCollider.transform.lossyScale.x * specialTrackerRelativeScale;

			Rigidbody newRB = newTrackerLoc.AddComponent<Rigidbody>();

			newRB.isKinematic = true;

            TrackTransform tt = newTrackerLoc.AddComponent<TrackTransform>();
			tt.trackThis = rb.transform;

            Physics.IgnoreCollision(sphere.sphereCollider, specialTrackerSphereCollider);

			if(layerToUseForBallTracker != string.Empty)
			{
				newTrackerLoc.layer = LayerMask.NameToLayer(layerToUseForBallTracker);
			}
			else
			{
				newTrackerLoc.layer = KEY.LAYER_IGNORE_BALL;
			}
            // Parented under the ball, so it is destroyed with it.
            newTrackerLoc.transform.parent = transform;
		}
    }

    /// <summary>
    /// Only a ball that is already magic reacts. When RemoveColor returns true, the level mode is
    /// told, the magic flag clears and automatic focus control returns.
    /// </summary>
    public void RemoveMagic(Color color)
    {
        if (isMagic)
        {
            BallFlareController flareController = hatContainer.GetComponent<BallFlareController>();
            if (flareController.RemoveColor(color.r, color.g, color.b))
            {
                LevelController.instance.Mode.OnBlackMagicRemoved();
                isMagic = false;
                disableAutoFocusControl = false;
            }
        }
    }

    /// <summary>
    /// The first call adds a flare controller to the hat container, forces camera focus, locks
    /// automatic focus and broadcasts 8-ball activation. Every call then writes the colour into the
    /// slot given by tintColorSize and advances it, so repeated calls stack colours.
    /// </summary>
    public void SetBallMagic(Color color, bool playSound = false)
    {
        BallFlareController flareController;

        if (!isMagic)
        {
            isMagic = true;
            disableAutoFocusControl = true;
            CameraFocusStart(true);
            flareController = hatContainer.AddComponent<BallFlareController>();
            LevelController.instance.Mode.OnBlackMagic();
            notifyAll8BallActive(this);
        }
        else
        {
            flareController = hatContainer.GetComponent<BallFlareController>();
        }

        flareController.SetColor(flareController.tintColorSize, color.r, color.g, color.b, -1);
        flareController.tintColorSize++;

        if (playSound)
        {
            PlaySound("EIGHTBALL_ACTIVATED");
        }
    }

    /// <summary>
    /// Same as the single-colour overload, but fills the slot with an array of colours.
    /// </summary>
    public void SetBallMagic(Color[] colors, bool playSound = false)
    {
        BallFlareController flareController;
        if (!isMagic)
        {
            isMagic = true;
            disableAutoFocusControl = true;
            CameraFocusStart(true);
            flareController = hatContainer.AddComponent<BallFlareController>();
            LevelController.instance.Mode.OnBlackMagic();
            notifyAll8BallActive(this);
        }
        else
        {
            flareController = hatContainer.GetComponent<BallFlareController>();
        }

        flareController.SetColor(flareController.tintColorSize, colors);
        flareController.tintColorSize++;

        if (playSound)
        {
            PlaySound("EIGHTBALL_ACTIVATED");
        }
    }

    /// <summary>
    /// Does nothing when already magic. Unlike the colour overloads, it neither locks automatic
    /// focus nor forces camera focus, and it takes its colours from WhiteBallController.P1 when
    /// that is not null.
    /// </summary>
    public void SetBallMagic(bool playSound = false)
    {
        if (!isMagic)
        {
            LevelController.instance.Mode.OnBlackMagic();
            isMagic = true;

            BallFlareController flareController;
            flareController = hatContainer.AddComponent<BallFlareController>();

            if (WhiteBallController.P1 != null)
            {
                flareController.SetColor(0, WhiteBallController.P1.particleColours);
            }

            notifyAll8BallActive(this);

            if (playSound)
            {
                PlaySound("EIGHTBALL_ACTIVATED");
            }
        }
    }

    public bool IsHidden
    {
        get
        {
            return spriteContainer.activeSelf;
        }
    }

    /// <summary>
    /// Played on the level's non-looping source when a non-respawning ball falls through a pocket
    /// that has no good-pot sound of its own.
    /// </summary>
    internal string pottedSound = "BALL_POTTED_GOOD";

	/// <summary>
	/// Turns the visuals off. With disableCollider the sphere collider is disabled and the body
	/// made kinematic, which Show(true) reverses; passing false for deActivateHats leaves the hat
	/// visible.
	/// </summary>
	public void Hide(bool disableCollider = false, bool deActivateHats = true)
	{
        if (shadow != null)
        {
            shadow.SetActive(false);
        }
        spriteContainer.SetActive(false);
        if (hat != null)
        {
			if(deActivateHats)
			{
				hat.gameObject.SetActive(false);
			}
        }
        if (smokeEmitter != null)
        {
            smokeEmitter.gameObject.SetActive(false);
        }
        if (disableCollider)
        {
            sphere.sphereCollider.enabled = false;
            rb.isKinematic = true;
        }
    }

    /// <summary>
    /// Always shows the hat, whatever Hide was told.
    /// </summary>
    public void Show(bool enableCollider = false)
    {
        if (shadow != null)
        {
            shadow.SetActive(true);
        }
        spriteContainer.SetActive(true);
        if (hat != null)
        {
            hat.gameObject.SetActive(true);
        }
        if (smokeEmitter != null)
        {
            smokeEmitter.gameObject.SetActive(true);
        }
        if (enableCollider)
        {
            sphere.sphereCollider.enabled = true;
            rb.isKinematic = false;
        }
    }

    /// <summary>
    /// Start creates the shadow, so this and ShowShadow need Start to have run.
    /// </summary>
    public void HideShadow()
    {
        shadow.SetActive(false);
    }

    public void ShowShadow()
    {
        shadow.SetActive(true);
    }

    public void ShowLegs()
    {
        if(Legs != null)
        {
            Legs.gameObject.SetActive(true);
        }
    }

    public void HideLegs()
    {    
        if (Legs != null)
        {
            Legs.gameObject.SetActive(false);
        }
    }

	// start of game calls
	void Start ()
	{
		// Runs after every Awake, so the ids assigned here can see all balls. Start resets
		// per-life flags, creates the shadow, finishes animation setup, applies the start state
		// and animation, starts the behaviours from last to first, and finally fires
		// OnStartDelegate.
		BallManager.AssignBallUniqueIds();

		isBeingPotted = false;
		// Mode may not register this object if it isn't active in editor... instant out for this situation, or when register function wasn't called during edit.
		if(!registered && LevelController.instance != null)
		{
			LevelController.instance.RegisterBallPerson(this);
		}

		firstUpdate = true;
        _touchesOnSurface = 0;
        this.affectedByPlayerHitCounter = 0;
        this.affectedByPlayerCushionCount = 0;

        // Physics control starts on; DoRespawn turns it off until the ball lands.
        ControlPhysics = true;

        allowPocketCallout = true;

        lookInTravelDirection = true;
        holdFacingAngle = false;

        playedPottingSound = false;
        ignoreFocus = false;

        dontDestroyJustFreeze = false;

        isStandingStill = false;

        returnControlOfPhysicsOnLand = false;

        lastFacingDir = -1;
        triggerFaceAnimationOnRollEnd = -1;
        lastSpeed = 0;
        walkAngleTimeOut = -1;
        // An inactive placeholder, so currentWalkTarget holds an object instead of null from here
        // on.
        currentWalkTarget = new WalkTarget(this.gameObject, 0f, 0, 0f, false, string.Empty, null);
        currentWalkTarget.active = false;

		// tempWalkTarget is reused by WalkTo, the MoveTo methods and MoveFromPoint. Requesting it
		// again reconfigures the same object, including while it is already the current target.
		tempWalkTarget = new WalkTarget(tempVector3, 1f, 1, 20f, true, string.Empty, null);

        isBreaking = false;
        _isOverHole = false;
        currentWalkSpeed = 0;
        currentWalkAngle = 0;
        targetWalkAngle = 0;
		
        offset = transform.position;

        positionLastUpdate = rb.position;

        // Before the first physics step only forceIsOnTableTrue can make this true.
        if (isOnTable())
        {
            positionLastOnTable = rb.position;
        }

        bumpedThisFrame = false;

        AddAnimationManagerIfNull();

        // The type goes to the Animator's BallType parameter as a float, and is written again
        // after the smoke lookup below.
        animator.SetFloat(KEY.BallType, (float)ballPersonType);

        UpdateBallRadiusFromScale();

        smokeEmitter = spriteContainer.transform.Find("SmokeParticleSystem").GetComponent<ParticleSystem>();
        if(smokeEmitter)
        {
            smokeEmitter.enableEmission = false;
        }

        if (focusOnStart)
        {
            CameraFocusStart(true);
        }
        
        animator.SetFloat(KEY.BallType, (float)ballPersonType);

        // A ball starting above y = 10 that is not frozen begins airborne and rolling, and plays
        // the excited sound.
        if (rb.transform.position.y > 10 && !freeze)//through hoop
        {
            ballPersonState = BallPersonState.StateRolling;
            playAnimation(KEY.Roll, 0);
            animator.SetBool(KEY.IsInAir, true);
            inAir = true;

            TriggerAudio(BallAudioManager.AudioEventType.BallExcited);
        }

        // Starts at zero scale; LateUpdate sizes it from the ball's height every frame.
        shadow = Instantiate<GameObject>(Resources.Load<GameObject>("_Prefabs/shadow"));
        shadow.transform.parent = transform;
        shadow.transform.localScale = new Vector3(0, 0, 0);
        shadow.transform.localRotation = Quaternion.Euler(90, 0, 0);

        aimCircleScaleTarget = 0;
        aimCircleScale = 0;
        aimCircleScaleVelocity = 0;

        aimCircle.transform.parent = transform;
        aimCircle.transform.localScale = new Vector3(aimCircleScale, aimCircleScale, aimCircleScale);
        aimCircle.transform.localRotation = Quaternion.Euler(90, 0, 0);

        bounceTarget = null;

        // Each ball gets its own animation speed multiplier between 0.8 and 1.3.
        animator.SetFloat("AnimSpeedMultiplier", UnityEngine.Random.Range(0.8f, 1.3f));

        // The face layer starts unlocked and at full weight.
        UnLockFaceLayerAnimations();
        BaseLayerHasNoFaceAnimations();

        SetRandomIdleValue();

        // Only StateRolling has a start case. It writes the backing field directly, which bypasses
        // the setter's exit and entry effects.
        switch (startState)
        {
            case BallPersonState.StateRolling:
                playAnimation("Roll", 0);
                _ballPersonState = BallPersonState.StateRolling;
                break;
        }

        if (this.PlayAnimOnStart != string.Empty)
        {
            playAnimation(this.PlayAnimOnStart, 0);
        }

        // Behaviours start from last added to first, the same order used by updates and most
        // notifications.
        for (int i = ballBehaviours.Count - 1; i >= 0; i--)
        {
            ballBehaviours[i].Start();
        }
        
        if (OnStartDelegate != null) OnStartDelegate.Invoke(this);
    }


    /// <summary>
    /// Name of a state played on layer 0 at the end of Start; empty plays nothing.
    /// </summary>
    public string PlayAnimOnStart = string.Empty;

    public bool canWearHats = true;

    /// <summary>
    /// When true, a potted ball is thrown back onto the table by DoRespawn. When false, it is
    /// counted as potted and then destroyed, deactivated or frozen.
    /// </summary>
    public bool respawn = true;

    /// <summary>
    /// Cleared by DoRespawn and set again when the ball comes to rest. DoRespawn uses it to count
    /// respawns in a row that never settled.
    /// </summary>
    [HideInInspector]
    public bool stoodUpSinceRespawn = true;

    [HideInInspector]
    public UnityEngine.Vector3 startPosition = Vector3.zero;
    
    public float yellowScareDistance = 45f;

	UnityEngine.Vector2 tv2 = Vector2.zero;

    /// <summary>
    /// ballRadius is the collider radius times the lossy y scale. For example 0.5 at scale 6 gives
    /// 3, so a white ball walks at 4.5 * 3 * 2 = 27 and any other type at 4 * 3 = 12.
    /// </summary>
    public void UpdateBallRadiusFromScale()
    {
        ballRadius = sphere.sphereCollider.radius * transform.lossyScale.y;

        if (ballPersonType == BallPersonType.White)
        {
            defaultWalkSpeed = 4.5f * ballRadius * 2f;
        }
        else
        {
            defaultWalkSpeed = 4f * ballRadius;

        }
    }

    /// <summary>
    /// Search radius for the nearest white ball in LateUpdate, and the distance at which the
    /// look-at scale reaches zero.
    /// </summary>
    public float MaxDistToNearestWhiteBall = 90;

    /// <summary>
    /// Set every LateUpdate, or 998001 (999 squared) when no white ball is within range.
    /// </summary>
    [HideInInspector]
    public float currentDistanceSqToNearestWhiteBall = 100;

    /// <summary>
    /// Maps the ball index into 1..253 so the face and body of one ball share a stencil value; for
    /// example index 5 gives (6 % 253) + 1 = 7, and indices 253 apart repeat. Reading .material
    /// gives each renderer its own material instance.
    /// </summary>
    public void SetStencilValues()
    {
        int val = ((_ballIndex + 1) % 253) + 1;


        if (faceRendererSiblings != null)
        {
            for (int i = 0; i < faceRendererSiblings.Length; i++)
            { 
                faceRendererSiblings[i].material.SetInt("_StencilVal", val);
            }
        }
        else if (faceRenderer != null)
        {
            faceRenderer.material.SetInt("_StencilVal", val);
        }

        if (ballBodyRenderer != null)
        {
            ballBodyRenderer.material.SetInt("_StencilVal", val);
        }
    }

	/// <summary>
	/// Queue of scripted actions. Awake binds it to this ball, and both physics paths update it
	/// each step.
	/// </summary>
	[HideInInspector]
	public BallActions ballActions = new BallActions();
    
    public void SetBodyTexture(Texture texture)
    {
        if(ballBodyRenderer != null)
        {
            ballBodyRenderer.material.mainTexture = texture;
        }
    }

    /// <summary>
    /// Always adds the base BallBehaviour first, then the type's own behaviour and values, then the
    /// inspector add-ons. playerControlled ends up true only for White. Red, Rat and types with no
    /// case get only the base behaviour and the add-ons.
    /// </summary>
    private void SetupBallType()
    {
        AddBehaviour(new BallBehaviour());
        
        pocketAimCorrection = 0;
        pocketAimCorrectionBuildUp = 0;

        playerControlled = false;

        switch (ballPersonType)
        {
            case BallPersonType.Red:
                IdleAnimCount = 6;
                break;
            case BallPersonType.Muscle:
                AddBehaviour(new BallBehaviourMuscle());
                break;
            case BallPersonType.Yellow:
                IdleAnimCount = 6;
                AddBehaviour(new BallBehaviourYellow());
                break;
            case BallPersonType.Pink:
                AddBehaviour(new BallBehaviourPink());
                break;
            case BallPersonType.Roller:
                AddBehaviour(new BallBehaviourRoller());
                break;
            case BallPersonType.Scream:
                AddBehaviour(new BallBehaviourScream());
                break;
            case BallPersonType.Goalie:
                AddBehaviour(new BallBehaviourGoalie());
                break;
            case BallPersonType.Ghost:
                AddBehaviour(new BallBehaviourGhost());
                break;
            case BallPersonType.Black:
                AddBehaviour(new BallBehaviourBlack());
                pocketAimCorrection = 0.65f;
                BlackBall = this;
                break;
            case BallPersonType.Ballet:
                AddBehaviour(new BallBehaviourBallet());
                break;
            case BallPersonType.Bear:
                AddBehaviour(new BallBehaviourBear());
                break;
			case BallPersonType.Fish:
                AddBehaviour(new BallBehaviourFish());
                break;
			case BallPersonType.Skeleton:
                AddBehaviour(new BallBehaviourSkeleton());
                break;
			case BallPersonType.Critter:
                AddBehaviour(new BallBehaviourCritter());
                break;
            case BallPersonType.Rat:
                break;
            case BallPersonType.Survivor:
                AddBehaviour(new BallBehaviourSurvivor());
                break;
			case BallPersonType.Grizzley:
                AddBehaviour(new BallBehaviourGrizzley());
                break;
            case BallPersonType.Wrestler:
                AddBehaviour(new BallBehaviourWrestler());
                break;
            case BallPersonType.Jawa:
                AddBehaviour(new BallBehaviourJawa());
                break;
            case BallPersonType.Spider:
                AddBehaviour(new BallBehaviourSpider());
                IdleAnimCount = 3;
                break;
            case BallPersonType.Horse:
                AddBehaviour(new BallBehaviourHorse());
                IdleAnimCount = 3;
                break;
            case BallPersonType.Chicken:
                // These types go through the name-based factory. If it returns null, AddBehaviour
                // adds nothing.
                AddBehaviour(BallBehaviour.GetNewBehaviourByType(BallBehaviour.BehaviourNames.BallChicken));
                break;
            case BallPersonType.Prisoner:
                AddBehaviour(BallBehaviour.GetNewBehaviourByType(BallBehaviour.BehaviourNames.BallPrisoner));
                break;
            case BallPersonType.Lava:
                AddBehaviour(BallBehaviour.GetNewBehaviourByType(BallBehaviour.BehaviourNames.BallLava));
                break;
            case BallPersonType.Mushroom:
                AddBehaviour(BallBehaviour.GetNewBehaviourByType(BallBehaviour.BehaviourNames.BallMushroom));
                break;
            case BallPersonType.Knight:
                AddBehaviour(BallBehaviour.GetNewBehaviourByType(BallBehaviour.BehaviourNames.BallKnight));
                break;
            case BallPersonType.Thief:
                AddBehaviour(BallBehaviour.GetNewBehaviourByType(BallBehaviour.BehaviourNames.Thief));
                break;
            case BallPersonType.Pea:
                AddBehaviour(BallBehaviour.GetNewBehaviourByType(BallBehaviour.BehaviourNames.Pea));
                break;
            case BallPersonType.BandVolvo:
                AddBehaviour(BallBehaviour.GetNewBehaviourByType(BallBehaviour.BehaviourNames.BandVolvo));
                break;
            case BallPersonType.White:
                // The White case needs a WhiteBallController on the same object, and its
                // PlayerIndex picks the WhiteBalls slot.
                whiteBallController = GetComponent<WhiteBallController>();
			    int idx = whiteBallController.PlayerIndex;

				if(WhiteBalls == null)
				{
					WhiteBalls = new BallPerson[4];
				}

				if(WhiteBalls[idx-1] == null)
				{
					WhiteBalls[idx-1] = this;
				}
		
				if(BallPerson.WhiteBall1 == null && idx == 1)
				{
					BallPerson.WhiteBall1 = this;
				}
				else
				{
					BallPerson.WhiteBall2 = this;
				}


                // Start later recomputes defaultWalkSpeed from the scaled radius in
                // UpdateBallRadiusFromScale.
                AddBehaviour(new BallBehaviourWhite());
                pocketAimCorrection = 0.35f;
                defaultWalkSpeed = 4.5f * ballRadius * 2f;
                playerControlled = true;
                SockPocketJump.ReadyReasources();
                break;
        }

        AddAddonBehaviours();

    }

    /// <summary>
    /// Extra behaviours added after the type's own behaviour, in array order.
    /// </summary>
    public BallBehaviour.BehaviourNames[] addonBallBehaviours = new BallBehaviour.BehaviourNames[0];

    public void AddAddonBehaviours()
    {
        for (int abb = 0; abb < addonBallBehaviours.Length; abb++)
        {
            AddBehaviour(BallBehaviour.GetNewBehaviourByType(addonBallBehaviours[abb]));
        }
    }

    public void AddBehaviourByType(BallBehaviour.BehaviourNames bt)
    {
        AddBehaviour(BallBehaviour.GetNewBehaviourByType(bt));
    }

    /// <summary>
    /// Null is ignored. Otherwise the behaviour is appended and its Awake runs at once with this
    /// ball. Only behaviours present when this ball's Start runs get their Start called.
    /// </summary>
    BallBehaviour AddBehaviour(BallBehaviour bb)
    {
        if (bb == null) return null;

        ballBehaviours.Add(bb);
        bb.Awake(this);
        return bb;
    }
    
    /// <summary>
    /// Turns the face layer off unless LockFaceLayerAnimations is holding it on.
    /// </summary>
    public void BaseLayerHasFaceAnimations()
    {
        if (!animatorFaceLayerRequired)
        {
            this.animator.SetLayerWeight(1, 0);
        }
    }

    public void BaseLayerHasNoFaceAnimations()
    {
        this.animator.SetLayerWeight(1, 1);
    }

    /// <summary>
    /// While locked, playFaceAnimation does nothing and the layer stays at full weight.
    /// </summary>
    public void LockFaceLayerAnimations()
    {
        this.BaseLayerHasNoFaceAnimations();
        animatorFaceLayerRequired = true;
    }

    bool animatorFaceLayerRequired = false;

    public void UnLockFaceLayerAnimations()
    {
        animatorFaceLayerRequired = false;
    }

    /// <summary>
    /// Re-hooks the animation manager. In story mode it also re-applies the black ball effect when
    /// the level has it active.
    /// </summary>
    private void OnEnable()
    {
        AddAnimationManagerIfNull();

        if (this.ballPersonType == BallPersonType.Black)
        {
            if ((LevelController.instance != null) && (LevelController.instance.blackBallActive))
            {
                if (StoryMode.StoryInstance != null)
                {
                    if (WhiteBallController.P1 != null)
                    {
                        LevelController.instance.ActivateBlackBall(WhiteBallController.P1.particleColours, true);
                    }
                }
            }
        }

    }

    private void OnDisable()
    {
        RemoveAnimationManagerIfNotNull();
    }

    /// <summary>
    /// Detaches the old manager's callback before swapping controllers, then hooks the new
    /// controller's manager, so state entries keep reaching notifyStateEnter.
    /// </summary>
    public void SetAnimatorController(RuntimeAnimatorController animController)
    {
        if (animator != null)
        {
            if (animationManager != null)
            {
                animationManager.reportStateEnterFunction = null;
            }
            animator.runtimeAnimatorController = animController;
            animationManager = animator.GetBehaviour<BallPersonAnimationManager>();
            if (animationManager != null)
            {
                animationManager.reportStateEnterFunction = new System.Action<AnimatorStateInfo>(notifyStateEnter);
            }
        }
    }

    [HideInInspector]
    public Animator animator;

    private void AddAnimationManagerIfNull()
    {
        if (animationManager == null && animator != null)
        {
            animationManager = animator.GetBehaviour<BallPersonAnimationManager>();
            if (animationManager != null)
            {
                animationManager.reportStateEnterFunction = new System.Action<AnimatorStateInfo>(notifyStateEnter);
            }
        }
    }

    private void RemoveAnimationManagerIfNotNull()
    {
        if (animationManager != null && animator != null)
        {
            // Removing a newly created delegate works because delegates for the same method and
            // target compare equal.
            animationManager.reportStateEnterFunction -= new System.Action<AnimatorStateInfo>(notifyStateEnter);
            animationManager = null;
        }
    }

    /// <summary>
    /// Drives ballPersonState from the Animator. Entering RollEnd finishes a roll: it broadcasts
    /// rest, goes idle and plays any queued face animation. RollStart begins a roll, Run means
    /// walking and Standing means idle. Any other state only resets the animation speed and the
    /// rolling flag.
    /// </summary>
    private void notifyStateEnter(AnimatorStateInfo stateInfo)
    {
        lookInTravelDirection = true;

        if (stateInfo.shortNameHash == KEY.RollEnd)
        {
            pocketAimCorrectionBuildUp = 0;
            rb.mass = 1;
            notifyAllBallComingToRest(this);
            // On the host, a white ball that is not local keeps its current state here;
            // HandleBallPersonStateMsg sets its state from incoming messages.
            if (!IsRemoteWhiteBall())
            {
                ballPersonState = BallPersonState.StateIdle;
            }
            animator.speed = 1f;
            if (triggerFaceAnimationOnRollEnd != -1)
            {
                playFaceAnimation(triggerFaceAnimationOnRollEnd);
            }
            timeSinceRoll = 0;
            netIsRolling = false;
        }
        else if (stateInfo.shortNameHash == KEY.RollStart)
        {
            timeSinceRoll = 0;
            ballPersonState = BallPersonState.StateRolling;
            pocketAimCorrectionBuildUp = 0;
            TriggerAudio(BallAudioManager.AudioEventType.BallKnockedOffFeet);
            animator.speed = 1f;
            netIsRolling = true;
        }
        else if (stateInfo.shortNameHash == KEY.Run)
        {
            netIsRolling = false;
            ballPersonState = BallPersonState.StateWalking;
        }
        else if (stateInfo.shortNameHash == KEY.Standing)
        {
            netIsRolling = false;
            ballPersonState = BallPersonState.StateIdle;
        }
        else
        {
            netIsRolling = false;
            animator.speed = 1f;
        }

        // Recorded for every state entered, including those handled above.
        currentAnimatorClipHashName = stateInfo.shortNameHash;
    }

	public bool isStandingStill
	{
		get {
            
			return _isStandingStill;
		}
		private set {
            _isStandingStill = value;
		}
	}

    /// <summary>
    /// Velocity written through here is dropped while ControlPhysics is off, such as during a
    /// respawn jump.
    /// </summary>
    void SetVelocity(Vector3 vel)
    {
        if(ControlPhysics == true)
        {
            rb.velocity = vel;
        }
    }

    /// <summary>
    /// True only on the host, for a white ball this peer does not own.
    /// </summary>
    public bool IsRemoteWhiteBall()
    {
        if (NetLobbyManager.GetInstance().IsHost() && ballPersonType == BallPersonType.White && !IsLocal)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Time.time of the latest rendered frame spent rolling, written by Update.
    /// </summary>
    float lastRollingAt = 0f;

    public float LastRollingAt
    {
        get { return lastRollingAt; }
    }

	[HideInInspector]
	public GameObject aimCircle;

    [HideInInspector]
	private float _currentWalkSpeed = 0f;
    public float currentWalkSpeed
    {
        get
        {
            return _currentWalkSpeed;
        }
        set
        {
            _currentWalkSpeed = value;
        }
    }

    /// <summary>
    /// In degrees and wrapped by PridedexUtils.fixAngle each step. Walking sets it to the walk
    /// angle in degrees plus 90, so a walk angle of 0 rad gives 90, and updateFacingDir turns it
    /// into one of four facing values.
    /// </summary>
    [HideInInspector]
    public float travelDirection;

    private float _currentWalkAngle = 0f;

    /// <summary>
    /// In radians. Setting it also updates the cached direction on the XZ plane, so pi/2 gives
    /// about (0, 0, 1).
    /// </summary>
    [HideInInspector]
    public float currentWalkAngle
    {
        get
        {
            return _currentWalkAngle;
        }
        set
        {
            _currentWalkAngle = value;
            currentWalkAngleVector.x = Mathf.Cos(currentWalkAngle);
            currentWalkAngleVector.z = Mathf.Sin(currentWalkAngle);
        }
    }

    public Vector3 CurrentWalkAngleVector
    {
        get
        {
            return currentWalkAngleVector;
        }
    }

    private Vector3 currentWalkAngleVector;

    /// <summary>
    /// In radians. FixedUpdate eases currentWalkAngle toward it by walkAngleEase of the shortest
    /// gap each step.
    /// </summary>
    [HideInInspector]
    public float targetWalkAngle = 0f;

    /// <summary>
    /// Together with canNonPlayerKnockOver, decides who can knock this ball over in
    /// OnCollisionEnter: a player-controlled hitter needs this flag, and any other ball needs the
    /// other one.
    /// </summary>
    public bool canPlayerKnockOver = false;
	
    public bool canNonPlayerKnockOver = false;

	[HideInInspector]
	public float aimCircleScale;
	/// <summary>
	/// Scale the aim circle moves toward in LateUpdate, with a smoothing time of 0.1 s.
	/// </summary>
	public float aimCircleScaleTarget;
	[HideInInspector]
	private float aimCircleScaleVelocity = 0;
	[HideInInspector]
	public float defaultWalkSpeed = 0f;
	
	/// <summary>
	/// In degrees, read by FacingDirVector and IsFacing. Copied from travelDirection while
	/// lookInTravelDirection holds and holdFacingAngle is off.
	/// </summary>
	[HideInInspector]
	public float facingAngle = 0;//used to make the ballPerson look at something
	[HideInInspector]
	public float targetFacingAngle = 0;

    /// <summary>
    /// Set by a ball-to-ball collision and cleared at the end of the next unfrozen physics step.
    /// </summary>
    [HideInInspector]
    public bool bumpedThisFrame = false;

    /// <summary>
    /// On a local ball with physics control, this damps the rolling path: by 0.9 per step above
    /// speed 60, and by 0.98 below that. It ends once the speed is under about 4.47, the square
    /// root of 20.
    /// </summary>
    [HideInInspector]
    public bool isBreaking = false;

    [HideInInspector]
    public bool isFallingDownHole = false;
    
    /// <summary>
    /// Seconds in the current state. The state setter resets it, and so does the long-fall respawn.
    /// </summary>
    [HideInInspector]
    public float timeInBallPersonState = 0;

    bool _isOverHole = false;
    bool _isStandingStill = false;

    /// <summary>
    /// Makes isOnTable true whatever the raycast finds. MakeBallSit sets it, and it also disables
    /// the stuck-ball check in the state setter.
    /// </summary>
    public bool forceIsOnTableTrue = false;

    int facingDir = 0;
    int lastFacingDir = -1;

    public int FacingDir
    {
        get
        {
            return facingDir;
        }
        set
        {
            facingDir = value;
        }
    }

    [HideInInspector]
    public float speed = 0;
    float lastSpeed = 0;
    
    /// <summary>
    /// Rotates the backward axis (-Z) about the down axis by facingAngle degrees, so an angle of 0
    /// points along -Z.
    /// </summary>
    public Vector3 FacingDirVector
    {
        get
        {
            return Quaternion.AngleAxis(facingAngle, Vector3.down) * (Vector3.forward * -1); // need to rotate this around the y axis by facing dir and then we are good to go
        }
    }

    /// <summary>
    /// Also keeps BallPottedStart from calling NotifyPotted again. BallPottedStart clears it at the
    /// end, unless it destroyed or deactivated the ball.
    /// </summary>
    bool playedPottingSound = false; //so it only plays once
    
	
    [HideInInspector]
    public float ballRadius; //this is to make calculations quicker

    [HideInInspector]
    public float ballDiameter; //this is to make calculations quicker

    [HideInInspector]
    public int saveIndex;// used to manipulate table specific stuff
    
	/// <summary>
	/// When false, SetVelocity, the standing stop, the breaking damping, the pocket pull and the
	/// collision damping leave the body's velocity alone. Some direct writes, such as the
	/// hole-floor bounce and the knock-on velocity, are separate code paths.
	/// </summary>
	[HideInInspector]
	public bool ControlPhysics = true;
	
	/// <summary>
	/// Edge flag, so the Scared Animator parameter is written only when a standing white ball
	/// enters or leaves the spook radius.
	/// </summary>
	bool whiteBallEnteredMySpace = false;

    bool holdRoll = false;
    /// <summary>
    /// Keeps the ball rolling. The Animator's HoldRoll bool is written only on change, and while
    /// this is true the stuck-ball check is skipped. HoldRollForXSeconds starts a countdown that
    /// clears it.
    /// </summary>
    public bool HoldRoll
    {
        get
        {
            return holdRoll;
        }
        set
        {
            if (value != holdRoll)
            {
                this.animator.SetBool(KEY.HoldRoll, value);
            }

            holdRoll = value;
        }
    }

    /// <summary>
    /// Counts down only while the ball has been rolling slowly on the table for more than 0.5 s in
    /// its current state.
    /// </summary>
    private float holdRollCountDown = 0;
    
    /// <summary>
    /// Optional steering applied only while walking freely without an active walk target.
    /// </summary>
    internal bool autoAvoidHoles = false;
    internal bool autoAvoidWalls = false;
    internal bool autoAvoidAdjustedDirectionThisUpdate = false;

    internal bool autoAvoidObstacles = false;

    [HideInInspector]
    public WalkTarget tempWalkTarget;

    [HideInInspector]
    public Vector3 tempVector3;

    /// <summary>
    /// Refreshes the cached position. Code that reads positionStore outside the physics step calls
    /// this first, because the cache is otherwise updated only at fixed points in the step.
    /// </summary>
    internal void UpdatePositionStore()
    {
        positionStore = rb.position;
    }

    /// <summary>
    /// Per-step physics. A frozen ball holds still, follows its pin, runs only freeze-safe
    /// behaviours and keeps its sprites and movement cache current. Otherwise the step checks the
    /// ground, advances poly motion, measures speed from the position change, pulls the ball into
    /// pockets, runs the standing or rolling branch, updates facing and caches, runs the
    /// behaviours, and finally applies pocket forces.
    /// </summary>
    void FixedUpdate ()
    {
        if (isDestroyed) return;

        // Keeps counting while frozen.
        timeSinceBallCollision += Time.deltaTime;


        if (freeze == true)
        {
            rb.useGravity = false;

            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;


            // A frozen ball still turns to look at its target or the nearest white ball.
            if (ballPersonState != BallPersonState.StateJump)
            {
                isStandingStill = false;

                if (isStanding() || isSitting())
                {
                    LookTowardsLookTargetOrClosestWhiteBall();
                }
            }

            if (disableBehaviours == false)
            {
                // Walks from the last behaviour added; the first enabled, freeze-safe behaviour
                // whose Update returns true stops the rest.
                for (int i = ballBehaviours.Count - 1; i >= 0; i--)
                {
                    BallBehaviour ball = ballBehaviours[i];
                    if ((ball.runUpdateDuringFreeze == true) && ball.Enabled && ball.Update())
                    {
                        break;
                    }
                }
            }

            if(pinToTransform != null)
            {
                Vector3 newPos;

                rb.transform.position = newPos = pinToTransform.position + pinToTransformOffset;
                positionStore = newPos;

				// A pin carried below y = -12 is dropped, which also unfreezes the ball.
				if(newPos.y < -12f)
				{
					RemovePin();
				}
            }
            else
            {
                positionStore = rb.position;
            }

            // Movement excludes any platform push; for example, moving 1.0 while a platform added
            // 0.6 counts as 0.4.
            movementSinceLastUpdate = positionStore - positionLastUpdate - platformMotion;
            platformMotion = Vector3.zero;
            positionLastUpdate = positionStore;

            if (isOnTable())
            {
                positionLastOnTable = positionLastUpdate;
            }

            UpdateSprites();

            ballActions.Update();

            // A frozen ball always reports zero speed to the Animator.
            animator.SetFloat(KEY.Speed, 0f);

            return;
        }

        rb.useGravity = true;

        // The first unfrozen step assumes ground contact instead of raycasting.
        if (firstUpdate == false)
        {
            OnTableCheck();
        }
        else
        {
            firstUpdate = false;
            _isOnTable = true;
        }
        
        polyFollower.Update();

        if(!pauseWalkersIncludingPolyWalker)
            polyWalker.Update();

        UpdatePositionStore();
        
        timeInBallPersonState += Time.deltaTime;

        otherBallAlreadyTriggeredSound = false;

        movementSinceLastUpdate = positionStore - positionLastUpdate - platformMotion;
        platformMotion = Vector3.zero;

        // Restores the layer saved by DoRespawn once the ball starts falling, so it collides
        // normally on the way down.
        if(OnVelocityDownSetLayerTo != -1)
        {
            if(rb.velocity.y < 0 && !freeze)
            {
                MoveToLayer(OnVelocityDownSetLayerTo);
                OnVelocityDownSetLayerTo = -1;
            }
        }

        ballActions.Update();

        // The ball enters the falling state only when it is below y = -0.2 while over a hole.
        if (ballPersonState != BallPersonState.StateFallingDownHole && (positionStore.y < -0.2f) && (isOverHole() == true))
        {
            ballPersonState = BallPersonState.StateFallingDownHole;
        }

        if (isOverHole() && currentPocket != null)
        {
            // A disabled pocket collider releases the ball from the hole.
            if (!(currentPocket.collider.enabled))
            {
                _isOverHole = false;
            }
            else if (positionStore.y < currentPocket.GetY())
            {
                // Below the pocket's height the ball loses its horizontal velocity. If it is
                // outside the pocket radius, it is moved back onto the rim along the same
                // direction; for example, 5 units out from a pocket of size 3 puts it 3 out.
                Vector3 newVel = rb.velocity;
                newVel.x = newVel.z = 0;

                SetVelocity(newVel);

                float sqrDistance = PridedexUtils.Vector3XZSqrDistance(positionStore, currentPocket.table.transform.TransformPoint(currentPocket.position));
                if (sqrDistance > (currentPocket.currentSize * currentPocket.currentSize))
                {
                    float mag = (float)Math.Sqrt(sqrDistance);

                    rb.MovePosition(currentPocket.position + (positionStore - currentPocket.position) / mag * currentPocket.currentSize);

                    if (currentPocket.ignoreInSearches == false)
                    {
                        CameraManager.instance.AddFocusItem(currentPocket.holeMarker, 2);
                    }
                }
            }
        }

        AnimatorStateInfo animationState = animator.GetCurrentAnimatorStateInfo(0);
        
        // Vertical movement counts half toward speed, so falls and bounces weigh less. Speed is in
        // units per second.
        movementSinceLastUpdate.y *= 0.5f;
        speed = movementSinceLastUpdate.magnitude * (1f / Time.deltaTime);

        // rollPercent is speed in ball diameters per second; for example, speed 6 with radius 3
        // gives 1.
        float rollPercent = speed / (ballRadius * 2);
        float angularSpeed = rb.angularVelocity.magnitude;

        // The in-air flag is updated only when it disagrees with the ground check.
        if (inAir == isOnTable())
        {
            inAir = !inAir;
            animator.SetBool(KEY.IsInAir, inAir);
        }
        
		switch (ballPersonState)
        {
            // Crouching holds the ball still and aims travelDirection along the walk angle,
            // converted from radians to degrees, plus 90.
            case BallPersonState.StateCrouching:
                if(updateTravelDirection) travelDirection = ((currentWalkAngle * 57.29578f) + 90);
                currentWalkSpeed = 0;
                speed = currentWalkSpeed;
                break;
            case BallPersonState.StateFallingDownHole:
                if (!isOverHole())
                {
                    ballPersonState = BallPersonState.StateRolling;
                    playAnimation(KEY.Roll, 0);
                }

                // After 1.5 s stuck over a hole, nearby bodies are pushed up with force 200 times
                // the seconds elapsed. After 4 s collisions with them are ignored, and at 5.4 s
                // the ball respawns with 2 passed as the force multiplier.
                if (this.timeInBallPersonState > 1.5f)
                {
                    Collider[] things = Physics.OverlapSphere(positionStore, ballRadius * 1.2f);
                    for (int i = 0; i < things.Length; i++)
                    {
						Collider col = things[i];
						
                        if (col == sphere.sphereCollider)
                        {
                            continue;
                        }
						
                        Rigidbody hitRb = things[i].GetComponentInParent<Rigidbody>();
                        if (hitRb != null)
                        {
                            hitRb.AddForce(Vector3.up * 200 * timeInBallPersonState);

                            if (timeInBallPersonState > 4f)
                            {
								Physics.IgnoreCollision(sphere.sphereCollider, col);
                            }
                        }
                    }

                    if (timeInBallPersonState > 5.4f)
                    {
                        timeInBallPersonState = 0;
                        DoRespawn(2f);
                    }
                }
                break;
        }

        // Copy of the velocity used by the slow-down branches below.
        Vector3 resetVelocity = rb.velocity;
        
        if (ballPersonState != BallPersonState.StateJump)
        {
            isStandingStill = false;

            if (isStanding() || isSitting())
            {
                LookTowardsLookTargetOrClosestWhiteBall();
                // Standing on the table: below half a diameter per second the ball is held still
                // and leaves camera focus. Up to 3.5 diameters per second it loses 20% of its
                // horizontal speed per step, and spin is damped either way.
                if (isOnTable())
                {
                    timeSinceRoll += Time.deltaTime;

                    if (rollPercent < 0.5f)
                    {
                        isStandingStill = true;
                        if (ControlPhysics == true)
                        {
                            rb.velocity = Vector3.zero;
                            rb.angularVelocity = Vector3.zero;
                        }
                        if (speed != 0 && updateTravelDirection)
                        {
                            travelDirection = 0;
                        }
                        speed = 0;
                        angularSpeed = 0;


						CameraFocusEnd();

                        // A standing-still ball forgets a pocket it is no longer over.
                        if (isOverHole() == false && currentPocket != null) currentPocket = null;
                    }
                    else if (rollPercent < 3.5f)// still rolling but virtually sitting still so slow it down towards standing still
                    {
                        resetVelocity.x *= 0.8f;
                        resetVelocity.z *= 0.8f;
                        SetVelocity(resetVelocity);
                    }

                    rb.angularVelocity *= 0.8f;
                }
                else
                {
                    // Standing but not on the table: when nearly still, the ball is pushed down
                    // and knocked over. A moving white ball jumps instead, once per landing.
                    if (rollPercent < 0.5f)
                    {
                        if (ControlPhysics == true)
                        {
                            rb.AddForce(Vector3.down * 500);
                        }

                        attemptKnockOver(100, true);
                    }
                    else if (this.touchedGroundSinceJump && ballPersonType == BallPersonType.White)
                    {
                        this.touchedGroundSinceJump = false;

                        this.whiteBallController.Jump();
                    }
                }


                autoAvoidAdjustedDirectionThisUpdate = false;

                // An active walk target steers the ball. Otherwise free walking moves at
                // currentWalkSpeed along the current angle, after the optional avoidance has bent
                // targetWalkAngle.
                if (currentWalkTarget != null && currentWalkTarget.active && !pauseWalkersIncludingPolyWalker)
                {
                    currentWalkTarget.update();
                }
                else if (currentWalkSpeed != 0 && isOnTable())
                {
                    if (autoAvoidWalls)
                    {
                        PushWalkDirectionAwayFromEdges(20f, false);
                    }

                    if (autoAvoidHoles)
                    {
                        PushWalkDirectionAwayFromHoles(10f, false);
                    }

                    if (autoAvoidObstacles)
                    {
                        PushWalkDirectionAwayFromObstacles(8f, false);
                    }

                    isStandingStill = false;

                    if(updateTravelDirection) travelDirection = (currentWalkAngle * 57.29578f) + 90;
                    speed = currentWalkSpeed;

                    // Horizontal velocity comes from the walk; vertical velocity is kept so
                    // gravity still acts.
                    tempVector3.x = (currentWalkAngleVector.x * currentWalkSpeed);
                    tempVector3.z = (currentWalkAngleVector.z * currentWalkSpeed);
                    tempVector3.y = rb.velocity.y;

                    SetVelocity(tempVector3);

                    // A timed free walk stops when its time runs out.
                    if (walkAngleTimeOut != -1)
                    {
                        walkAngleTimeOut -= Time.deltaTime;

                        if (walkAngleTimeOut <= 0)
                        {
                            walkAngleTimeOut = -1;

                            currentWalkSpeed = 0;
                        }
                    }
                }



                // Turns by walkAngleEase of the shortest angle gap each step; for example, a gap
                // of 1 rad at ease 0.1 turns 0.1 rad. The ease then moves 40% of the way back
                // toward 0.1.
                currentWalkAngle = Rugs.RugsUtilities.fixAngleRad(currentWalkAngle - (PridedexUtils.shortestDistanceBetweenAnglesRad(currentWalkAngle, targetWalkAngle) * walkAngleEase));
                walkAngleEase = Mathf.Lerp(walkAngleEase, 0.1f, 0.4f);

            }
            else
            {

                // Not standing. While the ball moves noticeably, slowing starts only after 0.5 s
                // in the state, keeping 0.85 of the velocity at rollPercent 0 and 0.99 at 3.5. For
                // example, 1.75 keeps 0.92.
                if (speed > 0.6f || angularSpeed > 10)
                {
                    if (timeInBallPersonState < 0.5f)
                    {

                    }
                    else if (rollPercent < 3.5f)
                    {
                        float lerp = rollPercent / 3.5f;

                        lerp = Mathf.Lerp(0.85f, 0.99f, lerp);

                        resetVelocity.x *= lerp;
                        resetVelocity.z *= lerp;
                        SetVelocity(resetVelocity);
                    }
					
					tv2.x = movementSinceLastUpdate.x;
					tv2.y = movementSinceLastUpdate.z;

                    // Travel direction is taken only from real movement of at least 0.1 units on
                    // the XZ plane this step.
                    if(tv2.sqrMagnitude > 0.01f)
                    {
                        tv2.Normalize();

                        if(updateTravelDirection) travelDirection = PridedexUtils.getAngle(tv2);
                    }
                }
                else if (isOnTable() && timeInBallPersonState > 0.5f)
                {
                    // Slow and on the table for over 0.5 s: the hold-roll countdown runs and
                    // horizontal motion and spin stop.
                    if(holdRollCountDown > 0)
                    {
                        holdRollCountDown -= Time.deltaTime;

                        if(holdRollCountDown <= 0)
                        {
                            HoldRoll = false;
                        }
                    }
                    resetVelocity.x = 0;
                    resetVelocity.z = 0;

                    if (ControlPhysics == true)
                    {
                        rb.velocity = resetVelocity;
                        rb.angularVelocity = Vector3.zero;
                    }
                    if(updateTravelDirection) travelDirection = 0;
                    speed = 0;
                }

                if (isBreaking == true && ControlPhysics == true && IsLocal == true)
                {
                    if (rb.velocity.sqrMagnitude > 3600)
                    {
                        rb.velocity *= 0.9f;
                        rb.angularVelocity *= 0.8f;
                    }
                    else
                    {
                        rb.velocity *= 0.98f;
                        rb.angularVelocity *= 0.92f;
                        if (rb.velocity.sqrMagnitude < 20)
                        {
                            isBreaking = false;
                        }
                    }
                }

                // A ball that is not standing requests camera focus each step unless it is set to
                // ignore focus.
                if(ignoreFocus == false)
                {
                    CameraFocusStart();
                }
				else
				{
					CameraFocusEnd();
				}
            }
        }
        
		// The Animator gets the larger of linear speed and angular speed.
		animator.SetFloat(KEY.Speed, Mathf.Max(speed, angularSpeed));
		
		CheckFallingOffTableOrDownHole();

		// Wraps the direction after every branch above has written it.
		travelDirection = PridedexUtils.fixAngle(travelDirection);
        
		updateFacingDir();

        // The position caches are refreshed after all the movement written above.
        positionStore = positionLastUpdate = rb.position;

		if(isOnTable())
		{
			positionLastOnTable = positionStore;
		}

		velocityLastUpdate = rb.velocity;

		bumpedThisFrame = false;

		// Behaviours run after the ball's own physics for this step.
		UpdateBehaviours();
		
		// Over a hole, or during the second after hitting the floor over one, the ball is pushed
		// down. With a known pocket it is also turned to face the pocket and pushed forward in its
		// own frame.
		if(isOverHole() || additionalPocketForceTimer > 0)
		{
			if(ControlPhysics == true)
			{
				rb.AddForce(0f, -250f, 0f);
				
				if(currentPocket != null)
				{
					rb.transform.LookAt(currentPocket.position);
					rb.AddRelativeForce(0f, 0f, 200f);

					if(currentPocket.ignoreInSearches == false)
					{
						CameraManager.instance.AddFocusItem(currentPocket.holeMarker, 2);
					}
				}

				additionalPocketForceTimer -= Time.deltaTime;
			}
		}

		// Runs after the behaviours, so a behaviour can set holdFacingAngle or
		// lookInTravelDirection for this step.
		if(lookInTravelDirection == true && holdFacingAngle == false)
		{
			facingAngle = travelDirection;
		}
		audioManager.Update();
    }

	/// <summary>
	/// Pairs with UnFreezeAndResume. The next physics step zeroes the velocity, so the value saved
	/// here is the one that resumes.
	/// </summary>
	public void FreezeAndRememberVelocity()
	{
		freeze = true;
		savedVelocity = rb.velocity;
	}
	
	public void UnFreezeAndResume()
	{
		freeze = false;
		rb.velocity = savedVelocity;
		savedVelocity = Vector3.zero;
	}

	/// <summary>
	/// The extra offset moves toward its target by 20 times delta time per call. The sprites are
	/// placed at positionStore plus that offset, then shifted by SpriteContainerOffset in local
	/// space.
	/// </summary>
	private void UpdateSprites()
	{
		ExtraSpriteContainerOffset = Vector3.Lerp(ExtraSpriteContainerOffset, ExtraSpriteContainerOffsetTarget, Time.deltaTime * 20);
		spriteContainer.transform.position = positionStore + ExtraSpriteContainerOffset;
		spriteContainer.transform.localPosition += SpriteContainerOffset;
	}

    /// <summary>
    /// SmoothDamp with a 0.1 s smoothing time. The circle sits at shadowPos, so this runs after
    /// LateUpdate has placed the shadow.
    /// </summary>
    private void updateAimCircle()
    {
        aimCircleScale = Mathf.SmoothDamp(aimCircleScale, aimCircleScaleTarget, ref aimCircleScaleVelocity, 0.1f);

        tv.Set(aimCircleScale, aimCircleScale, aimCircleScale);

        aimCircle.transform.localScale = tv;
        aimCircle.transform.position = shadowPos;
    }
	
	/// <summary>
	/// Unlike the other notifications, every behaviour is told, in order of addition, and none can
	/// stop the pass.
	/// </summary>
	public void NotifyBehavavioursOfAnimationEvent(int index)
	{
        if (OnDelegateAnimationEvent != null)
        {
            OnDelegateAnimationEvent.Invoke(this, index);
        }
        for (int i = 0; i < ballBehaviours.Count; i++)
		{
			ballBehaviours[i].notifyBallAnimationEvent(index);
		}
	}

	[HideInInspector]
	public Vector3 ExtraSpriteContainerOffset;
	
	[HideInInspector]
	public Vector3 ExtraSpriteContainerOffsetTarget;
	
	public void SetExtraSpriteContainerOffset(Vector3 newTarget)
	{
		ExtraSpriteContainerOffsetTarget = newTarget;
	}
	
	// Update is called once per frame
	void Update ()
	{

		// Keeps a pinned, frozen ball on its pin between physics steps, and records the last time
		// it was rolling.
		if(freeze == true && pinToTransform != null)
		{
			rb.transform.position = positionStore = pinToTransform.position + pinToTransformOffset;
		}
		
		if(ballPersonState == BallPersonState.StateRolling)
		{
			lastRollingAt = Time.time;
		}

        
	}
	
	[HideInInspector]
	public Vector3 netPredictPos = Vector3.zero;
	
	[HideInInspector]
	public Vector3 netLastKnownPos = Vector3.zero;

	/// <summary>
	/// Half the gap to the last known network position plus the predicted velocity times delta
	/// time; for example, 2 units behind with netPredictPos zero gives 1. Returns zero once the
	/// ball is destroyed.
	/// </summary>
	public Vector3 GetNetPredictVelocity()
	{
		if (this.isDestroyed)
		{
			return Vector3.zero;
		}

		return ((netLastKnownPos - rb.position) / 2) + (netPredictPos * Time.deltaTime);
	}

	/// <summary>
	/// Skipped while time scale is 0. Finds the nearest white ball, places and sizes the shadow,
	/// then updates the aim circle and the sprites.
	/// </summary>
	public void LateUpdate ()
	{
		if(Time.timeScale == 0) return;


		if(freeze == true && pinToTransform != null)
		{
			rb.transform.position = pinToTransform.position + pinToTransformOffset;
		}
		
		// Passing BallPersonType.Count as ignoreType filters out no type.
		nearestWhiteBall = GetClosestBall(this, MaxDistToNearestWhiteBall, BallPersonType.Count, BallPersonType.White);

        if(nearestWhiteBall != null)
        {
            currentDistanceSqToNearestWhiteBall = PridedexUtils.Vector3XZSqrDistance(positionStore, nearestWhiteBall.positionLastUpdate);
        }
        else
        {
            currentDistanceSqToNearestWhiteBall = 998001;
        }

        float bef = shadowPos.y;
		shadowPos = positionStore;

        // The table height under the ball is sampled only after movement or on the first call;
        // otherwise the last height is kept.
        if (movementSinceLastUpdate.sqrMagnitude > 0.00001f || firstLateUpdate == true)
        {
            if (TableManager.instance != null)
            {
                shadowPos.y = (TableManager.instance.GetTableYAtXZ(shadowPos.x, shadowPos.z, shadowPos.y, playerControlled) + 0.1f);
            }
            else
            {
                shadowPos.y = 0.1f;
            }
            firstLateUpdate = false;
        }
        else
        {
            shadowPos.y = bef;
        }

        // The shadow shrinks with height over a 30-unit range: at y = sphereFloorPos it is full
        // shadowScale, and 15 units higher it is half. The result is clamped to 0..10.
        float scale = ((30f - positionStore.y + BallPerson.sphereFloorPos) / 30f) * shadowScale;

        // No shadow when the table surface is more than 2 units above the bottom of the ball.
        if ((shadowPos.y - 2) > (positionStore.y - ballRadius))// cannot really overlap
        {
            scale = 0;
        }

        scale = Mathf.Clamp(scale, 0, 10);

        tv.Set(scale, scale, scale);

        shadow.transform.localScale = tv;
		
		shadow.transform.position = shadowPos;


        updateAimCircle(); // scale up the aim ball

        UpdateSprites();
    }

	/// <summary>
	/// Only idle or sitting balls turn, and an explicit look target wins over the nearest white
	/// ball. The facing angle is measured from 0 and clamped: plus or minus 160 for a target, and
	/// plus or minus 45 scaled by closeness for a white ball. For example, at half of MaxDist
	/// squared the scale is 0.5.
	/// </summary>
	private void LookTowardsLookTargetOrClosestWhiteBall()
	{
		if(holdFacingAngle == true)
		{
			return;
		}

        UpdatePositionStore();

        if(lookAtThis != null)
        {
            if (ballPersonState == BallPersonState.StateIdle || ballPersonState == BallPersonState.StateSitting)
            {
                lookInTravelDirection = false;

                float distSq = PridedexUtils.Vector3XZSqrDistance(lookAtThis.position, positionStore);

                float scale = 1;

                facingAngle = PridedexUtils.getAngleXZ(lookAtThis.position - positionStore);

				facingAngle = Mathf.Clamp((-PridedexUtils.shortestDistanceBetweenAngles(0f, facingAngle)), -160, 160) * scale;
                
                return;
            }
        }
        
		if(ballPersonState == BallPersonState.StateIdle || ballPersonState == BallPersonState.StateSitting)
		{
			if(nearestWhiteBall != null)
			{
				lookInTravelDirection = false;
                
				float scale = 1 - (currentDistanceSqToNearestWhiteBall / (MaxDistToNearestWhiteBall * MaxDistToNearestWhiteBall));
				
				// Spook radius is 10 * x scale * 0.167, about 1.67 per unit of scale. A standing
				// white ball inside it sets the Scared parameter.
				float minSpookDistance = 10 * transform.localScale.x * 0.167f;
				
				if(nearestWhiteBall.isStanding() && currentDistanceSqToNearestWhiteBall < (minSpookDistance * minSpookDistance))
				{
                    if (whiteBallEnteredMySpace == false)
                    {
						whiteBallEnteredMySpace = true;
						
                        RugsUtilities.AnimatorSetParamIfExist(this.animator, KEY.Scared, true);
                    }
                }
                else
                {
                    if (whiteBallEnteredMySpace == true)
                    {
						whiteBallEnteredMySpace = false;
						RugsUtilities.AnimatorSetParamIfExist(this.animator, KEY.Scared, false);
					}
                }
				
				facingAngle = PridedexUtils.getAngleXZ(nearestWhiteBall.positionStore - positionStore);

				facingAngle = Mathf.Clamp((-PridedexUtils.shortestDistanceBetweenAngles(0f, facingAngle)), -45, 45) * scale;

			}
		}
	}

    /// <summary>
    /// Walks from the last behaviour added; a behaviour whose Update returns true stops those added
    /// before it.
    /// </summary>
    private void UpdateBehaviours()
    {
        if (disableBehaviours)
        {
            return;
        }

        for (int i = ballBehaviours.Count - 1; i >= 0; i--)
        {
            BallBehaviour bb = ballBehaviours[i];
            if (bb.Enabled && bb.Update())
            {
                break;
            }
        }
    }

    /// <summary>
    /// Once a falling ball is 10 units below the table, it is reported potted once per fall and
    /// plays the pocket's own bad or good sound when one is set. The far-fall check then runs for
    /// every ball, falling or not.
    /// </summary>
    private void CheckFallingOffTableOrDownHole()
    {
        if (ballPersonState == BallPersonState.StateFallingDownHole)
        {
            float tableY = TableManager.instance != null ? TableManager.instance.GetTableY() : 0f;

            if (rb.transform.position.y < tableY - 10f && !playedPottingSound)
            {
                playedPottingSound = true;

                if (notifyPottedHandler != null)
                {
                    NotifyPotted(currentPocket);
                }

                if (respawn)
                {
                    if (currentPocket != null && !string.IsNullOrEmpty(currentPocket.AUDIO_TRIGGER_BAD))
                    {
                        SFXController.Play(currentPocket.AUDIO_TRIGGER_BAD, currentPocket.audioSource);
                    }
                    else
                    {
                        TriggerAudio(BallAudioManager.AudioEventType.BallPottedBad);
                    }
                }
                else
                {
                    isBeingPotted = true;

                    if (currentPocket != null && !string.IsNullOrEmpty(currentPocket.AUDIO_TRIGGER_GOOD))
                    {
                        SFXController.Play(currentPocket.AUDIO_TRIGGER_GOOD, currentPocket.audioSource);
                    }
                    else
                    {
                        SFXController.Play(pottedSound, LevelController.instance.audioSourceNoneLooping);
                    }

                    TriggerAudio(BallAudioManager.AudioEventType.BallPotted);
                }

                if (allowPocketCallout)
                {
                    CalloutController.CreateNewCallOut(currentPocket.GetGlobalPositionUseAlternativeIfAvailable(), GetBallColour(), CalloutController.CallOutType.count);
                }
            }
        }

        CheckYAndRespawnIfNeeded();
    }

    /// <summary>
    /// 62 units below the table counts as lost. A recorded pocket more than 1.5 times its size away
    /// on the XZ plane is forgotten, so the respawn does not start from it.
    /// </summary>
    public void CheckYAndRespawnIfNeeded()
    {
        float tableY = TableManager.instance != null ? TableManager.instance.GetTableY() : 0f;

        if (rb.transform.position.y < tableY - 62f)
        {
            if (currentPocket != null && !RugsUtilities.IsWithinRadiusXZ(currentPocket.GetGlobalPosition(), GetPosition(), currentPocket.currentSize * 1.5f))
            {
                currentPocket = null;
            }

            BallPottedStart(false);
        }
    }

    /// <summary>
    /// Respawning balls are thrown back in. Otherwise the ball is frozen if dontDestroyJustFreeze
    /// is set, or else removed: online only the host flags a destroy message, and offline the ball
    /// gives its hit-chain rewards and is destroyed or deactivated at once.
    /// </summary>
    public void BallPottedStart(bool deactivateInsteadOfDestroy = false)
    {
        if (notifyPottedHandler != null && !playedPottingSound)
        {
            NotifyPotted(currentPocket);
        }

        if (respawn)
        {
            DoRespawn(1f);
            isBeingPotted = false;
        }
        else
        {
            if (!dontDestroyJustFreeze)
            {
                isBeingPotted = true;

                if (NetLobbyManager.GetInstance().IsOnline())
                {
                    if (NetLobbyManager.GetInstance().IsHost())
                    {
                        generateDestroyedMessage = true;
                    }
                }
                else if (!hasBeenKilled)
                {
                    // More than 2 hand-offs gives Canon3 sunglasses, and exactly 2 gives Canon, to
                    // the blamed white ball when the potted ball is not white. Both cases set the
                    // same achievement.
                    if (affectedByPlayerHitCounter > 2)
                    {
                        PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.CANON_SHOT);

                        if (affectedByPlayerObject != null && ballPersonType != BallPersonType.White && affectedByPlayerObject.whiteBallController != null)
                        {
                            affectedByPlayerObject.whiteBallController.AddSunglasses(WhiteBallController.WhiteBallSunglasses.SunglassesType.Canon3);
                        }
                    }
                    else if (affectedByPlayerHitCounter > 1)
                    {
                        PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.CANON_SHOT);

                        if (affectedByPlayerObject != null && ballPersonType != BallPersonType.White && affectedByPlayerObject.whiteBallController != null)
                        {
                            affectedByPlayerObject.whiteBallController.AddSunglasses(WhiteBallController.WhiteBallSunglasses.SunglassesType.Canon);
                        }
                    }

                    hasBeenKilled = true;
                    CameraFocusEnd(true);

                    if (gameObject != null)
                    {
                        if (deactivateInsteadOfDestroy)
                        {
                            gameObject.SetActive(false);
                        }
                        else
                        {
                            Destroy(gameObject);
                        }
                    }
                }
                return;
            }

            freeze = true;
            frozenFromPot = true;
        }

        playedPottingSound = false;
    }

    /// <summary>
    /// Throws the ball back onto the table with a scripted jump. It picks a start point: the
    /// recorded pocket, the closest pocket after a failed respawn, or else a throw-in point off the
    /// table. The landing point comes from the pocket's eject direction or a table point. The body
    /// moves to a non-colliding layer, and Move, Freeze, Wait, UnFreeze and JumpTo are queued in
    /// ballActions. Without a TableManager the ball is simply frozen.
    /// </summary>
    public void DoRespawn(float forceMultiplier = 1f)
    {
        if (TableManager.instance == null)
        {
            freeze = true;
            return;
        }

        if (stoodUpSinceRespawn)
        {
            failedRespawnCount = 0;
        }
        else
        {
            failedRespawnCount++;
        }

        // Cleared until the ball comes to rest again, so a second respawn before then counts as
        // failed.
        stoodUpSinceRespawn = false;

        Vector3 respawnPosition = rb.transform.position;

        if (currentPocket == null && failedRespawnCount > 0)
        {
            currentPocket = TableManager.instance.GetClosestPocket(respawnPosition);
        }

        if (currentPocket != null)
        {
            respawnPosition = currentPocket.GetGlobalPosition();
            // Lifted 3 units above the pocket.
            respawnPosition.y += 3f;
            rb.transform.position = respawnPosition;
        }

        positionStore = respawnPosition;

        if (respawner != null)
        {
            // A custom spawn point runs first and can take over the respawn by returning false.
            bool continueRespawn = respawner.TriggerRespawn(this);

            if (respawner.clearAfterUse)
            {
                respawner = null;
            }

            if (!continueRespawn)
            {
                return;
            }
        }

        Vector3 landPosition = Vector3.zero;
        Vector3 jumpFromPosition = Vector3.zero;
        float jumpDuration = 2f;

        if (currentPocket != null)
        {
            if (!currentPocket.ignoreInSearches)
            {
                CameraManager.instance.AddFocusItem(currentPocket.holeMarker, 2);
            }

            currentPocket.removeFromPotLog(saveIndex);

            jumpFromPosition = currentPocket.GetGlobalPosition();

            if (currentPocket.EjectDirection != null)
            {
                landPosition = currentPocket.EjectDirection.RandomDirection;
                // Lands the eject distance plus the pocket size out along a random eject
                // direction, 2 units up.
                landPosition = currentPocket.GetGlobalPosition() + landPosition * (currentPocket.EjectDistance + currentPocket.currentSize);
                landPosition.y += 2f;

                // An EjectDuration of exactly 1 keeps the 2 s default.
                if (currentPocket.EjectDuration != 1f)
                {
                    jumpDuration = currentPocket.EjectDuration;
                }
                else
                {
                    jumpDuration = 2f;
                }
            }
            else
            {
                landPosition = TableManager.instance.GetRandomPointOnTable(0f, null);
                landPosition -= currentPocket.GetGlobalPosition();
                // Without an eject direction, the ball lands toward a random table point, at least
                // 10 units from the pocket.
                landPosition = currentPocket.GetGlobalPosition() + landPosition.normalized * Mathf.Max(10f, currentPocket.EjectDistance + currentPocket.currentSize);
                landPosition.y += 2f;
                jumpDuration = TableManager.instance.throwInNoneHoleTime;
            }
        }
        else
        {
            // With no pocket, the ball jumps in from outside the table at y = -10 and lands just
            // inside the nearest edge.
            jumpFromPosition = TableManager.instance.GetThrowInFromPosition(GetPosition(), TableManager.instance.throwInNoneHoleExternalDistance);
            jumpFromPosition.y = -10f;
            landPosition = TableManager.instance.GetNearestPointOnTable(jumpFromPosition, false, -TableManager.instance.throwInNoneHoleInnerDistance);
            jumpDuration = TableManager.instance.throwInNoneHoleTime;
        }

        int layer = rb.gameObject.layer;

        // From a normal layer, the original layer is saved for restoring on the way down and the
        // body moves to LAYER_IGNORE_FLOOR_CUSHIONS_BALLS, or to LAYER_MIDSCENE_STATIC_ONLY after
        // two or more failed respawns. A ball already on the first layer with a restore pending
        // moves on to the second.
        if (layer == KEY.LAYER_BALL || layer == KEY.LAYER_BALL_IGNORE_SPECIAL_ITEM || layer == KEY.LAYER_DEFAULT)
        {
            OnVelocityDownSetLayerTo = rb.gameObject.layer;

            if (failedRespawnCount < 2)
            {
                MoveToLayer(KEY.LAYER_IGNORE_FLOOR_CUSHIONS_BALLS);
            }
            else
            {
                MoveToLayer(KEY.LAYER_MIDSCENE_STATIC_ONLY);
            }
        }
        else if (layer == KEY.LAYER_IGNORE_FLOOR_CUSHIONS_BALLS && OnVelocityDownSetLayerTo != -1)
        {
            MoveToLayer(KEY.LAYER_MIDSCENE_STATIC_ONLY);
        }

        freeze = true;

        // A landing point off the table polygon is replaced by a random table point, and its
        // height is taken from the table.
        if (!TableManager.instance.IsOverTablePoly(landPosition, true))
        {
            landPosition = TableManager.instance.GetRandomPointOnTable(0f, null);
        }

        landPosition.y = TableManager.instance.GetTableYAtXZ(landPosition.x, landPosition.z, 1000f, false);

        if (!disableRespawnSockAnimation)
        {
            SockPocketJump.CreateSockJump(jumpFromPosition);
        }

        // Actions queued earlier are cleared so the jump sequence runs on its own.
        ballActions.Clear(false);
        ballActions.Move(this, jumpFromPosition, 0f).Freeze(this, 0f).Wait(0.2f).UnFreeze(this, -1f).JumpTo(this, landPosition, jumpDuration, false, false);

        // ControlPhysics stays off until the next Floor contact away from a hole.
        DisableCollisionControlUntilLand();
    }

    /// <summary>
    /// Unfreezes the ball, forgets its pocket, stops the body and puts it into a short held roll of
    /// 0.02 s.
    /// </summary>
    public void ResetMotionAndAnim()
    {
        freeze = false;
        currentPocket = null;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        ballPersonState = BallPersonState.StateRolling;
        playAnimation(KEY.Roll, 0);
        attemptKnockOver(1f, true);
        HoldRollForXSeconds(0.02f);
    }

    public void AddBallToWalkPoly(RugsPoly _poly, float _walkSpeed, int _direction, bool _attachAtClosest = true, bool _loop = false, float _minDistToPoint = 2f)
    {
        polyWalker.AttachToPoly(_poly, _walkSpeed, _direction, _attachAtClosest, _loop, _minDistToPoint);
    }

    /// <summary>
    /// When rolling, the ball is held in a roll and knocked over for the ride. By default the body
    /// goes kinematic, and FollowPolyFinished undoes both. The completion handler is added again on
    /// every call.
    /// </summary>
    public RugsPolyFollower AddBallToPoly(RugsPoly _poly, float _speed, float _direction, float _easeOntoSpeed = 1f, bool _rolling = true, bool _attachAtClosest = true, bool setKinematic = true, float yOffset = 3f)
    {
        if (_rolling)
        {
            attachedToPolyFollower = true;
            HoldRoll = true;
            attemptKnockOver(1f, true);
        }

        polyFollower.AttachToPoly(_poly, _speed, _direction, _easeOntoSpeed, _attachAtClosest, yOffset);
        polyFollower.onComplete += FollowPolyFinished;

        if (setKinematic)
        {
            rb.isKinematic = true;
        }

        return polyFollower;
    }

    /// <summary>
    /// Launches the ball along its last movement direction at the absolute value of poly speed
    /// times poly length; for example, speed 0.5 on a poly of length 40 gives 20.
    /// </summary>
    public void FollowPolyFinished(Transform _rbTransform, RugsPoly _poly)
    {
        HoldRoll = false;
        attachedToPolyFollower = false;
        rb.isKinematic = false;

        if (applyForceToBallOnPolyFollowEnd)
        {
            rb.velocity = movementSinceLastUpdate.normalized * Mathf.Abs(polyFollower.speed * polyFollower.polyLength);
        }

        if (OnPolyFollowEnd != null)
        {
            OnPolyFollowEnd.Invoke(this, _poly);
        }
    }

    /// <summary>
    /// Acts only when not already standing. Without instant, the Animator is left to reach Standing
    /// by itself.
    /// </summary>
    public void MakeBallStand(bool instant = true)
    {
        if (!isStanding())
        {
            ballPersonState = BallPersonState.StateIdle;

            if (instant)
            {
                playAnimation(KEY.Standing, 0);
            }

            speed = 0;
            HoldRoll = false;
        }
    }

    /// <summary>
    /// Forces the on-table flag so the sitting ball is treated as grounded; nothing in this class
    /// clears it again.
    /// </summary>
    public void MakeBallSit()
    {
        speed = 0;
        animator.SetFloat(KEY.Speed, 0f);
        forceIsOnTableTrue = true;
        HoldRoll = false;
        ballPersonState = BallPersonState.StateSitting;
    }

    /// <summary>
    /// The pocket is told first, then the handler. Callers check the handler for null before
    /// calling this.
    /// </summary>
    private void NotifyPotted(TablePoly.TableHole pocket)
    {
        if (pocket != null)
        {
            pocket.NotifyBallPottedInMe(this);
        }

        notifyPottedHandler.Invoke(this, pocket);
    }

    /// <summary>
    /// Bends targetWalkAngle away from the nearest table edge within maxEdgeDistance plus the ball
    /// radius. The turn is 90 degrees scaled by closeness and by how directly the walk points at
    /// the edge; for example, halfway in and heading straight at it gives 45 degrees. The sign
    /// depends on which side of the walk line the edge point lies. Returns the change in radians,
    /// or 0 when not walking on the table unless forced.
    /// </summary>
    public float PushWalkDirectionAwayFromEdges(float maxEdgeDistance = 20f, bool force = false)
    {
        if (!force)
        {
            if (currentWalkSpeed == 0 || !isOnTable() || !isStanding())
            {
                return 0;
            }
        }

        UpdatePositionStore();

        tempVector3 = TableManager.instance.GetClostesteEdgePoint(positionStore, 0f);
        tv = tempVector3 - positionStore;
        tv.y = 0;

        maxEdgeDistance += ballRadius;

        if (tv.sqrMagnitude < maxEdgeDistance * maxEdgeDistance)
        {
            float pushWeight = 1f - tv.magnitude / maxEdgeDistance;

            tv.Normalize();

            sTempVector3.x = Mathf.Cos(targetWalkAngle);
            sTempVector3.z = Mathf.Sin(targetWalkAngle);

            float dot = Vector3.Dot(tv.normalized, sTempVector3);
            float angleChange = Mathf.PI / 2;

            if (RugsUtilities.IsOnLeft(positionStore, positionStore + sTempVector3 * 100f, tempVector3))
            {
                angleChange *= -1;
            }

            pushWeight *= Mathf.Clamp(dot, 0f, 1f);
            angleChange *= pushWeight;

            targetWalkAngle = RugsUtilities.fixAngleRad(targetWalkAngle + angleChange);
            autoAvoidAdjustedDirectionThisUpdate = true;

            return angleChange;
        }

        return 0;
    }

    /// <summary>
    /// Steers away from the closest pocket, measured to its rim. For example, with the default 15,
    /// size 3 and radius 2 the range is 20, and a centre 10 away leaves 5 to the rim, a weight of
    /// 0.75. If turning would point from the pocket into the table boundary, the turn flips and
    /// applies at once; otherwise heading at the pocket weakens it, and a weight above 0.9 also
    /// pulls the current angle toward the target.
    /// </summary>
    public float PushWalkDirectionAwayFromHoles(float maxEdgeDistance = 15f, bool force = false)
    {
        if (!force)
        {
            if (currentWalkSpeed == 0 || !isOnTable() || !isStanding())
            {
                return 0;
            }
        }

        UpdatePositionStore();

        TablePoly.TableHole closestPocket = TableManager.instance.GetClosestPocket(positionStore);

        if (closestPocket == null)
        {
            return 0;
        }

        tempVector3 = closestPocket.position;
        tempVector3 = tempVector3 - positionStore;
        tempVector3.y = 0;

        maxEdgeDistance += closestPocket.currentSize + ballRadius;

        if (tempVector3.sqrMagnitude < maxEdgeDistance * maxEdgeDistance)
        {
            tempVector3 = tempVector3 - tempVector3.normalized * (closestPocket.currentSize + ballRadius);

            float dot = Vector3.Dot(tempVector3.normalized, currentWalkAngleVector);
            float pushWeight = 1f - tempVector3.magnitude / maxEdgeDistance;
            float angleChange = Mathf.PI / 2;

            if (RugsUtilities.IsOnLeft(positionStore, positionStore + currentWalkAngleVector * 100f, closestPocket.GetGlobalPosition()))
            {
                angleChange *= -1;
            }

            tv.x = Mathf.Cos(targetWalkAngle + angleChange);
            tv.z = Mathf.Sin(targetWalkAngle + angleChange);

            autoAvoidAdjustedDirectionThisUpdate = true;

            if (TableManager.instance.DoesLineIntersectTableBoundry(closestPocket.GetGlobalPosition(), closestPocket.GetGlobalPosition() + tv * (closestPocket.currentSize + ballRadius * 5f)))
            {
                angleChange *= -1;

                targetWalkAngle = RugsUtilities.fixAngleRad(targetWalkAngle + angleChange);
                currentWalkAngle = targetWalkAngle;
            }
            else
            {
                pushWeight -= Mathf.Clamp(dot, 0f, 1f) * (1f - pushWeight) * pushWeight;
                angleChange *= pushWeight;

                targetWalkAngle = RugsUtilities.fixAngleRad(targetWalkAngle + angleChange);

                if (pushWeight > 0.9f)
                {
                    walkAngleEase = (pushWeight - 0.9f) * 10f;
                    currentWalkAngle = RugsUtilities.fixAngleRad(currentWalkAngle - PridedexUtils.shortestDistanceBetweenAnglesRad(currentWalkAngle, targetWalkAngle) * walkAngleEase);
                }
                else
                {
                    float angleDifference = RugsUtilities.shortestDistanceBetweenAnglesRad(currentWalkAngle, targetWalkAngle);

                    // Otherwise the target is kept within 90 degrees of the current angle.
                    if (Mathf.Abs(angleDifference) > Mathf.PI / 2)
                    {
                        targetWalkAngle = currentWalkAngle + Mathf.Sign(angleDifference) * Mathf.PI * 0.5f;
                    }
                }
            }

            return angleChange;
        }

        return 0;
    }

    /// <summary>
    /// Probes three points: ahead at one and two distances, ahead-left and ahead-right. A blocked
    /// right adds 1.2 rad and a blocked left subtracts it. Blocked ahead with both sides open adds
    /// 2 rad, blocked ahead with a side blocked doubles the sum, and an open path keeps 20%. The
    /// target angle takes the full change and the current angle a tenth of it. Returns 0 when
    /// already over an obstacle.
    /// </summary>
    public float PushWalkDirectionAwayFromObstacles(float maxEdgeDistance = 7f, bool force = false)
    {
        if (!force)
        {
            if (currentWalkSpeed == 0 || !isOnTable() || !isStanding())
            {
                return 0;
            }
        }

        if (TablePoints.instance == null)
        {
            return 0;
        }

        UpdatePositionStore();

        if (TablePoints.instance.IsPointOverObstacle(positionStore))
        {
            return 0;
        }

        float angleChange = 0;

        // Builds forward and right vectors from the walk angle, converted to degrees, minus 90,
        // about the down axis.
        Quaternion walkRotation = Quaternion.AngleAxis(currentWalkAngle * 57.29578f - 90f, Vector3.down);
        Vector3 forward = walkRotation * Vector3.forward;
        Vector3 right = walkRotation * Vector3.right;

        Vector3 aheadPoint = positionStore + forward * maxEdgeDistance * 2f;
        Vector3 leftPoint = positionStore + (forward - right) * maxEdgeDistance;
        Vector3 rightPoint = positionStore + (forward + right) * maxEdgeDistance;

        bool blockedAhead = TablePoints.instance.IsPointOverObstacle(aheadPoint) || TablePoints.instance.IsPointOverObstacle(positionStore + forward * maxEdgeDistance);
        bool blockedRight = TablePoints.instance.IsPointOverObstacle(rightPoint);
        bool blockedLeft = TablePoints.instance.IsPointOverObstacle(leftPoint);

        if (blockedRight)
        {
            angleChange += 1.2f;
        }

        if (blockedLeft)
        {
            angleChange -= 1.2f;
        }

        if (blockedAhead)
        {
            if (!blockedRight && !blockedLeft)
            {
                angleChange += 2f;
            }
            else
            {
                angleChange *= 2f;
            }
        }
        else
        {
            angleChange *= 0.2f;
        }

        targetWalkAngle = RugsUtilities.fixAngleRad(targetWalkAngle + angleChange);
        currentWalkAngle = RugsUtilities.fixAngleRad(currentWalkAngle + angleChange * 0.1f);

        return angleChange;
    }

    /// <summary>
    /// Player balls get focus priority 0 and others 1. force overrides both the automatic focus
    /// lock and ignoreFocus.
    /// </summary>
    public void CameraFocusStart(bool force = false)
    {
        if (disableAutoFocusControl && !force)
        {
            return;
        }

        if (!ignoreFocus || force)
        {
            CameraManager.instance.AddFocusItem(rb.gameObject, playerControlled ? 0 : 1);
        }
    }

    /// <summary>
    /// Player-controlled balls are removed from focus only when forced.
    /// </summary>
    public void CameraFocusEnd(bool force = false)
    {
        if (disableAutoFocusControl && !force)
        {
            return;
        }

        if (!playerControlled || force)
        {
            if (rb != null)
            {
                CameraManager.instance.RemoveFocusItem(rb.gameObject, true);
            }
        }
    }

    public bool isOverHole()
    {
        return _isOverHole && !ignorePockets;
    }

    /// <summary>
    /// A custom highlight colour, set in the inspector or by SetNetIdent, comes first; otherwise
    /// the type table is used. Types with no entry in the table yield the default zero colour.
    /// </summary>
    public Color GetBallColour()
    {
        if (useCustomHighlightColor)
        {
            return customHighlightColor;
        }

        return BallPersonTypeColours[(int)ballPersonType];
    }
	
    /// <summary>
    /// Displacement over the last physics step minus platform motion. Its y is halved before speed
    /// is derived from it.
    /// </summary>
    [HideInInspector]
    public Vector3 movementSinceLastUpdate;
	
    internal Vector3 positionLastUpdate;

    /// <summary>
    /// Cached body position, refreshed at set points and by UpdatePositionStore. Pinned balls write
    /// the pin position here.
    /// </summary>
    internal Vector3 positionStore;
	
	internal Vector3 positionLastOnTable;

	[HideInInspector]
	public ParticleSystem smokeEmitter;
	
	[HideInInspector]
	public Rigidbody rb;

	[HideInInspector]
    public BallPerson nearestWhiteBall;
	
	Ray rayTemp;

	private TablePoly.TableHole _currentPocket;
	
	/// <summary>
	/// Changing pocket removes the previous pocket's marker from camera focus, if that marker is
	/// active.
	/// </summary>
	public TablePoly.TableHole currentPocket
	{
		get
		{ 
			return _currentPocket;
		}
		set
		{
			if(_currentPocket != value)
			{
				if(_currentPocket != null && _currentPocket.holeMarker != null && _currentPocket.holeMarker.activeInHierarchy == true)
				{
					CameraManager.instance.RemoveFocusItem(_currentPocket.holeMarker, true);
				}
				_currentPocket = value;
			}
        }
	}

    /// <summary>
    /// Five reusable message objects, filled in turn by HandleBallPersonStateMsg and handed to
    /// ballPersonMsgBuffer.
    /// </summary>
    private BallPersonStateNetMessage[] ballPersonStateNetMessages = new BallPersonStateNetMessage[5];

#region NetLag Handling
    private MessageBuffer<BallPersonStateNetMessage> ballPersonMsgBuffer = new MessageBuffer<BallPersonStateNetMessage>(5);
#endregion

	/// <summary>
	/// Hit messages waiting to go out. NetBuildPkts sends all of them on each build.
	/// </summary>
	Queue<BallPersonHitMessage> ballPersonHitMsgBuffer = new Queue<BallPersonHitMessage>(5);

	BallPersonStateNetMessage lastPkt = new BallPersonStateNetMessage();

    /// <summary>
    /// Id from NetLobbyManager registration. NET_ID_NULL means unregistered; NetReset and OnDestroy
    /// unregister the ball and reset it.
    /// </summary>
    private ushort netObjectId = NetworkObjID.NET_ID_NULL;

    public ushort GetUniqueBallObjIndex()
    {
        return networkObjID == null ? NetworkObjID.NET_ID_NULL : networkObjID.GetUniqueBallObjIndex();
    }

    public float shadowScale = 1f;

    /// <summary>
    /// Applies a network player's look: the colour ring is hidden, the hat shown, and the colour
    /// becomes the highlight colour. Only an active player-controlled ball also recolours its aim
    /// display, legs, cue texture and particles, sets its player index, and gets a spotlight sprite
    /// in white at 30% alpha.
    /// </summary>
    public void SetNetIdent(Color teamCol, Sprite hat, Vector3 hatOffset, Texture cueTexture, Sprite spotlightSprite = null, int _playerIndex = 1)
    {
        netPlayerColourIdent.color = teamCol;
        netPlayerColourIdent.enabled = false;
        netPlayerHatIdent.sprite = hat;
        netPlayerHatIdent.enabled = true;
        netPlayerHatIdent.transform.localPosition = Vector3.up * 0.822f;
        netPlayerHatIdent.transform.localScale = Vector3.one * 0.5f;
        customHighlightColor = teamCol;
        useCustomHighlightColor = true;
        if(playerControlled && gameObject.activeInHierarchy)
        {
            whiteBallController.AimDisplay.SetTeamColor(teamCol);
            whiteBallController.scaleNetPlayerHat = true;
            Legs.color = teamCol;
            whiteBallController.cueObj.GetComponentInChildren<MeshRenderer>().material.mainTexture = cueTexture;
            whiteBallController.particleColours = new Color[] { teamCol };
            whiteBallController.PlayerIndex = _playerIndex;

            GameObject spotlight = new GameObject("spotlight");
            spotlight.transform.SetParent(ballBody.transform.parent.parent, false);
            spotlight.transform.localPosition = Vector3.forward * 0.35f + Vector3.up * 1f;
            tv = Vector3.one * 0.7f;
            spotlight.transform.localScale = tv;

            spotLightSpriteRenderer = spotlight.AddComponent<SpriteRenderer>();
            spotLightSpriteRenderer.sprite = spotlightSprite;
            Color spotlightColour = Color.white;
            spotlightColour.a = 0.3f;
            spotLightSpriteRenderer.color = spotlightColour;
        }
    }

    public Color GetNetIdentColour()
    {
        return netPlayerColourIdent.color;
    }

    public Sprite GetNetIdentHatSprite()
    {
        return netPlayerHatIdent.sprite;
    }

    internal void SetNewSpawnPoint(BallRespawnPoint _respawner)
    {
        respawner = _respawner;
    }

    public void NotifyIgnoreHostStateMsgs()
    {
        ignoreStateMessages = 4;
    }

    /// <summary>
    /// Unregisters the ball if it is registered, then tells every behaviour.
    /// </summary>
    public void NetReset()
    {
        if (netObjectId != NetworkObjID.NET_ID_NULL)
        {
            NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
            netObjectId = NetworkObjID.NET_ID_NULL;
        }

        for (int i = 0; i < ballBehaviours.Count; i++)
        {
            ballBehaviours[i].NetReset();
        }
    }

    public void NetInitWithID(ushort uniqueNetId)
    {
        NetLobbyManager.GetInstance().RegisterNetObjectWithID(this, uniqueNetId);
        netObjectId = uniqueNetId;

        for (int i = 0; i < ballBehaviours.Count; i++)
        {
            ballBehaviours[i].NetInit();
        }
    }

    /// <summary>
    /// A registered ball is reset first, so it never holds two ids; the lobby chooses the new id.
    /// </summary>
    public void NetInit()
    {
        if (netObjectId != NetworkObjID.NET_ID_NULL)
        {
            NetReset();
        }
        netObjectId = NetLobbyManager.GetInstance().RegisterNetObject(this);

        for (int i = 0; i < ballBehaviours.Count; i++)
        {
            ballBehaviours[i].NetInit();
        }
    }

    /// <summary>
    /// Dispatches by message type. State and cue aim messages are handled here, a kill destroys the
    /// ball, and a zombie state sets the cut-off. Anything else goes to the behaviours in order
    /// until one returns true.
    /// </summary>
    public void NetHandleMsg(ushort pktSequence, NetMessage msg)
    {
        if (msg is BallPersonStateNetMessage)
        {
            HandleBallPersonStateMsg(pktSequence, this, (BallPersonStateNetMessage)msg);
        }
        else if (msg is CueAimNetMessage)
        {
            HandleBallPersonCueAimMsg(pktSequence, this, (CueAimNetMessage)msg);
        }
        else if (msg is BallPersonKillMessage)
        {
            // the host killed this ball (NetBuildPkts)
            hasBeenKilled = true;
            CameraFocusEnd(true);
            Destroy(gameObject);
        }
        else if (msg is ZombieBallStateMessage)
        {
            if (zombieConversionObject != null)
            {
                zombieConversionObject.CutOffValue = ((ZombieBallStateMessage)msg).cutOffValue;
            }
        }
        else
        {
            // the behaviours in turn, until one has handled it
            for (int i = 0; i < ballBehaviours.Count && !ballBehaviours[i].NetHandleMsg(pktSequence, msg); i++)
            {
            }
        }
    }
    
    private int ballPersonStateNetIndex = 0;
    private int ignoreStateMessages = 0;
    private bool updateStateMsgRecvd = false;

    public bool attachedToPolyFollower = false;

    private void HandleBallPersonCueAimMsg(ushort pktSquence, BallPerson ballPerson, CueAimNetMessage bPkt)
    {
        if(ballPerson.whiteBallController != null)
        {
            ballPerson.whiteBallController.SetFinalAimDirection(bPkt.cueAim);
        }
    }

    [HideInInspector]
    public SpriteRenderer netPlayerColourIdent;
	[HideInInspector]
	public SpriteRenderer netPlayerHatIdent;

    /// <summary>
    /// Drops stale packets and stores the new one, then sets local animation state from it. A
    /// remote roll ends once the speed drops below 31. A rolling state knocks the ball over. A
    /// speed of at least 0.05, or more than 1 unit of x or z difference from the body, means
    /// walking; anything else means idle.
    /// </summary>
    private void HandleBallPersonStateMsg(ushort pktSquence, BallPerson ballPerson, BallPersonStateNetMessage bPkt)
    {
        if (ballPerson == null || ballPerson.rb == null) return;

        // Sequence numbers wrap at 65536. A smaller number is stale only when it is less than half
        // the range behind: latest 100 and packet 90 is dropped, while latest 65530 and packet 10
        // is accepted as newer.
        if (pktSquence < latestSequence && (latestSequence - pktSquence < 32767))
        {
            return;
        }

        Debug.DrawLine(new Vector3(bPkt.x, 4, bPkt.z), new Vector3(bPkt.x, 5, bPkt.z), Color.white, 2);
        
        bPkt.CopyTo(ballPersonStateNetMessages[ballPersonStateNetIndex]);
        ballPersonMsgBuffer.Add(pktSquence, ballPersonStateNetMessages[ballPersonStateNetIndex]);
        // Advances round the five slots.
        ballPersonStateNetIndex = (ballPersonStateNetIndex + 1) % ballPersonStateNetMessages.Length;
        updateStateMsgRecvd = true;

        latestSequence = pktSquence;

        if (ballPersonType == BallPersonType.White && IsLocal == false)
        {
            string f = "0.000";
            XNetSetupController.GetInstance().AddToDebugLog("Remote Pkt: " + pktSquence + " x: " + bPkt.x.ToString(f) + " y: " + bPkt.y.ToString(f) + " z: " + bPkt.z.ToString(f) + " force: " + bPkt.force + " " + bPkt.s);
        }

        float vel = 0.05f;
        float diffPos = 1;
        float speedToBreakAnimation = 31;

        float velMag = bPkt.velocMag;

        if (netIsRolling && Mathf.Abs(velMag) < speedToBreakAnimation)
        {
            ballPerson.HoldRoll = false;
            this.playAnimation(KEY.RollEnd, 0);
            this.netIsRolling = false;
        }

        if (!netIsRolling)
        {
            if (bPkt.s == BallPersonStateNetMessage.State.kRoll)
            {
                if (ballPerson.ballPersonState != BallPersonState.StateRolling)
                {
                    ballPerson.attemptKnockOver(100, true);

                    ballPerson.HoldRoll = true;
                }
            }
            else if (Mathf.Abs(velMag) >= vel ||
                Mathf.Abs(bPkt.x - ballPerson.rb.transform.position.x) > diffPos ||
                Mathf.Abs(bPkt.z - ballPerson.rb.transform.position.z) > diffPos)
            {
                if (ballPerson.ballPersonState != BallPersonState.StateWalking)
                {
                    this.ballPersonState = BallPersonState.StateWalking;
                }
            }
            else if (ballPerson.ballPersonState != BallPersonState.StateIdle)
            {
                playAnimation(KEY.Standing, 0);
                this.ballPersonState = BallPersonState.StateIdle;
            }
        }
    }

	public ushort NetGetId()
	{
		return netObjectId;
	}

	internal static int ballIndexCount = 4;
	
	public void NetUpdate()
    {
    }

    private bool netNonInteractive = false;
	public bool NetNonInteractive
	{
		get
		{
			return netNonInteractive;
		}
		set
		{
			netNonInteractive = value;
		}
	}

    /// <summary>
    /// Called once per packet build. The order is: spawn (host only), destroy (the host destroys
    /// the ball and nothing else is built), potted and respawn flags, queued hit messages, the
    /// state or non-interactive message, the white ball's cue aim, behaviour packets, and the
    /// host's zombie cut-off.
    /// </summary>
    public void NetBuildPkts()
    {
        bool isHost = NetLobbyManager.GetInstance().IsHost();

        if (generateSpawnMessage == true)
        {
            generateSpawnMessage = false;

            if (isHost == true)
            {
                CreateBallPersonSpawnMessage();
			}
        }
        
        // A client only marks the ball killed and clears the flag; the host sends the kill and
        // destroys the ball. Either way nothing else is built.
        if(generateDestroyedMessage == true && hasBeenKilled == false)
        {
            hasBeenKilled = true;
			
            generateDestroyedMessage = false;

            if (isHost == true)
            {
                CreateBallPersonDestroyMessage();
                CameraFocusEnd(true);
                Destroy(gameObject);
            }

            return;
        }

		if (generateBallPotted == true)
		{
			generateBallPotted = false;
			
			CreateBallPersonPotted();
		}

        if (generateBallRespawn == true)
        {
            generateBallRespawn = false;

            CreateBallPersonRespawn();
        }

		while(ballPersonHitMsgBuffer.Count > 0)
		{
			NetLobbyManager.GetInstance().AddPriorityMessage(ballPersonHitMsgBuffer.Dequeue(), PacketPriority.Priority.kVeryHigh);
		}

        if (netNonInteractive == false)
        {
            if (generateBallPottedPocketIndex != -1)
            {
                CreateBallPersonNonInteractiveState();
            }
            else
            {
                CreateBallPersonStateMessage(generateBallStateForced == 0);

                if (generateBallStateForced > -1) --generateBallStateForced;
            }
        }

        if (ballPersonType == BallPersonType.White && netNonInteractive == false)
        {
            CreateCueAimMessage();
        }

        for(int i = 0; i < ballBehaviours.Count; i++)
        {
            ballBehaviours[i].NetBuildPkts();
        }
        
        if (isHost == true && zombieConversionObject != null)
        {
            ZombieBallStateMessage msg = MemoryPoolManager.Alloc<ZombieBallStateMessage>(this);
            msg.cutOffValue = zombieConversionObject.CutOffValue;
            NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
        }
	}

	/// <summary>
	/// White balls are never announced this way. The message carries the XZ position, the type and
	/// the net id.
	/// </summary>
	private void CreateBallPersonSpawnMessage()
	{
        if (ballPersonType == BallPersonType.White)
        {
            return;
        }

		BallPersonSpawnMessage msg = MemoryPoolManager.Alloc<BallPersonSpawnMessage>(this);
		msg.x = rb.position.x;
		msg.z = rb.position.z;
		msg.ballType = this.ballPersonType;
		msg.uniqueID = netObjectId;
		
		NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
	}
	
	private void CreateBallPersonDestroyMessage()
	{
		BallPersonKillMessage msg = MemoryPoolManager.Alloc<BallPersonKillMessage>(this);

		msg.type = NetMessageType.GetMessageIndex(typeof(BallPersonKillMessage));
		msg.who = NetLobbyManager.GetInstance().GetConnectManagerLocalIndex();
		msg.objId = this.NetGetId();

		NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
	}
	
    /// <summary>
    /// Clients send state only for their own white ball, and not after it has become a zombie; the
    /// host sends for every ball. States other than idle, walking and rolling are sent as idle.
    /// </summary>
    private void CreateBallPersonStateMessage(bool force)
    {
		if (NetLobbyManager.GetInstance().IsClient())
		{
			if (ballPersonType != BallPersonType.White || IsLocal == false)
			{
				return;
			}

			if (this.isaNetZombie == true)
            {
                return;
            }
		}

		BallPersonStateNetMessage msg = MemoryPoolManager.Alloc<BallPersonStateNetMessage>(this);

        msg.force = force;

        msg.x = rb.position.x;
        msg.y = rb.position.y;
        msg.z = rb.position.z;

        Vector3 velocity = rb.velocity;
        msg.velocMag = velocity.magnitude;

		switch (this.ballPersonState)
		{
			case BallPersonState.StateIdle:
				msg.s = BallPersonStateNetMessage.State.kIdle;
				break;
			case BallPersonState.StateWalking:
				msg.s = BallPersonStateNetMessage.State.kWalk;
				break;
			case BallPersonState.StateRolling:
				msg.s = BallPersonStateNetMessage.State.kRoll;
				break;
			default:
				msg.s = BallPersonStateNetMessage.State.kIdle;
				break;
		}

		NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
    }
	
	private void CreateCueAimMessage()
	{
		Vector2 cueAngle = whiteBallController.GetFinalAimDirection();

		CueAimNetMessage msg = MemoryPoolManager.Alloc<CueAimNetMessage>(this);

		msg.cueAim = whiteBallController.GetFinalAimDirection();

		NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
	}
	
	private void CreateBallPersonPotted()
	{
		BallPersonPottedMessage msg = MemoryPoolManager.Alloc<BallPersonPottedMessage>(this);

		msg.holeIndex = this.generateBallPottedPocketIndex;

		NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
	}
	
    private void CreateBallPersonNonInteractiveState()
    {
		BallPersonNonInteractiveMessage msg = MemoryPoolManager.Alloc<BallPersonNonInteractiveMessage>(this);
		
		msg.x = rb.position.x;
		msg.y = rb.position.y;
		msg.z = rb.position.z;
		
		NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
	}

	private void CreateBallPersonRespawn()
	{
		BallPersonDoRespawnMessage msg = MemoryPoolManager.Alloc<BallPersonDoRespawnMessage>(this);

		msg.forceMultiplier = generateBallRespawnForceMultiplier;

		NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
	}
	
    /// <summary>
    /// Skipped while the debug feedback loop option is on.
    /// </summary>
    private void OnPlayerFired(BallPerson bp, float angle, float speed, bool backSpin = false)
    {
        if (NetLobbyManager.GetInstance().debugOptions.feedbackLoop == true) return;

		BallPersonFiredNetMessage msg = MemoryPoolManager.Alloc<BallPersonFiredNetMessage>(this);

        msg.angle = angle;
        msg.speed = speed;
        msg.backSpin = backSpin;

        NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
    }

    #region statics
    /// <summary>
    /// Collects every other ball whose body lies strictly within minDist of this ball's refreshed
    /// cached position. Count as ignoreType or onlyType disables that filter, and inactive balls
    /// are included.
    /// </summary>
    public static List<BallPerson> GetBallsWithinRadius(BallPerson _ballPerson, float minDist, BallPersonType ignoreType = BallPersonType.Count, BallPersonType onlyType = BallPersonType.Count, BallPerson ignoreSpecific = null, BallPerson ignoreSpecific2 = null)
    {
        List<BallPerson> _ballPersons = new List<BallPerson>();

        float minDistSQ = minDist * minDist;

		_ballPerson.UpdatePositionStore();
        
        for (int i = BallManager.Instance.ballPersonList.Count - 1; i >= 0; i--)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];

            if (ball != _ballPerson && ball != ignoreSpecific && ball != ignoreSpecific2 && ball.ballPersonType != ignoreType && (onlyType == BallPersonType.Count || ball.ballPersonType == onlyType))
            {
                float distance = Vector3.SqrMagnitude(ball.rb.transform.position - _ballPerson.positionStore);
                if(distance < minDistSQ)
                {
                    _ballPersons.Add(ball);
                }
            }
        }

        return _ballPersons;
    }

    /// <summary>
    /// Same search from a point, with no self-exclusion.
    /// </summary>
    public static List<BallPerson> GetBallsWithinRadius(Vector3 _pos, float minDist, BallPersonType ignoreType = BallPersonType.Count, BallPersonType onlyType = BallPersonType.Count, BallPerson ignoreSpecific = null, BallPerson ignoreSpecific2 = null)
    {
        List<BallPerson> _ballPersons = new List<BallPerson>();

        float minDistSQ = minDist * minDist;

        for (int i = BallManager.Instance.ballPersonList.Count - 1; i >= 0; i--)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];

            if (ball != ignoreSpecific && ball != ignoreSpecific2 && ball.ballPersonType != ignoreType && (onlyType == BallPersonType.Count || ball.ballPersonType == onlyType))
            {
                float distance = Vector3.SqrMagnitude(ball.rb.transform.position - _pos);
                if (distance < minDistSQ)
                {
                    _ballPersons.Add(ball);
                }
            }
        }

        return _ballPersons;
    }

    /// <summary>
    /// Nearest active ball within minDist, optionally only one with line of sight. Each hit shrinks
    /// the search radius, so only a closer ball can replace it. Returns null when none qualifies.
    /// </summary>
    public static BallPerson GetClosestBall(BallPerson _ballPerson, float minDist, BallPersonType ignoreType = BallPersonType.Count, BallPersonType onlyType = BallPersonType.Count, BallPerson ignoreSpecific = null, BallPerson ignoreSpecific2 = null, bool lineOfSight = false)
    {
        BallPerson _ballPerson2 = null;
        
        float minDistSQ = minDist * minDist;

		_ballPerson.UpdatePositionStore();
        
        for (int i = BallManager.Instance.ballPersonList.Count - 1; i >= 0; i--)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];

            if (ball != _ballPerson && ball.gameObject.activeSelf == true && ball != ignoreSpecific && ball != ignoreSpecific2 && ball.ballPersonType != ignoreType && (onlyType == BallPersonType.Count || ball.ballPersonType == onlyType))
            {
                float distance = Vector3.SqrMagnitude(ball.rb.transform.position - _ballPerson.positionStore);
                if(minDistSQ == -1 || distance < minDistSQ)
                {
                    if (lineOfSight == false || ball.HasDirectLineOfSightTo(_ballPerson))
                    {
                        minDistSQ = distance;
                        _ballPerson2 = ball;
                    }
                }
            }
        }

        return _ballPerson2;
    }

    /// <summary>
    /// Also requires the candidate to be standing and walking at least minWalkSpeed.
    /// </summary>
    public static BallPerson GetClosestStandingBall(BallPerson _ballPerson, float minDist, BallPersonType ignoreType = BallPersonType.Count, BallPersonType onlyType = BallPersonType.Count, BallPerson ignoreSpecific = null, BallPerson ignoreSpecific2 = null, bool lineOfSight = false, float minWalkSpeed = 0)
    {
        BallPerson _ballPerson2 = null;
        
        float minDistSQ = minDist * minDist;

		_ballPerson.UpdatePositionStore();
        
        for (int i = BallManager.Instance.ballPersonList.Count - 1; i >= 0; i--)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];

            if (ball != _ballPerson && ball.gameObject.activeSelf == true && ball != ignoreSpecific && ball != ignoreSpecific2 && ball.ballPersonType != ignoreType && (onlyType == BallPersonType.Count || ball.ballPersonType == onlyType) &&
                ball.isStanding() && ball.currentWalkSpeed >= minWalkSpeed)
            {
                float distance = Vector3.SqrMagnitude(ball.rb.transform.position - _ballPerson.positionStore);
                if (minDistSQ == -1 || distance < minDistSQ)
                {
                    if (lineOfSight == false || ball.HasDirectLineOfSightTo(_ballPerson))
                    {
                        minDistSQ = distance;
                        _ballPerson2 = ball;
                    }
                }
            }
        }

        return _ballPerson2;
    }

    /// <summary>
    /// Point version. It does not check whether a ball is active.
    /// </summary>
    public static BallPerson GetClosestBall(Vector3 newPos, float minDist, BallPersonType ignoreType = BallPersonType.Count, BallPersonType onlyType = BallPersonType.Count, BallPerson ignoreSpecific = null, BallPerson ignoreSpecific2 = null)
    {
        BallPerson _ballPerson = null;

        float minDistSQ = minDist * minDist;

        for (int i = BallManager.Instance.ballPersonList.Count - 1; i >= 0; i--)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];

            if(ball != ignoreSpecific && ball != ignoreSpecific2 && ball.ballPersonType != ignoreType && (onlyType == BallPersonType.Count || ball.ballPersonType == onlyType))
            {
                float distance = Vector3.SqrMagnitude(ball.rb.transform.position - newPos);
                if(minDistSQ == -1 || distance < minDistSQ)
                {
                    minDistSQ = distance;
                    _ballPerson = ball;
                }
            }
        }

        return _ballPerson;
    }

    /// <summary>
    /// Skips balls that cannot wear hats and, when asked, balls already wearing one. Vertical
    /// distance counts half.
    /// </summary>
    public static BallPerson GetClosestBallThatCanWearHats(Vector3 newPos, float minDist, bool ignoreBallsWearingHats, BallPersonType ignoreType = BallPersonType.Count, BallPersonType onlyType = BallPersonType.Count, BallPerson ignoreSpecific = null, BallPerson ignoreSpecific2 = null)
    {
        BallPerson _ballPerson = null;

        float minDistSQ = minDist * minDist;

        for (int i = BallManager.Instance.ballPersonList.Count - 1; i >= 0; i--)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];

            if (ball.canWearHats == false || (ignoreBallsWearingHats && ball.hat != null)  || ball == ignoreSpecific || ball == ignoreSpecific2 || ball.ballPersonType == ignoreType || (onlyType != BallPersonType.Count && ball.ballPersonType != onlyType))
            {
                continue;
            }

            Vector3 ballPos = ball.rb.transform.position - newPos;
            ballPos.y *= 0.5f;// look at ballpeople on ta a slightly lower level
            float distance = ballPos.sqrMagnitude;

            if (minDistSQ == -1 || distance < minDistSQ)
            {
                minDistSQ = distance;
                _ballPerson = ball;
            }
        }

        return _ballPerson;
    }

    /// <summary>
    /// Compares on the XZ plane by copying each candidate's height into the query point.
    /// </summary>
    public static BallPerson GetClosestBallIgnoreY(Vector3 newPos, float minDist, BallPersonType ignoreType = BallPersonType.Count, BallPersonType onlyType = BallPersonType.Count, BallPerson ignoreSpecific = null, BallPerson ignoreSpecific2 = null)
    {
        BallPerson _ballPerson = null;

        float minDistSQ = minDist * minDist;

        for (int i = BallManager.Instance.ballPersonList.Count - 1; i >= 0; i--)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];

            if (ball != ignoreSpecific && ball != ignoreSpecific2 && ball.ballPersonType != ignoreType && (onlyType == BallPersonType.Count || ball.ballPersonType == onlyType))
            {
                newPos.y = ball.GetY();
                float distance = Vector3.SqrMagnitude(ball.GetPosition() - newPos);
                if (minDistSQ == -1 || distance < minDistSQ)
                {
                    minDistSQ = distance;
                    _ballPerson = ball;
                }
            }
        }

        return _ballPerson;
    }

    /// <summary>
    /// Same as the point search, but frozen balls are skipped.
    /// </summary>
    public static BallPerson GetClosestNonFrozenBall(Vector3 newPos, float minDist, BallPersonType ignoreType = BallPersonType.Count, BallPersonType onlyType = BallPersonType.Count, BallPerson ignoreSpecific = null, BallPerson ignoreSpecific2 = null)
    {
        BallPerson _ballPerson = null;

        float minDistSQ = minDist * minDist;

        for (int i = BallManager.Instance.ballPersonList.Count - 1; i >= 0; i--)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];

            if (ball.freeze == false && ball != ignoreSpecific && ball != ignoreSpecific2 && ball.ballPersonType != ignoreType && (onlyType == BallPersonType.Count || ball.ballPersonType == onlyType))
            {
                float distance = Vector3.SqrMagnitude(ball.rb.transform.position - newPos);
                if (minDistSQ == -1 || distance < minDistSQ)
                {
                    minDistSQ = distance;
                    _ballPerson = ball;
                }
            }
        }

        return _ballPerson;
    }

    /// <summary>
    /// Also requires hat presence to match wearingHat.
    /// </summary>
    public static BallPerson GetClosestNonFrozenWithHat(Vector3 newPos, float minDist, bool wearingHat, BallPersonType ignoreType = BallPersonType.Count, BallPersonType onlyType = BallPersonType.Count, BallPerson ignoreSpecific = null, BallPerson ignoreSpecific2 = null)
    {
        BallPerson _ballPerson = null;

        float minDistSQ = minDist * minDist;

        for (int i = BallManager.Instance.ballPersonList.Count - 1; i >= 0; i--)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];

            if (ball.freeze == false && ball != ignoreSpecific && ball != ignoreSpecific2 && ball.ballPersonType != ignoreType && (onlyType == BallPersonType.Count || ball.ballPersonType == onlyType))
            {
                // in or not in
                if (wearingHat != (ball.hat != null))
                {
                    continue;
                }

                float distance = Vector3.SqrMagnitude(ball.rb.transform.position - newPos);
                if (minDistSQ == -1 || distance < minDistSQ)
                {
                    minDistSQ = distance;
                    _ballPerson = ball;
                }
            }
        }

        return _ballPerson;
    }

    /// <summary>
    /// Marker of the nearest pocket that is not excluded from searches. The default minDist squares
    /// to infinity, so any pocket qualifies.
    /// </summary>
    public static GameObject GetClosestHole(Vector3 newPos, float minDist = float.MaxValue)
    {
        float minDistSQ = minDist * minDist;

        GameObject _holeMarker = null;

        for (int hI = TableManager.GetPocketCount() - 1; hI >= 0; hI--)
        {
            TablePoly.TableHole th = TableManager.instance.GetPocket(hI);

            if (th.ignoreInSearches)
            {
                continue;
            }

            GameObject holeMarker = th.holeMarker;
            float distance = Vector3.SqrMagnitude(holeMarker.transform.position - newPos);
            if (minDistSQ == -1 || distance < minDistSQ)
            {
                minDistSQ = distance;
                _holeMarker = holeMarker;
            }
        }

        return _holeMarker;
    }

    /// <summary>
    /// Considers only pockets whose pot log is not empty.
    /// </summary>
    public static TablePoly.TableHole GetClosestHoleWithPottedBalls(Vector3 newPos, float minDist)
    {
        float minDistSQ = minDist * minDist;

        TablePoly.TableHole _hole = null;
        int markerCount = TableManager.GetPocketCount();

        for (int hI = markerCount - 1; hI >= 0; hI--)
        {
            TablePoly.TableHole th = TableManager.instance.GetPocket(hI);

            if (th.ignoreInSearches || th.GetPotLogCount() == 0)
            {
                continue;
            }

            GameObject holeMarker = th.holeMarker;
            float distance = Vector3.SqrMagnitude(holeMarker.transform.position - newPos);
            if (minDistSQ == -1 || distance < minDistSQ)
            {
                minDistSQ = distance;
                _hole = th;
            }
        }

        return _hole;
    }
    #endregion

    /// <summary>
    /// Tears down in order. It unregisters from the network, fires and clears the delegates, drops
    /// the poly helpers and the black-ball slot, and detaches the animation callback. It then
    /// removes references to this ball from other balls (pins, walk targets, queued actions),
    /// removes the hat, destroys behaviours and audio, leaves the shared list, destroys the aim
    /// circle and shadow, and frees the white-ball slot.
    /// </summary>
    void OnDestroy()
    {
        isDestroyed = true;

        if (this.netObjectId != NetworkObjID.NET_ID_NULL)
        {
            NetLobbyManager.GetInstance().UnregisterNetObject(this.netObjectId);
            this.netObjectId = NetworkObjID.NET_ID_NULL;
        }

        if (OnDestroyDelegate != null)
        {
            OnDestroyDelegate.Invoke(this);
        }

        ClearDelegates();

        #region poly
        polyFollower = null;
        polyWalker = null;
        #endregion

        if (BlackBall == this)
            BlackBall = null;
        
        if (animationManager != null)
        {
            animationManager.reportStateEnterFunction = null;
            animationManager = null;
            animator = null;
        }

        // A failure while updating other balls is logged and swallowed, so the rest of the
        // teardown still runs.
        try
        {
            if(ballActions != null)
            {
                ballActions.Clear(false);
                ballActions.destroyed = true;
            }

            for (int bpI = 0; bpI < BallManager.Instance.ballPersonList.Count; bpI++)
            {
                BallPerson loopBallPerson = BallManager.Instance.ballPersonList[bpI];

                if (!loopBallPerson.isActiveAndEnabled)
                {
                    continue;
                }

                if (loopBallPerson.pinToTransform != null && loopBallPerson.pinToTransform.IsChildOf(transform))
                {
                    loopBallPerson.RemovePin();
                }

                if (loopBallPerson.currentWalkTarget != null && loopBallPerson.currentWalkTarget.active && loopBallPerson.currentWalkTarget.targetType == WalkTarget.TargetType.TargetTypeGameObject && loopBallPerson.currentWalkTarget.TargetGameObject.transform.IsChildOf(transform))
                {
                    loopBallPerson.ClearWalkTarget();
                }

                if (loopBallPerson.ballActions != null && !loopBallPerson.ballActions.destroyed)
                {
                    loopBallPerson.ballActions.RemoveReferencesTo(this);
                }
            }
        }
        catch
        {
            Debug.Log("An error occurred tidying up ballActions OnDispose");
        }

        try
        {
            if (hat != null && hat.gameObject.activeInHierarchy)
            {
                // The hat's flags are read through a reference taken before RemoveHat runs.
                BallHat removedHat = hat;
                hat.RemoveHat();
                if (removedHat.keepOnForRoll || !removedHat.respawnIfFall)
                {
                    Destroy(hat);
                }
            }
        }
        catch
        {
        }

        for (int i = ballBehaviours.Count - 1; i >= 0; i--)
        {
            BallBehaviour bb = ballBehaviours[i];
            bb.OnDestroy();
        }

        audioManager.EndLoopingSounds();
        audioManager = null;

        ballBehaviours.Clear();

        // Goes through the setter, so the pocket marker leaves camera focus.
        currentPocket = null;

        BallManager.RemoveFromBallList(this);

        Destroy(aimCircle);

        Destroy(shadow);

        // Only the owner of the WhiteBalls slot clears it.
        if (playerControlled)
        {
            int idx = whiteBallController.PlayerIndex;

            if (BallPerson.WhiteBalls[idx - 1] == this)
            {
                BallPerson.WhiteBalls[idx - 1] = null;
            }
        }
    }
    
    /// <summary>
    /// Unsubscribes each handler of each event one by one. Removing every handler leaves each event
    /// field null.
    /// </summary>
    private void ClearDelegates()
    {
        if(OnDelegateHitOtherBall != null)
        {
            foreach(var existingDelegate in OnDelegateHitOtherBall.GetInvocationList())
            {
                OnDelegateHitOtherBall -= (DoubleBallPersonDelegate)existingDelegate;
            }
        }

        if(OnDelegateCollisionEnter != null)
        {
            foreach(var existingDelegate in OnDelegateCollisionEnter.GetInvocationList())
            {
                OnDelegateCollisionEnter -= (CollisionDelegate)existingDelegate;
            }
        }
        if(OnDelegateCollisionExit != null)
        {
            foreach(var existingDelegate in OnDelegateCollisionExit.GetInvocationList())
            {
                OnDelegateCollisionExit -= (CollisionDelegate)existingDelegate;
            }
        }
        if(OnDelegateCollisionStay != null)
        {
            foreach(var existingDelegate in OnDelegateCollisionStay.GetInvocationList())
            {
                OnDelegateCollisionStay -= (CollisionDelegate)existingDelegate;
            }
        }
        if(OnDelegateTriggerEnter != null)
        {
            foreach(var existingDelegate in OnDelegateTriggerEnter.GetInvocationList())
            {
                OnDelegateTriggerEnter -= (TriggerDelegate)existingDelegate;
            }
        }
        if(OnDelegateTriggerExit != null)
        {
            foreach(var existingDelegate in OnDelegateTriggerExit.GetInvocationList())
            {
                OnDelegateTriggerExit -= (TriggerDelegate)existingDelegate;
            }
        }
        if(OnDelegateAnimationEvent != null)
        {
            foreach(var existingDelegate in OnDelegateAnimationEvent.GetInvocationList())
            {
                OnDelegateAnimationEvent -= (AnimationEventDelegate)existingDelegate;
            }
        }
        if(OnDestroyDelegate != null)
        {
            foreach(var existingDelegate in OnDestroyDelegate.GetInvocationList())
            {
                OnDestroyDelegate -= (BallPersonDelegate)existingDelegate;
            }
        }
        if (OnStartDelegate != null)
        {
            foreach (var existingDelegate in OnStartDelegate.GetInvocationList())
            {
                OnStartDelegate -= (BallPersonDelegate)existingDelegate;
            }
        }
    }
	
	/// <summary>
	/// Compares the squared speed of the last step with minVel squared; the default 60 means above
	/// 3600.
	/// </summary>
	internal bool isFastEnoughToKnockOver(float minVel = 60f)
	{
		return Vector3.SqrMagnitude(velocityLastUpdate) > (minVel * minVel);
	}

	private static string[] ballPersonTypeNames;
	
	/// <summary>
	/// Built once. Entries follow BallPersonType order, so a name's index is its enum value; slots
	/// with no name stay null.
	/// </summary>
	public static string[] BallPersonTypeNames
	{
		get
		{
			if(ballPersonTypeNames == null)
			{
				ballPersonTypeNames = new string[(int)BallPersonType.Count];

				ballPersonTypeNames[0] = "White";
				ballPersonTypeNames[1] = "Red";
				ballPersonTypeNames[2] = "Yellow";
				ballPersonTypeNames[3] = "Muscle";
				ballPersonTypeNames[4] = "Pink";
				ballPersonTypeNames[5] = "Roller";
				ballPersonTypeNames[6] = "Goalie";
				ballPersonTypeNames[7] = "Scream";
				ballPersonTypeNames[8] = "Ghost";
				ballPersonTypeNames[9] = "Black";
				ballPersonTypeNames[10] = "Ballet";
				ballPersonTypeNames[11] = "Bear";
				ballPersonTypeNames[12] = "Fish";
				ballPersonTypeNames[13] = "Critter";
				ballPersonTypeNames[14] = "Skeleton";
				ballPersonTypeNames[15] = "Grizzley";
				ballPersonTypeNames[16] = "Survivor";
				ballPersonTypeNames[17] = "Stone";
				ballPersonTypeNames[18] = "Wrestler";
				ballPersonTypeNames[19] = "Jawa";
				ballPersonTypeNames[20] = "Spider";
				ballPersonTypeNames[21] = "Horse";
				ballPersonTypeNames[23] = "Chicken";
				ballPersonTypeNames[24] = "Prisoner";
				ballPersonTypeNames[25] = "Lava";
				ballPersonTypeNames[26] = "Mushroom";
				ballPersonTypeNames[27] = "Electro";
				ballPersonTypeNames[28] = "Knight";
				ballPersonTypeNames[29] = "Rat";
				ballPersonTypeNames[30] = "Thief";
				ballPersonTypeNames[31] = "Pea";
				ballPersonTypeNames[32] = "BandVolvo";
				ballPersonTypeNames[33] = "Bonus";
			}

			return ballPersonTypeNames;
		}
	}

    /// <summary>
    /// Unknown names fall back to Red.
    /// </summary>
    public static BallPersonType TypeFromName(string name)
    {
        int x = System.Array.IndexOf(BallPersonTypeNames, name);
        if (x >= 0)
        {
            return (BallPersonType)x;
        }

        return BallPersonType.Red;
    }

    private static Color[] ballPersonTypeColours;

	/// <summary>
	/// Built once and indexed by type. Entries with no value keep the default zero colour.
	/// </summary>
	public static Color[] BallPersonTypeColours
	{
		get
		{
			if(ballPersonTypeColours == null)
			{
				ballPersonTypeColours = new Color[(int)BallPersonType.Count];
				
				ballPersonTypeColours[0] = new Color(1f,1f,1f,1f);
				ballPersonTypeColours[1] = new Color(229f/255f,52f/255f,48f/255f);
				ballPersonTypeColours[2] = new Color(237f/255f,191f/255f,15f/255f);
				ballPersonTypeColours[3] = new Color(56f/255f,45f/255f,84f/255f);
				ballPersonTypeColours[4] = new Color(237f/255f,124f/255f,168f/255f);
				ballPersonTypeColours[5] = new Color(1f,104f/255f,55f/255f);
				ballPersonTypeColours[6] = new Color(58f/255f,173f/255f,96f/255f);
				ballPersonTypeColours[7] = new Color(45f/255f,122f/255f,133f/255f);
				ballPersonTypeColours[8] = new Color(189f/255f,219f/255f,214/255f);
				ballPersonTypeColours[9] = new Color(0.2f,0.2f,0.2f,1f);
				ballPersonTypeColours[10] = new Color(1f,0.8f,0.6f,1f);
				ballPersonTypeColours[11] = new Color(71f/255f,10f/255f,39f/255f);
				ballPersonTypeColours[12] = new Color(193f/255f,88f/255f,88f/255f);
				ballPersonTypeColours[13] = new Color(193f/255f,88f/255f,88f/255f);
				ballPersonTypeColours[14] = new Color(193f/255f,88f/255f,88f/255f);
				ballPersonTypeColours[15] = new Color(81f/255f,49f/255f,6f/255f);
				ballPersonTypeColours[16] = new Color(24f/255f,210f/255f,6f/255f);
				ballPersonTypeColours[17] = new Color(147f/255f,122f/255f,162f/255f);
				ballPersonTypeColours[18] = new Color(183f/255f,0f,110f/255f);
				ballPersonTypeColours[19] = new Color(55f/255f,102f/255f,207f/255f);
				ballPersonTypeColours[20] = new Color(59f/255f,95f/255f,77f/255f);
				ballPersonTypeColours[21] = new Color(218f/255f,98f/255f,75f/255f);
				ballPersonTypeColours[23] = new Color(1f,1f,1f,1f);
				ballPersonTypeColours[24] = new Color(1f,1f,1f,1f);
				ballPersonTypeColours[25] = new Color(1f,1f,1f,1f);
				ballPersonTypeColours[26] = new Color(89f/255f,109f/255f,148f/255f);
				ballPersonTypeColours[27] = new Color(1f,1f,1f,1f);
				ballPersonTypeColours[28] = new Color(72f/255f,88f/255f,119f/255f);
				ballPersonTypeColours[29] = new Color(55f/255f,46f/255f,84f/255f);
				ballPersonTypeColours[30] = new Color(170/255f, 170/255f, 190/255f);
				ballPersonTypeColours[31] = new Color(58f/255f,173f/255f,96f/255f);
				ballPersonTypeColours[32] = new Color(56f/255f,45f/255f,84f/255f);
				ballPersonTypeColours[33] = new Color(56f/255f,45f/255f,84f/255f);
			}
			
			return ballPersonTypeColours;
		}
	}
	
	[HideInInspector]
	[SerializeField]
	public WalkTarget currentWalkTarget;

    /// <summary>
    /// Accepts the new target when there is no active target or when its priority is at least the
    /// current one's, so equal priority replaces. Accepting activates the target and binds it to
    /// this ball.
    /// </summary>
    public bool requestChangeToCurrentWalkTarget(WalkTarget walkTarget)
    {
        if (currentWalkTarget == null || !currentWalkTarget.active || currentWalkTarget.priority <= walkTarget.priority)
        {
            currentWalkTarget = walkTarget;
            currentWalkTarget.active = true;
            currentWalkTarget.ballPerson = this;
            return true;
        }

        return false;
    }

    /// <summary>
    /// closeUpOnly routes the sound to the audio manager's low-range source instead of this ball's
    /// AudioSource.
    /// </summary>
    internal void PlaySound(string _name, bool closeUpOnly = false)
    {
        if (closeUpOnly == true)
        {
            SFXController.Play(_name, audioManager.audioLowRange);
        }
        else
        {
            SFXController.Play(_name, this.audioSource);
        }
    }

    internal void PlaySound(int _name, bool closeUpOnly = false)
    {
        if (closeUpOnly == true)
        {
            SFXController.Play(_name, audioManager.audioLowRange);
        }
        else
        {
            SFXController.Play(_name, this.audioSource);
        }
    }

    /// <summary>
    /// Configures the shared temp target and requests it. A higher-priority active target can
    /// refuse the request, and the result is not returned.
    /// </summary>
    public void WalkTo(Vector3 targetPosition, float speed = 12f, float minDist = 18f, bool cancelOnCollide = true, Notifier notifier = null)//Namely for story so made quite controllable 
    {
        tempWalkTarget.setTarget(targetPosition);
        tempWalkTarget.speed = speed;
        tempWalkTarget.minDist = minDist;
        tempWalkTarget.notifier = notifier;
        tempWalkTarget.cancelIfKnocked = cancelOnCollide;

        requestChangeToCurrentWalkTarget(tempWalkTarget);
    }

    public void WalkTo(Transform targetTransform, float speed = 12f, float minDist = 18f, bool cancelOnCollide = true, Notifier notifier = null)//Namely for story so made quite controllable 
    {
        tempWalkTarget.setTarget(targetTransform.gameObject);
        tempWalkTarget.speed = speed;
        tempWalkTarget.minDist = minDist;
        tempWalkTarget.notifier = notifier;
        tempWalkTarget.cancelIfKnocked = cancelOnCollide;

        requestChangeToCurrentWalkTarget(tempWalkTarget);
    }

    /// <summary>
    /// Deactivates the target but keeps the object, so the next request is always accepted.
    /// </summary>
    public void ClearWalkTarget()
    {
        if(currentWalkTarget != null)
        {
            currentWalkTarget.TargetGameObject = null;
            currentWalkTarget.active = false;
        }
    }

    /// <summary>
    /// Sets the IdleAnim parameter to a random index from 0 to IdleAnimCount - 1, because
    /// Random.Range with integers excludes the top; with the default count of 1 it is always 0.
    /// </summary>
    public void SetRandomIdleValue()
    {
		int a = UnityEngine.Random.Range(0, IdleAnimCount);
		if(a == 5) // END STATE ON TICK BOXES
		{
			a = UnityEngine.Random.Range(0, IdleAnimCount);
		}

        animator.SetFloat(KEY.IdleAnim, (float)UnityEngine.Random.Range(0, IdleAnimCount));
        
    }

    public void SetIdleValue(int newIdle)
    {
        animator.SetFloat(KEY.IdleAnim, (float)newIdle);
    }

    /// <summary>
    /// 1 unless SetupBallType sets 6 or 3 for the type.
    /// </summary>
    private int IdleAnimCount = 1;

    [HideInInspector]
	public float UniqueStartPosition = -1f;

	public float VelocityToDistance(Vector3 vel)
	{
		return(PridedexUtils.GetEstimatedDistanceTravelled(vel.magnitude, 4.35f));
	}

    /// <summary>
    /// Kept in order of addition. Updates and most notifications walk it from the end, so later
    /// additions get first say and can stop earlier ones.
    /// </summary>
    private List<BallBehaviour> ballBehaviours = new List<BallBehaviour>();

    /// <summary>
    /// One shared result object. NotifyDirectionChange, GetClosestBallCollision,
    /// GetClosestPocketCollision, GetAngleAdjustmentForAvoidance and HasDirectLineOfSightTo all
    /// overwrite it, so a caller must use a result before the next query.
    /// </summary>
    BallCollisionData ballCollisionDataTemp;

    /// <summary>
    /// Predicts the next hit after a change of direction. It takes the closest ball along
    /// newDirection, or else a pocket within 15 extra units of width and the distance the current
    /// speed carries. A predicted pocket is broadcast as the one this ball is heading for.
    /// </summary>
    public BallCollisionData NotifyDirectionChange(Vector3 newDirection)
    {
        ballCollisionDataTemp._otherBall = null;
        ballCollisionDataTemp.otherObject = null;
        ballCollisionDataTemp.otherAimObject = null;
        ballCollisionDataTemp.collided = false;

        ballCollisionDataTemp = GetClosestBallCollision(newDirection, 1);

        if (ballCollisionDataTemp.collided == false)
        {
            ballCollisionDataTemp = GetClosestPocketCollision(rb.velocity, 15, VelocityToDistance(rb.velocity));

            if (ballCollisionDataTemp.collided)
            {
                notifyAllBallHeadingForPocket(this, TableManager.instance.GetPocket(ballCollisionDataTemp.otherObject));

                if (ballPersonType != BallPersonType.White)
                {

                }
            }
        }

        return ballCollisionDataTemp;
    }

    /// <summary>
    /// Projects each eligible ball centre onto the ray from this ball (direction times 100) and
    /// keeps those within a diameter times radiusMultiplier of the line, choosing the one whose
    /// closest point is nearest. Extra aim items compete the same way. For the winner it computes
    /// the contact point, how far off-centre the hit is (0 straight, 1 grazing), and a bounce
    /// direction turned up to 45 degrees toward the side of the offset.
    /// </summary>
    public BallCollisionData GetClosestBallCollision(Vector3 direction, float radiusMultiplier = 1f)
    {
        ballCollisionDataTemp.collided = false;
        ballCollisionDataTemp._otherBall = null;
        ballCollisionDataTemp.otherAimObject = null;
        ballCollisionDataTemp.otherObject = null;
        
        float minDistanceSQ = -1;

        if (direction == Vector3.zero)
        {
            return ballCollisionDataTemp;
        }

        direction *= 100f;
        float checkDist = ballRadius * 2f * radiusMultiplier;
        float checkDistSq = checkDist * checkDist;

		UpdatePositionStore();
        
        for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
        {
            BallPerson ball = BallManager.Instance.ballPersonList[i];
            // Skips inactive or airborne balls, balls flagged ignoreWhenAiming, and any more than
            // 15 units above or below.
            if (ball == this || !ball.isActiveAndEnabled || ball.isOnTable() == false || ball.ignoreWhenAiming == true || Mathf.Abs(ball.positionLastUpdate.y - positionStore.y) > 15)
            {
                continue;
            }


            float colX = 0f;
            float colZ = 0f;

			ball.UpdatePositionStore();
		
            float distFromCentre = PridedexUtils.getDistanceSquaredBetweenLineAndPoint(positionStore.x, positionStore.z, positionStore.x + direction.x, positionStore.z + direction.z, ball.positionStore.x, ball.positionStore.z, ref colX, ref colZ);
            
            if(distFromCentre < checkDistSq)
            {
                tv.Set(colX,positionStore.y,colZ);

                float tempDistanceSQ = PridedexUtils.Vector3XZSqrDistance( tv, positionStore);
                if(minDistanceSQ > tempDistanceSQ || minDistanceSQ == -1)//record closest ball , if we haven't recorded any use this one! and tell someone
                {
                    minDistanceSQ = tempDistanceSQ;

                    ballCollisionDataTemp._otherBall = ball;
                    ballCollisionDataTemp.otherObject = ball.gameObject;
                    ballCollisionDataTemp.otherRb = ball.rb;
                    ballCollisionDataTemp.otherRadius = ball.ballRadius;
                    ballCollisionDataTemp.collisionPoint = positionStore;
                    ballCollisionDataTemp.collisionPoint.x = colX - positionStore.x;
                    ballCollisionDataTemp.collisionPoint.z = colZ - positionStore.z;
                    ballCollisionDataTemp.ClosestPointToCenter = ball.positionStore;
                    ballCollisionDataTemp.ClosestPointToCenter.x = colX;
                    ballCollisionDataTemp.ClosestPointToCenter.z = colZ;

                    ballCollisionDataTemp.bounceDirection = ball.positionStore - positionStore;
                    ballCollisionDataTemp.distanceFromCenter = distFromCentre;
                    ballCollisionDataTemp.collided = true;
                }
            }
        }

        foreach (var ball in OtherAimItems)
        {
            if(ball == this || !ball.isActiveAndEnabled)
            {
                continue;
            }


            float colX = 0f;
            float colZ = 0f;

            float distFromCentre = PridedexUtils.getDistanceSquaredBetweenLineAndPoint(positionStore.x, positionStore.z, positionStore.x + direction.x, positionStore.z + direction.z, ball.rb.transform.position.x, ball.rb.transform.position.z, ref colX, ref colZ);

            if (distFromCentre < checkDistSq)
            {
                tv.x = colX;
                tv.y = positionStore.y;
                tv.z = colZ;

                float tempDistanceSQ = PridedexUtils.Vector3XZSqrDistance(tv, positionStore);
                if (minDistanceSQ > tempDistanceSQ || minDistanceSQ == -1)//record closest ball , if we haven't recorded any use this one! and tell someone
                {
                    minDistanceSQ = tempDistanceSQ;

                    ballCollisionDataTemp.otherAimObject = ball;                    
                    ballCollisionDataTemp.otherObject = ball.gameObject;
                    ballCollisionDataTemp.otherRb = ball.rb;
                    ballCollisionDataTemp.otherRadius = ball.ballRadius;
                    ballCollisionDataTemp.collisionPoint = positionStore;
                    ballCollisionDataTemp.collisionPoint.x = colX - positionStore.x;
                    ballCollisionDataTemp.collisionPoint.z = colZ - positionStore.z;
                    ballCollisionDataTemp.ClosestPointToCenter = ball.rb.transform.position;
                    ballCollisionDataTemp.ClosestPointToCenter.x = colX;
                    ballCollisionDataTemp.ClosestPointToCenter.z = colZ;

                    ballCollisionDataTemp.bounceDirection = ball.rb.transform.position - positionStore;
                    ballCollisionDataTemp.distanceFromCenter = distFromCentre;
                    ballCollisionDataTemp.collided = true;
                }
            }
        }


        // rayToCircle fills in the distance along the ray and the contact point against the two
        // radii combined.
        if (minDistanceSQ != -1)
        {
            PridedexUtils.rayToCircle(direction, ballCollisionDataTemp.otherRb.transform.position - positionStore, ballRadius + ballCollisionDataTemp.otherRadius, ref ballCollisionDataTemp.distanceFromOrigin, ref ballCollisionDataTemp.collisionPoint.x, ref ballCollisionDataTemp.collisionPoint.z);

            tempVector3 = rb.transform.position;
            tempVector3.x += ballCollisionDataTemp.collisionPoint.x;
            tempVector3.z += ballCollisionDataTemp.collisionPoint.z;

            ballCollisionDataTemp.distanceFromCenter = Mathf.Sqrt(ballCollisionDataTemp.distanceFromCenter);

            // For example, an offset of 2 (squared 4) with radii 3 and 3 gives 2 / 6, about 0.33,
            // and a bounce angle of about 15 degrees.
            ballCollisionDataTemp.collisionStraightPercent = (ballCollisionDataTemp.distanceFromCenter / (ballRadius + ballCollisionDataTemp.otherRadius));
            ballCollisionDataTemp.bounceAngle = ballCollisionDataTemp.collisionStraightPercent * (Mathf.PI / 4); // 45 degrees
            ballCollisionDataTemp.isOnLeft = PridedexUtils.IsOnLeft(ballCollisionDataTemp.bounceDirection, ballCollisionDataTemp.ClosestPointToCenter - ballCollisionDataTemp.otherRb.transform.position);
            if (ballCollisionDataTemp.isOnLeft)
            {
                ballCollisionDataTemp.bounceAngle *= -1;
            }

            // standard ponit to ball bounce answer dirction
            PridedexUtils.GetProjectedPoint2D(ballCollisionDataTemp.bounceDirection.x, ballCollisionDataTemp.bounceDirection.z, ballCollisionDataTemp.bounceAngle, ref ballCollisionDataTemp.bounceDirection);

            ballCollisionDataTemp.bounceDirection.Normalize();
        }

        return ballCollisionDataTemp;
    }

    /// <summary>
    /// Returns a steering angle in radians to miss the ball ahead. It is 0 with nothing in range,
    /// beyond maxDistance or equal to ignoreObject. A head-on hit gives up to 90 degrees, scaled by
    /// atan of distance over radius and signed by side. For example, off-centre 0.2 gives 0.8 *
    /// pi/2, about 1.26 rad, and at a distance of one radius the weight is 0.5, leaving about 0.63
    /// rad.
    /// </summary>
    public float GetAngleAdjustmentForAvoidance(Vector3 travelData, float maxDistance = float.MaxValue, GameObject ignoreObject = null)
    {
        ballCollisionDataTemp = GetClosestBallCollision(travelData, 1.5f);

        if (ballCollisionDataTemp.collided == false)
        {
            return 0;
        }

        if (ballCollisionDataTemp.distanceFromOrigin > maxDistance)
        {
            return 0;
        }

        if (ballCollisionDataTemp.otherObject != null)
        {
            if (ballCollisionDataTemp.otherObject == ignoreObject)
            {
                return 0;
            }
        }

        float rayPercent = ballCollisionDataTemp.collisionStraightPercent; // a percentage away from the center line with max collision of (0-1)

        if (rayPercent >= 0)
        {
            rayPercent = 1f - Mathf.Min(0.9f, rayPercent);
        }

        rayPercent *= (Mathf.PI / 2); // (90 degrees)

        float clampAt = (Mathf.PI / 2);
        
        float pullWeight = (clampAt - Mathf.Abs(Mathf.Atan(ballCollisionDataTemp.distanceFromOrigin / ballRadius))) / clampAt;// ease against smoothly as we aproach edge of our circle

        rayPercent *= pullWeight;


        if (!ballCollisionDataTemp.isOnLeft)
        {
            rayPercent *= -1;
        }
        return rayPercent;
    }

    /// <summary>
    /// Works like the ball search, but against pocket markers within 15 units of height, with a hit
    /// band of a diameter plus extraRadius, limited to maxDis along the ray. The stored point is
    /// half the offset from the marker to the ray's closest point.
    /// </summary>
    public BallCollisionData GetClosestPocketCollision(Vector3 direction, float extraRadius = 0, float maxDis = 200)
    {
        ballCollisionDataTemp.collided = false;
		
		bool retVal = false;

        float minDistanceSQ = maxDis * maxDis;


        if (direction == Vector3.zero)
        {
            return ballCollisionDataTemp;
        }

        UpdatePositionStore();

        direction *= 100f;
        float checkDist = (ballRadius * 2f) + extraRadius;
        float checkDistSq = checkDist * checkDist;
        int numPockets = TableManager.GetPocketCount();
        while (numPockets-- > 0)
        {
            TablePoly.TableHole th = TableManager.instance.GetPocket(numPockets);
            GameObject holeMarker = th.holeMarker.gameObject;

            if (Mathf.Abs(holeMarker.transform.position.y - positionStore.y) > 15 || th.ignoreInSearches)
            {
                continue;
            }

            float colX = 0;
            float colZ = 0;
            float distSqFromCentre = PridedexUtils.getDistanceSquaredBetweenLineAndPoint(positionStore.x, positionStore.z, positionStore.x + direction.x, positionStore.z + direction.z, holeMarker.transform.position.x, holeMarker.transform.position.z, ref colX, ref colZ);
            
            if(distSqFromCentre < checkDistSq)
            {
                tv.x = colX;
                tv.y = positionStore.y;
                tv.z = colZ;

                float tempDistanceSQ = PridedexUtils.Vector3XZSqrDistance( tv, positionStore);
                if (tempDistanceSQ < minDistanceSQ)//record closest ball , if we haven't recorded any use this one! and tell someone
                {
                    minDistanceSQ = tempDistanceSQ;
                    ballCollisionDataTemp.otherObject = holeMarker;
                    ballCollisionDataTemp.ClosestPointToCenter = holeMarker.transform.position;
                    ballCollisionDataTemp.ClosestPointToCenter.x = colX - ballCollisionDataTemp.ClosestPointToCenter.x;
                    ballCollisionDataTemp.ClosestPointToCenter.z = colZ - ballCollisionDataTemp.ClosestPointToCenter.z;
                    ballCollisionDataTemp.ClosestPointToCenter *= 0.5f;
                    ballCollisionDataTemp.collided = true;
					retVal = true;
                }
            }
        }

        return ballCollisionDataTemp;
    }

    /// <summary>
    /// If closer than minDistance to pos, walks travelDistance directly away, clamped to the table,
    /// at the default walk speed. Returns whether it did.
    /// </summary>
    public bool MoveFromPoint(Vector3 pos, float minDistance, float travelDistance, float easeOut = -1)
    {
        minDistance *= minDistance;

        pos -= rb.transform.position;
        pos.y = 0;

        if (pos.sqrMagnitude < minDistance)
        {
            pos.Normalize();
            pos *= -travelDistance;
            pos += rb.transform.position;

            LevelController.clampVectorToTable(ref pos, this);

            tempWalkTarget.setTarget(pos);
            tempWalkTarget.speed = defaultWalkSpeed;
            tempWalkTarget.easeOut = easeOut;

            requestChangeToCurrentWalkTarget(tempWalkTarget); // force it in

            return true;
        }
        return false;
    }

    /// <summary>
    /// Requests a walk only when farther than minDistance. A target off the table is pulled back
    /// toward the ball 2 units at a time until it lands on the table; for example, a target 9 away
    /// tries 7, 5, 3 and 1. If none lands, it is clamped. Returns true even if the request is
    /// refused.
    /// </summary>
    public bool MoveToPoint(Vector3 pos, float minDistance, float speed, float easeOut = -1, bool cancelIfKnocked = true, Notifier notifier = null)
    {
        tv = pos - positionStore;
        
        if (tv.sqrMagnitude > (minDistance * minDistance))
        {
            bool round = true;

            if (TableManager.instance.IsOverTablePoly(pos, true) == false)
            {
                float dist = tv.magnitude;
                tv /= dist;
                
                round = false;
                while (dist > 2.2f)
                {
                    dist -= 2f;
                    pos = positionStore + tv * dist;

                    if (TableManager.instance.IsOverTablePoly(pos, true) == true)
                    {
                        round = true;
                        break;
                    }
                }
            }

            if (round == false)
            {
                TableManager.instance.ClampVectorToTable(ref pos, this);
            }

            tempWalkTarget.setTarget(pos);
            tempWalkTarget.speed = speed;
            tempWalkTarget.minDist = minDistance;
            tempWalkTarget.easeOut = easeOut;
            tempWalkTarget.notifier = notifier;
            tempWalkTarget.cancelIfKnocked = cancelIfKnocked;

            requestChangeToCurrentWalkTarget(tempWalkTarget);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike the other move helpers, this returns whether the request was accepted.
    /// </summary>
    public bool MoveToObject(GameObject pos, float minDistance, float speed, float easeOut = -1, bool cancelIfKnocked = true, Notifier notifier = null)
    {
        tempWalkTarget.setTarget(pos);
        tempWalkTarget.speed = speed;
        tempWalkTarget.minDist = minDistance;
        tempWalkTarget.easeOut = easeOut;
        tempWalkTarget.notifier = notifier;
        tempWalkTarget.cancelIfKnocked = cancelIfKnocked;

        return requestChangeToCurrentWalkTarget(tempWalkTarget);
    }

    /// <summary>
    /// Steps sideways from a path. It picks a random perpendicular, and if a raycast finds
    /// something within travelDistance plus the radius it takes the other side. With
    /// ignoreIfCannotMove, a blocked other side gives up and returns false.
    /// </summary>
    public bool MoveFromPath(Vector3 path, float travelDistance, float speed, bool ignoreIfCannotMove = false, float easeOut = -1)
    {
        path.Normalize();

        float prevX = path.x;

        path.x = -path.z;

        path.z = prevX;

        if (UnityEngine.Random.value > 0.5f)
        {
            path *= -1f;
        }

        UpdatePositionStore();
        rayTemp.origin = positionStore;
        rayTemp.direction = path;

        path *= travelDistance;

        if (Physics.Raycast(rayTemp, out rayCastHitTemp, travelDistance + ballRadius))
        {
            path *= -1;

            if (ignoreIfCannotMove)
            {
                rayTemp.direction = path;
                if (Physics.Raycast(rayTemp, out rayCastHitTemp, travelDistance + ballRadius))
                {
                    return false;
                }
            }
        }

        path += positionStore;

        LevelController.clampVectorToTable(ref path, this);

        tempWalkTarget.speed = speed;
        tempWalkTarget.setTarget(path);
        tempWalkTarget.easeOut = easeOut;

        requestChangeToCurrentWalkTarget(tempWalkTarget); // force it in

        return true;
    }

    private int getCurrentPhysicsLayerMask
    {
        get
        {
            UpdateLayerMask();
            return currentPhysicsLayerMask;
        }
    }


    int previousLayer = -1;

    /// <summary>
    /// Builds a bitmask of the 32 layers that collide with the body's layer; for example, if only
    /// layer 2 is ignored, every bit but bit 2 is set.
    /// </summary>
    void UpdateLayerMask()
    {
        if (previousLayer != rb.gameObject.layer)
        {
            previousLayer = rb.gameObject.layer;
            currentPhysicsLayerMask = 0;

			for (int i = 0; i < 32; ++i)
			{
				if (!Physics.GetIgnoreLayerCollision(previousLayer, i))
				{
					currentPhysicsLayerMask |= (1 << i);
				}
			}
        }
    }

    /// <summary>
    /// Casts down from the body centre for 1.3 radii against layers the body collides with,
    /// ignoring triggers. A hit means the ball is on the table: it resets the jump flag and applies
    /// any pending landing layer.
    /// </summary>
    private void OnTableCheck()
    {
        rayTemp.origin = rb.transform.position;
        rayTemp.direction = Vector3.down;
        float checkDist = ballRadius * 1.3f;

        if (Physics.Raycast(rayTemp, out rayCastHitTemp, checkDist, getCurrentPhysicsLayerMask, QueryTriggerInteraction.Ignore))
        {
            _isOnBall = rayCastHitTemp.collider.gameObject.CompareTag("Sphere");

            _isOnTable = true;
            touchedGroundSinceJump = true;

            if(OnLandSetLayerTo != -1)
            {
                rb.gameObject.layer = OnLandSetLayerTo;
                OnLandSetLayerTo = -1; 
            }
        }
        else
        {
            _isOnBall = false;
            _isOnTable = false;
        }
    }

    /// <summary>
    /// -1 means no change is pending.
    /// </summary>
    internal int OnLandSetLayerTo = -1;
    internal int OnVelocityDownSetLayerTo = -1;

    public void MoveToLayer(int layerID)
    {
        rb.gameObject.layer = layerID;
    }

    /// <summary>
    /// Keeps pocket markers within maxDis for which the vector from the pocket to the ball points
    /// along direction, and returns the one with the highest cosine. Returns null when none
    /// qualifies.
    /// </summary>
    public GameObject GetBestHole(Vector3 direction, float maxDis = 200)
    {
        bool normalisedDir = false;
        float bestDot = 0;
        float minDistanceSQ = maxDis * maxDis;
        GameObject bestHole = null;
        for (int tI = TableManager.GetPocketCount() - 1; tI >= 0; tI--)
        {
            GameObject checkHole = TableManager.instance.GetPocketMarker(tI).gameObject;
            tempVector3 = rb.transform.position - checkHole.transform.position;

            float dot = Vector3.Dot(direction, tempVector3);
            if (dot > 0 && tempVector3.sqrMagnitude < minDistanceSQ)// i must be behind the direction to care
            {
                if (!normalisedDir)
                {
                    normalisedDir = true;
                    direction.Normalize();
                }

                tempVector3.Normalize();
                dot = Vector3.Dot(direction, tempVector3);
                if (dot > bestDot)
                {
                    bestDot = dot;
                    bestHole = checkHole;
                }
            }
        }

        return bestHole;
    }

    /// <summary>
    /// Keeps balls lying in front of this ball along direction and returns the one with the highest
    /// cosine, or null when none is in front.
    /// </summary>
    public BallPerson GetBestBall(Vector3 direction, BallPersonType ignoreType = BallPersonType.Count, BallPersonType onlyType = BallPersonType.Count, BallPerson ignoreBall = null)
    {
        bool normalisedDir = false;
        float bestDot = 0;
        BallPerson bestBall = null;

        foreach (var checkBallPerson in BallManager.Instance.ballPersonList)
        {
            if (checkBallPerson == this || ignoreType == checkBallPerson.ballPersonType || (onlyType != BallPersonType.Count&& onlyType != checkBallPerson.ballPersonType) || checkBallPerson == ignoreBall)
            {
                continue;
            }

            tempVector3 = checkBallPerson.GetPosition() - GetPosition();

            float dot = Vector3.Dot(direction, tempVector3);
            if (dot > 0)// i must be behind the direction to care
            {
                if (!normalisedDir)
                {
                    normalisedDir = true;
                    direction.Normalize();
                }

                tempVector3.Normalize();
                dot = Vector3.Dot(direction, tempVector3);
                if (dot > bestDot)
                {
                    bestDot = dot;
                    bestBall = checkBallPerson;
                }
            }
        }

        return bestBall;
    }

    /// <summary>
    /// A ball sitting exactly at position is skipped.
    /// </summary>
    public static BallPerson GetBestBall(Vector3 position, Vector3 direction, BallPersonType ignoreType = BallPersonType.Count, BallPersonType onlyType = BallPersonType.Count, BallPerson ignoreBall = null)
    {
        bool normalisedDir = false;
        float bestDot = 0;

        BallPerson bestBall = null;

        foreach (var checkBallPerson in BallManager.Instance.ballPersonList)
        {
            if (checkBallPerson.rb.transform.position == position || ignoreType == checkBallPerson.ballPersonType || (onlyType != BallPersonType.Count && onlyType != checkBallPerson.ballPersonType) || checkBallPerson == ignoreBall)
            {
                continue;
            }

            sTempVector3 = checkBallPerson.rb.transform.position - position;

            float dot = Vector3.Dot(direction, sTempVector3);
            if (dot > 0)// i must be behind the direction to care
            {
                if (!normalisedDir)
                {
                    normalisedDir = true;
                    direction.Normalize();
                }

                sTempVector3.Normalize();
                dot = Vector3.Dot(direction, sTempVector3);
                if (dot > bestDot)
                {
                    bestDot = dot;
                    bestBall = checkBallPerson;
                }
            }
        }

        return bestBall;
    }

    /// <summary>
    /// Static scratch vector shared by all instances.
    /// </summary>
    static Vector3 sTempVector3;

    /// <summary>
    /// True when the XZ angle to the point is within v degrees of facingAngle; DeltaAngle handles
    /// wrap-around.
    /// </summary>
    public bool IsFacing(Vector3 _position, float v)
    {

        float a = RugsUtilities.getAngleXZ(_position - positionStore);

        float b = Mathf.DeltaAngle(a, facingAngle);

        return Mathf.Abs(b) <= v;
    }

    /// <summary>
    /// The ball-path search must pick the other ball first. Then a physics raycast of up to 260
    /// units, excluding layer 2, must hit that ball's Rigidbody first.
    /// </summary>
    public bool HasDirectLineOfSightTo(BallPerson _otherBallPerson)
    {
        Vector3 rayDir = _otherBallPerson.rb.transform.position - rb.transform.position;
        ballCollisionDataTemp._otherBall = null;
        ballCollisionDataTemp.otherObject = null;
        ballCollisionDataTemp.collided = false;

        ballCollisionDataTemp = GetClosestBallCollision(rayDir, 1);

        if (ballCollisionDataTemp.collided == false)
        {
            return false;
        }
        else if (ballCollisionDataTemp._otherBall && ballCollisionDataTemp._otherBall == _otherBallPerson)
        {
            rayTemp.origin = positionStore;
            rayTemp.direction = rayDir;

            int hitMask = ~4;

            if (Physics.Raycast(rayTemp, out rayCastHitTemp, 260, hitMask))
            {
                if(rayCastHitTemp.rigidbody == _otherBallPerson.rb)
                {
                    return true;
                }
            }
            return false;
        }
        else// something else in the way
        {
            return false;
        }
    }

	/// <summary>
	/// Raycasts to the transform, excluding layer 2. A ray that hits nothing counts as seen, as
	/// does hitting the transform itself.
	/// </summary>
	public bool HasDirectLineOfSightTo(Transform _obj)
	{
        UpdatePositionStore();
        Vector3 rayDir = _obj.position - positionStore;

        rayTemp.origin = positionStore;
        rayTemp.direction = rayDir;

        int hitMask = ~4;

        if (Physics.Raycast(rayTemp, out rayCastHitTemp, rayDir.magnitude, hitMask))
        {
            if(rayCastHitTemp.transform == _obj)
            {
                return true;
            }
            return false;
        }
        else
		{
			return true;
		}
	}

    /// <summary>
    /// A Hole trigger marks the ball as over that pocket, unless the pocket is unknown or smaller
    /// than 0.8 radii. FallTrigger knocks the ball over and SitTrigger fires the Sitting trigger.
    /// Every trigger is passed to the delegate and broadcast.
    /// </summary>
    public void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Hole"))
		{
			_isOverHole = true;
			currentPocket = TableManager.instance.GetPocket(other.gameObject);

			if(currentPocket == null || currentPocket.currentSize < (ballRadius * 0.8f))
            {
                currentPocket = null;
                _isOverHole = false;
            }
            else if (currentPocket.ignoreInSearches == false)
            {
				CameraManager.instance.AddFocusItem(currentPocket.holeMarker, 2);
			}
		}
        
        if (other.CompareTag("FallTrigger"))
        {
            attemptKnockOver(100, true);
        }

        if (OnDelegateTriggerEnter != null)
        {
            OnDelegateTriggerEnter.Invoke(other);
        }

        if (other.CompareTag("SitTrigger"))
        {
            animator.SetTrigger("Sitting");
        }

        notifyAllTriggerEnter(this, other);
    }

    /// <summary>
    /// Leaving any Hole trigger clears the pocket, even if another hole trigger still overlaps.
    /// </summary>
    public void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Hole"))
        {
            _isOverHole = false;
            currentPocket = null;
        }

        if (OnDelegateTriggerExit != null)
        {
            OnDelegateTriggerExit.Invoke(other);
        }

        if (other.CompareTag("SitTrigger"))
        {
            animator.ResetTrigger("Sitting");
        }

        notifyAllTriggerExit(this, other);
    }

    public void NotifyPocketRemoved(TablePoly.TableHole hole)
    {
        if (hole == this.currentPocket)
        {
            _isOverHole = false;
            currentPocket = null;
        }
    }

    public void HoldRollForXSeconds(float seconds)
    {
        HoldRoll = true;
        holdRollCountDown = seconds;
    }
    
    public void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.CompareTag("Floor"))
        {
            _touchesOnSurface = 0;
        }

        if (OnDelegateCollisionExit != null)
        {
            OnDelegateCollisionExit.Invoke(collision);
        }
    }

    /// <summary>
    /// Floor contacts handle only the hole bounce and the return of physics control. Every other
    /// contact cuts vertical speed to 40%, classifies the hit and informs the delegate and the walk
    /// target. Non-ball contacts then handle cushions and hole backs and return. Ball hits update
    /// timers, unfreeze, broadcast, play a sound, may knock this ball over with transferred
    /// velocity, and build up aim correction.
    /// </summary>
    public void OnCollisionEnter(Collision collision)
    {
        BallPerson other = BallPersonHelpers.GetBallPersonFromCollision(collision);

        bool playerDoingCollison = other != null && other.playerControlled;

        BallCollisionType type;

		if (collision.gameObject.CompareTag("Floor"))
		{
            
			if(isOverHole() == true)
			{
				additionalPocketForceTimer = 1f;

				// The ball is bounced only when moving away from the pocket marker, with a dot
				// product below -0.25.
				if(Vector3.Dot(currentPocket.holeMarker.transform.position - rb.transform.position, rb.velocity) < -0.25f)
				{
					holeCollisionDampening = 0.5f;
				
					vector3Temp = rb.velocity;
					
					// Very fast (over 160) or slow (under 50) hits use 0.45. In between,
					// horizontal speed is capped at 4.5 pocket sizes, upward speed is raised to at
					// least 35, and the factor is random between 0.6 and 0.95.
					if(rb.velocity.sqrMagnitude > (160f * 160f))
					{
						holeCollisionDampening = 0.45f;
					}
					else if(rb.velocity.sqrMagnitude < (50f * 50f))
					{
						holeCollisionDampening = 0.45f;
					}
					else
					{
						tv2.x = vector3Temp.x;
						tv2.y = vector3Temp.z;
						
						float mag = Mathf.Min((currentPocket.currentSize * 4.5f), tv2.magnitude);
						
						tv2 = tv2.normalized * mag;
						
						vector3Temp.x = tv2.x;
						vector3Temp.z = tv2.y;
						vector3Temp.y = Mathf.Max(35f, rb.velocity.y);

						holeCollisionDampening = 0.6f + (UnityEngine.Random.value * 0.35f);
					}
					
					// A player ball in a pocket that is not the level's active pocket keeps its
					// direction, damped. Any other ball has its horizontal velocity reversed and
					// damped.
					if(playerControlled == true && currentPocket != LevelController.instance.ActivePocket)
					{
						vector3Temp.x *= holeCollisionDampening;
						vector3Temp.z *= holeCollisionDampening;
						vector3Temp.y *= 0.9f;
					}
					else
					{
						vector3Temp.x *= -holeCollisionDampening;
						vector3Temp.z *= -holeCollisionDampening;
					}
					
					rb.velocity = vector3Temp;
				}
			}
			else if(ControlPhysics == false && returnControlOfPhysicsOnLand == true)
			{
				ControlPhysics = true;
				returnControlOfPhysicsOnLand = false;
			}

			_touchesOnSurface++;
			return;
		}
		
		if(ControlPhysics == true)
		{
			vector3Temp = rb.velocity;
			
			vector3Temp.y *= 0.4f;
			
			rb.velocity = vector3Temp;
		}

        if (other != null)
        {
            if (playerDoingCollison)
            {
                type = BallCollisionType.BallPlayer;
            }
            else
            {
                type = BallCollisionType.Ball;
            }
        }
        else if (collision.gameObject.CompareTag("Cushion"))
        {
            type = BallCollisionType.Cushion;
        }
        else if (collision.gameObject.CompareTag("HoleBack"))
        {
            type = BallCollisionType.HoleBack;
        }
        else
        {
            type = BallCollisionType.Other;
        }

		// Other-type contacts report an impact of zero.
		float collisionMag = 0f;

        if (type != BallCollisionType.Other)
        {
			collisionMag = collision.relativeVelocity.magnitude;
        }

        if (OnDelegateCollisionEnter != null)
        {
            OnDelegateCollisionEnter.Invoke(collision);
        }

		if(currentWalkTarget != null && currentWalkTarget.active == true)
		{
			currentWalkTarget.NotifyKnocked(type, collisionMag, collision.gameObject, other);
		}

		if(other == null)
		{
			// Hitting non-ball geometry ends a jump.
			if(ballPersonState == BallPersonState.StateJump)
			{
                ballPersonState = BallPersonState.StateIdle;
			}

            if (ballPersonType == BallPersonType.White)
            {
                notifyAllWhiteBallHit(this, collision.gameObject);
            }

            if (type == BallCollisionType.HoleBack)
            {
                Vector3 velocity = rb.velocity;
                velocity.x *= 0.2f;
                velocity.z *= 0.2f;

                if (velocity.y > 0)
                {
                    velocity.y = 0;
                }

                rb.velocity = velocity;
            }
            else if (type == BallCollisionType.Cushion)
            {
                notifyBehavioursBallHitCushion(this, collision.gameObject);

                if (!isStanding())
                {
                    audioManager.PlaySound(BallAudioManager.AudioEventType.BallCollisionCushion, Mathf.Min(1f, collision.relativeVelocity.sqrMagnitude / 10000f));
                }
            }
            // A ball that is not standing, over a hole, loses 60% of its horizontal speed on any
            // non-ball contact.
            if (isOverHole() && !isStanding())
            {
                holeCollisionDampening = 0.4f;
                vector3Temp = rb.velocity;
                vector3Temp.x *= holeCollisionDampening;
                vector3Temp.z *= holeCollisionDampening;
                rb.velocity = vector3Temp;
            }
            NotifyDirectionChange(rb.velocity);
            return;//not really interested in collisions that aren't interesting
		}

        timeSinceBallCollision = 0;

        if (freezeUntilBallCollide)
        {
            freezeUntilBallCollide = false;
            freeze = false;

        }

        notifyAllBallHit(this, other);
        if (ballPersonType == BallPersonType.White)
        {
            notifyAllWhiteBallHit(this, collision.gameObject);
        }
		bumpedThisFrame = true;
		
        if (other != null && !other.otherBallAlreadyTriggeredSound)
        {
            otherBallAlreadyTriggeredSound = true;
            if (!other.isStanding() || !isStanding())
            {
                if (collision.relativeVelocity.sqrMagnitude > 2500f)
                {
                    audioManager.PlaySound(BallAudioManager.AudioEventType.BallCollisionHard, 0.65f);
                }
                else
                {
                    audioManager.PlaySound(BallAudioManager.AudioEventType.BallCollisionSoft, Mathf.Min(1f, collision.relativeVelocity.magnitude / 100f * 4f));
                }
            }
        }

        // A knock-over needs an impact faster than 20% of this ball's walk speed, a hitter
        // permitted by the two knock-over flags, and a hitter that is rolling or crouching and
        // either moved over 1 unit this step or was just fired.
        if (collision.relativeVelocity.magnitude > currentWalkSpeed * 0.2f)
        {
            if (playerDoingCollison == false || canPlayerKnockOver == true)
            {
                if (playerDoingCollison == true || canNonPlayerKnockOver == true)
                {
                    if (other.ballPersonState == BallPersonState.StateRolling || other.ballPersonState == BallPersonState.StateCrouching)
                    {
                        if (other.movementSinceLastUpdate.sqrMagnitude > 1f || other.justFired == true)
                        {
                            if (ControlPhysics == true)
                            {
                                if (rb.velocity.sqrMagnitude < collision.relativeVelocity.sqrMagnitude)// if our new velocity won't slow us down
                                {
                                    // A still ball is pushed away from the contact at the hitter's
                                    // last speed, blended 20% toward the hitter's own velocity and
                                    // scaled to 65%. A moving ball keeps its direction at the
                                    // impact speed, reversed when that direction is more than 60
                                    // degrees from the away-from-contact direction.
                                    if (rb.velocity == Vector3.zero)
                                    {
                                        tv = GetPosition() - collision.contacts[0].point;
                                        tv.y = 0;
                                        tv = Vector3.Lerp(tv.normalized * other.velocityLastUpdate.magnitude, other.velocityLastUpdate, 0.2f);
                                        tv *= 0.65f;
                                    }
                                    else
                                    {
                                        tv = rb.velocity.normalized * collision.relativeVelocity.magnitude;
                                        if (RugsUtilities.DotXZ(tv.normalized, (GetPosition() - collision.contacts[0].point).normalized) < 0.5f)
                                        {
                                            tv *= -1;
                                        }
                                    }

                                    // Moves 40% of the way to the new velocity.
                                    rb.velocity = Vector3.Lerp(rb.velocity, tv, 0.4f);
                                }
                            }

                            attemptKnockOver(collision.relativeVelocity.magnitude);
                        }
                    }
                }
            }
        }

        // Aim correction grows with each hit, capped at 1; for example, a white hitter's 0.35 plus
        // 0.35 from a white blamed player adds 0.7.
        if (affectedByPlayerObject != null)
        {
            pocketAimCorrectionBuildUp = Mathf.Min(1f, other.pocketAimCorrection + pocketAimCorrectionBuildUp + affectedByPlayerObject.pocketAimCorrection);
        }
        else
            pocketAimCorrectionBuildUp = Mathf.Min(1f, other.pocketAimCorrection + pocketAimCorrectionBuildUp);

        NotifyDirectionChange(rb.velocity);
    }

    public void DisableCollisionControlUntilLand()
    {
        ControlPhysics = false;
        returnControlOfPhysicsOnLand = true;
    }
	
    public void playAnimation(string animName, int layer = 0)
    {
        animator.Play(animName, layer);
    }

    /// <summary>
    /// Scared on layer 0 is set as a parameter instead of played as a state. Missing states are
    /// ignored, base-layer plays update the current clip hash, and exceptions are swallowed.
    /// </summary>
    public void playAnimation(int animKey, int layer = 0)
    {
        try
        {
            if (layer == 0 && animKey == KEY.Scared)
            {
                RugsUtilities.AnimatorSetParamIfExist(this.animator, KEY.Scared, true);
                return;
            }
            if (!animator.HasState(layer, animKey))// won't cause crashes below
            {
                return;
            }
            animator.Play(animKey, layer);

            if(layer == 0)
            {
                currentAnimatorClipHashName = animKey;
            }

        }
        catch
        {
        }
    }

    private int triggerFaceAnimationOnRollEnd = -1;
    public void playFaceAnimation(string animName)
    {
        playFaceAnimation(Animator.StringToHash(animName));
    }

    public void playFaceAnimation(string animName, bool waitForRollEnd)
    {
        playFaceAnimation(Animator.StringToHash(animName), waitForRollEnd);
    }

    /// <summary>
    /// Ignored while the face layer is locked or when the state is absent. With waitForRollEnd on a
    /// ball that is not standing, the request is stored and played when RollEnd is entered; a newer
    /// request replaces a stored one.
    /// </summary>
    public void playFaceAnimation(int animID, bool waitForRollEnd = false)
    {
        if (animatorFaceLayerRequired == true) return;
        if (!animator.HasState(FACE_LAYER, animID))
        {
            return;
        }
        if (waitForRollEnd && !isStanding())
        {
            triggerFaceAnimationOnRollEnd = animID;
            return;
        }
        else
        {
            triggerFaceAnimationOnRollEnd = -1;
        }
        try
        {
            animator.Play(animID, FACE_LAYER);
        }
        catch
        {
        }
    }

    public bool KnockOver()
    {
        return attemptKnockOver(1.0f, true);
    }

    /// <summary>
    /// Returns false while held standing, or while waiting for a ball collision unless forced.
    /// Otherwise it returns true; if the ball is not already rolling and the call is forced or
    /// force is above 1, it switches to rolling, fires the roll trigger with drop and roll sounds
    /// unless Roll is already current, and stops breaking. A force of 1 or less changes nothing but
    /// still returns true.
    /// </summary>
    public bool attemptKnockOver(float force = 100f, bool forced = false)
	{
		if((freezeUntilBallCollide == true && !forced) || holdStanding == true)
		{
			return false;
		}
		
		if(ballPersonState != BallPersonState.StateRolling)
        {
            if (forced || (force > 1.0f))
            {
                isStandingStill = false;
                ballPersonState = BallPersonState.StateRolling;
                if (currentAnimatorClipHashName != KEY.Roll)
                {
                    animator.SetTrigger(KEY.RollTrigger);

                    audioManager.PlaySound(BallAudioManager.AudioEventType.BallDrop);
                    audioManager.PlaySound(BallAudioManager.AudioEventType.BallRoll);
                }
                isBreaking = false;
            }
        }

		return true;
    }

    public float GetX()
    {
        return rb.transform.position.x;
    }

    public float GetY()
    {
        return rb.transform.position.y;
    }

    public float GetZ()
    {
        return rb.transform.position.z;
    }

    public Vector3 GetPosition()
    {
        if (rb == null)// this object is destroyed
        {
            return Vector3.zero;
        }
        return rb.transform.position;
    }

    /// <summary>
    /// Maps travelDirection in degrees to four sectors: under 30 or over 330 gives 0, 150 to 210
    /// gives 2, 30 to 150 gives 3, and 210 to 330 gives 1. For example, 90 gives 3. The Animator is
    /// written only on change.
    /// </summary>
    private void updateFacingDir()
    {
        if (travelDirection < 30 || travelDirection > 330)
        {
            facingDir = 0;
        }
        else if (travelDirection > 150 && travelDirection < 210)
        {
            facingDir = 2;
        }
        else if (travelDirection < 180)
        {
            facingDir = 3;
        }
        else
        {
            facingDir = 1;
        }
        if (facingDir != lastFacingDir)
        {
            lastFacingDir = facingDir;
            animator.SetFloat(KEY.FaceDir, (float)facingDir);
        }
    }

	/// <summary>
	/// Crouching and StrongHold count as standing; sitting, jumping, rolling and falling do not.
	/// </summary>
	public bool isStanding()
	{
		return(ballPersonState == BallPersonState.StateIdle ||
            ballPersonState == BallPersonState.StateWalking ||
            ballPersonState == BallPersonState.StateCrouching ||
            ballPersonState == BallPersonState.StateStrongHold);
	}

	public bool isSitting()
	{
        return ballPersonState == BallPersonState.StateSitting;
	}

	public bool isOnTable()
	{
		return _isOnTable || forceIsOnTableTrue;
    }

    public void TriggerAudio(BallAudioManager.AudioEventType audioEventType)
    {
        if (audioManager != null)
        {
            audioManager.PlaySound(audioEventType);
        }
    }

    /// <summary>
    /// Moves the body directly and records the motion so the next step's speed ignores it. Only the
    /// latest call before a step is kept.
    /// </summary>
    public void PlatformMoveBy(Vector3 motion)
	{
		platformMotion = motion;
		rb.transform.position += motion;
	}
	
	public void PlatformMoveTo(Vector3 position)
	{
		PlatformMoveBy(position - GetPosition());
	}

    /// <summary>
    /// Sets a free-walk heading and speed. The angle in radians comes from the XZ angle plus 90
    /// degrees, measured from the target to the ball by default and from the ball to the target
    /// with invert. A timeOut above zero stops the walk after that many seconds.
    /// </summary>
    public void SetWalkTowards(Transform tran, float speed, float timeOut = -1, bool invert = false)
    {
        if (!this.gameObject.activeInHierarchy || this.rb == null || !this.rb.gameObject.activeInHierarchy)
        {
			return;//BallPerson global attempt to gaurd against destroyed balls, more an error catcher
        }

        if (invert)
        {
            targetWalkAngle = (RugsUtilities.getAngleXZ(tran.position - rb.transform.position) + 90) * Mathf.Deg2Rad;
        }
        else
        {
            targetWalkAngle = (RugsUtilities.getAngleXZ(rb.transform.position - tran.position) + 90) * Mathf.Deg2Rad;
        }
        currentWalkSpeed = speed;
        walkAngleTimeOut = timeOut;
    }

    public void SetWalkTowards(Vector3 pos, float speed, float timeOut = -1, bool invert = false)
    {
        if (!this.gameObject.activeInHierarchy || this.rb == null || !this.rb.gameObject.activeInHierarchy)
        {
            return;//BallPerson global attempt to gaurd against destroyed balls, more an erro catcher
        }

        if (invert)
        {
            targetWalkAngle = (RugsUtilities.getAngleXZ(pos - rb.transform.position) + 90) * Mathf.Deg2Rad;
        }
        else
        {
            targetWalkAngle = (RugsUtilities.getAngleXZ(rb.transform.position - pos) + 90) * Mathf.Deg2Rad;
        }
        currentWalkSpeed = speed;
        walkAngleTimeOut = timeOut;
    }

    public void ClearWalkTowards()
    {
        walkAngleTimeOut = -1;
        currentWalkSpeed = 0;
    }

    #region ball tasks
    #region notifyAllBallFallingInPocket
    /// <summary>
    /// Removes the falling ball from tactical mode, then tells every ball in the list, starting
    /// from the last.
    /// </summary>
    public void notifyAllBallFallingInPocket(BallPerson _ballPerson)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        if (TacticalMode.instance)
        {
            TacticalMode.instance.RemoveFromTactic(_ballPerson);
        }

		for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyBehavioursBallFallingInPocket(_ballPerson);
        }
    }

    /// <summary>
    /// Used to notify this ball of another ball falling into a pocket
    /// </summary>
    /// <param name="_ballPerson">ball falling into pocket</param>
    public void notifyBehavioursBallFallingInPocket(BallPerson _ballPerson)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyBallFallingInPocket(_ballPerson))
            {
				break;//stop passing message if behaviour implies it wants to halt its passthrough
            }            
        }
    }

    /// <summary>
    /// Matches exact types only.
    /// </summary>
    public bool HasBehaviour(Type t)
    {
        for(int i = ballBehaviours.Count - 1; i >= 0; i--)
        {
            if(ballBehaviours[i].GetType() == t)
            {
                return true;
            }
        }
        return false;
    }
    #endregion
    #region notifyAllBallComingToRest
    /// <summary>
    /// Used to notify all balls that a ball has come to rest
    /// </summary>
    /// <param name="_ballPerson">ball coming to rest</param>
    public void notifyAllBallComingToRest(BallPerson _ballPerson)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        stoodUpSinceRespawn = true;

        if (TacticalMode.instance)
        {
            TacticalMode.instance.RemoveFromTactic(_ballPerson);
        }

        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyBehavioursBallComingToRest(_ballPerson);
        }
    }

    /// <summary>
    /// Used to notify this ball of another ball coming to rest
    /// </summary>
    /// <param name="_ballPerson">ball coming to rest</param>
    public void notifyBehavioursBallComingToRest(BallPerson _ballPerson)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyBallComingToRest(_ballPerson))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }


    }
    #endregion
    #region notifyAllWhiteBallAiming
    /// <summary>
    /// Notify all balls that the white ball is aiming
    /// </summary>
    /// <param name="_ballPerson">ball aiming</param>
    public void notifyAllWhiteBallAiming(BallPerson _ballPerson)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyBehavioursWhiteBallAiming(_ballPerson);
        }
    }

    /// <summary>
    /// Used to notify this ball that the white ball is aiming
    /// </summary>
    /// <param name="_ballPerson">ball aiming</param>
    public void notifyBehavioursWhiteBallAiming(BallPerson _ballPerson)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyWhiteBallAiming(_ballPerson))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }
    #endregion

    #region notifyAll8BallActive
    /// <summary>
    /// Notify all balls that the 8 ball has become active
    /// </summary>
    /// <param name="_ballPerson">the active 8 ball</param>
    public void notifyAll8BallActive(BallPerson _ballPerson)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyBehaviours8BallActive(_ballPerson);
        }
    }

    /// <summary>
    /// Used to notify this ball that the 8 ball has become active
    /// </summary>
    /// <param name="_ballPerson">the active 8 ball</param>
    public void notifyBehaviours8BallActive(BallPerson _ballPerson)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notify8BallActive(_ballPerson))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }
    #endregion

    #region notifyAllWhiteBallAimingAtBall
    /// <summary>
    /// dispatch function for when White ball is aiming at another ball
    /// </summary>
    /// <param name="_ballPerson">sender(target aimer)</param>
    public void notifyAllWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyBehavioursWhiteBallAimingAtBall(_ballPerson, _aimingAt, targetVector);
        }
    }
    /// <summary>
    /// target function for when White ball is aiming at another ball
    /// </summary>
    /// <param name="_ballPerson">sender(target aimer)</param>
    public void notifyBehavioursWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyWhiteBallAimingAtBall(_ballPerson, _aimingAt, targetVector))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }
    #endregion

    #region notifyAllWhiteBallAimingEnd
    /// <summary>
    /// dispatch function for when White ball stops aiming
    /// </summary>
    /// <param name="_ballPerson">sender(target aimer)</param>
    public void notifyAllWhiteBallAimingEnd(BallPerson _ballPerson)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyBehavioursWhiteBallAimingEnd(_ballPerson);
        }
    }

    /// <summary>
    /// target function for when White ball stops aiming
    /// </summary>
    /// <param name="_ballPerson">sender(target aimer)</param>
    public void notifyBehavioursWhiteBallAimingEnd(BallPerson _ballPerson)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyWhiteBallAimingEnd(_ballPerson))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }
    #endregion

    #region notifyAllWhiteBallCueue
    /// <summary>
    /// dispatch function for when White ball one has recived a delayed fire command
    /// </summary>
    /// <param name="_ballPerson">sender (target aimer)</param>
    public void notifyAllWhiteBallCueue(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 travelVector)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        // Runs the sender's NotifyDirectionChange with its current velocity before any ball is
        // told.
        _ballPerson.NotifyDirectionChange(_ballPerson.rb.velocity);

        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyBehavioursWhiteBallCueue(_ballPerson, _aimingAt, travelVector);
        }
    }
    /// <summary>
    /// target function for when White ball one has recived a delayed fire command
    /// </summary>
    /// <param name="_ballPerson">sender (target aimer)</param>
    public void notifyBehavioursWhiteBallCueue(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 travelVector)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyWhiteBallCueued(_ballPerson, _aimingAt, travelVector))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }

    /// <summary>
    /// //used to notify all balls weach time one of the players gets an impact from the ballperson
    /// </summary>
    /// <param name="_ballPerson">sender</param>
    /// <param name="_other"></param>
    public void notifyAllWhiteBallHit(BallPerson _ballPerson, GameObject _other)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        // Vibrates the sender's controller on cushion or sphere contact when this ball's speed is
        // above 10. This requires the sender to have a WhiteBallController.
        if (_other.CompareTag("Cushion") || _other.CompareTag("Sphere"))
        {
            if (speed > 10)
            {
                _ballPerson.whiteBallController.Vibrate(0.1f, 0.2f, 0.1f, 0.1f);
            }
        }

        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyBehavioursWhiteBallHit(_ballPerson, _other);
        }
    }

    /// <summary>
    /// used to notify this ball that a white ball has hit something
    /// </summary>
    /// <param name="_ballPerson">sender</param>
    /// <param name="_other"></param>
    public void notifyBehavioursWhiteBallHit(BallPerson _ballPerson, GameObject _other)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyWhiteBallHit(_ballPerson, _other))//triggered when the whiteball smacks the cushion
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }

    public static int affectedByPlayerCounterStatic = 0;

    /// <summary>
    /// Uses a shared static counter, so values increase across all balls and order every hit
    /// globally.
    /// </summary>
    public int GetNextAffectedPlayerCounter()
    {
        affectedByPlayerCounterStatic++;

        return affectedByPlayerCounterStatic;
    }
    public void NotifyBehaviours(int index)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0 ; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.NotifyBehaviours(index))
            {
                break;
            }
        }
    }
    #endregion

    #region notifyAllBallHit
    /// <summary>
    /// used to notify all balls that two balls have been knocked together
    /// </summary>
    /// <param name="_other">the other ball involved in the hit</param>
    public void notifyAllBallHit(BallPerson _ballPerson, BallPerson _other, bool sendMessage = true)
    {
		if(_ballPerson == null)
		{
			_ballPerson = this;
		}

        // Blame moves from the ball with the newer counter to the other, which gets a fresh
        // counter and a hit count one higher. For example, a white ball at hit count 0 hitting a
        // red ball gives red a count of 1.
        if (_ballPerson.affectedByPlayerCounter > _other.affectedByPlayerCounter)
		{
			_other.affectedByPlayerIndex = _ballPerson.affectedByPlayerIndex;
			_other.affectedByPlayerCounter = GetNextAffectedPlayerCounter();
            _other.affectedByPlayerObject = _ballPerson.affectedByPlayerObject;
            _other.affectedByPlayerHitCounter = _ballPerson.affectedByPlayerHitCounter + 1;
            _other.affectedByPlayerCushionCount = _ballPerson.affectedByPlayerCushionCount;
		}
		else
		{
			_ballPerson.affectedByPlayerIndex = _other.affectedByPlayerIndex;
			_ballPerson.affectedByPlayerCounter = GetNextAffectedPlayerCounter();
            _ballPerson.affectedByPlayerObject = _other.affectedByPlayerObject;
            _ballPerson.affectedByPlayerHitCounter = _other.affectedByPlayerHitCounter + 1;
            _ballPerson.affectedByPlayerCushionCount = _other.affectedByPlayerCushionCount;
        }
        // Player-controlled balls at the start of the list are told first, in list order. The scan
        // stops at the first ball that is not player-controlled, and the remaining balls are told
        // from the end back to that point.
        int whiteballs = 0;
        for (int bI = 0; bI < BallManager.Instance.ballPersonList.Count; bI++)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            if (b.playerControlled)
            {
                whiteballs = bI + 1;

                //go through all white balls and do behaviours first.
                b.notifyBehavioursBallHit(_ballPerson, _other);
            }
            else
            {
                break;
            }
        }
        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= whiteballs; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            
            //now other balls get this.
            b.notifyBehavioursBallHit(_ballPerson, _other);
        }

        if (OnDelegateHitOtherBall != null)
        {
            OnDelegateHitOtherBall.Invoke(_ballPerson, _other);
        }
    }
    /// <summary>
    /// used to notify this ball that another has been knocked into it
    /// </summary>
    /// <param name="_other">the other ball involved in the hit</param>
    public void notifyBehavioursBallHit(BallPerson _ballPerson, BallPerson _other)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyBallHit(_ballPerson, _other))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }


    public void EnableHats(string id)
    {
        canWearHats = true;
    }

    public void EnableHats()
    {
        canWearHats = true;
    }

    public void DisableHats()
    {
        canWearHats = false;
    }

    public static void EnableHats(BallPerson bp)
    {
        bp.canWearHats = true;
    }

    public static void DisableHats(BallPerson bp)
    {
        bp.canWearHats = false;
    }
    #endregion

    #region notifyBallHitCushion
    /// <summary>
    /// used to notify this ball's behaviours that a ball has hit a cushion
    /// </summary>
    /// <param name="_cushion">the cushion involved in the hit</param>
    public void notifyBehavioursBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        // Only this ball's behaviours are told; there is no broadcast to other balls.
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyBallHitCushion(_ballPerson, _cushion))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }

    #endregion

    #region notifyAllBallHeadingForPocket
    /// <summary>
    /// used to notify al balls that ball is heading for pocket
    /// </summary>
    /// <param name="_hole">The pocket the ball is heading for</param>
    public void notifyAllBallHeadingForPocket(BallPerson _ballPerson, TablePoly.TableHole _hole)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        // Records the pocket as current on the ball this is called on, unless that ball is already
        // over a hole.
        if (!isOverHole())
        {
            currentPocket = _hole;
        }

        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyBehavioursBallHeadingForPocket(_ballPerson, _hole);
        }
    }

    /// <summary>
    /// used to notify this ball that ball is heading for pocket
    /// </summary>
    /// <param name="_hole">The pocket the ball is heading for</param>
    public void notifyBehavioursBallHeadingForPocket(BallPerson _ballPerson, TablePoly.TableHole _hole)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyBallHeadingForPocket(_ballPerson, _hole))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }
    #endregion

    #region notifyAllTriggerEnter
    /// <summary>
    /// used to notify all balls that another body is involved in a trigger
    /// </summary>
    /// <param name="col">the collider involved in the trigger</param>
    public void notifyAllTriggerEnter(BallPerson _ballPerson, Collider col)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyBehavioursTriggerEnter(_ballPerson, col);
        }
    }

    /// <summary>
    /// used to notify this ball that another body is involved in a trigger
    /// </summary>
    /// <param name="col">the collider involved in the trigger</param>
    public void notifyBehavioursTriggerEnter(BallPerson _ballPerson, Collider col)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyTriggerEnter(_ballPerson, col))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }

    /// <summary>
    /// used to notify all balls that another body is involved in a trigger
    /// </summary>
    /// <param name="col">the collider involved in the trigger</param>
    public void notifyAllTriggerExit(BallPerson _ballPerson, Collider col)
    {
        if (_ballPerson == null)
        {
            _ballPerson = this;
        }

        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyBehavioursTriggerExit(_ballPerson, col);
        }
    }

    /// <summary>
    /// used to notify this ball that another body is involved in a trigger
    /// </summary>
    /// <param name="col">the collider involved in the trigger</param>
    public void notifyBehavioursTriggerExit(BallPerson _ballPerson, Collider col)
    {
        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];
			
            if (bb.notifyTriggerExit(_ballPerson, col))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }
    #endregion

    #region notifyAllMuscleBallSmash
    /// <summary>
    /// used to notify all balls that a muscle ball has smashed
    /// </summary>
    public void notifyAllMuscleBallSmash(BallPerson _ballPerson = null)
    {
        // Shakes the camera. When called without a sender, the caller is the smashing ball and its
        // mass is reset to 1 before every ball is told.
        CameraManager.instance.ApplyScreenShake(3f);
        if (_ballPerson == null)
        {
            _ballPerson = this;
            _ballPerson.rb.mass = 1;
        }

        for (int bI = BallManager.Instance.ballPersonList.Count - 1; bI >= 0; bI--)
        {
            BallPerson b = BallManager.Instance.ballPersonList[bI];
            b.notifyMuscleBallSmash(_ballPerson);
        }
    }

    /// <summary>
    /// used to notify this ball that a muscle ball has smashed
    /// </summary>
    public void notifyMuscleBallSmash(BallPerson _ballPerson)
    {
        // White balls also vibrate their controller.
        if (ballPersonType == BallPersonType.White)
        {
            GetComponent<WhiteBallController>().Vibrate(0.5f, 0.2f, 0.5f, 0.2f);
        }

        for (int bI = ballBehaviours.Count - 1; bI >= 0; bI--)
        {
            BallBehaviour bb = ballBehaviours[bI];

            if (bb.notifyMuscleBallSmash(_ballPerson))
            {
                break;//stop passing message if behaviour implies it wants to halt its passthrough
            }
        }
    }
    #endregion
    #endregion
}
