/*
 * Runs a hard-mode ghost that chases the ball person returned by BallPerson.GetClosestBall, grabs
 * it, hands it to a WhiteBallKilledByGhost effect, and can go back to a hiding place or play dead.
 * Behaviours change only by setting state. Each assignment first releases any grabbed ball, then
 * resets the timers and animator flags for the new state. FixedUpdate moves the ghost each physics
 * step. The GhostlyTimeChecker coroutine started in Start raises its speeds whenever the level's
 * star rating changes. NotifyTooLateForBall grabs a ball, NotifyEatingBall finishes it, and
 * StopGhost halts everything.
 */
using System.Collections;
using UnityEngine;

public class HardModeGhost : MonoBehaviour
{
	public enum GhostStates
	{
		Spotting = 0,
		Hunting = 1,
		ReturningToHidingPlace = 2,
		Dead = 3
	}

	/// <summary>
	/// Set in Awake and nulled in OnDestroy.
	/// </summary>
	internal static HardModeGhost Instance = null;

	internal Animator anim;
	private bool inRange = false;

	public float yOffset = 6f;

	public float range = 0f;

	private BallPerson killingThisBall = null;

	public float hidingPlaceMoveSpeed = 0f;

	public float nearbyDistance = 18f;

	public float maxMoveSpeed = 34f;

	public float minMoveSpeed = 16f;

	public float movementUndulationSpeed = 2f;

	private bool nearby = false;

	/// <summary>
	/// Indexed by the star rating in GhostlyTimeChecker. Each rating change multiplies the speeds
	/// again, so the factors compound.
	/// </summary>
	public float[] speedTimeMultipliers = new float[] {1.5f, 1.5f, 1.25f};

	private bool ignoreWhenWalkDisabled = true;
	private bool ignoreWhenFreeze = true;

    internal Vector3 minBounds = new Vector3(-1000, -1000, -1000);
    internal Vector3 maxBounds = new Vector3(1000, 1000, 1000);

	/// <summary>
	/// Last star rating applied to the speeds. It starts at 3, so the first rating that differs
	/// triggers a speed change.
	/// </summary>
	private int currentTimeTrophyRange = 3;

	/// <summary>
	/// Seconds since the last grab or eat. Hunting only chases once this exceeds 5, so setting it
	/// to 10 chases at once and resetting it to 0 gives a 5 second pause.
	/// </summary>
	private float timeSinceEaten = 0f;

	private Vector3 tv;

	/*
	 *
	 * STATE MACHINE
	 *
	 */

	private GhostStates _state = GhostStates.Spotting;

	public GhostStates state
	{
		get
		{
			return _state;
		}
		set
		{
			// The grabbed ball is freed before the new state is set up, so any assignment, even to
			// the same state, releases it.
			_state = value;

			if(killingThisBall != null)
			{
				killingThisBall.whiteBallController.disablePlayerControl = false;
				killingThisBall.rb.isKinematic = false;
				killingThisBall = null;
			}

			switch(_state)
			{
				case GhostStates.Hunting:
				timeSinceEaten = 10f;
				inRange = false;
				anim.SetBool("InRange", inRange);
				break;

				case GhostStates.ReturningToHidingPlace:
				// Cleared so arrival is worked out again for the new trip.
				arrivedAtHidingPlace = false;
				timeSinceEaten = 0f;
				inRange = false;
				anim.SetBool("InRange", inRange);
				anim.Play("Idle");
				break;

				case GhostStates.Dead:
				arrivedAtHidingPlace = false;
				timeSinceEaten = 0f;
				inRange = false;
				anim.SetBool("InRange", inRange);
				anim.Play("Dead");
				break;
			}
		}
	}

	internal bool arrivedAtHidingPlace = false;

	// Use this for initialization
	void Awake()
	{
		Instance = this;
		anim = GetComponent<Animator>();
	}

	void OnDestroy()
	{
		Instance = null;
	}

