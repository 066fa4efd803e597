/*
 * Runs a critter ball as a state machine: it hides in tagged hiding places, comes out to fetch
 * registered food and eat it, and otherwise looks for a free hiding place. The static lists of
 * critters, food pools and hiding places are shared by every critter. Awake creates them, the
 * first Start of a batch scans the scene for hiding places, and Reset tears them all down. Update
 * does the per-state work each frame. SetState runs exit actions for the old state, then entry
 * actions for the new one. Walk callbacks and ball hits feed back into SetState.
 */
using UnityEngine;
using System.Collections.Generic;
using Rugs;
using TMPro;


public class BallBehaviourCritter : BallBehaviour
{
	/// <summary>
	/// A hiding place pairs an entry transform with its single child wait point. The critter field
	/// marks the occupant, and the closest-place search skips occupied places, so each place is
	/// claimed by at most one critter at a time.
	/// </summary>
	private class HidingPlace
	{
		public Transform entryPoint;
		public Transform waitPoint;
		public string animation;
		public BallBehaviourCritter critter;
	}
	internal enum CritterStates
	{
		HeadingToHidingPlace,
		EnteringHidingPlace,
		InHidingPlace,
		LeavingHidingPlace,
		LookingForFood,
		HeadingToFood,
		Eating,
		Avoiding,
		Rolling
	}

	private Rigidbody rb;
	public float scareDistance = 45;
	private float scaredCounter;
	private float timeUntilNotScared;
	private float timeSinceLastScare;
	private bool isScared;
	private float currentAngle;
	private float speed;
	private float timeInState;
	/// <summary>
	/// Food moves from foodList (available) to foodListTargeted when a critter claims it. It goes
	/// back to foodList when released, or to foodListEaten when eaten.
	/// </summary>
	private static List<GameObject> foodListTargeted;
	private static List<GameObject> foodListEaten;
	private static List<GameObject> foodList = null;
	private static List<BallBehaviourCritter> critters;
	private float timeItTakesToEat = 3.5f;
	private static List<HidingPlace> hidingPlaces;
	private HidingPlace myHidingPlace;
	private GameObject targetedFood;
	private Rigidbody targetedFoodRb;
	private CritterStates critterState;
	/// <summary>
	/// Awake clears this flag and the first Start sets it, so the tag scan runs once for critters
	/// awoken before any of them starts.
	/// </summary>
	private static bool lookedForHidingPlacesThisLevel;
	/// <summary>
	/// Holds the layer saved before switching to floor-only while entering a hiding place. A value
	/// of -1 means there is nothing to restore; SetState restores the layer when
	/// EnteringHidingPlace ends.
	/// </summary>
	int changedFromThisLayer = -1;
	

	/// <summary>
	/// This is a decaying sum of recent movement. Each frame it is scaled by 0.4 and the frame's
	/// movement is added, so a steady move m settles near m/0.6, about 1.67m. A value near zero
	/// means the critter is stuck.
	/// </summary>
	Vector3 averageMovementToHidingPlace = Vector3.zero;

	public BallBehaviourCritter()
	{

	}

	public override void Awake(BallPerson _ballPerson)
	{
		// The hiding states set freeze, and Update must keep running then so it can move the
		// critter and advance the timers.
		runUpdateDuringFreeze = true;
		base.Awake(_ballPerson);
		// The static lists must exist before critters.Add below.
		CreateListsIfNull();
		lookedForHidingPlacesThisLevel = false;
		critters.Add(this);
		rb = ballPerson.rb;
		isScared = false;
		speed = 6* ballPerson.ballRadius;
	}

    public override void Start()
    {
        if (!lookedForHidingPlacesThisLevel)
        {
			lookedForHidingPlacesThisLevel = true;
			GameObject[] options = GameObject.FindGameObjectsWithTag("CritterHidingPlace");
			for(int i=0; i< options.Length; i++)
            {
				RegisterHidingPlace(options[i]);
            }
        }

		// Each critter claims the nearest free hiding place within squared distance 900 (30
		// units), or starts Avoiding if none is that close.
		HideInClosestHidingPlace();

	}

