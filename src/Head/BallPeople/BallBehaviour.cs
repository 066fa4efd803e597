/*
 * Gives each ball person an event-driven behaviour object. GetNewBehaviourByType picks the
 * subclass from an enum value, and the base class supplies default reactions that subclasses
 * override. Awake must run first, because it binds ballPerson and sets the pocket distance and
 * push force that later calls use. notifyBallComingToRest arms two countdowns, and Update then
 * fires a single pocket-avoidance check and a single table-edge check when each countdown runs
 * out. Being hit or falling into a pocket zeroes the pocket countdown so that check is skipped,
 * and every notify method here returns false.
 */
using Rugs;
using Rugs.XNet.Utility;
using System;
using UnityEngine;

[Serializable]
public class BallBehaviour
{
    public enum BehaviourNames
    {
        BallWhite,
        BallRed,
        BallYellow,
        BallScream,
        BallRoller,
        BallPink,
        BallMuscle,
        BallGoalie,
        BallGhost,
        BallBlack,
        BallBear,
        BallBallet,
        BallFish,
        Tig,
        BBQController,
        TentDweller,
        BallDunk,
        Zombie,
        PlayerFollower,
        ZombieSurvivor,
        FieldBeast,
        Queuer,
        HockeyPlayer,
        Miner,
        Chess,
        IceSkater,
        FootyballPro,
        Pea,
        Wrestler,
        Jawa,
        Runner,
        BallHorse,
        GiantSpider,
        GiantSpiderLeg,
        FunGuy,
        BallChicken,
        Ski,
        Archeologist,
        BallPrisoner,
        Diner,
        Waiter,
        BallLava,
        BallMushroom,
        BumperCarOperator,
        BallKnight,
        Thief,
        Hero8Ball,
        BandVolvo,
        NonSkier,
        Herd,
        Centipiece,
        SnowRoller
    }

    public bool runUpdateDuringFreeze = false;
    /// <summary>
    /// Calls the static Reset on the critter and skeleton behaviour classes; no other behaviour
    /// type is reset here.
    /// </summary>
    public static void ResetAll()
    {
        BallBehaviourCritter.Reset();
        BallBehaviourSkeleton.Reset();
    }
    /// <summary>
    /// Returns a new, not yet bound instance on each call, so the caller must still call Awake on
    /// it. BallRed returns null, as does any value without a case, so callers must handle null.
    /// </summary>
    public static BallBehaviour GetNewBehaviourByType(BehaviourNames type)
    {
        switch (type)
        {
            case BehaviourNames.Tig:
                return new BallBehaviourTig();
            case BehaviourNames.BallRed:
                return null; // not needed
            case BehaviourNames.BallMuscle:
                return new BallBehaviourMuscle();
            case BehaviourNames.BallYellow:
                return new BallBehaviourYellow();
            case BehaviourNames.BallPink:
                return new BallBehaviourPink();
            case BehaviourNames.BallRoller:
                return new BallBehaviourRoller();
            case BehaviourNames.BallScream:
                return new BallBehaviourScream();
            case BehaviourNames.BallGoalie:
                return new BallBehaviourGoalie();
            case BehaviourNames.BallGhost:
                return new BallBehaviourGhost();
            case BehaviourNames.BallBlack:
                return new BallBehaviourBlack();
            case BehaviourNames.BallBallet:
                return new BallBehaviourBallet();
            case BehaviourNames.BallBear:
                return new BallBehaviourBear();
            case BehaviourNames.BallFish:
                return new BallBehaviourFish();
            case BehaviourNames.BBQController:
                return new BallBehaviourBBQChef();
            case BehaviourNames.TentDweller:
                return new BallBehaviourTentDweller();
            case BehaviourNames.BallWhite:
                return new BallBehaviourWhite();
            case BehaviourNames.BallDunk:
                return new BallBehaviour8BallDunk();
            case BehaviourNames.Zombie:
                return new BallBehaviourZombie();
            case BehaviourNames.PlayerFollower:
                return new BallBehaviourWhiteBallFollower();
            case BehaviourNames.ZombieSurvivor:
                return new BallBehaviourZombieSurvivorFollower();
            case BehaviourNames.FieldBeast:
                return new BallBehaviourFieldBeast();
            case BehaviourNames.Queuer:
                return new BallBehaviourQueuer();
            case BehaviourNames.HockeyPlayer:
                return new BallBehaviourHockeyPlayer();
            case BehaviourNames.Miner:
                return new BallBehaviourMiner();
            case BehaviourNames.Chess:
                return new BallBehaviourChess();
            case BehaviourNames.IceSkater:
                return new BallBehaviourIceSkater();
            case BehaviourNames.FootyballPro:
                return new BallBehaviourFootyball();
            case BehaviourNames.Pea:
                return new BallBehaviourPea2();
            case BehaviourNames.Wrestler:
                return new BallBehaviourWrestler();
            case BehaviourNames.Jawa:
                return new BallBehaviourJawa();
            case BehaviourNames.Runner:
                return new BallBehaviourRunner();
            case BehaviourNames.GiantSpider:
                return new BallBehaviourGiantSpider();
            case BehaviourNames.GiantSpiderLeg:
                return new BallBehaviourGiantSpiderLeg();
            case BehaviourNames.FunGuy:
                return new BallBehaviourFunGuy();
            case BehaviourNames.BallChicken:
                return new BallBehaviourChicken();
            case BehaviourNames.Ski:
                return new BallBehaviourSki();
            case BehaviourNames.Archeologist:
                return new BallBehaviourArcheologist();
            case BehaviourNames.BallPrisoner:
                return new BallBehaviourPrisoner();
            case BehaviourNames.Diner:
                return new BallBehaviourDiner();
            case BehaviourNames.Waiter:
                return new BallBehaviourWaiter();
            case BehaviourNames.BallLava:
                return new BallBehaviourLava();
            case BehaviourNames.BallMushroom:
                return new BallBehaviourMushroom();
            case BehaviourNames.BumperCarOperator:
                return new BallBehaviourBumperCarOperator();
            case BehaviourNames.BallKnight:
                return new BallBehaviourKnight();
            case BehaviourNames.Thief:
                return new BallBehaviourThief();
            case BehaviourNames.Hero8Ball:
                return new BallBehaviourSuperHero8Ball();
            case BehaviourNames.BandVolvo:
                return new BallBehaviourBandVolvo();
            case BehaviourNames.NonSkier:
                return new BallBehaviourNonSkier();
            case BehaviourNames.Herd:
                return new BallBehaviourHerd();
            case BehaviourNames.Centipiece:
                return new BallBehaviourCentipiece();
            case BehaviourNames.SnowRoller:
                return new BallBehaviourSnowRoller();
        }
        return null;
    }
    internal bool walkFromTableEdge = true;
    /// <summary>
    /// Compared in squared form in checkIfNearEdgeAndAct: 20 * 20 = 400 squared XZ units.
    /// </summary>
    private float worrydistanceToEdge = 20f;
    /// <summary>
    /// Countdown in seconds; 0 means idle. notifyBallComingToRest arms it, and Update resets it to
    /// 0 when it fires.
    /// </summary>
    private float timeUntilEdgeCheck = 0f;
    Vector3 dis;

