/*
 * Runs a two-horse joust as a state machine stepped in FixedUpdate over a RugsPoly whose corners 0
 * and 2 are the two start ends and corners 1 and 3 the far ends. Each step while calling
 * participants, AssignJousters picks the nearest jouster to each start corner, and the horses are
 * walked to staging spots until both arrive. They then hold in line for two seconds and charge for
 * three seconds before everything resets. The horse behaviour properties keep the matching
 * BallPerson fields in step, and the joustState setter resets the state timer and applies each
 * state's entry side effects.
 */
using UnityEngine;
using Rugs;

public class JoustingController : MonoBehaviour
{
	BallPerson horseBall1, horseBall2;

	private BallBehaviourHorse _horseBallBehaviour1, _horseBallBehaviour2;
    /// <summary>
    /// Scratch vectors reused every step; tv2 holds the XZ projection of tv so it can be compared
    /// with a 2D control stick vector.
    /// </summary>
    private Vector3 tv;
    private Vector2 tv2;

    /// <summary>
    /// Setting the behaviour also caches its BallPerson in horseBall1, and assigning null clears
    /// both, so the two fields never disagree.
    /// </summary>
    private BallBehaviourHorse horseBallBehaviour1
	{
		get
		{
			return _horseBallBehaviour1;
		}
		set
		{
			_horseBallBehaviour1 = value;
			if (value == null) horseBall1 = null;
			else horseBall1 = _horseBallBehaviour1.ballPerson;
		}
	}

	private BallBehaviourHorse horseBallBehaviour2
	{
		get
		{
			return _horseBallBehaviour2;
		}
		set
		{
			_horseBallBehaviour2 = value;
			if (value == null) horseBall2 = null;
			else horseBall2 = _horseBallBehaviour2.ballPerson;
		}
	}
	RugsPoly joustPoly;

	public float halfWidth=22;
	public float halfDepth=40;
	float countDownToSetOff = 3;
	float timeSinceSetoff = 0;

	enum JoustStates
	{
		CallingParticipantsToStart,
		JoustersInPlace,
		RaceInProgress,
	}
	JoustStates _joustState;
	/// <summary>
	/// Every assignment, even to the current state, zeroes timeInState. Entering RaceInProgress
	/// turns off obstacle avoidance only when both horses exist. Entering
	/// CallingParticipantsToStart releases both jousters.
	/// </summary>
	JoustStates joustState
	{
		get
		{
			return _joustState;
		}
		set
		{
			_joustState = value;
			timeInState = 0;
			switch (_joustState)
			{
				case JoustStates.RaceInProgress:
					if (horseBall1 != null && horseBall2 != null)
					{
						horseBall1.autoAvoidObstacles = horseBall2.autoAvoidObstacles = false;
					}
					break;
				case JoustStates.CallingParticipantsToStart:
					ClearJouster1();
					ClearJouster2();
					break;
			}
		}
	}
	float timeInState = 0;


	void Start()
	{
		joustPoly = GetComponent<RugsPoly>();
		horseBall1 = null;
		horseBall2 = null;
		// Assigned through the property so both jouster slots are released and the timer starts at
		// zero.
		joustState = JoustStates.CallingParticipantsToStart;

		tv2 = Vector2.zero;
	}