    private void HideInClosestHidingPlace()
    {
		HidingPlace closest = GetClosestHidingPlace(900f);
		if(closest!=null)
        {
			myHidingPlace = closest;
			closest.critter = this;
			SetState(CritterStates.InHidingPlace);
        }
        else
        {
			SetState(CritterStates.Avoiding);
		}
    }

    /// <summary>
    /// minDist is a squared distance. For every unoccupied place, both the entry point and the wait
    /// point are tested, and the nearer of the two counts. For example, an entry at 400 and a wait
    /// point at 100 leave dist at 100. The method returns null when nothing is closer than minDist.
    /// </summary>
    private HidingPlace GetClosestHidingPlace(float minDist = 1000000f)
	{
		
		HidingPlace closestPlace = null;
		float dist = minDist;
		for (int j = 0; j < hidingPlaces.Count; j++)
		{
			HidingPlace hidingPlace = hidingPlaces[j];
			if (hidingPlace.critter == null)
			{
				float sqrDistance = Rugs.RugsUtilities.Vector3SqrDistance(ballPerson.positionStore, hidingPlace.entryPoint.position);
				if (sqrDistance < dist)
				{
					closestPlace = hidingPlace;
					dist = sqrDistance;
				}
				sqrDistance = Rugs.RugsUtilities.Vector3SqrDistance(ballPerson.positionStore, hidingPlace.waitPoint.position);

				if (sqrDistance < dist)
				{
					dist = sqrDistance;
					closestPlace = hidingPlace;
					
				}
			}
		}
		return closestPlace;
	}

	private GameObject GetClosestFood(float minDist = 1000000f)
	{
		GameObject closestFood = null;

		// The loop runs backwards so that RemoveAt, which prunes destroyed food or food that fell
		// below y -20, does not skip entries. minDist is squared and shrinks as closer food is
		// found.
		for (int i = foodList.Count - 1 ; i >= 0 ; i--)
		{
			GameObject food = foodList[i];
			if (food == null || food.transform.position.y < -20)
			{
				foodList.RemoveAt(i);
				continue;
			}

			float sqrDistance = Rugs.RugsUtilities.Vector3SqrDistance(ballPerson.positionStore, food.transform.position);
			if(sqrDistance < minDist)
            {
				closestFood = food;
				minDist = sqrDistance;
            }
		}

		return closestFood;
	}

	static void CreateListsIfNull()
    {
		if(critters == null)
        {
			critters = new List<BallBehaviourCritter>();
        }
		if(foodList == null)
        {
			foodList = new List<GameObject>();
        }
		if (foodListEaten == null)
		{
			foodListEaten = new List<GameObject>();
		}
		if (foodListTargeted == null)
		{
			foodListTargeted = new List<GameObject>();
		}
		if(hidingPlaces==null)
        {
			hidingPlaces = new List<HidingPlace>();
        }
	}

