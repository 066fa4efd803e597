/*
 * Runs a tag game among ball people: a shared static roster of every participant and a fixed array
 * of up to two "it" slots decide who chases and who flees. Awake registers each instance in the
 * roster, creating the shared state on first use. Update refills empty it slots from the first
 * roster entry, then either steers an it toward the nearest standing non-it, or blends repulsion
 * from the nearest it, table edges and herd-mates into a decaying force that sets walk angle and
 * speed. Pocketing or destruction frees the ball's it slot through RemoveIt.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallBehaviourHerd : BallBehaviour
{

    Rigidbody rb;

    BallPerson runTo;

    Vector3 travelDir;


    /// <summary>
    /// Shared it slots, filled from index 0 upward; SetIt writes at CurrentItCount and RemoveIt
    /// shifts later entries down so occupied slots stay contiguous.
    /// </summary>
    static BallBehaviourHerd[] Its;

    static int MaxItCount = 2;


    /// <summary>
    /// Every live herd behaviour; entry 0 alone performs the it refill in Update, and OnDestroy
    /// removes entries.
    /// </summary>
    static List<BallBehaviourHerd> TigPlayers;

    static int CurrentItCount;

    bool iAmIt = false;
    float timeAsIt = 0;
    float itSpeed = 0;

    /// <summary>
    /// Set to startItRepelStrength by StartIt and eased back toward normalItRepelStrength while it;
    /// fleeing balls scale their repulsion from this it by this value.
    /// </summary>
    float currentItRepelStrength = 1f;
    float normalItRepelStrength = 1f;
    float startItRepelStrength = 5f;

    float runSpeed = 25f;
    float runSpeedFluctiationSpeed = 1f;
    float runSpeedFluctiationAmount = 1f;


    float timeOnThisOne = 0;

    Vector3 force;

    BallBehaviourHerd ignoreThisOne;
    BallBehaviourHerd thisOne;

    /// <summary>
    /// Once set, nothing in this class clears it, and it spreads through herd-mates within 35
    /// scaled units in Update.
    /// </summary>
    bool spooked = false;

    bool stunAfterHit = false;
    float timeSinceHit;


    public bool waitForBlackBallActive;

    public override void Awake(BallPerson _ballPerson)
    {
        ballPerson = _ballPerson;
        // Static state is built only once, by the first instance to wake, and later instances just
        // join the roster.
        if (Its == null)
        {
            Its = new BallBehaviourHerd[MaxItCount];
            CurrentItCount = 0;
            TigPlayers = new List<BallBehaviourHerd>();
        }

        TigPlayers.Add(this);
        iAmIt = false;
        rb = ballPerson.rb;

        // Per-ball random rate and amplitude for the sine wobble on run speed; with amplitude up
        // to 4 the fleeing speed ranges roughly 21 to 29.
        runSpeedFluctiationSpeed = Random.Range(.2f, 4f);
        runSpeedFluctiationAmount = Random.Range(.2f, 4f);

        force = Vector3.zero;

        if( ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
        {
        }

        // Only chickens honour the 10 second stun after a hit; timeSinceHit is reset in
        // notifyBallHit.
        stunAfterHit = ballPerson.ballPersonType == BallPerson.BallPersonType.Chicken;

    }

    public override void Start()
    {
        base.Start();
        if (ballPerson.ballPersonType == BallPerson.BallPersonType.White || ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
        {
            // White and black balls claim an it slot as soon as they start, if one is free.
            SetIt(ballPerson.GetBehaviourByType<BallBehaviourHerd>());
        }


    }
    public override bool Update()
	{
        // Nothing runs until the black ball is active for this behaviour and at least one second
        // has passed since level load.
        if (waitForBlackBallActive || Time.timeSinceLevelLoad < 1f) return false;

        timeSinceHit += Time.deltaTime;

        if (stunAfterHit && timeSinceHit < 10f)
            return false;

        // Only the first roster entry refills, so slots are topped up once per frame; each
        // AssignNewRandomIt call returns early once both slots are full.
        if ( CurrentItCount < MaxItCount && TigPlayers[0] == this)
        {
            for (int i = 0; i < MaxItCount; i++)
            {
                AssignNewRandomIt(true);
            }
        }

        // White balls may be it but never run the chase or flee steering.
        if (ballPerson.ballPersonType == BallPerson.BallPersonType.White)
        {
            return false;
        }

        bool disturbsBall = false;

        // if this is the it player
        if (iAmIt && (TigPlayers.Count > 2 || ballPerson.ballPersonType != BallPerson.BallPersonType.Black))
        {

            timeAsIt += Time.deltaTime;


            // if the ball has just been tagged, give a second to enjoy it
            if (timeAsIt < 2)
            {
                ballPerson.currentWalkSpeed = 0;
            }
            else
            {
                // accellerate after this
                itSpeed = Mathf.Lerp(itSpeed, runSpeed + 2, Time.deltaTime * 0.1f);
                ballPerson.currentWalkSpeed = itSpeed;
            }


            BallBehaviourHerd closesetNonIt = GetClosesetNonIt();

            if ( closesetNonIt != null)
            {
                ballPerson.lookInTravelDirection = true;
                // Heading is the XZ angle of the vector from the target to this ball, offset by 90
                // degrees and converted to radians for targetWalkAngle.
                ballPerson.targetWalkAngle = (Rugs.RugsUtilities.getAngleXZ(ballPerson.positionLastUpdate - closesetNonIt.ballPerson.positionLastUpdate) + 90f) * Mathf.Deg2Rad;
            }
            else
            {
                ballPerson.lookInTravelDirection = false;
            }

            currentItRepelStrength = Mathf.Lerp(currentItRepelStrength, normalItRepelStrength, Time.deltaTime * .1f);

        }
        else
        {
            BallPerson closesetIt = GetClosesetIt();

            Vector3 holePushFactor = Vector3.zero;

            Vector3 tv = Vector3.zero;

            float sneakingMultiplier = 1f;


            if (closesetIt != null)
            {
                ballPerson.lookInTravelDirection = true;

                tv = closesetIt.positionLastUpdate - ballPerson.positionLastUpdate;

                // When the helper reports a push from the nearest it, that push is scaled by this
                // ball's repel strength, and hole avoidance is later skipped if that it is player
                // controlled.
                if (Rugs.RugsUtilities.GetPushForceRelativeToDist(ballPerson.positionLastUpdate, closesetIt.positionLastUpdate, ref holePushFactor,80, 40,0.1f ))
                {
                    holePushFactor *= currentItRepelStrength;

                    disturbsBall = closesetIt.playerControlled;
                }

                // Within 35 units the ball becomes spooked and sneakingMultiplier shrinks with
                // squared distance; at 17.5 units it is 0.25. Farther away, a ball that was never
                // spooked ignores the it.
                if (tv.sqrMagnitude < 35f * 35f)
                {
                    spooked = true;
                    sneakingMultiplier = tv.sqrMagnitude / (35f * 35f);
                }
                else if (!spooked)
                {
                    holePushFactor = Vector3.zero;
                }
            }
            else
            {
                ballPerson.lookInTravelDirection = false;
            }

            // pushaway from edges
            Vector3 edgeInfluence = TableManager.instance.GetClostesteEdgePoint(ballPerson.positionLastUpdate);

            tv = ballPerson.positionLastUpdate - edgeInfluence;

            float maxDist = 50f;

            // Within 50 units of the nearest edge point the push grows linearly; at 20 units lerp
            // is 0.6, adding 180 along the unit vector away from the edge.
            if(tv.sqrMagnitude < maxDist*maxDist)
            {
                float lerp = 1f - tv.magnitude / maxDist;
                tv.Normalize();
                holePushFactor += tv * lerp * 300f;
            }

            
            // Herd spacing against other non-it balls, with squared distances scaled by
            // sneakingMultiplier so a close it pulls more neighbours into the repel band: beyond
            // 35 a weak pull together, under 20 a push apart of factor 4 minus 3 times the
            // multiplier (1 when calm, up to 4 near an it), and in between only spooked is shared.
            for(int i = 0; i < TigPlayers.Count; i++)
            {
                BallBehaviourHerd b = TigPlayers[i];

                if (b == this || b.iAmIt) continue;

                tv = ballPerson.positionLastUpdate - b.ballPerson.positionLastUpdate;

                if(tv.sqrMagnitude * sneakingMultiplier > 35f * 35f)
                {
                    holePushFactor -= tv * 0.001f * sneakingMultiplier;
                }
                else if(tv.sqrMagnitude * sneakingMultiplier < 20f * 20f)
                {
                    spooked = spooked || b.spooked;
                    holePushFactor += tv * 0.1f * (4f - sneakingMultiplier * 3f);
                }
                else
                {

                    spooked = spooked || b.spooked;
                }
            }


            // Decaying accumulator: a constant push P settles near 20P, since force equals 0.95
            // force plus P at steady state.
            force = force * 0.95f + holePushFactor;


            holePushFactor += rb.velocity * .95f;
            holePushFactor.y = rb.velocity.y;

            if(ballPerson.isStanding())
            {
                // A force magnitude above 10 is needed to walk; the angle is the force's XZ angle
                // minus 90 degrees.
                if (force.sqrMagnitude > 100)
                {
                    ballPerson.targetWalkAngle = (Rugs.RugsUtilities.getAngleXZ(force) - 90f) * Mathf.Deg2Rad;
                    ballPerson.currentWalkSpeed = runSpeed + Mathf.Sin(Time.timeSinceLevelLoad * runSpeedFluctiationSpeed) * runSpeedFluctiationAmount;

                    if(!disturbsBall)
                        ballPerson.PushWalkDirectionAwayFromHoles(15f);
                }
                else
                {
                    ballPerson.currentWalkSpeed = 0;
                }
            }
            else
            {
                // Clearing force while knocked over means the ball restarts from rest once
                // standing again.
                ballPerson.currentWalkSpeed = 0;
                force = Vector3.zero;
            }

        }
        if(!ballPerson.isStanding())
        {
            // Once a fallen ball slows below 40 units per second its mass is set to 1.
            if( ballPerson.rb.velocity.sqrMagnitude < 40f * 40f)
            {
                ballPerson.rb.mass = 1f;
            }
        }

        return ballPerson.ballPersonType == BallPerson.BallPersonType.Black;
	}


    /// <summary>
    /// Linear search for the nearest candidate that is not this ball, not it, standing and not
    /// waiting; the start value accepts only squared distances under 1,000,000, so null is returned
    /// if none are nearer than 1000 units. Candidates are measured by their positionStore against
    /// this ball's positionLastUpdate.
    /// </summary>
    BallBehaviourHerd GetClosesetNonIt()
    {
        BallBehaviourHerd retVal = null;

        float closestDistSq = 1000000;
        float t;

        int i = TigPlayers.Count;

        while (--i >= 0)
        {
            BallBehaviourHerd b = TigPlayers[i];
            BallPerson bp = b.ballPerson;

            if (b == this || b.iAmIt || !bp.isStanding() || b.waitForBlackBallActive) continue;

            t = Vector3.SqrMagnitude(bp.positionStore - ballPerson.positionLastUpdate);

            if (closestDistSq == -1f || t < closestDistSq)
            {
                closestDistSq = t;
                retVal = b;
            }
        }
        return retVal;
    }

    BallPerson GetClosesetIt() // gets the nearest white ball, OR the black ball if it is closer
    {
        BallPerson retVal = null;

        float closestDistSq = 1000000;
        float t;


        // With only one of black ball or nearest white ball present, that one is used; with both,
        // the black ball wins only when its XZ squared distance is under the stored distance to
        // the nearest white ball.
        retVal = BallPerson.BlackBall != null ? BallPerson.BlackBall : ballPerson.nearestWhiteBall;

        if (ballPerson.nearestWhiteBall != null && BallPerson.BlackBall != null)
        {
            retVal = ballPerson.nearestWhiteBall;

            t = Rugs.RugsUtilities.Vector3XZSqrDistance(BallPerson.BlackBall.positionLastUpdate, ballPerson.positionLastUpdate);

            if (t < ballPerson.currentDistanceSqToNearestWhiteBall)
            {
                retVal = BallPerson.BlackBall;
            }
        }


        return retVal;
    }



    private void ArrivedAtWalkTarget(string name)
    {
    }

    public override void OnDestroy()
    {
        TigPlayers.Remove(this);

        RemoveIt(this);
    }

	/// <summary>
	/// Clears the slot holding the given ball, ends its it state, shifts each later slot down one
	/// place and nulls the last; with two slots and the ball at index 0, Its[0] takes Its[1] and
	/// Its[1] becomes null. The count drops only when the ball was found.
	/// </summary>
	static void RemoveIt(BallBehaviourHerd it) {
		for (int i = 0; i < Its.Length; i++) {
			if (Its [i] == it) {
				Its [i] = null;
                it.EndIt();
				for (int j = i + 1; j < Its.Length; j++) {
					Its [i] = Its [j];
					i++;
				}
				Its [i] = null;
                CurrentItCount--;
				break;
			}
		}
	}

    public void EndIt()
    {
        iAmIt = false;
        ballPerson.CameraFocusEnd();
        timeAsIt = 0;
    }

    public void StartIt(int itIndex = 0)
    {
        currentItRepelStrength = startItRepelStrength;
        iAmIt = true;
        timeAsIt = 0;
        itSpeed = 10;

        ballPerson.CameraFocusStart();


    }

    /// <summary>
    /// The guard checks that some eligible player exists before the loop, because the loop keeps
    /// drawing random roster entries until one passes CanBeIt.
    /// </summary>
    static void AssignNewRandomIt(bool ignoreWhite)
	{
        BallBehaviourHerd check = null;

        if (TigPlayers.Count == 0 || (ignoreWhite && TigPlayers.Count < 2) || CurrentItCount >= MaxItCount || !TigPlayers.Exists(p => CanBeIt(p, ignoreWhite)))
		{
			return;
		}

        while (check == null)
        {
            check = TigPlayers[Random.Range(0, TigPlayers.Count)];

            if (!CanBeIt(check, ignoreWhite))
			{
                check = null;
			}
		}

        if (check != null)
        {
            SetIt(check);
        }
			



	}


    /// <summary>
    /// Eligible when not already it, not waiting for the black ball and, if whites are excluded,
    /// not white.
    /// </summary>
    static bool CanBeIt(BallBehaviourHerd check, bool ignoreWhite)
    {
        return !(ignoreWhite && check.ballPerson.ballPersonType == BallPerson.BallPersonType.White) && !check.waitForBlackBallActive && !check.iAmIt;
    }


    /// <summary>
    /// Places the new it in the next free slot and passes that index to StartIt; a full array or
    /// null input does nothing.
    /// </summary>
    static void SetIt(BallBehaviourHerd newIt)
    {

        if (newIt == null || Its == null)
        {
            return;
        }

        if (CurrentItCount >= Its.Length)
            return;

        Its[CurrentItCount] = newIt;
        newIt.StartIt(CurrentItCount);

        if (newIt.ballPerson.playerControlled)
            newIt.ballPerson.playFaceAnimation(KEY.Happy);

        CurrentItCount++;
    }

    /// <summary>
    /// Hands each slot held by oldIt to newIt, ending the old it and starting the new one with the
    /// same slot index.
    /// </summary>
    static void SwapIts(BallBehaviourHerd oldIt, BallBehaviourHerd newIt)
    {
        for (int i = 0; i < CurrentItCount; i++)
        {
            if (Its[i] == oldIt)
            {
                Its[i] = newIt;
                oldIt.EndIt();
                oldIt.timeAsIt = 0;
                newIt.StartIt(i);
            }
        }
    }

    /// <summary>
    /// Linear roster search by ball person; null if not registered.
    /// </summary>
    static BallBehaviourHerd GetTigBehaviourFromBall(BallPerson _ballPerson)
    {
        for(int i = 0; i < TigPlayers.Count; i++) {
            if (TigPlayers[i].ballPerson == _ballPerson) return TigPlayers[i];
        }
        return null;
    }

    #region Notifications
    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {

        // Restarts the hit timer when this ball strikes another ball that is on the table and
        // knocked over, which begins the chicken stun window in Update.
        if (_ballPerson == ballPerson && _ballPerson2.isOnTable() && !_ballPerson2.isStanding())
        {
            timeSinceHit = 0f;
        }

        return false;
    }

    public override bool notifyWhiteBallAiming(BallPerson _ballPerson)
    {
        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {

        return false;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        return false;
    }

    public override bool notify8BallActive(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson)
        {
            waitForBlackBallActive = false;
        }

        return false;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {

        if (_ballPerson == ballPerson)
        {
            // A pocketed ball gives up its it slot so the refill in Update can choose a
            // replacement.
            RemoveIt(this);
        }

        return false;
    }

    #endregion
}
