/*
 * Steers a BallPerson's rigidbody across the XZ plane toward either a fixed point or a
 * GameObject's current position. Assigning the ballPerson property copies that person's avoidance
 * settings. After that, update is called repeatedly: each call recomputes the heading, blends in
 * avoidance turns, and writes the velocity, travel direction and animator speed. On arrival the
 * walk either ends at once or enters an ease-out phase that shrinks speed by easeOut on each call.
 * NotifyEnd clears the walk on the BallPerson, fires the notifier with "walkToComplete" and
 * deactivates this target, and NotifyKnocked can trigger it early. ballPerson must be set before
 * update or NotifyEnd runs.
 */
using Rugs;
using UnityEngine;


[System.Serializable]
public class WalkTarget
{

	public string name = string.Empty;


	public bool arrivedAtTarget;
	public float easeOut;
	public float distanceToTarget;
	public int priority;
	public bool active;
	public WalkTarget.TargetType targetType;
	public Vector3 targetVector;
	private GameObject targetGameObject;
	/// <summary>
	/// Scratch vector reused for every velocity write.
	/// </summary>
	private Vector3 tv = new Vector3();
	private BallCollisionData collisionData;
	public bool avoidOtherBalls;
	public bool avoidWalls = true;
	public bool avoidPockets = true;
	public bool avoidObsticles = true;
	public float minDist;
	public float speed;
	public bool cancelIfKnocked;
	private string animState;
	public BallPerson.Notifier notifier;
	private BallPerson _ballPerson;
	/// <summary>
	/// Smoothed avoidance turn in radians, kept between update calls.
	/// </summary>
	private float turnAmount;
	/// <summary>
	/// Unit XZ direction toward the target; it is kept so the ease-out phase continues along the
	/// last heading.
	/// </summary>
	private Vector3 travelData;



	/// <summary>
	/// An easeOut of -1 ends the walk on arrival. Any other value multiplies speed on each later
	/// update until it drops to 0.1 or below.
	/// </summary>
	public WalkTarget ( Vector3 _targetVector, float _minDist, int _priority, float _speed, bool _cancelIfKnocked, string _animState, BallPerson.Notifier _notifier, float _easeOut = -1 )
	{
		arrivedAtTarget = false;
		active = true;
		priority = _priority;
		targetType = WalkTarget.TargetType.TargetTypeVector;
		targetVector = _targetVector;
		targetGameObject = null;
		minDist = _minDist;
		speed = _speed;
		cancelIfKnocked = _cancelIfKnocked;
		animState = _animState;
		notifier = _notifier;
		ballPerson = null;
		travelData = Vector3.zero;
		easeOut = _easeOut;
		avoidOtherBalls = true;
	}








	/// <summary>
	/// targetVector starts at zero and is refreshed from the object's X and Z on each update.
	/// </summary>
	public WalkTarget ( GameObject _targetGameObject, float _minDist, int _priority, float _speed, bool _cancelIfKnocked, string _animState, BallPerson.Notifier _notifier, float _easeOut = -1 )
	{
		arrivedAtTarget = false;
		active = true;
		priority = _priority;
		targetType = WalkTarget.TargetType.TargetTypeGameObject;
		targetVector = Vector3.zero;
		targetGameObject = _targetGameObject;
		minDist = _minDist;
		speed = _speed;
		cancelIfKnocked = _cancelIfKnocked;
		animState = _animState;
		notifier = _notifier;
		ballPerson = null;
		travelData = Vector3.zero;
		easeOut = _easeOut;
		avoidOtherBalls = true;
	}



	public GameObject TargetGameObject
	{
		get { return targetGameObject; }
		set
		{
		}
	}




	public BallPerson ballPerson
	{
		get { return _ballPerson; }
		set
		{
			_ballPerson = value;
			// A null value leaves the avoidance flags unchanged.
			if (_ballPerson != null) {
				avoidWalls = _ballPerson.autoAvoidWalls;
				avoidObsticles = _ballPerson.autoAvoidObstacles;
				avoidPockets = _ballPerson.autoAvoidHoles;
			}
		}
	}



	/// <summary>
	/// Reuses this instance for a new walk, and clears notifier and name so the callback is dropped
	/// when the walk later ends.
	/// </summary>
	public void setTarget ( Vector3 _targetVector )
	{
		targetType = WalkTarget.TargetType.TargetTypeVector;
		targetVector = _targetVector;
		active = true;
		arrivedAtTarget = false;
		notifier = null;
		name = string.Empty;
		avoidOtherBalls = true;
	}

	public void setTarget ( GameObject _targetGameObject )
	{
		targetGameObject = _targetGameObject;
		targetType = WalkTarget.TargetType.TargetTypeGameObject;
		active = true;
		arrivedAtTarget = false;
		notifier = null;
		name = string.Empty;
		avoidOtherBalls = true;
	}


	/// <summary>
	/// Returns true only when the knock ended the walk; an inactive target ignores knocks.
	/// </summary>
	public bool NotifyKnocked ( BallPerson.BallCollisionType otherObjectType, float combinedSpeed = 0f, GameObject gameObject = null, BallPerson bp = null )
	{
		//bp is only sent for ball people, the rest are null
		if (!active) {
			return false;
		}

		if (bp != null) {
			// Squared threshold compared against a squared XZ distance to avoid a square root,
			// e.g. radius 0.5 gives 0.65, squared 0.4225. For GameObject targets, targetVector is
			// the position recorded on the last update.
			float sqD = (bp.ballRadius * 1.3f);
			sqD *= sqD;
			if (PridedexUtils.Vector3XZSqrDistance(bp.rb.transform.position, targetVector) < sqD) {
				NotifyEnd();
				return true;
			}
		}
		// Only ball, player-ball and cushion hits cancel the walk, and only when cancelIfKnocked
		// is set.
		if (cancelIfKnocked && (otherObjectType == BallPerson.BallCollisionType.Ball || otherObjectType == BallPerson.BallCollisionType.BallPlayer || otherObjectType == BallPerson.BallCollisionType.Cushion)) {
			NotifyEnd();
			return true;
		}

		return false;
	}