	void Start()
	{
		timeSinceEaten = 10f;
		arrivedAtHidingPlace = false;

		// Without a hiding place the ghost goes straight to Hunting. Otherwise it stays in
		// Spotting, which FixedUpdate does not move.
		if(hidingPlaceTransform == null)
		{
			state = GhostStates.Hunting;
		}

		// Speeds and the start delay are overridden only when positive. The flags, start position,
		// bounds and overlay check are always copied.
		if(ExtraHardModeGhostSettings.Instance != null)
		{
			if(ExtraHardModeGhostSettings.Instance.waitBeforeStart > 0)
			{
				waitBeforeStart = ExtraHardModeGhostSettings.Instance.waitBeforeStart;
			}

			if(ExtraHardModeGhostSettings.Instance.minMoveSpeed > 0)
			{
				minMoveSpeed = ExtraHardModeGhostSettings.Instance.minMoveSpeed;
			}

			if(ExtraHardModeGhostSettings.Instance.maxMoveSpeed > 0)
			{
				maxMoveSpeed = ExtraHardModeGhostSettings.Instance.maxMoveSpeed;
			}

			ignoreWhenWalkDisabled = ExtraHardModeGhostSettings.Instance.ignoreWhenWalkDisabled;
			ignoreWhenFreeze = ExtraHardModeGhostSettings.Instance.ignoreWhenFreeze;

			transform.position = ExtraHardModeGhostSettings.Instance.startPosition;
			if (ExtraHardModeGhostSettings.Instance.rotateForVerticalLevel)
			{
				transform.eulerAngles = Vector3.right * 60;
			}

			minBounds = ExtraHardModeGhostSettings.Instance.minBounds;
            maxBounds = ExtraHardModeGhostSettings.Instance.maxBounds;

			checkForActiveOverlays = ExtraHardModeGhostSettings.Instance.checkForActiveOverlays;
		}

		StartCoroutine(GhostlyTimeChecker());
	}

	/// <summary>
	/// Once per second of game time it looks up the star rating 3 seconds ahead. When the rating
	/// differs, it plays a cue, waits 3 more seconds, then multiplies both move speeds by the
	/// factor for the new rating and the animator speed by that factor times 1.5. Example: a change
	/// to rating 0 turns max speed 34 into 51 and multiplies the animation speed by 2.25.
	/// </summary>
	IEnumerator GhostlyTimeChecker()
	{
		float delay = 1f;

		int newStarRating = currentTimeTrophyRange;

		while(true)
		{
			delay = 1f;
			while(delay > 0)
			{
				yield return null;
				delay -= Time.deltaTime;
			}

			// Need some slack due to my improper structuring
			newStarRating = StoryMode.StoryInstance.GetStarRating(LevelController.instance.TimeInLevel + 3);

			if(newStarRating != currentTimeTrophyRange)
			{
				// Change happend 
				LevelController.PlaySound("HARD_MODE_TIME_CHANGE");

				// Wait 3 seconds
				delay = 3f;
				while(delay > 0)
				{
					yield return null;
					delay -= Time.deltaTime;
				}

				currentTimeTrophyRange = newStarRating;

				maxMoveSpeed *= speedTimeMultipliers[currentTimeTrophyRange];
				minMoveSpeed *= speedTimeMultipliers[currentTimeTrophyRange];

				anim.speed *= speedTimeMultipliers[currentTimeTrophyRange] * 1.5f;
			}
		}
	}

	internal bool checkForActiveOverlays = false;

	public Transform hidingPlaceTransform = null;
	internal float waitBeforeStart = 0;

	private bool ignoringAll = false;