    /// <summary>
    /// MoveFromPoint receives this value as the radius around each pocket.
    /// </summary>
    private float minDisFromPocket = 0f; // adjust in awake for different sizes
    private float minDisSqFromPocket = 0f;
    /// <summary>
    /// MoveFromPoint receives this value as the push strength away from a pocket; Awake sets it to
    /// 18.
    /// </summary>
    private float force = 0;
    /// <summary>
    /// Countdown in seconds before the pocket check. Once Update fires it, the value is left at
    /// zero or below, which disarms it until notifyBallComingToRest rearms it.
    /// </summary>
    private float countDownToPocketScare = 0;
    private WalkTarget walkTarget;
    private Vector3 holeEscapeVector = Vector3.zero;
    [HideInInspector]
    public BallPerson ballPerson;
    /// <summary>
    /// Set by notifyWhiteBallAimingAtBall when this ball is the target, and cleared by
    /// notifyWhiteBallAimingEnd only when the same aimer stops.
    /// </summary>
    public BallPerson WhiteBallAimingAtMe
    {
        get
        {
            return whiteBallAimingAtMe;
        }
    }
    protected BallPerson whiteBallAimingAtMe = null;
    [SerializeField]
    public bool Enabled = true;
    /// <summary>
    /// Binds the owner and resets aiming state. It builds a walk target at the origin and sets a
    /// pocket radius of 18, whose square is 324, and a force of 18. Both checks and most notify
    /// methods dereference ballPerson, so this must run before them.
    /// </summary>
    public virtual void Awake(BallPerson _ballPerson)
    {
        whiteBallAimingAtMe = null;
        holeEscapeVector = Vector3.zero;
        walkTarget = new WalkTarget(holeEscapeVector, 1, 1, 20, true, string.Empty, null);
        minDisFromPocket = 18f; // adjust in derived
        force = 18;
        minDisSqFromPocket = minDisFromPocket * minDisFromPocket;
        ballPerson = _ballPerson;
    }
    public virtual void Start()
    {

    }
    /// <summary>
    /// Ticks both countdowns by Time.deltaTime. A timer at 1.5 s running at 0.02 s per frame fires
    /// after 75 frames, and each timer fires once per arming. The base version always returns true.
    /// </summary>
    public virtual bool Update()
    {
        if (timeUntilEdgeCheck > 0)
        {
            timeUntilEdgeCheck -= Time.deltaTime;
            if (timeUntilEdgeCheck <= 0)
            {
                timeUntilEdgeCheck = 0f;
                checkIfNearEdgeAndAct();
            }
        }

        if (countDownToPocketScare > 0)
        {
            countDownToPocketScare -= Time.deltaTime;
            if (countDownToPocketScare <= 0)
            {
                checkIfNearPocketsAndAct();
            }
        }

        return true;
    }
    public virtual void OnDestroy()
    {
    }
    public virtual void OnInspectorGUI()
    {
    }
    internal Vector3 tv;
    /// <summary>
    /// Does nothing while the ball is down, already walking, mid-action or has behaviours disabled,
    /// so it never overrides an existing walk or action. The nearest edge point is searched within
    /// 200 units, and the ball reacts only when that point lies within 20 units in the XZ plane.
    /// The walk direction is then bent away from holes.
    /// </summary>
    private void checkIfNearEdgeAndAct()
    {
        if (!ballPerson.isStanding() || ballPerson.currentWalkTarget.active || ballPerson.ballActions.active || ballPerson.disableBehaviours)
            return;
        tv = TableManager.instance.GetClostesteEdgePoint(ballPerson.GetPosition(), 200);
        if (RugsUtilities.Vector3XZSqrDistance(tv, ballPerson.GetPosition()) < worrydistanceToEdge * worrydistanceToEdge)
        {
            ballPerson.SetWalkTowards(tv, 12, 2); // walk slowly
            ballPerson.PushWalkDirectionAwayFromHoles(15, false);
        }
    }
    /// <summary>
    /// Walks pockets from the last index to the first and skips those marked ignoreInSearches. It
    /// stops at the first pocket for which MoveFromPoint returns true, so a single check reacts to
    /// at most one pocket.
    /// </summary>
    private void checkIfNearPocketsAndAct()
    {
        for (int i = TableManager.GetPocketCount(); --i >= 0;)
        {
            TablePoly.TableHole pocket = TableManager.instance.GetPocket(i);
            if (!pocket.ignoreInSearches)
            {
                if (ballPerson.MoveFromPoint(pocket.GetGlobalPositionUseAlternativeIfAvailable(), minDisFromPocket, force))
                {
                    return;
                }
            }
        }
    }
    public virtual bool NotifyBehaviours(int index)
    {
        return false;
    }

