using UnityEngine;
using Rugs;

// Controls the picnic bench located above the forest camp fire.
// Controls adding and removing passengers from the bench and
// causing the passenders to run off when the bench gets knocked
// over.
//
public class ForestPicnicBench : MonoBehaviour
{
    Rigidbody rb;
    /// <summary>
    /// trackers[i] is the seat for passengers[i], so it needs at least as many entries as
    /// passengers.
    /// </summary>
    public GameObject[] trackers = new GameObject[6];

    /// <summary>
    /// Counts filled slots, including seats claimed by passengers still on their way.
    /// </summary>
    int passengerCount;
    public BallPerson[] passengers;
    float timeSincePassengerRemoved;

    // True if there are no passengers on the bench.
    internal bool allGone;
    internal bool full;


    public event System.Action<BallPerson> BallRemoved;
    public event System.Action<BallPerson> BallAdded;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        full = false;
        for (int i = 0; i < passengers.Length; ++i)
        {
            BallPerson bp = passengers[i];
            if (bp != null)
            {
                bp.lookAtThis = transform;
                bp.ballActions
                .MoveToLayer(bp, KEY.LAYER_FLOOR_ONLY)
                .PlayAnimation(KEY.Sitting)
                .PinTo(bp, trackers[i].transform, Vector3.zero, false);
                allGone = false;
                passengerCount++;
            }
        }
        // Only true when every slot was filled in the inspector.
        full = (passengerCount == passengers.Length);
    }

    // Check if the bench has been knocked over and we should dump passengers.
    void Update()
    {
        // Once the bench is empty nothing is checked until a new passenger is added.
        if (allGone) return;

        timeSincePassengerRemoved += Time.deltaTime;

        // Check if the bench has been knocked over or is close to being knocked
        // over enough that we should dump the passengers now.
        if (Vector3.Dot(transform.up, Vector3.down) > 0)
        {
            // Dump all the remaining passengers.
            while (!allGone)
            {
                // Each call removes one pinned passenger; once none has a pin it sets allGone, so
                // the loop ends even if unpinned passengers are still in their slots.
                RemoveBenchPassenger();
            }
        }

        // Prevent passenger from jumping off bench.
        for (int i = 0; i < passengers.Length; ++i)
        {
            BallPerson bp = passengers[i];
            if (bp != null && bp.freeze)
            {
                bp.lookAtThis = transform;
                if (bp.isStanding())
                {
                    // Standing passengers are held 2 units below and 1 unit forward of their
                    // tracker instead of on it.
                    bp.rb.transform.position = trackers[i].transform.position + Vector3.down * 2.0f + Vector3.forward;
                }
                else
                {
                    bp.rb.transform.position = trackers[i].transform.position;
                }
            }
            else if(bp != null && bp.ballActions.active == false && !bp.HasPin())
            {
                // A passenger in a slot that is neither frozen, pinned nor busy gets a 7 second
                // wait, then is dropped from the bench by RemoveInstant.
                bp.ballActions
                .Wait(7f)
                .CallFunction(bp, RemoveInstant);
            }
        }
    }

    // Adds the passed in passenger to the bench in a random position.
    public bool AddBenchPasseneger(BallPerson ball)
    {
        // Generate an array the size of the bench, which we'll use to randomly select
        // a spot for the passenger.
        var seats = new System.Collections.Generic.List<int>();
        for (var i = 0; i < passengers.Length; i++)
        {
            seats.Add(i);
        }
        int[] randomSpots = new int[passengers.Length];
        // Draws seat indices without replacement, giving a random order of every seat; with 6
        // seats each index appears exactly once in randomSpots.
        for (var i = 0; i < randomSpots.Length;)
        {
            int randomIndex = UnityEngine.Random.Range(0, seats.Count);
            randomSpots[i++] = seats[randomIndex];
            seats.RemoveAt(randomIndex);
        }

        // Put the passenger in a random open spot on the bench.
        for (var i = 0; i < randomSpots.Length; i++)
        {
            int spot = randomSpots[i];
            // The first empty seat in the random order is taken; if every slot is filled the loop
            // finds none and false is returned.
            if (passengers[spot] == null)
            {
                passengerCount++;
                full = (passengerCount == passengers.Length);
                passengers[spot] = ball;
                ball.lookAtThis = transform;
                // The two distance checks drop the sequence if the passenger is more than 24 units
                // from the seat before the jump or more than 3 units after it.
                ball.ballActions
                    .WalkTo(ball, trackers[spot].transform.position, 12, 9f, true)
                    .ClearIfTooFarFrom(ball, trackers[spot].transform, 24f)
                    .MoveToLayer(ball, KEY.LAYER_FLOOR_ONLY)
                    .PlaySFX(ball, "COWBOY_HAT_BULLET_JUMP")
                    .JumpTo(ball, trackers[spot].transform.position, .7f)
                    .MoveToLayer(ball, KEY.LAYER_BALL)
                    .ClearIfTooFarFrom(ball, trackers[spot].transform, 3f)
                    .MoveToLayer(ball, KEY.LAYER_FLOOR_ONLY)
                    .PlayAnimation(KEY.Sitting)
                    .PinTo(ball, trackers[spot].transform, Vector3.zero, false)
                    .CallFunction(ball, bp =>
					{
						SFXController.Play("COWBOYTOWN_BARREL_BUMP", ball.audioSource, 0.2f);
						// The downward push at the passenger's position makes the bench react to
						// the landing.
						rb.AddForceAtPosition(Vector3.down * 10000f, ball.GetPosition());
                        if (BallAdded != null)
                        {
                            BallAdded(ball);
                        }
                    });
                        
                // Cleared as soon as a seat is claimed, so Update keeps checking for a tip-over
                // while the passenger is still arriving.
                allGone = false;
                // The seat is claimed in passengers and counted at once, before the walk and jump
                // finish, so a second add cannot pick the same spot while this passenger is on the
                // way.
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds the passed in passenger to the bench in a random position.
    /// </summary>
    /// <param name="ball">Passenger to add to the bench.</param>
    /// <returns>Whether or not the passenger was able to be added.  If there are no more
    /// room available on the bench then false will be returned.</returns>
    public bool AddInstant(BallPerson ball)
    {
        // Generate an array the size of the bench, which we'll use to randomly select
        // a spot for the passenger.
        var seats = new System.Collections.Generic.List<int>();
        for (var i = 0; i < passengers.Length; i++)
        {
            seats.Add(i);
        }
        int[] randomSpots = new int[passengers.Length];
        for (var i = 0; i < randomSpots.Length;)
        {
            int randomIndex = UnityEngine.Random.Range(0, seats.Count);
            randomSpots[i++] = seats[randomIndex];
            seats.RemoveAt(randomIndex);
        }

        // Put the passenger in a random open spot on the bench.
        for (var i = 0; i < randomSpots.Length; i++)
        {
            int spot = randomSpots[i];
            if (passengers[spot] == null)
            {
                passengerCount++;
                full = (passengerCount == passengers.Length);
                passengers[spot] = ball;
                ball.lookAtThis = transform;
                // Same sequence as AddBenchPasseneger, without the bump sound on landing.
                ball.ballActions
                    .WalkTo(ball, trackers[spot].transform.position, 12, 9f, true)
                    .ClearIfTooFarFrom(ball, trackers[spot].transform, 24f)
                    .MoveToLayer(ball, KEY.LAYER_FLOOR_ONLY)
                    .PlaySFX(ball, "COWBOY_HAT_BULLET_JUMP")
                    .JumpTo(ball, trackers[spot].transform.position, .7f)
                    .MoveToLayer(ball, KEY.LAYER_BALL)
                    .ClearIfTooFarFrom(ball, trackers[spot].transform, 3f)
                    .MoveToLayer(ball, KEY.LAYER_FLOOR_ONLY)
                    .PlayAnimation(KEY.Sitting)
                    .PinTo(ball, trackers[spot].transform, Vector3.zero, false)
                    .CallFunction(ball, bp =>
                    {
                        rb.AddForceAtPosition(Vector3.down * 10000f, ball.GetPosition());
                        if (BallAdded != null)
                        {
                            BallAdded(ball);
                        }
                    });

                allGone = false;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removes the ball from the picnic bench instantly.
    /// </summary>
    /// <param name="ball"></param>
    public void RemoveInstant(BallPerson ball)
    {
        for (var i = 0; i < passengers.Length; i++)
        {
            BallPerson bp = passengers[i];
            // Only the first slot holding this ball is cleared; allGone is left alone and is set
            // only by RemoveBenchPassenger.
            if (bp != null && bp == ball)
            {
                passengerCount--;
                passengers[i] = null;
                full = (passengerCount == passengers.Length);
                bp.RemovePin();
                bp.freeze = false;
                bp.rb.isKinematic = false;
                bp.MoveToLayer(KEY.LAYER_BALL);
                bp.lookAtThis = null;
                if (BallRemoved != null)
                {
                    BallRemoved(ball);
                }
                return;
            }
        }
    }

	/// <summary>
	/// Removes a ball from the bench but promptly makes the ball land on their feet
	/// without knocking them off balance.  Used in coming down from the picnic
	/// bench into the mud.
	/// </summary>
	/// <param name="ball"></param>
	/// <returns></returns>
	public bool RemoveBenchPassengerCalmly(BallPerson ball)
	{
		for (int i = 0; i < passengers.Length; i++)
		{
			BallPerson bp = passengers[i];
			if (bp != null && bp == ball)
			{
				passengerCount--;
				passengers[i] = null;
				full = (passengerCount == passengers.Length);
				bp.RemovePin();
				bp.freeze = false;
				bp.rb.isKinematic = false;
				bp.MoveToLayer(KEY.LAYER_BALL);

				// Calculate a landing position a few meters away from the ball person.
				//
				Vector3 landIn = bp.GetPosition() - transform.position;
				landIn.y = 0;
				landIn.Normalize();
				Vector3 landingPosition = bp.GetPosition() + landIn * 8;

				// Walk the passenger to where they will land.
				//
				bp.ballActions.Clear(false);
				bp.ballActions.PlayAnimation(KEY.Standing)
								.UnPin(bp)
								.JumpTo(bp, landingPosition, 1, false)
								.CallFunction(bp, bp1 =>
								{
									// Unlike the other removals, BallRemoved fires only after the
									// jump, not when the slot is freed.
									if (BallRemoved != null)
									{
										BallRemoved(bp1);
									}
								})
								.Wait(.5f)
								.MoveToLayer(bp, KEY.LAYER_BALL);


				bp.lookAtThis = null;
				return true;
			}
		}

		return false;
	}

    /// <summary>
    /// Removes a ball from the bench and tries to make them land on their feet.
    /// </summary>
    public void RemoveBenchPassenger()
    {
        BallPerson removedBallPerson = null;
        for (int i = 0; i < passengers.Length; i++)
        {
            // Only pinned passengers count here, so one still walking or jumping to a seat is
            // skipped.
            if (passengers[i] != null && passengers[i].HasPin())
            {
                removedBallPerson = passengers[i];
                passengers[i] = null;
                break;
            }
        }
        if (removedBallPerson != null)
        {
            passengerCount--;
            full = (passengerCount == passengers.Length);
            removedBallPerson.freeze = false;
            // Random sideways push of up to 1000 either way, with fixed pushes of 1000 up and 4000
            // along world z.
            removedBallPerson.rb.AddForce(Random.Range(-1000f, 1000f), 1000, 4000);
            removedBallPerson.lookAtThis = null;
            removedBallPerson.attemptKnockOver(1f, true);
            removedBallPerson.MoveToLayer(KEY.LAYER_BALL);
            removedBallPerson.RemovePin();
            removedBallPerson.ballActions.UnPin(removedBallPerson);
            removedBallPerson.PlaySound("ICECREAMSTAND_TABLE_HIT", false);
            // Recomputed from the slots still filled, which also makes those passengers look
            // scared.
            allGone = true;
            for (int i = 0; i < passengers.Length; i++)
            {
                if (passengers[i] != null)
                {
                    passengers[i].playFaceAnimation("Scared");
                    allGone = false;
                }
            }
            // Restarts the one second gap that OnCollisionEnter waits for before removing another
            // passenger.
            timeSincePassengerRemoved = 0;
            if (BallRemoved != null)
            {
                BallRemoved(removedBallPerson);
            }
        }
        else
        {
            // No passengers remain on the bench.
            allGone = true;
        }
    }

    /// <summary>
    /// Checks all balls for balls that are pinned to the picnic bench for some reason and ungoes them.
    /// </summary>
    void FindStuckBall()
    {
        // Find all the ball people with a pin in scene.
        int count = BallManager.GetBallCount();
        while (--count >= 0)
        {
            BallPerson bp = BallManager.GetBall(count);

            if (bp == null || !bp.isActiveAndEnabled || !bp.HasPin()) continue;

            int trackerCount = trackers.Length;

            // Look through the pins and see if any of them are for this bench.
            while (--trackerCount >= 0)
            {
                // Frees any ball pinned to one of this bench's trackers even when it is not listed
                // in passengers.
                if (bp.HasPin(trackers[trackerCount].transform))
                {
                    bp.RemovePin();
                    bp.MoveToLayer(KEY.LAYER_BALL);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// If a tumbling sphere hits too hard, a passenger flies off.
    /// </summary>
    /// <param name="collision"></param>
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Sphere"))
        {
            // Every object tagged Sphere must carry a BallPersonSphere here.
            BallPerson bp = collision.transform.GetComponent<BallPersonSphere>().ballPerson;
            if(!bp.isStanding() && bp.speed > 10f)
            {
                // Torque grows with the sphere's speed; at speed 12 each axis gets up to 12000
                // either way.
                rb.AddTorque(Random.Range(-1000, 1000) * bp.speed, Random.Range(-1000, 1000) * bp.speed, Random.Range(-1000, 1000) * bp.speed);
                // At most one passenger is knocked off per second of collisions.
                if (!allGone && timeSincePassengerRemoved > 1f)
                {
                    RemoveBenchPassenger();
                }
                else if(allGone && timeSincePassengerRemoved > 1f)
                {
                    FindStuckBall();
                }
            }
            
        }
    }
}