	public override bool Update()
	{
		timeInState += Time.deltaTime;

		switch(critterState)
        {
			case CritterStates.Eating:
				ScareAwayNearbyBalls();
				if (targetedFood == null)
				{
					SetState(CritterStates.LookingForFood);
					break;
				}
				// Each frame the food is pulled about 5*deltaTime of the remaining gap toward a
				// point one unit back and half a unit below the critter. Its velocity is zeroed so
				// physics does not carry it off.
				targetedFood.transform.position = Vector3.Lerp(targetedFood.transform.position, ballPerson.GetPosition() + Vector3.back + Vector3.down * 0.5f, Time.deltaTime * 5);
				targetedFoodRb.velocity = Vector3.zero;
				targetedFoodRb.angularVelocity = Vector3.back * 40;
				

				// With timeItTakesToEat at 3.5, the food is hidden at 1.5 s and DestroyFood runs
				// at 3.5 s.
				if(timeInState >= timeItTakesToEat-2 && targetedFood.activeSelf)
                {
					targetedFood.SetActive(false);
				}

				if(timeInState >= timeItTakesToEat)
                {
					DestroyFood();
				}

				break;
			case CritterStates.LookingForFood:
				GameObject food = GetClosestFood();
				if(food!=null)
                {
					// Claimed food leaves the available list at once, so other critters cannot
					// pick it as well.
					foodListTargeted.Add(food);
					foodList.Remove(food);
					targetedFood = food;
					targetedFoodRb = targetedFood.GetComponent<Rigidbody>();
					SetState(CritterStates.HeadingToFood);
                }
				else if(timeInState > 5)
                {
					SetState(CritterStates.Avoiding);
                }
				break;
			case CritterStates.HeadingToFood:
				ScareAwayNearbyBalls();
				// If the walk has not reached the food within 6 s, the critter looks again.
				// Leaving HeadingToFood for any state but Eating releases the claim first.
				if(timeInState>6)
                {
					SetState(CritterStates.LookingForFood);
                }
				break;
			case CritterStates.HeadingToHidingPlace:

				break;
			case CritterStates.EnteringHidingPlace:

				// If the critter is more than 15 units (XZ) from both the entry point and the wait
				// point, it gives up: it unfreezes, frees the place and goes back to Avoiding.
				if (!RugsUtilities.IsWithinRadiusXZ(ballPerson.positionStore, myHidingPlace.entryPoint.position, 15) && !RugsUtilities.IsWithinRadiusXZ(ballPerson.positionStore, myHidingPlace.waitPoint.position, 15))
				{
					ballPerson.freeze = false;
					myHidingPlace.critter = null;
					myHidingPlace = null;
					SetState(CritterStates.Avoiding);
					break;
				}

				Vector3 travelVector = myHidingPlace.waitPoint.position - ballPerson.GetPosition();
				averageMovementToHidingPlace *= 0.4f;
                averageMovementToHidingPlace += ballPerson.movementSinceLastUpdate;
				// The critter has arrived when it is within 1 unit of the wait point (squared
				// length below 1).
				if (travelVector.sqrMagnitude < 1)
				{
					SetState(CritterStates.InHidingPlace);
				}
                else
                {
					travelVector.Normalize();
					// The rigidbody is moved directly at 30 units per second, because freeze is on
					// during this state.
					ballPerson.rb.position += travelVector * 30 * Time.deltaTime;
					// When the smoothed movement shows the critter is stuck, it switches to the
					// floor-only layer and saves the old layer for SetState to restore.
					if(ballPerson.rb.gameObject.layer != KEY.LAYER_FLOOR_ONLY && averageMovementToHidingPlace.sqrMagnitude < 0.001f)
                    {
						changedFromThisLayer = ballPerson.rb.gameObject.layer;
						ballPerson.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
                    }
                }

				break;

			case CritterStates.InHidingPlace:
				// The critter stays hidden for at least 5 s and leaves only when some food is
				// available.
				if(timeInState>5 && foodList.Count>0)
                {
					SetState(CritterStates.LeavingHidingPlace);
                }
				break;
			case CritterStates.LeavingHidingPlace:
				// The critter is pushed away from the entry point (note the minus below) until it
				// is more than 6 units away, then it starts looking for food.
				travelVector = myHidingPlace.entryPoint.position - ballPerson.GetPosition();
				
				if (travelVector.sqrMagnitude>6 * 6)
				{
					SetState(CritterStates.LookingForFood);
				}
				else
				{
					travelVector.Normalize();
					ballPerson.rb.position -= travelVector * 30 * Time.deltaTime;
				}
				break;

			case CritterStates.Rolling:

				break;
			case CritterStates.Avoiding:
				// Each frame this state tries to claim the nearest free place with no distance
				// limit, then walks to its entry point. ArrivedAtHidingPlace advances the state on
				// arrival.
				HidingPlace closest = GetClosestHidingPlace();
				if (closest != null)
				{
					closest.critter = this;
					myHidingPlace = closest;
					ballPerson.ballActions.WalkTo(ballPerson, closest.entryPoint, 24, 6, false, true).CallFunction(ballPerson,new BallAction.FunctionCall(ArrivedAtHidingPlace), faceForward: true);
					SetState(CritterStates.HeadingToHidingPlace);
				}
				// The critter walks toward the closest standing ball within 80 units that is
				// moving faster than 1.
				BallPerson closestBall = BallPerson.GetClosestStandingBall(ballPerson, 80f);
				if(closestBall!=null && closestBall.isStanding() && closestBall.currentWalkSpeed>1)
                {
					ballPerson.SetWalkTowards(closestBall.rb.transform , 20, 0.1f);
                }
				break;

		}

		return false;
	}

