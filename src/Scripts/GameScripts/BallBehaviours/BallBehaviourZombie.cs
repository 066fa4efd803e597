/*
 * Drives a zombie ball through Waiting, Roaming, HuntingBall, Eating and WalkAway states, and
 * converts the standing non-zombie ball it bites into a zombie. Awake adds each instance to a
 * static zombies list and OnDestroy removes it. Start gathers objects tagged "Path" for roaming.
 * Update does nothing on online clients; elsewhere it counts down two timers, polls for prey every
 * half second through GetClosestNonZombieInLineOfSite and steers the ball. SetState resets timers
 * and runs entry actions, and a hit on the current prey reported to notifyBallHit enters Eating,
 * whose entry does the conversion.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallBehaviourZombie : BallBehaviour
{
    /// <summary>
    /// Seconds the prey may stay out of direct sight during HuntingBall before the zombie drops
    /// back to Roaming.
    /// </summary>
    private float timeBeforeInterestLost = 4;
	/// <summary>
	/// Search radius; it is squared before being compared with squared distances.
	/// </summary>
	private float sightDistance = 90;
	/// <summary>
	/// Frequency of the speed sine: 15 + sin(t*12)*12 swings walk speed between 3 and 27.
	/// </summary>
	private float lurchMultiplier = 12;
	/// <summary>
	/// Countdown, re-rolled to 3–10 seconds on every SetState, that switches Waiting to Roaming and
	/// Roaming to Waiting when it reaches zero.
	/// </summary>
	private float timeBeforeStateChange = 1;
    Rigidbody rb;
    private Vector3 velocityStore;
    private float turnDirection;
    /// <summary>
    /// Seconds since the last SetState; feeds the lurch sine, the edge-avoidance sine and the
    /// Eating and WalkAway timeouts.
    /// </summary>
    float timeInState;



    /// <summary>
    /// currentFoodYum is the prey. lastFoodYum is the last ball converted, so entering Eating again
    /// on that same ball does not convert it twice.
    /// </summary>
    private BallPerson currentFoodYum, lastFoodYum;
    /// <summary>
    /// Time the prey has been out of direct sight; reset to zero whenever it is seen.
    /// </summary>
    float outOfSiteTimer;
    /// <summary>
    /// Hunting walks here rather than to the prey's live position, and it is updated only while
    /// line of sight holds.
    /// </summary>
    Vector3 lastSpottedPosition;

    RugsPoly[] polyPaths = null;
    GameObject[] polyPathsGameObjects;
    RugsPolyBallWalker polyWalker;

    /// <summary>
    /// When set, prey searches return this ball with no range, sight or angle checks; a bite clears
    /// it.
    /// </summary>
    public BallPerson onlyHaveEyesForYou = null;

    private float zombieWalkSpeed;
    internal bool canBite;
    /// <summary>
    /// Shared by all instances and created by the first Awake.
    /// </summary>
    public static List<BallBehaviourZombie> zombies = null;

    /// <summary>
    /// Balls inside hiding places; a hunter abandons prey found in this list.
    /// </summary>
    public static List<BallPerson> ballsInSafePlace;

    /// <summary>
    /// Static and reset by every Awake, so it counts bites since the most recent zombie woke.
    /// </summary>
    public static int BiteCount = 0;

	/// <summary>
	/// Shared poll timer: when it reaches zero a prey search runs and the timer is reset to 0.5
	/// seconds.
	/// </summary>
	private float performCheckWhenZero;

	public enum ZombieStates
	{
        Waiting, HuntingBall, Eating, WalkAway, Roaming
    }

    private ZombieStates state;


    public BallBehaviourZombie()
	{

	}


	public override void Awake(BallPerson _ballPerson)
    {
        canBite = true;
        // Zeroes the count for all zombies, not only this one.
        BiteCount = 0;
        onlyHaveEyesForYou = null;
        base.Awake(_ballPerson);
		ballPerson.alternateTypeName = "ZOMBIE";
		rb = ballPerson.rb;
        state = ZombieStates.Waiting;
        if (zombies == null) zombies = new List<BallBehaviourZombie>();
        zombies.Add(this);
        if (ballsInSafePlace == null) ballsInSafePlace = new List<BallPerson>();
        polyWalker = new RugsPolyBallWalker(ballPerson);
    }

    public override void Start()
    {
        polyPathsGameObjects = GameObject.FindGameObjectsWithTag("Path");
        polyPaths = new RugsPoly[polyPathsGameObjects.Length];
        for (int i = 0; i < polyPathsGameObjects.Length; i++)
        {
            // GetComponent yields null for a tagged object without RugsPoly, leaving a null entry
            // at that index.
            polyPaths[i] = polyPathsGameObjects[i].GetComponent<RugsPoly>();
        }
    }

    public override void OnDestroy()
    {
        if (zombies != null) zombies.Remove(this);
    }

	/// <summary>
	/// Returns the nearest zombie in an active GameObject strictly inside maxDistance, or null. For
	/// example, maxDistance 10 gives a threshold of 100, so a zombie 8 away (64) qualifies and one
	/// exactly 10 away does not.
	/// </summary>
	internal static BallBehaviourZombie GetClosestZombie(Vector3 position, float maxDistance)
	{
        if (zombies == null) return null;
        BallBehaviourZombie closestZombie = null;
		
		
		float bestDistanceSqd = maxDistance * maxDistance;
        int count = zombies.Count;
        while (--count >= 0)
        {
            BallBehaviourZombie zombie = zombies[count];

            if (!zombie.ballPerson.gameObject.activeInHierarchy) continue;
            float sqdDist = Vector3.SqrMagnitude(zombie.ballPerson.GetPosition() - position);

           
            if (sqdDist < bestDistanceSqd)
            {
                bestDistanceSqd = sqdDist;
                closestZombie = zombie;
            }
        }

		return closestZombie;
    }

    public override bool Update()
    {
        // Only the host or an offline game runs zombie AI.
        if (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsClient()) return false;
     
		// Both timers tick every frame whatever the state.
		performCheckWhenZero -= Time.deltaTime;
		timeBeforeStateChange -= Time.deltaTime;


        switch (state)
        {
            case ZombieStates.Waiting:
                if (performCheckWhenZero <= 0)
                {
                    currentFoodYum = GetClosestNonZombieInLineOfSite(sightDistance, 80);
                    if (currentFoodYum) SetState(ZombieStates.HuntingBall);
                    performCheckWhenZero = 0.5f;
                }
                // Waiting and Roaming alternate each time the random countdown expires, unless
                // prey is found first.
                if (timeBeforeStateChange <= 0) SetState(ZombieStates.Roaming);
                break;

            case ZombieStates.HuntingBall:
                // The hunt ends if the prey is gone, knocked over or registered in a hiding place.
                if (currentFoodYum == null || currentFoodYum.isStanding() == false || ballsInSafePlace.Contains(currentFoodYum) == true)
                {
                    SetState(ZombieStates.Waiting);
                    break;
                }
               
                if (performCheckWhenZero <= 0)
                {
                    // Re-targets with a wider 120-degree half-angle; the moan plays only when the
                    // target changes.
                    BallPerson newFoodYum = GetClosestNonZombieInLineOfSite(sightDistance, 120);
                    if (newFoodYum != currentFoodYum && newFoodYum != null)
                    {
                        currentFoodYum = newFoodYum;
                        ballPerson.PlaySound("ZOMBIE1_ZOMBIEBALL_MOAN", false);
                    }
                    performCheckWhenZero = 0.5f;
                }


                zombieWalkSpeed = 15;
                zombieWalkSpeed += Mathf.Sin(timeInState * lurchMultiplier) * 12f;
                // At sin = 1 speed is 27, and at sin = −1 it is 3, giving a lurching gait.
                ballPerson.SetWalkTowards(lastSpottedPosition, zombieWalkSpeed, 1.0f);

                if (!ballPerson.HasDirectLineOfSightTo(currentFoodYum))
                {
                    outOfSiteTimer += Time.deltaTime;
                    // With the default 4 seconds, a prey hidden for just over 4 seconds sends the
                    // zombie roaming.
                    if (outOfSiteTimer > timeBeforeInterestLost)
                    {
                        SetState(ZombieStates.Roaming);
                    }
                }
                else
                {
                    lastSpottedPosition = currentFoodYum.GetPosition();
                    outOfSiteTimer = 0;
                }

                break;

            case ZombieStates.Roaming:
                zombieWalkSpeed = 15;
                zombieWalkSpeed += Mathf.Sin(timeInState * lurchMultiplier) * 12f;
                // The walker moves along the path attached on entering Roaming; walk speed is set
                // after it runs.
                polyWalker.Update();
                ballPerson.currentWalkSpeed = zombieWalkSpeed;
                if (performCheckWhenZero <= 0)
                {
                    performCheckWhenZero = 0.5f;
                    // Roaming only spots prey within a narrow 30-degree half-angle.
                    currentFoodYum = GetClosestNonZombieInLineOfSite(sightDistance, 30);
                    if (currentFoodYum)
                    {
                        SetState(ZombieStates.HuntingBall);
                        // Leaves the switch at once, so this frame's countdown check cannot send
                        // the zombie to Waiting.
                        break;
                    }
                }
                    

                if (timeBeforeStateChange <= 0) SetState(ZombieStates.Waiting);
                break;

            case ZombieStates.Eating:
                // Creeps toward the victim at speed 2 for 1.5 seconds, then walks away.
                ballPerson.SetWalkTowards(currentFoodYum.GetPosition(), 2, -1);
                if (timeInState > 1.5f)
                {
                    SetState(ZombieStates.WalkAway);
                }
                break;

            case ZombieStates.WalkAway:
                if (timeInState > 1)
                {
                    // The target is cleared only here, after WalkAway's 1 second.
                    currentFoodYum = null;
                    SetState(ZombieStates.Waiting);
                }
                break;
        }

        
		// Edge and hole avoidance runs only while sin(timeInState) is positive, in alternating
		// stretches of about 3.14 seconds that restart at each state change.
		if (Mathf.Sin(timeInState) > 0)
		{
            ballPerson.PushWalkDirectionAwayFromEdges(20);
            ballPerson.PushWalkDirectionAwayFromHoles(20);
        }

		timeInState += Time.deltaTime;

        return false;
    }

	public void SetState(ZombieStates s)
	{
		// Every entry clears holdStanding and re-rolls the countdown; Eating sets holdStanding
		// again below.
		ballPerson.holdStanding = false;
		timeInState = 0;
		state = s;
        timeBeforeStateChange = UnityEngine.Random.Range(3f, 10f);

        switch (state)
		{
			case ZombieStates.Eating:
                ballPerson.holdStanding = true;
                ballPerson.currentWalkSpeed = 0;

                
                if (lastFoodYum != currentFoodYum)
                {
                    currentFoodYum.HoldRoll = true;
                    // The victim is held rolling and knocked over before conversion.
                    currentFoodYum.attemptKnockOver(9f);
                    // White and Black victims get a random hiding place as their new spawn point
                    // when one exists, plus a different sound from other types.
                    if (currentFoodYum.ballPersonType == BallPerson.BallPersonType.White || currentFoodYum.ballPersonType == BallPerson.BallPersonType.Black)
                    {
                        ZombieHidingPlaceController zombieHidingPlace = GetRespawnHidingPlace();
                        if (zombieHidingPlace != null) currentFoodYum.SetNewSpawnPoint(zombieHidingPlace);
                        ballPerson.PlaySound("ZOMBIE1_ZOMBIE_INFECT_WHITE", false);
                    }
                    else
                    {

                        ballPerson.PlaySound("ZOMBIE1_ZOMBIE_INFECT_NOTWHITE", false);

                    }

					if (onlyHaveEyesForYou != null)
					{
						onlyHaveEyesForYou = null;
					}

					BiteCount++;

                    // Online games use the networked conversion; offline ones pass the level's
                    // ZombieVSModeNetController, or null without a LevelController.
                    if (NetLobbyManager.GetInstance().IsOnline())
                    {
                            ZombieConversionObject_Net.ConvertBallToZombie(currentFoodYum);
                    }
                    else
                    {
						if (LevelController.instance != null)
						{
                            ZombieVSModeNetController zomNetController = LevelController.instance.GetComponent<ZombieVSModeNetController>();
                            ZombieConversionObject.ConvertBallToZombie(currentFoodYum, zomNetController);
                        }
						else
						{
                            ZombieConversionObject.ConvertBallToZombie(currentFoodYum, null);
                        }
                    }

                    lastFoodYum = currentFoodYum;
                }



                break;

            case ZombieStates.WalkAway:
                // Reads currentFoodYum, which is still set here because Update clears it only when
                // WalkAway ends.
                ballPerson.SetWalkTowards(currentFoodYum.GetPosition(), zombieWalkSpeed, 1, true);
                break;

			case ZombieStates.HuntingBall:
				if (currentFoodYum != null)
				{
					lastSpottedPosition = currentFoodYum.GetPosition(); //pickup from where they were last seen
				}
				else
				{
					// Entering HuntingBall without prey redirects straight to Roaming.
					SetState(ZombieStates.Roaming);
				}
                break;

            case ZombieStates.Roaming:
                if (polyPaths != null && polyPaths.Length > 0)
                {
                    RugsPoly poly = polyPaths[0];
                    // Only the first polygon found in Start is used, and only if any exist.
                    polyWalker.AttachToPoly(poly, 24, 0, true, true, 2);
                }
                break;
        }
	}


    public override bool notifyBallAnimationEvent(int animationID)
    {
        // Animation event 1 sends the zombie back to Waiting.
        if (animationID == 1) SetState(ZombieStates.Waiting);
        return false;
    }


    /// <summary>
    /// Scans BallManager's list backward, skipping zombies and fallen balls. It keeps the nearest
    /// ball that is inside maxDistance, in direct line of sight and within halfViewAngle of the
    /// facing direction. If onlyHaveEyesForYou is set, it returns that ball and skips the scan.
    /// </summary>
    BallPerson GetClosestNonZombieInLineOfSite(float maxDistance = 1000, float halfViewAngle = 30)
    {
        if (onlyHaveEyesForYou != null)
        {
            return onlyHaveEyesForYou;
        }

		BallPerson closestBall = null;

		float bestDistanceSqd = maxDistance * maxDistance;
		int count = BallManager.Instance.ballPersonList.Count;
		while (--count >= 0)
		{
			BallPerson b = BallManager.Instance.ballPersonList[count];
			BallBehaviourZombie behaviourZombie = (BallBehaviourZombie)b.GetBehaviourByType(typeof(BallBehaviourZombie));
			if (behaviourZombie != null || b.isStanding() == false) continue;
			float sqdDist = Vector3.SqrMagnitude(b.GetPosition() - ballPerson.GetPosition());
			if ((bestDistanceSqd == -1) || sqdDist < bestDistanceSqd)
            {
                if (ballPerson.HasDirectLineOfSightTo(b))
				{
                    bool inFOV = ballPerson.IsFacing(b.GetPosition(), halfViewAngle);

                    // A visible ball outside the view cone is skipped without lowering the
                    // distance threshold.
                    if (inFOV == false) continue;

                    bestDistanceSqd = sqdDist;
					closestBall = b;
				}
			}
		}

		return closestBall;
	}


	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		// A bite needs this zombie to be the hitting ball, behaviours enabled, canBite set, the
		// hit ball to be the current prey, and both balls standing.
		if (_ballPerson == ballPerson)
		{
            if (!ballPerson.disableBehaviours)
            {
                if (canBite)
                {
                    if (_ballPerson2 == currentFoodYum)
                    {
                        if (ballPerson.isStanding() && currentFoodYum.isStanding())
                        {
                            SetState(ZombieStates.Eating);
                        }
                    }
                }
            }
		}
		return false;
	}



	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		if (_ballPerson == ballPerson)
		{
			
		}
		return false;
	}


	public override bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
	{
		if (_ballPerson == ballPerson)
		{
		}
		return false;
	}

	public override bool notifyWhiteBallHit(BallPerson _ballPerson, GameObject _ballPerson2)
	{
		if (_ballPerson2 == ballPerson.gameObject)
		{
			// Reverses the sign of turnDirection each time this ball is hit by the white ball.
			turnDirection *= -1;
		}
		return false;
	}

	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
		return false;
	}


    public static void RegisterBallInHidingPlace(BallPerson bp)
    {
        if (ballsInSafePlace == null) ballsInSafePlace = new List<BallPerson>();
        // The check keeps a ball from being listed twice.
        if (ballsInSafePlace.Contains(bp) == false)
        {
            ballsInSafePlace.Add(bp);
        }
    }

    public static void DeregisterBallInHidingPlace(BallPerson bp)
    {
        if (ballsInSafePlace != null)
        {
            ballsInSafePlace.Remove(bp);
        }
    }


    public ZombieHidingPlaceController GetRespawnHidingPlace()
    {
        if (ZombieHidingPlaceController.ZombieHidingPlaces != null && ZombieHidingPlaceController.ZombieHidingPlaces.Count > 0)
        {
            // The integer Range excludes its upper bound, so any index in the list can be picked
            // with equal chance.
            return ZombieHidingPlaceController.ZombieHidingPlaces[UnityEngine.Random.Range(0, ZombieHidingPlaceController.ZombieHidingPlaces.Count)];
        }
        
        return null;
    }
    



    /// <summary>
    /// Instantiates the BallPersonZombie prefab from Resources at position and also moves its
    /// rigidbody's transform there. It registers the ball with the level under saveIndex unless
    /// saveIndex is −1, and returns null if the prefab has no BallPerson.
    /// </summary>
    public static BallPerson CreateNewZombie(Vector3 position, int saveIndex = -1)
    {
        GameObject zombiePrefab = Resources.Load<GameObject>("_Prefabs/BallPersonZombie");
        GameObject zombieObject = GameObject.Instantiate(zombiePrefab, position, Quaternion.identity);
        BallPerson zombieBallPerson = zombieObject.GetComponent<BallPerson>();
        if (zombieBallPerson != null)
        {
            zombieBallPerson.rb.transform.position = position;

            if (saveIndex != -1)
            {
                LevelController.instance.RegisterBallPerson(zombieBallPerson, saveIndex);
            }

        }
        return zombieObject.GetComponent<BallPerson>();
    }
}