	public void NotifyEnd ()
	{
		ballPerson.ClearWalkTarget();
		if (notifier != null) {
			notifier("walkToComplete");
		}
		active = false;
		name = string.Empty;
	}



	public enum TargetType
	{
		TargetTypeVector = 0,
		TargetTypeGameObject = 1
	}




	public void update ()
	{
		// Nothing is updated while the person is not standing, so speed and heading stay frozen.
		if (ballPerson.isStanding()) {
			if (arrivedAtTarget) {      //do ease out at end
				speed = speed * easeOut;
				// With speed 2 and easeOut 0.9, speed falls 1.8, 1.62, 1.458, and so on until
				// NotifyEnd fires.
				if (speed > 0.1f) {
					float ex = travelData.x * speed;
					float ez = travelData.z * speed;
					float angle = PridedexUtils.getAngleXZ(travelData);
					tv.Set(ex, ballPerson.rb.velocity.y, ez);
					ballPerson.rb.velocity = tv;
					ballPerson.travelDirection = angle;
					ballPerson.animator.SetFloat("Speed", speed);
				} else {
					NotifyEnd();
				}
			} else {
				#region
				//figure out where we are going
				if (targetType == WalkTarget.TargetType.TargetTypeGameObject) {
					if (ballPerson.gameObject.activeInHierarchy &&
						targetGameObject != null &&
						targetGameObject.activeInHierarchy) {
						targetVector.x = targetGameObject.transform.position.x;
						targetVector.z = targetGameObject.transform.position.z;
					} else {
						// A missing or inactive target collapses onto the current position, so the
						// distance becomes zero and the arrival test below ends the walk.
						targetVector.x = ballPerson.rb.transform.position.x;
						targetVector.z = ballPerson.rb.transform.position.z;
					}
				}

				travelData.x = targetVector.x - ballPerson.rb.transform.position.x;
				travelData.z = targetVector.z - ballPerson.rb.transform.position.z;



				distanceToTarget = travelData.magnitude;
				if (distanceToTarget > 0) {
					travelData = travelData / distanceToTarget; //(note I am avoiding Vector3.normalize to avoid another the magnitude calc which returns the same value)
				} else {
					travelData.Normalize(); //so if the target is at the bp position, just normalize so will fail safely and return zero
				}

				float avoidAngle = 0f;
				float travelAngle = PridedexUtils.getAngleXZ(travelData);

				//move the travel vector to avoid other balls.
				if (avoidOtherBalls) {
					// The avoidance turn is limited to about ±1.2 radians.
					avoidAngle = Mathf.Clamp(ballPerson.GetAngleAdjustmentForAvoidance(travelData, distanceToTarget, targetGameObject), -1.2f, 1.2f);
				}

				if (avoidWalls || avoidPockets || avoidObsticles) {
					// Both walk angles are seeded with the desired heading in radians. The push
					// calls may move targetWalkAngle, and the signed difference from the
					// unadjusted heading is then added to avoidAngle.
					ballPerson.currentWalkAngle = ballPerson.targetWalkAngle =
						avoidAngle + ((travelAngle - 90.0f) * Mathf.Deg2Rad);  //travelData is encoded with walk in the y direction, so need align to go on the table

					if (avoidObsticles) {
						ballPerson.PushWalkDirectionAwayFromObstacles(7f, true);
					}
					if (avoidWalls) {
						ballPerson.PushWalkDirectionAwayFromEdges(20f, true);
					}
					if (avoidPockets) {
						ballPerson.PushWalkDirectionAwayFromHoles(15f, true);
					}

					avoidAngle += RugsUtilities.shortestDistanceBetweenAnglesRad(ballPerson.targetWalkAngle,
						((travelAngle - 90.0f) * Mathf.Deg2Rad));  //travelData is encoded with walk in the y direction, so need align to go on the table

				}

				// Moves 10% of the way toward avoidAngle on each call, e.g. 0, then 0.1, then 0.19
				// for a target of 1.0.
				turnAmount = Mathf.Lerp(turnAmount, avoidAngle, 0.1f);
				if (!RugsUtilities.FastApproximately(turnAmount, 0f, 0.002f)) {

					travelAngle = RugsUtilities.fixAngle(travelAngle + (turnAmount * Mathf.Rad2Deg));
					PridedexUtils.GetProjectedPoint2D(travelData.x, travelData.z, turnAmount, ref travelData);
				}



				float ex = travelData.x * speed;
				float ez = travelData.z * speed;

				
				// Guards against NaN in the velocity, which a degenerate direction could produce.
				if(float.IsNaN(ex) || float.IsNaN(ez)) {
					ex = 0; 
					ez = 0;
				}
				
				
				
				// Keeps the vertical velocity so gravity is not overridden.
				tv.Set(ex, ballPerson.rb.velocity.y, ez);
				ballPerson.rb.velocity = tv;
				ballPerson.travelDirection = travelAngle;
				ballPerson.animator.SetFloat("Speed", speed);

				// Arrival means being within minDist or closer than one frame's travel, e.g. speed
				// 3 with deltaTime 0.02 gives 0.06.
				if (distanceToTarget <= minDist || distanceToTarget < (speed * Time.deltaTime)) {
					if (easeOut == -1) {
						NotifyEnd();
					} else {
						arrivedAtTarget = true;
					}
				}
				#endregion
			}
		}
	}

}
