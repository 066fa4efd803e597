/*
 * Arranges ball people into a queue at a food stand and drives each one through queuing, being
 * served, eating and leaving. Every instance registers in a shared static list, and the static
 * OrderQueue rebuilds the whole line from scratch: it links each waiting queuer to the queuer
 * placed before it, or to the stand itself, and may slip the player's white ball into a gap. Each
 * frame, Update walks a queuer to a spot behind whatever it is linked to. The queuer at the front
 * waits, rings the stand's bell and is then moved on by BeingServed, SetHasBeenServed and
 * FinishEating.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallBehaviourQueuer : BallBehaviour
{

    /// <summary>
    /// Only Queuing and BeingServed count as waiting: OrderQueue gathers only those states, and
    /// Update only walks or orders in them.
    /// </summary>
    public enum QueuerState
    {
        Queuing, BeingServed, Eating, Idle, Closed
    }
    private QueuerState state = QueuerState.Queuing;

    /// <summary>
    /// Every live instance, added in Awake and removed in OnDestroy; it is shared by all queuers
    /// and created once, by the first queuer to wake.
    /// </summary>
    private static List<BallBehaviourQueuer> Queuers;
    /// <summary>
    /// Scratch list used only inside OrderQueue: it holds the waiting queuers not yet placed in the
    /// line and empties as each one is linked.
    /// </summary>
    private static List<BallBehaviourQueuer> Unqueued;

    /// <summary>
    /// The white ball when OrderQueue placed it directly at the stand; it is reset to null at the
    /// start of every OrderQueue pass.
    /// </summary>
    public static BallPerson WhiteAtFront;

    /// <summary>
    /// Transform this queuer lines up behind: the queuer ahead, the white ball or the stand's
    /// FrontOfQueue, depending on which SetInFront overload was called last.
    /// </summary>
    private Transform ThingInFront;
    private BallBehaviourQueuer QueuerInFront;

    /// <summary>
    /// Non-null only while the white ball stands between this queuer and whatever is ahead; the
    /// target position then follows the white ball instead of ThingInFront.
    /// </summary>
    private BallPerson WhiteInFront;

    /// <summary>
    /// Set only when this queuer is first in line, so only the front queuer reports to the stand
    /// and can ring its bell.
    /// </summary>
    private FoodStandController FoodStand;

    /// <summary>
    /// Spot ten units behind whatever is ahead along the queue direction, recomputed every frame in
    /// Update.
    /// </summary>
    private Vector3 idealPosition;

    public Vector3 IdealPosition { get { return idealPosition; } }

    private const float TALK_INTERVAL_MIN = 5;
    private const float TALK_INTERVAL_MAX = 20;
    private const float TIME_TO_DING = 0.6f;

    /// <summary>
    /// Seconds until this queuer next tries to make the one ahead turn and talk; it is re-rolled
    /// between 5 and 20 only after a talk is started.
    /// </summary>
    private float randomTalkTime;

    /// <summary>
    /// Set by TurnAndTalk when another queuer addresses this one, and cleared by animation event
    /// 108.
    /// </summary>
    private bool isTalking;

    private Vector3 queueDirection;

    /// <summary>
    /// Read by the queuer behind, which stops walking while this is true; cleared again on being
    /// served or while eating.
    /// </summary>
    public bool iDingedTheBell;
    private const float WAIT_BEFORE_DING = 2;

    private Hashtable foodTweenOptions;
    private Hashtable plateTweenOptions;


    private float timeEating;
    /// <summary>
    /// Seconds spent waiting at the front; the bell is rung once this reaches WAIT_BEFORE_DING.
    /// </summary>
    private float timeAtFrontOfQueue;
    private float playerAtFrontTimer;
    /// <summary>
    /// Passes of OrderQueue this queuer must survive before letting the white ball in ahead of it;
    /// it starts at 0, so the first qualifying pass admits the white ball at once.
    /// </summary>
    private float countdownToWhiteBallAcceptance;
    private bool closed;
    /// <summary>
    /// Registers this queuer, hooks its animation and collision events and builds the tween
    /// settings. FoodThrowDuration is already 0.4 here, because field initializers run before
    /// Awake.
    /// </summary>
    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);

        // Both lists are created together, so Unqueued is never null once Queuers exists.
        if (Queuers == null)
        {
            Queuers = new List<BallBehaviourQueuer>();
            Unqueued = new List<BallBehaviourQueuer>();
        }
        Queuers.Add(this);
        state = QueuerState.Queuing;

        randomTalkTime = Random.Range(TALK_INTERVAL_MIN, TALK_INTERVAL_MAX);

        ballPerson.OnDelegateAnimationEvent += OnAnimationEvent;
        ballPerson.OnDelegateCollisionEnter += OnCollisionEnter;

        foodTweenOptions = new Hashtable();
        foodTweenOptions["time"] = FoodThrowDuration;
        foodTweenOptions["easetype"] = iTween.EaseType.easeInBack;

        plateTweenOptions = new Hashtable();
        plateTweenOptions["time"] = FoodThrowDuration;
        plateTweenOptions["easeType"] = iTween.EaseType.easeInBack;


    }
    /// <summary>
    /// A non-standing ball moving at speed 10 or more knocks this queuer back to Queuing from any
    /// state, Closed and Idle included, and drops its pending action chain.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {

        BallPerson otherBall = BallPersonHelpers.GetBallPersonFromCollision(collision);
        // if hit by ball person, revert to queing
        if (otherBall != null && !otherBall.isStanding() && otherBall.speed >= 10)
        {
            state = QueuerState.Queuing;

            ballPerson.ballActions.Clear(false);
        }
    }

    private void OnAnimationEvent(BallPerson ballPerson, int index)
    {
        switch (index)
        {
            // End of the talk animation lets this queuer be addressed again.
            case 108:
                isTalking = false;
                break;
            case 109:
                // bring hat to mouth
                if (ballPerson.hat != null)
                {
                    BallHatPlate plate = ballPerson.hat.GetComponent<BallHatPlate>();
                    ballPerson.hat.RemoveHat();
                    if (plate != null)
                    {
                        // The food is taken before the plate is discarded, so it can still be
                        // handed back to the stand or destroyed afterwards.
                        GameObject food = plate.GetFood();
                        plate.Discard();
                        if (FoodStandController.Instance != null && FoodStandController.Instance.retreiveFoodBackAfterEating)
                        {
                            FoodStandController.Instance.ReturnFood(food);
                        }
                        else
                        {
                            // Make the food disappear
                            GameObject.Destroy(food);
                        }
                    }
                }
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// When the last queuer goes away, the stand is shut, except while the level is ending.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();

        Queuers.Remove(this);
        if (Queuers.Count == 0 && FoodStandController.Instance != null && LevelController.instance != null && !LevelController.instance.endingLevel)
        {
            FoodStandController.Instance.Shut(true);
        }
    }

    public override void Start()
    {
        if (FoodStandController.Instance != null)
        {
            FoodStandController.Instance.OnShut += Instance_OnShut;
        }
    }

    /// <summary>
    /// Whoever was still waiting shows a sad face; every queuer then drops its links to the line
    /// and becomes Closed, which keeps OrderQueue from using it again.
    /// </summary>
    private void Instance_OnShut(FoodStandController foodStand)
    {

        if (state == QueuerState.Queuing || state == QueuerState.BeingServed)
        {
            // food stand has been shut, be sad 
            if (ballPerson != null)
            {
                ballPerson.playFaceAnimation(KEY.Sad, false);
            }
        }

        WhiteInFront = null;
        ThingInFront = null;
        FoodStand = null;
        QueuerInFront = null;
        ballPerson.lookAtThis = null;

        state = QueuerState.Closed;
    }

    /// <summary>
    /// Only the waiting states move the ball; Eating just times out, and Idle and Closed do nothing
    /// here. It always returns false.
    /// </summary>
    public override bool Update()
    {

        if (state == QueuerState.Queuing || state == QueuerState.BeingServed)
        {

            // set destination of where I should be
            if (ThingInFront != null)
            {
                queueDirection = GetIdealQueueingDirection();

                Vector3 position = ThingInFront.position;

                if (WhiteInFront != null)
                {
                    position = WhiteInFront.GetPosition();
                }


                // Example: with the thing ahead at (0,0,0) and a queue direction of (0,0,1), the
                // target is (0,0,-10).
                idealPosition = position - queueDirection * (10);

                Vector3 moveTo = idealPosition;
                float dist = ballPerson.defaultWalkSpeed;

                // Squared XZ distance, so the threshold of 12 below means about 3.46 units; a
                // BeingServed queuer never walks here and always falls through to the
                // front-of-queue branch.
                float sqrDist = Rugs.RugsUtilities.Vector3XZSqrDistance(moveTo, ballPerson.GetPosition());
                if (QueuerInFront != null && QueuerInFront.iDingedTheBell)
                {
                    // the queuer infront is up, therefore my ideal position is facing thefoodstand
                    sqrDist = 0;
                }


                // try to move to ideal position 
                if (sqrDist > 12 && state == QueuerState.Queuing)
                {
                    ballPerson.SetWalkTowards(moveTo, dist, 0.1f, false);
                    timeAtFrontOfQueue = 0;
                }
                else
                {
                    // Hey I am in the front of the queue, order some food

                    // food stand

                    if (FoodStand != null && WhiteInFront == null)
                    {
                        // Called every frame while this queuer stands first in line with no white
                        // ball ahead, passing whether the bell is already being rung.
                        FoodStand.ImAtFrontOfQueue(this.ballPerson, iDingedTheBell);

                        timeAtFrontOfQueue += Time.deltaTime;

                        if (state == QueuerState.Queuing && !iDingedTheBell && timeAtFrontOfQueue >= WAIT_BEFORE_DING)
                        {
                            // Dropping the timer to about -2 means that if the bell trip is
                            // abandoned and the flag is cleared, another attempt waits four more
                            // seconds.
                            timeAtFrontOfQueue -= 2 * WAIT_BEFORE_DING;

                            iDingedTheBell = true;

                            ballPerson.ballActions.Clear(false);

                            // The flag is set before walking so the queuer behind stops early. It
                            // is cleared on reaching the bell and set again only when the bell
                            // actually rings, so if the chain is cleared for being too far away
                            // the flag stays false and Update may retry.
                            ballPerson.ballActions.WalkTo(ballPerson, FoodStand.Bell.transform, 12, 8, true)
                                .CallFunction(ballPerson, delegate (BallPerson ball)
                                {
                                    iDingedTheBell = false;
                                })
                                .ClearIfTooFarFrom(ballPerson, FoodStand.Bell.transform, 12)
                                .CallFunction(ballPerson, delegate (BallPerson ball)
                                {
                                    iDingedTheBell = true;

                                    FoodStand.DingTheBell();

                                })
                                .WalkTo(ballPerson, FoodStand.FrontOfQueue, 12, 4, true);

                        }

                    }

                }

            }
            // The countdown stays negative until a queuer ahead exists, so the talk fires as soon
            // as one does.
            if (state == QueuerState.Queuing)
            {
                randomTalkTime -= Time.deltaTime;
                if (!isTalking && randomTalkTime < 0)
                {
                    if (QueuerInFront != null)
                    {
                        QueuerInFront.TurnAndTalk(ballPerson);
                        randomTalkTime = Random.Range(TALK_INTERVAL_MIN, TALK_INTERVAL_MAX);
                    }
                }
            }
        }
        else if (state == QueuerState.Eating)
        {
            // Half a minute after the plate is gone, the queuer rejoins the line on its own,
            // whether or not FinishEating was called.
            this.timeEating += Time.deltaTime;

            if (ballPerson.hat == null && timeEating > 30)
            {
                this.state = QueuerState.Queuing;
                ballPerson.ballActions.Clear(false);
            }
            this.iDingedTheBell = false;
        }

        // Resets the eating clock whenever the queuer leaves Eating, so each meal is timed from
        // zero.
        if (state != QueuerState.Eating)
        {
            this.timeEating = 0;
        }

        return false;
    }

    /// <summary>
    /// Plays on the queuer ahead: it faces the one behind and is marked as talking until its
    /// animation event 108.
    /// </summary>
    private void TurnAndTalk(BallPerson behind)
    {
        if (behind == null)
        {
            return;
        }

        ballPerson.playFaceAnimation(KEY.Talk, false);
        ballPerson.lookAtThis = behind.rb.transform;

        isTalking = true;
    }


    /// <summary>
    /// Idle is not gathered by OrderQueue, so this queuer drops out of the line from the next pass.
    /// </summary>
    public void AbandonQueue()
    {
        state = QueuerState.Idle;
    }


    public override bool notify8BallActive(BallPerson _ballPerson)
    {

        return false;
    }

    /// <summary>
    /// A hit from a ball fast enough to knock it over makes a waiting, non-player queuer hold its
    /// roll for 0.1 seconds; any hit on this ball clears what it looks at.
    /// </summary>
    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {

        if (_ballPerson == ballPerson)
        {
            ballPerson.lookAtThis = null;
            if (!ballPerson.playerControlled)
            {
                if (state == QueuerState.Queuing || state == QueuerState.BeingServed)
                {
                    if (_ballPerson2.isFastEnoughToKnockOver())
                    {

                        ballPerson.HoldRollForXSeconds(0.1f);


                    }
                }
            }
        }


        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {

        if (_aimingAt == ballPerson)
        {
			if (ballPerson.isStanding())
			{
			}
        }

        return false;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {

        return true;
    }

    /// <summary>
    /// A pocketed queuer ahead is forgotten, but ThingInFront keeps its transform until the next
    /// OrderQueue relinks this queuer.
    /// </summary>
    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {

        if (QueuerInFront != null && QueuerInFront.ballPerson == _ballPerson)
        {
            QueuerInFront = null;
        }

        return false;
    }

    /// <summary>
    /// White ball sits between this queuer and another queuer; FoodStand is cleared so this queuer
    /// never orders.
    /// </summary>
    public void SetWhiteInFront(BallPerson whiteBallQueuer, BallBehaviourQueuer queuer)
    {
        WhiteInFront = whiteBallQueuer;
        ThingInFront = whiteBallQueuer.rb.transform;

        FoodStand = null;
        QueuerInFront = queuer;

        ballPerson.lookAtThis = whiteBallQueuer.rb.transform;
    }
    /// <summary>
    /// White ball is first in line at the stand; FoodStand is kept only so the queue direction can
    /// come from the stand, while Update will not order because WhiteInFront is set.
    /// </summary>
    public void SetWhiteInFront(BallPerson whiteBallQueuer, FoodStandController foodStand)
    {
        WhiteInFront = whiteBallQueuer;
        ThingInFront = whiteBallQueuer.rb.transform;

        FoodStand = foodStand;
        QueuerInFront = null;

        ballPerson.lookAtThis = whiteBallQueuer.rb.transform;
    }
    /// <summary>
    /// Plain link to the queuer ahead; this queuer will not order or ring the bell.
    /// </summary>
    public void SetInFront(BallBehaviourQueuer queuer)
    {
        QueuerInFront = queuer;
        ThingInFront = queuer.ballPerson.rb.transform;
        FoodStand = null;

        WhiteInFront = null;

        ballPerson.lookAtThis = queuer.ballPerson.rb.transform;
    }
    /// <summary>
    /// This queuer is first in line and lines up on the stand's FrontOfQueue.
    /// </summary>
    public void SetInFront(FoodStandController foodStand)
    {
        ThingInFront = foodStand.FrontOfQueue;
        QueuerInFront = null;
        WhiteInFront = null;

        FoodStand = foodStand;

        ballPerson.lookAtThis = ThingInFront;
    }
    /// <summary>
    /// Follows QueuerInFront links forward until it reaches the first queuer, which takes the
    /// facing of the stand's FrontOfQueue. The recursion ends because OrderQueue links each queuer
    /// only to one placed before it. With nothing ahead, it defaults to world forward.
    /// </summary>
    public Vector3 GetIdealQueueingDirection()
    {
        if (ThingInFront == null)
        {
            return Vector3.forward;
        }
        else
        {
            if (WhiteInFront != null)
            {

                if (QueuerInFront == null)
                {
                    return FoodStand.FrontOfQueue.transform.forward;
                }
                else
                {

                    return QueuerInFront.GetIdealQueueingDirection();
                }
            }
            else
            {
                if (QueuerInFront == null)
                {
                    return ThingInFront.transform.forward;
                }
                else
                {

                    return QueuerInFront.GetIdealQueueingDirection();
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the line by repeatedly taking the free waiting queuer nearest the stand's front. It
    /// links that queuer to the previously placed one, or to the stand for the first, so queuers
    /// are ordered by distance to the stand. At most one white-ball insertion happens per pass.
    /// </summary>
    public static void OrderQueue(FoodStandController foodStand)
    {
        if (Queuers == null || Unqueued == null) { return; }
        BallBehaviourQueuer front = null;

        Unqueued.Clear();

        for (int i = 0; i < Queuers.Count; i++)
        {
            BallBehaviourQueuer queuer = Queuers[i];
            if (queuer.state == QueuerState.Queuing || queuer.state == QueuerState.BeingServed)
            {
                Unqueued.Add(Queuers[i]);
            }
        }

        bool queueGotWhite = false;
        // A white ball that is already carrying a plate is never let into the line.
        if (WhiteBallController.P1.ballPerson.hat != null)
        {
            queueGotWhite = true;
        }
        WhiteAtFront = null;

        // try to get white ball

        while (Unqueued.Count > 0)
        {
            float distanceToFront;

            // Distance is always measured to the stand's front, not to the previous queuer, so
            // line order is by closeness to the stand.
            BallBehaviourQueuer queuerInFront = GetClosestFreeQueuerTo(foodStand.FrontOfQueue.position, out distanceToFront);

            /// aggressively getting white ball into the queue!
            BallPerson whiteBallQueuer = null;
            if (!queueGotWhite)
            {

                BallPerson whiteBall = WhiteBallController.P1.ballPerson;

                float whiteBallDistanceToFoodStand = Vector3.Distance(whiteBall.GetPosition(), foodStand.FrontOfQueue.position);

                // The white ball qualifies when it is within 16 of this queuer, within 24 of the
                // last placed queuer or the stand, and nearer the stand than this queuer is.
                float whiteBallDistanceToQueuer = Vector3.Distance(whiteBall.GetPosition(), queuerInFront.ballPerson.GetPosition());

                Vector3 positionOfQueuer = (front != null) ? front.ballPerson.GetPosition() : foodStand.FrontOfQueue.position;
                float whiteBallDistanceToQueuer2 = Vector3.Distance(whiteBall.GetPosition(), positionOfQueuer);

                // if white ball is nice and close to the queue then let it join
                if (whiteBallDistanceToQueuer < 16 && whiteBallDistanceToQueuer2 < 24 && whiteBallDistanceToFoodStand < distanceToFront)
                {
                    // my patient count down to zero, let the white ball into the queue!
                    if (queuerInFront.countdownToWhiteBallAcceptance <= 0)
                    {
                        queueGotWhite = true;

                        whiteBallQueuer = whiteBall;

                        if (front == null)
                        {
                            WhiteAtFront = whiteBall;
                        }

                    }
                    else
                    {
                        // Example: after a reset to 2, two qualifying passes take it to 1 and then
                        // 0, and the third pass admits the white ball.
                        queuerInFront.countdownToWhiteBallAcceptance--;
                    }
                }
                else
                {
                    // Any pass where the white ball does not qualify restarts this queuer's
                    // patience at two passes.
                    queuerInFront.countdownToWhiteBallAcceptance = 2;
                }
            }
            if (whiteBallQueuer != null)
            {
                if (front != null)
                {
                    queuerInFront.SetWhiteInFront(whiteBallQueuer, front);
                }
                else
                {
                    queuerInFront.SetWhiteInFront(whiteBallQueuer, foodStand);
                }
            }
            else
            {
                if (front != null)
                {
                    queuerInFront.SetInFront(front);
                }
                else
                {
                    queuerInFront.SetInFront(foodStand);
                }
            }
            // The next queuer found will line up behind this one.
            front = queuerInFront;
            Unqueued.Remove(queuerInFront);
        }
    }

    /// <summary>
    /// Returns the Unqueued entry with the smallest XZ distance to the position and writes that
    /// distance, unsquared, to the out value. Callers must only call it while Unqueued is
    /// non-empty.
    /// </summary>
    private static BallBehaviourQueuer GetClosestFreeQueuerTo(Vector3 position, out float closeDistance)
    {
        int bestIndex = -1;
        closeDistance = float.MaxValue;
        for (int i = 0; i < Unqueued.Count; i++)
        {
            BallBehaviourQueuer queuer = Unqueued[i];
            float distanceSqr = Rugs.RugsUtilities.Vector3XZSqrDistance(queuer.ballPerson.GetPosition(), position);
            if (distanceSqr < closeDistance)
            {
                bestIndex = i;
                closeDistance = distanceSqr;
            }
        }
        // Squared distances were compared; the root is taken once at the end so the caller gets a
        // real distance.
        closeDistance = Mathf.Sqrt(closeDistance);
        return Unqueued[bestIndex];
    }

    /// <summary>
    /// Only a queuer already marked BeingServed can start eating; other states ignore this.
    /// </summary>
    public void SetHasBeenServed()
    {
        if (state == QueuerState.BeingServed)
        {
            state = QueuerState.Eating;
            ballPerson.lookAtThis = null;
        }
    }


    /// <summary>
    /// Returns an eating queuer to the line, so OrderQueue will place it again.
    /// </summary>
    public void FinishEating()
    {
        if (state == QueuerState.Eating)
        {
            this.state = QueuerState.Queuing;
        }
    }

    private float FoodThrowDuration = 0.4f;

    /// <summary>
    /// Sends each queuer that has no active action chain, or that is still waiting, to a random
    /// spot on the table. Every queuer, busy or not, is set to Closed.
    /// </summary>
    public static void DisperseQueue()
    {
        if (Queuers == null) { return; }
        for (int i = 0; i < Queuers.Count; i++)
        {
            BallBehaviourQueuer ballBehaviour = Queuers[i];
            BallPerson ballPerson = ballBehaviour.ballPerson;
            if (!ballPerson.ballActions.active || ballBehaviour.state == QueuerState.Queuing || ballBehaviour.state == QueuerState.BeingServed)
            {
                ballPerson.ClearWalkTarget();
                ballPerson.MoveToPoint(TableManager.instance.GetRandomPointOnTable(0, null), 10, 12, -1, true);
            }
            ballBehaviour.state = QueuerState.Closed;
        }
    }

    /// <summary>
    /// Drops any action chain and walk target before rejoining, so an older bell trip or walk
    /// cannot pull the ball away.
    /// </summary>
    public void StartQueueing()
    {
        ballPerson.ballActions.Clear(false);
        ballPerson.ClearWalkTarget();
        this.state = QueuerState.Queuing;
    }

    /// <summary>
    /// Only a queuer in Queuing can become BeingServed; the bell flag is cleared so the queuer
    /// behind starts moving again.
    /// </summary>
    internal void BeingServed()
    {
        if (this.state == QueuerState.Queuing)
        {
            this.state = QueuerState.BeingServed;
            this.iDingedTheBell = false;
        }
    }
}