    public virtual bool notifyBallAnimationEvent(int animationID)
    {
    	return false;
    }

    /// <summary>
    /// Acts only for its own ball and skips Red balls, so the Red type never arms either countdown.
    /// The pocket check is armed for 1–2 s and the edge check for 2–4 s, so the pocket check
    /// normally runs first.
    /// </summary>
    public virtual bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        if (_ballPerson != ballPerson)
            return false;
        if (ballPerson.ballPersonType == BallPerson.BallPersonType.Red)
        {
            return false;
        }
        timeUntilEdgeCheck = UnityEngine.Random.Range(2f, 4f);
        countDownToPocketScare = UnityEngine.Random.Range(1f, 2f);
        return false;
    }
    public virtual bool notifyWhiteBallAiming(BallPerson _ballPerson)
    {
        return false;
    }
    /// <summary>
    /// Records the aimer before any distance test, so WhiteBallAimingAtMe is set even when the
    /// aimer is far away. Within 15 units in the XZ plane (a squared distance under 225), the ball
    /// shows the Scared animator flag, provided that parameter exists.
    /// </summary>
    public virtual bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        if (_aimingAt == ballPerson)
        {
            whiteBallAimingAtMe = _ballPerson;
            if (PridedexUtils.Vector3XZSqrDistance(_ballPerson.rb.transform.position, ballPerson.rb.transform.position) < 15 * 15f)
            {
                if ( RugsUtilities.AnimatorHasParameter(ballPerson.animator, KEY.Scared))
                    ballPerson.animator.SetBool(KEY.Scared, true);
            }
            else
            {
                // Otherwise it looks for the ball closest to the aimer within 100 units. A warning
                // is shouted only when that ball is not the target and is Red.
                BallPerson scareOfBall = BallPerson.GetClosestBall(_ballPerson, 100, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Count, null, null, false);
                if (scareOfBall && scareOfBall != _aimingAt)
                {
                    if (scareOfBall.ballPersonType == BallPerson.BallPersonType.Red) // only scared of red
                    {
                        ActionFactory.SHOUT_WARNING_ABOUT_BALLC(scareOfBall, _aimingAt, _ballPerson);
                    }
                }
            }
        }
        return false;
    }
    public virtual bool notifyWhiteBallAimingEnd(BallPerson _ballPerson)
    {
        // Compares against the recorded aimer, so an end event from another white ball leaves this
        // ball's Scared state untouched.
        if (whiteBallAimingAtMe == _ballPerson)
        {
            whiteBallAimingAtMe = null;
            if (RugsUtilities.AnimatorHasParameter(ballPerson.animator, KEY.Scared))
                ballPerson.animator.SetBool(KEY.Scared, false);
        }
        return false;
    }
    public virtual bool notifyWhiteBallCueued(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        return false;
    }
    public virtual bool notifyWhiteBallHit(BallPerson _ballPerson, GameObject _other)
    {
        return false;
    }
    public virtual bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        // Any hit on this ball cancels a pending pocket check. The ball emits three smoke
        // particles only when it is still standing and the ball it hit is down.
        if (_ballPerson == ballPerson)
        {
            countDownToPocketScare = 0;
            if (ballPerson.smokeEmitter && ballPerson.isStanding() && !_ballPerson2.isStanding())
            {
                ballPerson.smokeEmitter.Emit(3);
            }
        }
        return false;
    }
    public virtual bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
    {
        return false;
    }
    public virtual bool notifyTriggerEnter(BallPerson _ballPerson, Collider col)
    {
        return false;
    }
    public virtual bool notifyTriggerExit(BallPerson _ballPerson, Collider col)
    {
        return false;
    }
    /// <summary>
    /// Zeroes the pocket countdown so a falling ball no longer tries to step away from pockets,
    /// then starts the camera focus and the fall animation.
    /// </summary>
    public virtual bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson)
        {
            countDownToPocketScare = 0; // disable scare
            ballPerson.CameraFocusStart(false);
            ballPerson.playAnimation("Fall");
        }
        return false;
    }

    public virtual bool notifyBallHeadingForPocket(BallPerson _ballPerson, TablePoly.TableHole _hole)
    {

        return false;
    }
    public virtual bool notify8BallActive(BallPerson _ballPerson)
    {
        return false;
    }

    /// <summary>
    /// Reacts only to smashes by another ball within 60 units, measured as full 3D distance, unlike
    /// the XZ checks elsewhere. A strong-hold stance is dropped to idle before the knock-over
    /// attempt.
    /// </summary>
    public virtual bool notifyMuscleBallSmash(BallPerson _ballPerson)
    {
        if (_ballPerson != ballPerson)
        {
            float distance = Vector3.Distance(_ballPerson.rb.transform.position, ballPerson.rb.transform.position);
            if (distance < 60f)
            {
                if (ballPerson.ballPersonState == BallPerson.BallPersonState.StateStrongHold)
                {
                    ballPerson.ballPersonState = BallPerson.BallPersonState.StateIdle;
                }

                // After a successful knock-over, the explosion force of 3200 with radius 420 is
                // centred on the smasher. Attribution is copied from the smasher: its player
                // index, object and cushion count are taken over, and its hit count is increased
                // by 1. A fresh counter comes from GetNextAffectedPlayerCounter.
                if (ballPerson.attemptKnockOver())
                {
                    ballPerson.rb.AddExplosionForce(3200, _ballPerson.rb.transform.position, 420);

                    ballPerson.affectedByPlayerIndex = _ballPerson.affectedByPlayerIndex;
                    ballPerson.affectedByPlayerCounter = ballPerson.GetNextAffectedPlayerCounter();
                    ballPerson.affectedByPlayerObject = _ballPerson.affectedByPlayerObject;
                    ballPerson.affectedByPlayerHitCounter = _ballPerson.affectedByPlayerHitCounter + 1;
                    ballPerson.affectedByPlayerCushionCount = _ballPerson.affectedByPlayerCushionCount;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Networking hooks whose base versions do nothing; NetHandleMsg returns false.
    /// </summary>
    public virtual void NetInit () {}
    public virtual void NetReset () {}
    public virtual bool NetHandleMsg(ushort pktSequence, NetMessage msg) { return false; }
    public virtual void NetBuildPkts () {}
}