	/// <summary>
	/// The eaten food is added to foodListEaten. DegisterFoodWithCritter then removes it from all
	/// three static lists, including that one.
	/// </summary>
	void DestroyFood()
    {
		if(targetedFood!=null)
        {
			foodListEaten.Add(targetedFood);
			foodListTargeted.Remove(targetedFood);
			DegisterFoodWithCritter(targetedFood);
			targetedFood.SetActive(false);
			targetedFood = null;
			targetedFoodRb = null;
		}
		

		// The state returns to LookingForFood even when no food was held.
		SetState(CritterStates.LookingForFood);
	}

	/// <summary>
	/// Released food goes back into the available pool with no duplicate entry. The collider that
	/// was turned off on entering Eating is turned back on.
	/// </summary>
	void ReleaseFood()
	{
		if (targetedFood != null )
		{
			if(!foodList.Contains(targetedFood))
            {
				foodList.Add(targetedFood);
            }
			foodListTargeted.Remove(targetedFood);
			targetedFood = null;
			if(targetedFoodRb!=null)
            {
				targetedFoodRb.GetComponent<Collider>().enabled = true;
				targetedFoodRb = null;
			}
		}
	}

	/// <summary>
	/// The exit rules keep the food claim across the chain LookingForFood, HeadingToFood, Eating,
	/// and release it on any other move out of the first two states. timeInState is reset on every
	/// call, including a call to the same state.
	/// </summary>
	internal void SetState(CritterStates newState)
    {
		timeInState = 0;

		switch (critterState)
		{
			case CritterStates.Eating:
				ballPerson.PlaySound("SCOUTCAMP_CRITTER_BELCH");
				ballPerson.lookAtThis = null;
				break;
			case CritterStates.LookingForFood:
				if(newState!=CritterStates.HeadingToFood)
                {
					ballPerson.lookAtThis = null;
					ReleaseFood();
				}
				break;
			case CritterStates.HeadingToFood:
				if(newState!=CritterStates.Eating)
                {
					ballPerson.lookAtThis = null;
					ReleaseFood();
				}
				break;
			case CritterStates.EnteringHidingPlace:
				if(changedFromThisLayer!=-1)
                {
					ballPerson.MoveToLayer(changedFromThisLayer);
					changedFromThisLayer = -1;
				}
				break;

			case CritterStates.InHidingPlace:
				// Leaving InHidingPlace snaps the rigidbody to the wait point.
				ballPerson.rb.MovePosition(myHidingPlace.waitPoint.position);
				break;
			case CritterStates.LeavingHidingPlace:
				// Leaving LeavingHidingPlace unfreezes the critter and frees its place for other
				// critters.
				ballPerson.freeze = false;
				if(myHidingPlace!=null)
                {
					myHidingPlace.critter = null;
					myHidingPlace = null;
                }
				break;

			case CritterStates.Rolling:
				
				break;
			case CritterStates.Avoiding:
				
				break;
		}

		critterState = newState;
		switch (critterState)
		{
			case CritterStates.Eating:
				ballPerson.playAnimation("Eat");
				ballPerson.playFaceAnimation("Eat");

				ballPerson.PlaySound("SCOUTCAMP_CRITTER_EATING");
				ScareAwayNearbyBalls();

				// The food's collider is off while the food is carried; ReleaseFood turns it back
				// on.
				if(targetedFoodRb!=null)
                {
					targetedFoodRb.GetComponent<Collider>().enabled = false;
                }
				break;
			case CritterStates.LookingForFood:
				
				break;
			case CritterStates.HeadingToFood:
				ballPerson.playFaceAnimation("Talk");
				// The walk ends by calling ArrivedAtFood, which enters Eating.
				ballPerson.ballActions.WalkTo(ballPerson, targetedFood.transform, 22, 6, false, true).CallFunction(ballPerson, new BallAction.FunctionCall(ArrivedAtFood), faceForward: true);
				ballPerson.lookAtThis = targetedFood.transform;
				break;
			case CritterStates.EnteringHidingPlace:
				ballPerson.freeze = true;
				break;
			case CritterStates.InHidingPlace:
				ballPerson.freeze = true;
				ballPerson.rb.MovePosition(myHidingPlace.waitPoint.position);
				break;
			case CritterStates.LeavingHidingPlace:
				
				break;

			case CritterStates.HeadingToHidingPlace:

				break;

			case CritterStates.Rolling:

				break;
			case CritterStates.Avoiding:

				break;
		}
	}

