/*
 * Runs the spider balls. The first spider to start creates the shared spider list, marks itself as
 * the main spider, and adds a wrap overlay to every ball that is neither a spider nor a survivor.
 * Each spider then adds itself to the list, and the list is dropped when the last spider is
 * destroyed. On each Update a hunting spider walks toward the closest available victim, and speeds
 * up to meet a fast rolling ball coming at it. A spider that is not following prone balls joins a
 * nearby spider that is.
 */
using System.Collections.Generic;
using Rugs;
using UnityEngine;

public class BallBehaviourSpider : BallBehaviour
{
	/// <summary>
	/// Shared by all spiders. Null means no spider is registered, so GetSpiderCount gives 0 and
	/// GetSpider gives null.
	/// </summary>
	private static List<BallBehaviourSpider> spiders = null;
	public enum SpiderState { Idle, Hunting, Wrapping}
	public SpiderState spiderState = SpiderState.Idle;
	private float currentWalkSpeed = 0;
	private float walkSpeedSlow = 22f;
	private float walkSpeedFast = 26f;
	
	public bool followProneBalls;

	private bool mainSpider;

    public static int GetSpiderCount()
	{
		return spiders == null ? 0 : spiders.Count;
	}

	public static BallBehaviourSpider GetSpider(int index)
	{
		if (spiders == null)
		{
			return null;
		}
		// Past the null check the index is not checked, so callers must keep it below
		// GetSpiderCount.
		return spiders[index];
	}

	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
        spiderState = SpiderState.Hunting;
		followProneBalls = false;
	}

	public override void Start()
	{
		if  (spiders == null)
		{
			spiders = new List<BallBehaviourSpider>();
			mainSpider = true;
			

			// A ball whose object name lacks "Jungle" marks the last puzzle, and that flag is
			// passed to every overlay.
			bool isLastPuzzle = !ballPerson.gameObject.name.Contains("Jungle");
			int ballsCount = BallManager.GetBallCount();
			for (int i = 0; i < ballsCount; i++) 
			{
				BallPerson bp = BallManager.GetBall(i);
				if (bp.ballPersonType != BallPerson.BallPersonType.Spider && bp.ballPersonType != BallPerson.BallPersonType.Survivor)
				{
					SpiderWrapController.AddSpiderOverlayToBall(bp, isLastPuzzle);
				}
			}
		}
		spiders.Add(this);
	}

	public override void OnDestroy()
	{
		if (spiders != null)
		{
			spiders.Remove(this);
			if (spiders.Count == 0)
			{
				spiders = null;
			}
		}
	}

	public override bool Update()
	{
        // The mass is set again on every frame, so any change made elsewhere lasts only until the
        // next Update.
        ballPerson.rb.mass = 0.2f;
        switch (spiderState)
		{
			case SpiderState.Idle:
		
				break;
			case SpiderState.Hunting:
				
				currentWalkSpeed = walkSpeedSlow;
				SpiderWrapController closestVictim = SpiderWrapController.GetClosestAvailableVictim(ballPerson);
                BallPerson closestAvailableBall = closestVictim == null ? null : closestVictim.ballPerson;

				if (closestAvailableBall != null && !closestAvailableBall.isOverHole() && closestAvailableBall.isOnTable() && closestAvailableBall.stoodUpSinceRespawn)
				{
					float desiredWrapSqrtDistance = 0;
					float sqrDist =  RugsUtilities.Vector3XZSqrDistance(ballPerson.GetPosition(), closestAvailableBall.GetPosition());
					// Intercept case: the victim is down, its speed is above 90 (its squared speed
					// is above 8100), it is within 30 units on the XZ plane, and it is heading
					// toward this spider.
					if (!closestAvailableBall.isStanding() && closestAvailableBall.rb.velocity.sqrMagnitude > 90 * 90  && sqrDist < 30f * 30f && closestAvailableBall.IsTravelingTowards(ballPerson.GetPosition(), desiredWrapSqrtDistance))
					{
						ballPerson.SetWalkTowards(closestAvailableBall.rb.transform, walkSpeedFast, 0.1f, true);
					}
					else
					{
						
						// sqrDist is squared, so 7 means about 2.65 units. A victim closer than
						// that gets no new walk order.
						if (sqrDist > 7f && closestAvailableBall.isStanding())
						{
	
							followProneBalls = false;	
							ballPerson.SetWalkTowards(closestAvailableBall.rb.transform, currentWalkSpeed, 1, false);
						}
						else if (sqrDist > 7f && followProneBalls)
						{
							ballPerson.SetWalkTowards(closestAvailableBall.rb.transform, currentWalkSpeed, 0.1f, false);
						}
				
					}
				}
					// This check sits outside the victim test, so it also runs when no victim was
					// found.
					if (!followProneBalls)
					{
						BallBehaviourSpider spider = GetClosestSpider(18);
						if (spider != null && spider.followProneBalls)
						{	
							ballPerson.SetWalkTowards(spider.ballPerson.GetPosition(), walkSpeedFast, .5f, true);
							ballPerson.PushWalkDirectionAwayFromHoles(15f, false);
						}
					}
			
				break;
			case SpiderState.Wrapping:
		
				break;
		}
		return false;
	}

    private BallBehaviourSpider GetClosestSpider(float maxDistance)
    {
		// Starting from the squared limit means only spiders strictly inside maxDistance can be
		// chosen. For example, 18 gives 324.
		float closestSpiderSqrDistance = maxDistance * maxDistance;
		BallBehaviourSpider closestSpider = null;
		
		for (int i = 0; i < GetSpiderCount(); i++)
		{
			BallBehaviourSpider spider = GetSpider(i);
			if (spider == this)
			{
				continue;
			}
			float sqrDistance = RugsUtilities.Vector3XZSqrDistance(ballPerson.GetPosition(), spider.ballPerson.GetPosition());
			if (sqrDistance < closestSpiderSqrDistance)
			{
				closestSpiderSqrDistance = sqrDistance;
				closestSpider = spider;
			}
		}
		return closestSpider;
    }

    public override bool notify8BallActive(BallPerson _ballPerson)
    {
		return false;
    }

	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		if (_ballPerson == ballPerson)
		{
			// Reacts only when this spider is one of the two balls: it holds the roll for a tenth
			// of a second.
			ballPerson.HoldRollForXSeconds(.1f);

      	}
		return false;
	}

	public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
	{
		return false;
	}

	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		// This is the only notification handler that returns true here.
		return true;
	}
	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
			return false;
	}
}