	void FixedUpdate()
	{
		timeInState += Time.deltaTime;
		switch (joustState)
		{
			case JoustStates.CallingParticipantsToStart:
				AssignJousters();
                bool atStart1 = false;
                bool atStart2 = false;
                if (horseBallBehaviour1!=null)
                {
                    tv = joustPoly.GetGlobalPoint(0) - horseBallBehaviour1.ballPerson.GetPosition();
                    tv2.x = tv.x;
                    tv2.y = tv.z;
                    // This reads as rider == null || (all the other checks), so a horse with no
                    // rider is always released. A player-ridden horse is released when the stick
                    // is pushed past 0.2 (0.04 squared) and points more than 60 degrees away from
                    // the start corner (dot below 0.5). The return skips the rest of this step,
                    // including jouster 2.
                    if (horseBallBehaviour1.rider == null || horseBallBehaviour1.rider!=null && 
                        horseBallBehaviour1.rider.playerControlled && 
                        horseBallBehaviour1.rider.whiteBallController.currentControlVector.sqrMagnitude > 0.04f && 
                        Vector2.Dot(tv2.normalized, horseBallBehaviour1.rider.whiteBallController.currentControlVector.normalized)<0.5f)
                    {
                        ClearJouster1();
                        return;
                    }
                    else
                    {
                        // The staging spot is corner 0 offset by (-20, 0, -10); the horse counts
                        // as arrived within 8 units in XZ, and waiting mirrors that flag.
                        atStart1 = RugsUtilities.IsWithinRadiusXZ(horseBallBehaviour1.ballPerson.GetPosition(), joustPoly.GetGlobalPoint(0) + Vector3.back * 10 + Vector3.left * 20, 8);
                        horseBallBehaviour1.waiting = atStart1;
                        if (atStart1)
                        {
                            // Once arrived, the horse is driven with smaller arguments (8, 1) than
                            // while still approaching (30, 4).
                            horseBallBehaviour1.MoveHorseToPosition(joustPoly.GetGlobalPoint(0) + Vector3.back * 10 + Vector3.left * 20, 8, 1);
                        }
                        else
                        {
                            horseBallBehaviour1.MoveHorseToPosition(joustPoly.GetGlobalPoint(0) + Vector3.back * 10 + Vector3.left * 20, 30, 4);
                        }
                    }
                }

                if (horseBallBehaviour2!=null)
                {
                    tv = joustPoly.GetGlobalPoint(2) - horseBallBehaviour2.ballPerson.GetPosition();
                    tv2.x = tv.x;
                    tv2.y = tv.z;
                    if (horseBallBehaviour2.rider == null || horseBallBehaviour2.rider != null && 
                        horseBallBehaviour2.rider.playerControlled && 
                        horseBallBehaviour2.rider.whiteBallController.currentControlVector.sqrMagnitude > 0.04f && 
                        Vector2.Dot(tv2.normalized, horseBallBehaviour2.rider.whiteBallController.currentControlVector.normalized)<0.5f)
                    {
                        ClearJouster2();
                        return;
                    }
                    else
                    {
                        // Mirror of jouster 1: the staging spot is corner 2 offset by (+20, 0,
                        // +10).
                        atStart2 = RugsUtilities.IsWithinRadiusXZ(horseBallBehaviour2.ballPerson.GetPosition(), joustPoly.GetGlobalPoint(2) + Vector3.forward * 10 + Vector3.right * 20, 8);
                        horseBallBehaviour2.waiting = atStart2;
                        if (atStart2)
                        {
                            horseBallBehaviour2.MoveHorseToPosition(joustPoly.GetGlobalPoint(2) + Vector3.forward * 10 + Vector3.right * 20, 8, 1);
                        }
                        else
                        {
                            horseBallBehaviour2.MoveHorseToPosition(joustPoly.GetGlobalPoint(2) + Vector3.forward * 10 + Vector3.right * 20, 30, 4);
                        }
                    }
                }

                // Both horses must be at their spots in the same step to move on.
                if (atStart1 && atStart2)
                {
                    joustState = JoustStates.JoustersInPlace;
                }
				break;
			case JoustStates.JoustersInPlace:
				if (horseBallBehaviour1.rider == null || horseBallBehaviour2.rider == null)
				{
					ClearJouster1(); ClearJouster2();
					joustState = JoustStates.CallingParticipantsToStart;
					return;
				}
				// Lines each horse up 20 units sideways and 12 units along the lane from its own
				// corner for the two-second hold.
				horseBallBehaviour1.MoveHorseToPosition(joustPoly.GetGlobalPoint(0) + Vector3.right * 20 + Vector3.forward * 12, 4, 1);
				horseBallBehaviour2.MoveHorseToPosition(joustPoly.GetGlobalPoint(2) + Vector3.left * 20 + Vector3.back * 12, 4, 1);
				if (timeInState > 2)
				{
					joustState = JoustStates.RaceInProgress;
				}
				break;
			case JoustStates.RaceInProgress:
                if (horseBallBehaviour1 != null)
                {
                    // Each horse charges toward its far corner (1 or 3), pushed 20 units sideways.
                    // The bool from MoveHorseToPosition is reused here only to set waiting.
                    atStart1 = horseBallBehaviour1.MoveHorseToPosition(joustPoly.GetGlobalPoint(1) + Vector3.right * 20, 60, 4);
                    horseBallBehaviour1.waiting = atStart1;
                }
                if (horseBallBehaviour2 != null)
                {
                    atStart2 = horseBallBehaviour2.MoveHorseToPosition(joustPoly.GetGlobalPoint(3) + Vector3.left * 20, 60, 4);
                    horseBallBehaviour2.waiting = atStart2;
                }
                if (timeInState > 3)
				{
					// Resetting clears both jousters, and the immediate recursive call runs the
					// calling-participants logic in this same physics step, so new jousters are
					// picked without a one-step gap.
					joustState = JoustStates.CallingParticipantsToStart;
					FixedUpdate();
				}
				break;
		}
	}