	public void ArrivedAtHidingPlace(BallPerson bp)
    {
		
		SetState(CritterStates.EnteringHidingPlace);
    }

	public void ArrivedAtFood(BallPerson bp)
	{

		SetState(CritterStates.Eating);
	}

	/// <summary>
	/// This uses the non-critter balls within 30 units. Each one is told to SetWalkTowards the
	/// critter. A standing ball also shows the Scared face when its own closest-ball lookup returns
	/// this critter.
	/// </summary>
	void ScareAwayNearbyBalls()
    {
		List<BallPerson> ballsWithinRadius = BallPerson.GetBallsWithinRadius(ballPerson,30, BallPerson.BallPersonType.Critter);
		for (int i = 0; i < ballsWithinRadius.Count; i ++)
		{
			BallPerson bp = ballsWithinRadius[i];
			if (bp.ballPersonType == BallPerson.BallPersonType.Critter)
				continue;

			BallPerson shouldScareThisBall = BallPerson.GetClosestBall(bp, 30, ignoreType: BallPerson.BallPersonType.Critter);
			if(shouldScareThisBall == ballPerson && bp.isStanding())
            {
				bp.playFaceAnimation(Animator.StringToHash("Scared"), false);
			}
			bp.SetWalkTowards(ballPerson.rb.transform, 20, 0.2f, true);
		}
	}


	public override void OnDestroy()
	{
		if (critters != null)
		{
			critters.Remove(this);
		}
	}

	/// <summary>
	/// When the critter itself is hit, food being eaten is finished at once and any other claimed
	/// food is released. A hit from a player-controlled ball that is not standing makes the critter
	/// hold its roll for 3.5 s.
	/// </summary>
	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		if (_ballPerson == ballPerson)
		{
			if (targetedFoodRb!=null)
			{
				if(critterState == CritterStates.Eating)
                {
					DestroyFood();
                }
                else
                {
					ReleaseFood();
				}
			}
			
			if(_ballPerson2.playerControlled && !_ballPerson2.isStanding())
            {
				ballPerson.HoldRollForXSeconds(3.5f);
			}
		}
		return false;
	}

	/// <summary>
	/// All static lists are cleared and set to null. The next Awake or RegisterFoodWithCritter
	/// rebuilds them.
	/// </summary>
	public static void Reset()
	{
		if (critters != null)
		{
			critters.Clear();
			critters = null;
		}
		if (foodList != null)
		{
			foodList.Clear();
			foodList = null;
		}
		if (foodListEaten != null)
		{
			foodListEaten.Clear();
			foodListEaten = null;
		}
		if (foodListTargeted != null)
		{
			foodListTargeted.Clear();
			foodListTargeted = null;
		}
		if (hidingPlaces != null)
		{
			hidingPlaces.Clear();
			hidingPlaces = null;
		}
	}

	public static void RegisterFoodWithCritter(GameObject gameObject)
	{
		// The lists are created here so food can be registered before any critter awakes.
		CreateListsIfNull();
		foodList.Add(gameObject);
	}

	public static void DegisterFoodWithCritter(GameObject gameObject)
	{
		foodList.Remove(gameObject);
		foodListTargeted.Remove(gameObject);
		foodListEaten.Remove(gameObject);
	}

	/// <summary>
	/// Only objects with exactly one child become hiding places. The child is the wait point, and
	/// its name is stored as the animation. hidingPlaces must already exist, which Awake makes sure
	/// of before Start calls this.
	/// </summary>
	public static void RegisterHidingPlace(GameObject target)
	{
		if (target.transform.childCount == 1)
		{
			HidingPlace place = new HidingPlace();
			place.entryPoint = target.transform;
			place.waitPoint = target.transform.GetChild(0);
			place.animation = place.waitPoint.gameObject.name;
			hidingPlaces.Add(place);
		}
	}
}
