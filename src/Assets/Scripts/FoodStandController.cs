/*
 * Runs a food stand as a state machine driven from Update. The usual cycle goes from Cooking to
 * FoodAvailable, then BallIsBeingServed, then BallTakingFood, and back to Cooking. Shut ends the
 * cycle for good. A queued ball reports through ImAtFrontOfQueue. ServeBall walks it to the
 * Counter, then BallAtCounter and TryGetFood hand over the plate and send it off to eat. Bell
 * dings and the countdown music reset FoodStartPreparationAt. That one timestamp times both food
 * preparation and the closing shutters, so each ding also pushes closing back. The single live
 * instance is exposed through Instance.
 */
using System;
using System.Collections.Generic;
using Rugs;
using UnityEngine;

public class FoodStandController : MonoBehaviour
{
    private static FoodStandController _instance;
    public static FoodStandController Instance
    {
        get { return _instance; }
    }

    public delegate void FoodStandEvent(FoodStandController foodStand);
    public event FoodStandEvent OnFoodAvailable;
    public event FoodStandEvent OnFoodDelivered;
    public event FoodStandEvent OnShut;

    /// <summary>
    /// Seconds between calls that ask the queue to order. After Shut no more orders are made.
    /// </summary>
    public float QueueOrderInterval = 2f;
    public float FoodPreperationTime = 10f;
    public float TimeTillClose = 60f;
    public float EatingTime = 20f;
    public float EatingTimeNoSeat = 20f;
    public float ShutterLerpSpeed = 0.05f;

    /// <summary>
    /// Compared with QueueOrderInterval in Update. TryGetFood also resets it so it can order
    /// straight away.
    /// </summary>
    private float LastQueueOrderTime = 0f;
    public enum FoodStandState
    {
        Cooking,
        FoodAvailable,
        BallTakingFood,
        BallIsBeingServed,
        Shut
    }
    /// <summary>
    /// A ball may only ask for food while a plate is sitting on the counter.
    /// </summary>
    public bool CanAskForFood =>
        State == FoodStandState.FoodAvailable ||
        State == FoodStandState.BallTakingFood;
    private FoodStandState State;
    /// <summary>
    /// Start time for both the preparation wait and the closing countdown. Start, CountdownStarted,
    /// BellWasDinged and serving the white ball directly all reset it.
    /// </summary>
    float FoodStartPreparationAt = 0f;

    public Transform FrontOfQueue;
    public Transform Counter;
    public Transform RestArea;
    public Transform ServingPoint;
    public EatingAreaController EatingArea;
    
    public RugsPoly ChefExitPath;
    public BallPerson Chef;
    public BallHat PlatePrefab;
    public List<GameObject> FoodItems1;
    public List<GameObject> Drinks;
    public List<GameObject> FoodItems2;
    public bool setFoodSpritesVisible = true;

    public bool retreiveFoodBackAfterEating = true; // fi they gave you food this should be false.

    private BallHat plateOnCounter;
    private BallPerson ballBeingServed;

    /// <summary>
    /// Current normalized time of the shutter animation. It eases toward closingDesire, the 0 to 1
    /// share of TimeTillClose that has passed.
    /// </summary>
    private float closingAnimHead = 0f;
    private bool animatorHasCloseState = true;
    private bool someoneAtFrontOfQueue = false;
    private int closeHash = -1;
    private bool customerHasDingedBell = false;
    private float closingDesire = 0f;

    public ServiceBell Bell;
    public ParticleSystem shutterSmoke;
    private AudioSource audioSource;
    private int FOOD_SERVED_KEY;
    public TempoSyncedMusic CountdownMusic;
    private Animator animator;
    /// <summary>
    /// Set by Shut. Update then waits until the stand's collider no longer overlaps the chef before
    /// it turns collisions back on.
    /// </summary>
    private bool waitingForChefExit = false;

    private Collider col;