	/// <summary>
	/// Obstacle avoidance is restored before the property is nulled, because the setter also nulls
	/// horseBall1. Safe to call when the slot is already empty.
	/// </summary>
	private void ClearJouster1()
	{
		if (horseBall1 != null)
		{
			horseBall1.autoAvoidObstacles = true;
		}
		if (horseBallBehaviour1 != null)
		{
			horseBallBehaviour1.assignedToJoust = false;
			horseBallBehaviour1.waiting = false;
			horseBallBehaviour1 = null;
		}
	}
	private void ClearJouster2()
	{
		if (horseBall2 != null)
		{
			horseBall2.autoAvoidObstacles = true;
		}
		if (horseBallBehaviour2 != null)
		{
			horseBallBehaviour2.assignedToJoust = false;
			horseBallBehaviour2.waiting = false;
			horseBallBehaviour2 = null;
		}
	}


	/// <summary>
	/// Runs every step while calling participants. The closest jouster to each start corner is
	/// chosen, and an existing jouster is replaced only when the candidate is nearer that corner in
	/// XZ. If either slot ends up empty, both are released, so a lone horse is never held.
	/// </summary>
	private void AssignJousters()
	{
		BallBehaviourHorse c1 = BallBehaviourHorse.GetClosestJouster(joustPoly.GetGlobalPoint(0), null);
		BallBehaviourHorse c2 = BallBehaviourHorse.GetClosestJouster(joustPoly.GetGlobalPoint(2), null);
		// When one horse is nearest both corners, it keeps the side it is closer to, and a tie
		// goes to side 1.
		if (c1 == c2 && c1 != null)
		{
			if (RugsUtilities.Vector3XZSqrDistance(joustPoly.GetGlobalPoint(0), c1.ballPerson.GetPosition()) <= RugsUtilities.Vector3XZSqrDistance(joustPoly.GetGlobalPoint(2), c1.ballPerson.GetPosition()))
			{
				c2 = null;
			} else
			{
				c1 = null;
			}
		}
		if (c1!=null)
		{
			if (horseBallBehaviour1!=null)
			{
				Transform t = RugsUtilities.GetClosestTransformIgnoreY(horseBallBehaviour1.ballPerson.rb.transform, c1.ballPerson.rb.transform, joustPoly.GetGlobalPoint(0));
				if (t!= horseBallBehaviour1.ballPerson.rb.transform)
				{
					ClearJouster1();
					horseBallBehaviour1 = c1;
				}
			} else
			{
				horseBallBehaviour1 = c1;
			}
			horseBallBehaviour1.assignedToJoust = true;
		}

		if (c2 != null)
		{
			if (horseBallBehaviour2 != null)
			{
				Transform t = RugsUtilities.GetClosestTransformIgnoreY(horseBallBehaviour2.ballPerson.rb.transform, c2.ballPerson.rb.transform, joustPoly.GetGlobalPoint(2));
				if (t != horseBallBehaviour2.ballPerson.rb.transform)
				{
					ClearJouster2();
					horseBallBehaviour2 = c2;
				}
			}
			else
			{
				horseBallBehaviour2 = c2;
			}
			horseBallBehaviour2.assignedToJoust = true;
		}
		if (horseBallBehaviour1 == null || horseBallBehaviour2 == null)
		{
			ClearJouster1(); ClearJouster2();
		}
	}

    void OnTriggerEnter(Collider col)
    {
    }
    void OnTriggerExit(Collider col)
    {
    }
}
