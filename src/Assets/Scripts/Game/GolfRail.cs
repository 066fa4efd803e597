using UnityEngine;
using System;
using System.Collections.Generic;

public class GolfRail : MonoBehaviour {
	public float Speed = 30.0f;
	public float yOffset = 3.0f;
	/// <summary>
	/// Kept per ball so that RailExit can unsubscribe the exact lambda AddBall created; a fresh
	/// lambda would not match.
	/// </summary>
	Dictionary<BallPerson, RugsPolyFollower.PolyNotifier> railListeners = new Dictionary<BallPerson, RugsPolyFollower.PolyNotifier>();
	Dictionary<BallPerson, RugsPolyFollower> railFollowers = new Dictionary<BallPerson, RugsPolyFollower>();

	RugsPoly Rail;
	List<BallPerson> ballsOnRail;
	BallFilter BallFilter;
	RugsPolyFollower polyFollower;

	public RugsPoly Poly { get { return Rail; } }
	
	public event Action<BallPerson,int> OnBallAtPoint;
	public event Action<BallPerson> joinedRailAtStart;
	
	void Start() {
		Rail = GetComponent<RugsPoly>();
		ballsOnRail = new List<BallPerson>();
		BallFilter = GetComponent<BallFilter>();
	}
	
	void OnTriggerEnter(Collider collider) {
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollider(collider);
		// Balls already riding are ignored, so re-entering the trigger cannot attach them twice;
		// without a BallFilter every ball passes.
		if(ballPerson != null && ballsOnRail.IndexOf(ballPerson) == -1) {
			if(BallFilter == null || BallFilter.IsAllowed(ballPerson)) {
				AddBall(ballPerson);
			}
		}
	}
	
	protected virtual void RailStart(BallPerson ball, RugsPoly poly) {
	}
	
	/// <summary>
	/// Reverses AddBall's subscriptions and map entries; the dictionary lookups assume the ball was
	/// added through AddBall.
	/// </summary>
	protected virtual void RailExit(BallPerson ball, RugsPoly poly) {
		ballsOnRail.Remove(ball);
		ball.OnPolyFollowEnd -= RailExit;
		RugsPolyFollower follower = railFollowers[ball];
		follower.OnDelegateArrivedAtPoint -= railListeners[ball];
		railListeners.Remove(ball);
		railFollowers.Remove(ball);
		// polyFollower tracks only the most recently added ball, so it is cleared only when that
		// ball leaves.
		if (polyFollower == follower) polyFollower = null;
	}

	public void AddBall(BallPerson ball) {
		
		// The nearer rail end decides the direction: distances of 2 to the first end and 8 to the
		// last give direction 1 and fire joinedRailAtStart; otherwise the direction is -1 and no
		// event fires.
		float closest1 = Vector3.Distance(Rail.positions[0], ball.GetPosition());
		float closest2 = Vector3.Distance(Rail.positions[(Rail.positions.Length-1)], ball.GetPosition());
		if (closest1 < closest2){
			polyFollower = ball.AddBallToPoly(Rail, Speed, 1, 1f, true, true, true, yOffset);
			if (joinedRailAtStart!=null){
				joinedRailAtStart(ball);
			}
		} else {
			polyFollower = ball.AddBallToPoly(Rail, Speed, -1, 1f, true, true, true, yOffset);
		}
		
		// Captures ball so that point arrivals, which carry no ball, reach OnBallAtPoint with it.
		RugsPolyFollower.PolyNotifier listener = ((Transform t, RugsPoly p, int i)=>{ RailNextPoint(ball,t,p,i); });
		
		railListeners[ball] = listener;
		railFollowers[ball] = polyFollower;
		
		polyFollower.OnDelegateArrivedAtPoint += listener;
		ball.OnPolyFollowEnd += RailExit;
		ballsOnRail.Add(ball);
		RailStart(ball, Rail);
	}
	
	/// <summary>
	/// Only forwards the call; index is the rail point the follower reports reaching.
	/// </summary>
	private void RailNextPoint(BallPerson ball, Transform transform, RugsPoly poly, int index) {
		if (OnBallAtPoint!=null){
			OnBallAtPoint(ball,index);
		}
	}
}