    void Awake()
    {
        // The last stand to wake becomes the instance. OnDestroy clears it.
        _instance = this;
        State = FoodStandState.Cooking;
        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();
        if (animator == null)
            animator = GetComponent<Animator>();
        closeHash = Animator.StringToHash("Close");
        if (animator != null)
            animatorHasCloseState = animator.HasState(0, closeHash);
        FOOD_SERVED_KEY = Animator.StringToHash("FoodServed");
    }

    private void OnDestroy()
    {
        _instance = null;
    }

    // Use this for initialization
    void Start()
    {
        CountdownMusic.MusicStarted += CountdownStarted;
        // Backdating both timers by 3 seconds lets the first Update order the queue right away.
        // With QueueOrderInterval 2, 3 is greater than 2.
        FoodStartPreparationAt = Time.time - 3f;
        LastQueueOrderTime = Time.time - 3f;

        col = GetComponent<Collider>();
		// The chef stands inside the stand's collider, so collisions between them are ignored
		// until Shut and the chef leaves.
		Physics.IgnoreCollision(col, Chef.sphere.sphereCollider);
    
        LevelController.instance.AddCheat("Close food stand", CheatClose);

    }

    private void CheatClose()
    {
        // Maxing closingDesire stops any plate this frame. With TimeTillClose at 0.1, the next
        // Update computes closingDesire as 1 and calls Shut. The larger interval keeps the queue
        // from ordering again first.
        closingDesire = 1f;
        closingAnimHead = 1f;
        animator.Play(closeHash, 0, closingAnimHead);
        QueueOrderInterval = 100f;
        TimeTillClose = 0.1f;
    }
    void CountdownStarted()
    {
        FoodStartPreparationAt = Time.time;
    }

    void StartCountdown()
    {
        // The music only skips ahead once the current track has played over a second. A quick
        // second call does not skip twice.
        if (CountdownMusic.Music.time > 1.0f)
            CountdownMusic.PlayNext();
		}

    // Update is called once per frame
    void Update()
    {
        if (waitingForChefExit)
        {
            // Collisions are turned back on only when the bounds no longer overlap. Turning them
            // on while overlapping would make physics push the two apart.
            if (!col.bounds.Intersects(Chef.sphere.sphereCollider.bounds))
            {
                waitingForChefExit = false;
                Physics.IgnoreCollision(col, Chef.sphere.sphereCollider, false);
            }
        }

        if (State == FoodStandState.Cooking)
        {
            float foodPrepD = Time.time - FoodStartPreparationAt;
            // Three things must hold: preparation time has passed since the last ding, a customer
            // has rung, and closing is under 90%. With TimeTillClose 60, no plate is made after 54
            // seconds without a ding.
            if(foodPrepD > FoodPreperationTime && customerHasDingedBell && closingDesire < 0.9f)
            {
                // 16 is the squared distance, so the chef must be within 4 units of the
                // ServingPoint before the plate appears.
                if((ServingPoint.position - Chef.rb.position).sqrMagnitude < 16f)
                {
                    PutFoodOnCounter();
                    Chef.currentWalkSpeed = 0f;
                }
                else
                {
                    Chef.SetWalkTowards(ServingPoint, 12f, 0.1f);
                }
            }
            else
            {
                // Go back inside
                if((RestArea.position - Chef.rb.position).sqrMagnitude > 16f)
                {
                    Chef.SetWalkTowards(RestArea, 12f, 0.1f);
                }
                else
                {
                    Chef.currentWalkSpeed = 0f;
                }
            }
        }
        if (State == FoodStandState.FoodAvailable || 
            State == FoodStandState.BallTakingFood || 
            State == FoodStandState.BallIsBeingServed)
        {
            // While no one wears the plate it is pinned to the Counter every frame.
            if (plateOnCounter.wearer == null)
            {
                plateOnCounter.rb.transform.position = Counter.position;
            }
        }
        if (State == FoodStandState.BallIsBeingServed)
        {
            ServeBall();
            // A ball that wanders more than 20 units from the ServingPoint loses its queued
            // actions. The plate becomes free for the next ball.
            if (ballBeingServed != null && Vector3.Distance(ServingPoint.position, ballBeingServed.GetPosition()) > 20f)
            {
                ballBeingServed.ballActions.Clear();
                ballBeingServed = null;
                State = FoodStandState.FoodAvailable;
            }
        }


        //Ask ball to order food
        if (State != FoodStandState.Shut)
        {
            if (Time.time - LastQueueOrderTime > QueueOrderInterval)
            {
                LastQueueOrderTime = Time.time;
                BallBehaviourQueuer.OrderQueue(this);
            }

            // Example: TimeTillClose 60 with 30 seconds since the last preparation start gives
            // 0.5. At 60 seconds it clamps to 1 and the stand shuts.
            closingDesire = Mathf.Clamp01((Time.time - FoodStartPreparationAt) / TimeTillClose);
            // Each frame moves ShutterLerpSpeed (5%) of the remaining gap, so the shutters ease
            // toward closingDesire rather than jump.
            closingAnimHead = Mathf.Lerp(closingAnimHead, closingDesire, ShutterLerpSpeed);
            if (animator != null && animatorHasCloseState)
            {
                animator.Play(closeHash, 0, closingAnimHead);
            }
            if(closingDesire >= 1f)
            {
                //close
                Shut();
            }
        }
        // Cleared every frame. It stays true only between a frame's ImAtFrontOfQueue call and the
        // end of that frame's Update.
        someoneAtFrontOfQueue = false;

    }

