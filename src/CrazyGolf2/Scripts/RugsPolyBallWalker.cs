/*
 * Steers a BallPerson around the points of a RugsPoly, one target point at a time. AttachToPoly
 * picks the first target and direction and sets active. Update, called each frame, turns the
 * heading toward the target with a damped spring and writes heading, speed and a short timeout
 * onto the BallPerson. On arrival, ArrivedAtPoint moves the index up or down, wrapping when
 * looping. RemoveFromPoly ends the walk and fires the end and completion callbacks.
 */
using UnityEngine;

public class RugsPolyBallWalker
{
	private RugsPoly poly;
	public bool active;
	public BallPerson ballPerson;
	public float speed;
	/// <summary>
	/// Zero or positive walks up the point indices and negative walks down; GetStartPosition or a
	/// nonzero AttachToPoly argument sets it.
	/// </summary>
	private int direction = 0;
	private bool loop;
	private int currentTargetIndex;
	private Vector3 targetPoint;
	private Vector3 travelVector;
	private Vector3 tv;
	
	private float minDist = 10;
	private bool cancelOnCollide = false;
	/// <summary>
	/// Heading in degrees, built up from walkAnglularVelocity each Update so turns ease in rather
	/// than snap.
	/// </summary>
	private float currentWalkAngle;
	private float walkAnglularVelocity;

	public delegate void PolyWalkerNotifier(BallPerson _ballPerson, int pointIndex);
	public PolyWalkerNotifier OnDelegateArrivedAtPoint;
	public PolyWalkerNotifier OnDelegateArrivedAtEnd;

	private enum WalkerType
	{
		UseWalkTarget,
		UseWalkAngleAndSpeed
	}

	WalkerType walkerType;
	public delegate void FunctionCall(BallPerson ballPerson, RugsPoly poly);
	public FunctionCall onComplete;
	
	
	internal bool avoidOtherBalls = true;
	private float walkAngleEaseSpeed = 2f;
	internal float turnSpeed = 0.015f;
	internal float turnDampening = 0.9f;
	
	
	public RugsPolyBallWalker(BallPerson _ballPerson)
	{
		// Only this mode is steered by Update; WalkToPoint hands off to WalkTo only in the other
		// mode.
		walkerType = WalkerType.UseWalkAngleAndSpeed;
		ballPerson = _ballPerson;
		active = false;
	}

	public void Update()
	{
		if(!active) return;
		
		if (walkerType == WalkerType.UseWalkAngleAndSpeed)
		{
			// Only X and Z are written, so distance and heading are measured on the ground plane.
			travelVector.x = targetPoint.x - ballPerson.rb.transform.position.x;
			travelVector.z = targetPoint.z - ballPerson.rb.transform.position.z;
			var distance = travelVector.magnitude;
			if (distance > 0)
			{
				travelVector /= distance;
			} else travelVector = Vector3.zero;

			if (avoidOtherBalls){
				// A nonzero result is an angle to bend the path around nearby balls; it is clamped
				// before it rotates the unit travel vector.
				var angleAdjust = ballPerson.GetAngleAdjustmentForAvoidance(travelVector, distance, ballPerson.rb.gameObject);
				if (angleAdjust != 0)
				{
					const float maxAngleAdjust = 1.2f;//arbitariliy minimise swirling
					PridedexUtils.GetProjectedPoint2D(travelVector.x, travelVector.z, Mathf.Clamp(angleAdjust, -maxAngleAdjust, maxAngleAdjust), ref travelVector);
				}
			}

			var toAngle = PridedexUtils.getAngleXZ(travelVector);
			toAngle -= 90f;

			// The turn rate keeps 90% of itself each frame and gains 1.5% of the remaining gap;
			// e.g. heading 0 toward 100 gives rate 1.5, then 1.35 + 1.4775 = 2.8275.
			walkAnglularVelocity *= turnDampening;
			walkAnglularVelocity += Mathf.DeltaAngle(currentWalkAngle, toAngle) * turnSpeed;
			currentWalkAngle += walkAnglularVelocity;
			
			ballPerson.currentWalkAngle = currentWalkAngle * Mathf.Deg2Rad;
			ballPerson.currentWalkSpeed = speed;
			ballPerson.walkAngleTimeOut = 0.1f;
			
			// Arrival also counts when one frame at this speed would cover the remaining distance,
			// so the walker is not carried past the point.
			if(distance <= minDist || distance < speed * Time.deltaTime)
			{
				ArrivedAtPoint (ballPerson);
			}
		}
	}
	
