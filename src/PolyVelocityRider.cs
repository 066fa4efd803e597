/*
 * Puts balls that enter this trigger onto the RugsPoly path on the same object when their velocity
 * roughly follows the path's direction. It also keeps pushing balls already riding that path.
 * OnTriggerEnter filters out standing balls when rollingOnly is set and calls
 * AttachToPolyIfWithinThreashold. FixedUpdate adds constantSpeedForce to the speed of each active
 * follower on this poly.
 */
using Rugs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PolyVelocityRider : MonoBehaviour
{
	private RugsPoly rugsPoly;

	private Vector3 tv;

	private Vector3 tv2;

	public float angularDotThreashold;

	public bool rollingOnly = true;

	/// <summary>
	/// Applied per second to the speed of riders on this poly; zero turns the push off.
	/// </summary>
	public float constantSpeedForce = -1f;

	private List<RugsPolyVelocityFollower> velocityPolyFollowers;

	private void Start()
	{
		velocityPolyFollowers = new List<RugsPolyVelocityFollower>();
		rugsPoly = GetComponent<RugsPoly>();
	}

	private void FixedUpdate()
	{
		int i = BallManager.Instance.ballPersonList.Count;
		while (--i >= 0)
		{
			BallPerson ballPerson = BallManager.Instance.ballPersonList[i];
			if (ballPerson.polyFollower != null && ballPerson.polyFollower.active && ballPerson.polyFollower.poly == rugsPoly && !Mathf.Approximately(constantSpeedForce, 0f))
			{
				ballPerson.polyFollower.speed += constantSpeedForce * Time.deltaTime;
			}
		}
	}

	private void OnTriggerEnter(Collider col)
	{
		BallPerson ballPersonFromCollider = col.GetBallPersonFromCollider();
		if (ballPersonFromCollider != null && (!rollingOnly || !ballPersonFromCollider.isStanding()))
		{
			AttachToPolyIfWithinThreashold(ballPersonFromCollider, angularDotThreashold);
		}
	}

	public bool AttachToPolyIfWithinThreashold(BallPerson bp, float dotThreashold)
	{
		int closestIndex = RugsUtilities.getClosestPointIndexOnVectorPoly(ref rugsPoly.positions, bp.GetPosition(), false);
		int fromIndex = closestIndex;
		int toIndex = closestIndex + 1;
		int direction = 1;
		// The last point has no next segment, so the segment runs back to the previous point and
		// the ride direction flips to -1.
		if (fromIndex >= rugsPoly.positions.Count() - 1)
		{
			toIndex = fromIndex - 1;
			direction = -1;
		}
		tv = rugsPoly.positions[toIndex] - rugsPoly.positions[fromIndex];
		tv2 = bp.rb.velocity;
		tv.Normalize();
		tv2.Normalize();
		// Both vectors are unit length, so the dot product is the cosine of the angle between
		// them; e.g. a threshold of 0.7 accepts about 45 degrees either way.
		if (Vector3.Dot(tv, tv2) > dotThreashold)
		{
			// The ball rides at half its current speed. The immediate follower update places it on
			// the path before its rigidbody velocity is cleared.
			bp.AddBallToPoly(rugsPoly, bp.rb.velocity.magnitude * 0.5f, direction, 1f, true, true, false, 3f);
			bp.polyFollower.Update();
			bp.rb.velocity = Vector3.zero;
			return true;
		}
		return false;
	}
}