    internal void ReturnFood(GameObject food)
    {
        // Only active items are taken back, and they are then deactivated. Returning the same item
        // twice does not add it to the list twice.
        if (food.activeSelf)
        {
            var iceCream = food.GetComponent<IceCreamBall>();
            if (iceCream != null)
            {
                iceCream.Reset();
            }
            // Every returned item goes into FoodItems1, whichever list it came from.
            FoodItems1.Add(food);
            food.SetActive(false);
        }
    }

    public void Shut(bool regularClosure = true)
    {
        // Shut runs once. Later calls, including the one from Update, are ignored.
        if (State == FoodStandState.Shut)
            return; //ignore for ball-closed shop;
        State = FoodStandState.Shut;
        if (animator != null && animatorHasCloseState)
        {
            animator.speed = 1f;
            animator.Play(closeHash);
        }


        SFXController.Play("FOOD_STAND_CLOSED", audioSource);

        BallBehaviourQueuer.DisperseQueue();

        //closed normally
        // Send the chef to the path.
        if(ChefExitPath != null && regularClosure && Chef != null && Chef.isActiveAndEnabled)
        {       
            Chef.AddBallToWalkPoly(ChefExitPath, 12, 1);
        }

        waitingForChefExit = true;
        if (OnShut != null)
        {
            OnShut(this);
        }
    }

    public bool AmIBeingserved(BallPerson ballPerson)
    {
        return ballPerson == ballBeingServed;
    }