	public void AttachToPoly(RugsPoly _poly, float _speed, int _direction, bool attachAtClosest = true, bool _loop = true, float _minDist = 10)
	{
		poly = _poly;
		minDist = _minDist;
		loop = _loop;
		// With fewer than two points it logs, drops the poly and returns, leaving active
		// unchanged.
		if (poly.positions.Length < 2)
		{
			Debug.Log("This poly is too short to follow ");
			poly = null;
			return;
		}
		speed = _speed;
		if (attachAtClosest)
			GetStartPosition();
		else
			currentTargetIndex = 0;
		// Zero keeps the direction found by GetStartPosition, or the previous value when not
		// attaching at the closest point.
		if (_direction != 0)
			direction = _direction;
		
		WalkToPoint(currentTargetIndex);
		active = true;
	}
	
	private void GetStartPosition()
	{
		float d = 0;
		float zt = 0;//doesn't matter

		tv = ballPerson.GetPosition();
		currentTargetIndex = Rugs.RugsUtilities.getClosestPointIndexOnVectorPoly(ref poly.positions, ballPerson.GetX(), ballPerson.GetZ(), ref d, ref zt, true);
		// Dots the offset from the nearest point to the ball with the segment to the next point,
		// wrapping from the last point to 0; e.g. points (0,0,0),(10,0,0), index 0, ball (3,0,1)
		// gives 30 > 0, so direction 1.
		var val = Vector3.Dot(ballPerson.GetPosition() - poly.positions[currentTargetIndex], poly.positions[currentTargetIndex >= poly.positions.Length - 1 ? 0 : currentTargetIndex + 1] - poly.positions[currentTargetIndex]);
		if (val > 0)
			direction = 1;
		else 
			direction = -1;
	}
	
	public void WalkToPoint(int index)
	{
		currentTargetIndex = index;
		// In the default mode this only sets the target and Update steers toward it.
		targetPoint = poly.positions[currentTargetIndex];
		if (walkerType == WalkerType.UseWalkTarget)
		{
			ballPerson.ballActions.WalkTo(ballPerson, targetPoint, speed, minDist, cancelOnCollide).CallFunction(ballPerson, ArrivedAtPoint);
		}
	}
		
	public void ArrivedAtPoint(BallPerson _ballPerson)
	{
		// The point just reached is reported before the index moves; a non-looping end skips the
		// report and calls RemoveFromPoly instead. E.g. four points forward with loop: index 3 is
		// reported, then the index becomes 0.
		if (this.direction >= 0)
		{
			if (currentTargetIndex == poly.positions.Length - 1)
			{
				if (loop)
				{
					if (OnDelegateArrivedAtPoint != null)
						OnDelegateArrivedAtPoint(ballPerson, currentTargetIndex);
					currentTargetIndex = 0;
				}
				else
				{
					RemoveFromPoly();
					return;
				}
			}
			else 
			{
				if (OnDelegateArrivedAtPoint != null)
						OnDelegateArrivedAtPoint(ballPerson, currentTargetIndex);
					currentTargetIndex++;
			}
		}
		else
		{
			if (currentTargetIndex == 0)
			{
				if (loop)
				{
					if (OnDelegateArrivedAtPoint != null)
						OnDelegateArrivedAtPoint(ballPerson, currentTargetIndex);
					currentTargetIndex = poly.positions.Length - 1;
				}
				else
				{
					RemoveFromPoly();
					return;
				}
			}
			else
			{
				if (OnDelegateArrivedAtPoint != null)
						OnDelegateArrivedAtPoint(ballPerson, currentTargetIndex);
				currentTargetIndex--;
			}
		}
		
		WalkToPoint(currentTargetIndex);
	}
	
	public void RemoveFromPoly()
	{
		// Cleared first so the final check can tell whether a callback re-attached the walker.
		active = false;
		
		if (OnDelegateArrivedAtEnd != null)
			OnDelegateArrivedAtEnd(ballPerson, currentTargetIndex);
		if (ballPerson.currentWalkTarget.active && walkerType == WalkerType.UseWalkTarget)
			ballPerson.ClearWalkTarget();
		
		if (onComplete != null)
		{
			onComplete(ballPerson, poly);
			if (onComplete != null)
			{
				// Handlers run once: after the call every handler is unsubscribed, including any
				// added during the call.
				foreach (FunctionCall del in onComplete.GetInvocationList())
				{
					onComplete -= del;
				}
			}
			onComplete = null;
		}		

		if (!active ) //check in case we get reactivated by the onComplete above...
			poly = null;
	}
}