	/// <summary>
	/// The gates run in order: a stopped ghost, then an open overlay when checkForActiveOverlays is
	/// set, then the waitBeforeStart countdown. The countdown only runs while the first two gates
	/// are open.
	/// </summary>
	void FixedUpdate()
	{
		if(ignoringAll)
		{
			return;
		}

		if(checkForActiveOverlays && OverlayMenuBaseController.overlaysActive)
		{
			return;
		}

		if(waitBeforeStart > 0)
		{
			waitBeforeStart -= Time.deltaTime;
			return;
		}

		switch(state)
		{
			case GhostStates.Hunting:
			timeSinceEaten += Time.deltaTime;
			if (timeSinceEaten > 5)
			{
				BallPerson closestBall = BallPerson.GetClosestBall(transform.position, 1000, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.White);
				if(closestBall == null)
				{
					return;
				}

				float dist = Rugs.RugsUtilities.Vector3SqrDistance(closestBall.positionStore, this.transform.position);

				// Toggles only when the flag disagrees with the measured distance. With inRange
				// false and dist at most range squared, both sides are false and the flag flips to
				// true. Squared distances avoid a square root.
				if(inRange == (closestBall == null || dist > range*range))
				{
					inRange = !inRange;
					anim.SetBool("InRange", inRange);
				}

				if(nearby == (closestBall == null || dist > nearbyDistance*nearbyDistance))
				{
					nearby = !nearby;
					anim.SetBool("Nearby", nearby);
				}

				if(closestBall != null)
				{
	                tv = closestBall.positionStore + (Vector3.up * yOffset);

	                // Clamps the target into the bounds box, so an x of 1200 with a max of 1000
	                // becomes 1000.
	                tv.x = Mathf.Min(maxBounds.x, Mathf.Max(minBounds.x, tv.x));
	                tv.y = Mathf.Min(maxBounds.y, Mathf.Max(minBounds.y, tv.y));
	                tv.z = Mathf.Min(maxBounds.z, Mathf.Max(minBounds.z, tv.z));

	                // Lifts the target so it sits at least yOffset plus the ball radius above the
	                // table surface under it.
	                tv.y = Mathf.Max(tv.y, TableManager.instance.GetTableYAtXZ(tv.x, tv.z) + yOffset + closestBall.ballRadius);

					// Ball hugging route
					float inBoostHoldRoll = 1;
					// A rolling ball that is holding its roll slows the ghost to 55 percent.
					if(!closestBall.isStanding() && closestBall.HoldRoll)
					{
						inBoostHoldRoll = 0.55f;
					}

					// The ghost backs away at minMoveSpeed, since a negative step makes
					// MoveTowards move off the target. This happens when the ball is off the
					// table, frozen or unable to walk (each only if its ignore flag is set), or
					// already locked out of player control.
					if(!closestBall.isOnTable() || (closestBall.freeze && ignoreWhenFreeze) || (!closestBall.whiteBallController.canRun && ignoreWhenWalkDisabled) || closestBall.whiteBallController.disablePlayerControl)
					{
						transform.position = Vector3.MoveTowards(transform.position, tv, -minMoveSpeed * Time.deltaTime);
					}
					else if(inRange)
					{
						// Inside range it closes in at hidingPlaceMoveSpeed instead of the chase
						// speed.
						transform.position = Vector3.MoveTowards(transform.position, tv, hidingPlaceMoveSpeed * Time.deltaTime * inBoostHoldRoll);
					}
					else
					{
						// The sine is mapped to 0..1, so the speed swings between the min and max
						// speeds. At an undulation speed of 2, one cycle takes about 3.14 seconds.
						transform.position = Vector3.MoveTowards(transform.position, tv,
							Mathf.Lerp(minMoveSpeed, maxMoveSpeed, (Mathf.Sin(Time.timeSinceLevelLoad * movementUndulationSpeed) * .5f) + .5f)
								* Time.deltaTime * inBoostHoldRoll);
					}
				}
			}
			else
			{
				// Ensure out of range effects are turned off.
				if(inRange)
				{
					inRange = !inRange;
					anim.SetBool("InRange", inRange);
				}				
			}
			
			break;

			case GhostStates.ReturningToHidingPlace:

				// Needs hidingPlaceTransform. Arrival becomes true once the ghost is within range
				// of it and is checked again every step.
				tv = hidingPlaceTransform.position;
				transform.position = Vector3.MoveTowards(transform.position, tv, hidingPlaceMoveSpeed * Time.deltaTime);
				arrivedAtHidingPlace = Rugs.RugsUtilities.IsWithinRadius(tv, transform.position, range);
				break;
		}
	}

	/// <summary>
	/// Resets the eat timer to pause hunting. It then pins the closest ball by disabling its player
	/// control and making its rigidbody kinematic, until NotifyEatingBall or a state change
	/// releases it.
	/// </summary>
	public void NotifyTooLateForBall()
	{
		if(ignoringAll)
		{
			return;
		}

		if(checkForActiveOverlays && OverlayMenuBaseController.overlaysActive)
		{
			return;
		}

		timeSinceEaten = 0f;
		BallPerson closestBall = BallPerson.GetClosestBall(transform.position, 1000, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.White);
		if(closestBall != null)
		{
			killingThisBall = closestBall;
			closestBall.whiteBallController.disablePlayerControl = true;
			closestBall.rb.isKinematic = true;
			LevelController.PlaySound("BALL_GHOST_SWALLOWING");
		}
	}

	/// <summary>
	/// Sets the flag that FixedUpdate and both notifications check first, and freezes the death
	/// effect if one was created.
	/// </summary>
	public void StopGhost()
	{
		ignoringAll = true;

		if(realKillingBall != null)
		{
			realKillingBall.freeze = true;
		}
	}

	private WhiteBallKilledByGhost realKillingBall = null;

	/// <summary>
	/// Creates the death effect only if a ball was grabbed, then gives that ball back its physics
	/// and player control. inRange is cleared either way.
	/// </summary>
	public void NotifyEatingBall()
	{
		if(ignoringAll)
		{
			return;
		}

		if(checkForActiveOverlays && OverlayMenuBaseController.overlaysActive)
		{
			return;
		}

		timeSinceEaten = 0f;

		inRange = false;
		anim.SetBool("InRange", inRange);

		if(killingThisBall != null)
		{
			realKillingBall = WhiteBallKilledByGhost.Create(transform.rotation, true);
			killingThisBall.whiteBallController.disablePlayerControl = false;
			killingThisBall.rb.isKinematic = false;
			killingThisBall = null;
		}
	}
}