    /// <summary>
    /// Takes one item from a random non-empty list and puts it on a new plate. The plate goes
    /// straight onto the white ball if that ball is at the front without a hat. Otherwise it waits
    /// on the Counter.
    /// </summary>
    void PutFoodOnCounter()
    {
        if (PlatePrefab == null)
        {
            return;
        }
        // With all three lists empty, no plate is made and the state stays Cooking. The chef goes
        // on walking to the ServingPoint.
        if (FoodItems1.Count == 0 && FoodItems2.Count == 0 && Drinks.Count == 0)
        {
            return;
        }

        plateOnCounter = (BallHat)GameObject.Instantiate(PlatePrefab);
        BallHatPlate platePlate = plateOnCounter.GetComponent<BallHatPlate>();
        int item = Mathf.FloorToInt(UnityEngine.Random.value * 3f);

        GameObject food = null;
        // Moves on to the next category, wrapping around, until it finds a non-empty list. The
        // check above ensures one exists. Example: item 1 with no Drinks and some FoodItems2 gives
        // item 2.
        while (item == 0 && FoodItems1.Count == 0 || item == 1 && Drinks.Count == 0 || item == 2 && FoodItems2.Count == 0)
        {
            item = (item + 1) % 3;
        }

        if (item == 0 && FoodItems1.Count > 0)
        {
            food = FoodItems1[0];
            FoodItems1.Remove(food);
        }
        else if (item == 1 && Drinks.Count > 0)
        {
            food = Drinks[0];
            Drinks.Remove(food);
        }
        else if (item == 2 && FoodItems2.Count > 0)
        {
            food = FoodItems2[0];
            FoodItems2.Remove(food);
        }

        if (food != null && food.layer == KEY.LAYER_IGNORE_BALL) // if layer has been changed by ball holding ability;
            food.layer = KEY.LAYER_SPECIAL_ITEM;

		#region White plate put directly on ball
		if (BallBehaviourQueuer.WhiteAtFront != null
			&& BallBehaviourQueuer.WhiteAtFront.hat ==  null)
        { // the white ball doesn't need to return to the counter first
            // Here the stand skips FoodAvailable and returns to Cooking with the ding cleared, so
            // the next plate needs another ding.
            plateOnCounter.transform.position = BallBehaviourQueuer.WhiteAtFront.hatContainer.transform.position;
            plateOnCounter.PutHatOnBall(BallBehaviourQueuer.WhiteAtFront, true);
            State = FoodStandState.Cooking; // ie, starts preping again
            someoneAtFrontOfQueue = false;
            customerHasDingedBell = false;
            FoodStartPreparationAt = Time.time; //restart cooking process
            if(animator != null && animator.HasState(1, FOOD_SERVED_KEY))
            {
                animator.Play(FOOD_SERVED_KEY, 1);
            }
            PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.GET_SERVED_FOOD);
        }
        else
        {
            plateOnCounter.transform.position = Counter.position;
            // The plate is made kinematic so it rests on the counter until a ball picks it up.
            plateOnCounter.rb.isKinematic = true;
            customerHasDingedBell = false;
            State = FoodStandState.FoodAvailable;
            if (OnFoodAvailable != null)
            {
                OnFoodAvailable(this);
            }
        }
		#endregion
        if (food != null) //have to add after setting position above
        {
            platePlate.AddFood(food);
            if (setFoodSpritesVisible)
            {
                var foodSprites = food.GetComponentsInChildren<SpriteRenderer>();
                foreach(var foodSprite in foodSprites)
                {
                    foodSprite.enabled = true;
                }
            }
        }

        SFXController.Play("FOOD_STAND_CUSTOMER_SERVED", audioSource);

    }

    /// <summary>
    /// Called by a ball at the front of the queue. If a plate is waiting, that ball is chosen to be
    /// served. Otherwise its ding is recorded for the Cooking check in Update.
    /// </summary>
    public void ImAtFrontOfQueue(BallPerson ball, bool dingedTheBell = false)
    {
        someoneAtFrontOfQueue = true;

        if (State == FoodStandState.FoodAvailable)
        {
            ballBeingServed = ball;
            State = FoodStandState.BallIsBeingServed;
        }
        else if (dingedTheBell)
        {
            customerHasDingedBell = true;
        }
    }

    /// <summary>
    /// Runs every frame while BallIsBeingServed. New actions are queued only when the ball has no
    /// active chain, so the walk is not stacked each frame.
    /// </summary>
    void ServeBall()
    {
        if (ballBeingServed != null && !ballBeingServed.ballActions.active)
        {
            ballBeingServed.GetBehaviourByType<BallBehaviourQueuer>().BeingServed();
            // Walk to the Counter, pause, then call BallAtCounter, which hands over the plate.
            ballBeingServed.ballActions
                .WalkTo(ballBeingServed, Counter, 4, 12f, true)
                .Wait(0.2f)
                .CallFunction(ballBeingServed, BallAtCounter);

        }
    }

    void ShuttersClosed()
    {
        if (shutterSmoke != null)
        {
            shutterSmoke.Play();
        }
    }

    void TryGetFood(BallPerson ball)
    {
        // Only acts in BallTakingFood, which BallAtCounter sets just before calling this method.
        if (State == FoodStandState.BallTakingFood)
        {
            if (OnFoodDelivered != null)
            {
                OnFoodDelivered(this);
            }
            if(animator != null && animator.layerCount > 1 && animator.HasState(1, FOOD_SERVED_KEY))
            {
                animator.Play(FOOD_SERVED_KEY, 1);
            }
            BallBehaviourQueuer queuer = ball.GetBehaviourByType<BallBehaviourQueuer>();
            Vector3 eatingPosition = EatingArea.transform.position;
            // The eating spot is flattened to ground height so the walk targets are on the floor.
            eatingPosition.y = 0f;

            ball.playFaceAnimation("Happy");
            // The plate moves from the counter onto the ball. The ball then stops being the one
            // served and is marked as served in its queue behaviour.
            plateOnCounter.PutHatOnBall(ball, false);
            ballBeingServed = null;
            queuer.SetHasBeenServed();
            if (EatingArea.HasBenches)
            {
                // With benches, the ball makes three walk legs toward the area. It then asks
                // EatingArea for a bench, and the callback starts eating. The ball leaves the
                // bench after EatingTime and calls FinishEating.
                ball.ballActions.WalkTo(ball, eatingPosition, 16, 15f)
                    .WalkTo(ball, eatingPosition, 16, 5f, true)
                    .WalkTo(ball, eatingPosition, 16, 24f)
                    .CallFunction(ball, (bp) => EatingArea.PutBallOnBench(ball, () =>
                        {
                            ball.ballActions.PlayFaceAnimation(ball, Animator.StringToHash("Happy"))
                            .Wait(5f)
                            .PlaySFX(ball, "FOOD_STAND_CUSTOMER_EATING")
                            .PlayFaceAnimation(KEY.Eat)
                            .Wait(EatingTime)
                            .CallFunction(ball, (bp2) =>
                            {
                                EatingArea.RemoveBallFromBench(ball, () => { });
                                queuer.FinishEating();
                            });
                        }));
            }
            else
            {
                // Without benches, the ball eats where it stands for EatingTimeNoSeat and then
                // calls FinishEating.
                ball.ballActions.WalkTo(ball, eatingPosition, 12, 12f)
                .Wait(5f)
                .PlaySFX(ball, "FOOD_STAND_CUSTOMER_EATING")
                .PlayFaceAnimation(KEY.Eat)
                .Wait(EatingTimeNoSeat)
                .CallFunction(ball, (bp) => queuer.FinishEating());
            }
            // The preparation timer is not restarted here. The next plate waits for a new ding,
            // and preparation time is counted from that ding.
            State = FoodStandState.Cooking;
            someoneAtFrontOfQueue = false;
            LastQueueOrderTime = Time.time;
            BallBehaviourQueuer.OrderQueue(this);
        }
    }


    /// <summary>
    /// Clears the served ball only if it is the one being served now, and marks it served in its
    /// queuer.
    /// </summary>
    void BallHasBeenServed(BallPerson ballPerson)
    {
        if(ballPerson == ballBeingServed)
        {
            ballBeingServed = null;
            ballPerson.GetBehaviourByType<BallBehaviourQueuer>().SetHasBeenServed();
        }
    }

    void BallAtCounter(BallPerson ballPerson)
    {
        State = FoodStandState.BallTakingFood;
        TryGetFood(ballPerson);
    }

    float timeLastBellDing = -1f;
    public void DingTheBell()
    {
        // The bell sound plays at most once per second of level time. The music moves on with
        // every call.
        if (Time.timeSinceLevelLoad - timeLastBellDing > 1f)
        {
            Bell.Ding();
            timeLastBellDing = Time.timeSinceLevelLoad;
        }

        CountdownMusic.PlayNext();
    }

    public void BellWasDinged()
    {
        StartCountdown();
        // Records a request and restarts the preparation time. This also resets the closing
        // countdown, since that is measured from the same timestamp.
        customerHasDingedBell = true;
        FoodStartPreparationAt = Time.time;
    }
}
