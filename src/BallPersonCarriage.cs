/*
 * Holds at most one ball as its resident. A ball that enters the trigger, or hits the resident, is
 * pinned to the attachment transform. A different ball arriving knocks the current resident off,
 * pushing it along the line between the two balls. FixedUpdate springs the carriage's rotation
 * through an elastic easer, keeps the resident standing and facing the attachment's yaw, and
 * ejects it while disablePeople is set. A static list of carriages ensures a ball rides only one
 * at a time. A static set number stops a white ball from re-boarding its set right after being
 * fired.
 */
using System.Collections.Generic;


using UnityEngine;
using Rugs;


public class BallPersonCarriage : MonoBehaviour
{
	public Transform attachmentTransform;
	public Vector3 attachmentOffset;
	public RugsElasticEaserFloat elasticEaseZ;
	Vector3 tv;
	public Collider bottomCollider;
	internal BallPerson resident;

	float timeSinceBallPersonSwap;
	public bool disablePeople;
	public enum Axis {
		X,
		Y,
		Z
	}
	public Axis upAxis = Axis.Z;

	[HideInInspector]
	public AudioSource audioSource;

	public int carriageSet = 1;

	/// <summary>
	/// Shared by every carriage: the carriageSet of the last carriage a player-controlled resident
	/// was cued out of.
	/// </summary>
	static int whiteBallFiredFromCarriageSet = 0;

	/// <summary>
	/// Filled in Awake and pruned in OnDestroy; it is what lets GetCarriageFromBall search every
	/// carriage.
	/// </summary>
	static List<BallPersonCarriage> carriages;

	void Awake ()
	{
		if (carriages == null) carriages = new List<BallPersonCarriage>();
		carriages.Add(this);
	}

	void OnDestroy ()
	{
		carriages.Remove (this);
	}

	void Start ()
	{
		audioSource = this.gameObject.AddComponent<AudioSource>();
		// Starts above 1 so that the bottom-collider check in FixedUpdate passes at once.
		timeSinceBallPersonSwap = 10;
	}




	void FixedUpdate ()
	{
		// The easer's current value is replaced by the carriage's actual signed angle (-180 to
		// 180) about the chosen axis, eased, then written back as the rotation.
		if (upAxis == Axis.Z) elasticEaseZ.current = Mathf.DeltaAngle (0, transform.eulerAngles.y);
		else if (upAxis == Axis.Y) elasticEaseZ.current = Mathf.DeltaAngle (0, transform.eulerAngles.z);

		elasticEaseZ.Update ();
		// With Z up the carriage is held at 90 degrees about X and only yaw is eased; with Y up
		// only the Z angle is eased.
		if (upAxis == Axis.Z) {
						tv = Vector3.zero;
						tv.x = 90;
						tv.y = elasticEaseZ.current;
		} else if (upAxis == Axis.Y) {
			tv = Vector3.zero;
			tv.x = 0;
			tv.z = elasticEaseZ.current;
		}
		transform.eulerAngles = tv;

		if (disablePeople)
		{
			if (resident != null)
			{
				RemoveResident (resident, Vector3.up*100);
			}
			return;
		}
		else
		{

		if (resident != null)
		{
			resident.MakeBallStand(true);
			tv = attachmentOffset;

			// Turns the XZ offset by the attachment's yaw in radians, so the seat point follows
			// the carriage's heading. The pin offset then moves 30% of the way there each step.
			Rugs.RugsUtilities.GetProjectedPoint2D(tv.x, tv.z, -attachmentTransform.eulerAngles.y * Mathf.Deg2Rad, ref tv);

				resident.pinToTransformOffset = Vector3.Lerp(resident.pinToTransformOffset, 
						tv, 0.3f);

			tv = resident.spriteContainer.transform.localEulerAngles;

				tv.y = attachmentTransform.eulerAngles.y;


			resident.spriteContainer.transform.localEulerAngles = tv;
		}

		// The bottom collider is switched off whenever a resident leaves. It comes back once more
		// than one second has passed since the last swap.
		if (timeSinceBallPersonSwap > 1 && !bottomCollider.enabled)
		{
			bottomCollider.enabled = true;
		}

		}

		timeSinceBallPersonSwap += Time.deltaTime;


	}

	/// <summary>
	/// Returns the first carriage whose resident is bp, or null.
	/// </summary>
	public BallPersonCarriage GetCarriageFromBall(BallPerson bp)
	{
		for (int i=0; i<carriages.Count; i++)
		if (carriages[i].resident == bp) return carriages[i];
		return null;
	}


	public void AddResident (BallPerson bp) 
	{
		
		// A ball may ride only one carriage, so it is first taken off any carriage holding it,
		// with no knock.
		var carriage = GetCarriageFromBall (bp);
		if (carriage != null) carriage.RemoveResident(bp, Vector3.zero);

		resident = bp;
		// The pin starts at the ball's current offset from the carriage; FixedUpdate then eases it
		// toward the rotated attachmentOffset.
		resident.SetPinToTransform(attachmentTransform, resident.GetPosition() - transform.position);
		resident.speed = 0;
		resident.animator.SetFloat(KEY.Speed, 0);
		resident.MakeBallStand(true);
		resident.forceIsOnTableTrue = true;
		// Both subscriptions are undone in RemoveResident; the cue one only for player-controlled
		// balls.
		resident.OnDelegateCollisionEnter += OnBallResidentCollision;
		// Boarding jolts the carriage with the same velocity kick as a bump.
		elasticEaseZ.velocity += 12;

		if (resident.playerControlled) 
		{
			resident.whiteBallController.OnDelegateWhiteBallCueued += OnWhiteBallCueued;
		}

		timeSinceBallPersonSwap = 0;
	}

	private void OnWhiteBallCueued(BallPerson whiteBall, BallPerson target, Vector3 firePower)
	{
		
		if (whiteBall == resident) 
		{
			
			// Recording the set lets OnTriggerEnter turn the fired ball away from every carriage
			// of this set for 0.1 s.
			whiteBallFiredFromCarriageSet = carriageSet;
			RemoveResident (whiteBall, Vector3.zero);
		}
	}
	
	
	public void RemoveResident (BallPerson bp, Vector3 knockVelocity) 
	{
		// Works on the current resident and returns at once when there is none.
		if (resident == null) return;
		
		resident.OnDelegateCollisionEnter -= OnBallResidentCollision;

		if (resident.playerControlled) 
		{
			resident.whiteBallController.OnDelegateWhiteBallCueued -= OnWhiteBallCueued;
		}

		resident.RemovePin();
		resident.attemptKnockOver (1, true);
		resident.rb.AddForce(knockVelocity);
		resident.forceIsOnTableTrue = false;
		
		tv = resident.spriteContainer.transform.localEulerAngles;
		tv.y = 0;
		resident.spriteContainer.transform.localEulerAngles = tv;
		// Restarting the timer keeps the bottom collider off and blocks resident-collision swaps
		// for one second.
		timeSinceBallPersonSwap = 0;
		
		
		resident = null;		
		bottomCollider.enabled = false;
		
	}
	
	void OnCollisionEnter (Collision col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
		// Jolts unless the collider resolves to the resident (or, with no resident, to no ball at
		// all).
		if (bp != resident) elasticEaseZ.velocity += 12;
	}
	
	public void OnBallResidentCollision (Collision col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
		// After the one-second cooldown, a ball hitting the resident is handled as if it had
		// entered the trigger. A player ball's timeSinceFired is set to 1 so the just-fired check
		// does not turn it away.
		if (bp && timeSinceBallPersonSwap > 1) {
			
			if (bp.freeze) return;
			
			if (bp.playerControlled) bp.whiteBallController.timeSinceFired = 1;
			OnTriggerEnter(col.collider);

		}
	}
	
	void OnTriggerEnter (Collider col)
	{
		
		// While people are disabled a trigger only jolts the carriage.
		if (disablePeople)
		{
			elasticEaseZ.velocity += 12;
			return;
		}


		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
		if (bp == null) return;

		// After the first second of the level, an off-screen ball is ignored unless it is a
		// non-magic Black ball.
		if (bp.faceRenderer.isVisible == false && Time.timeSinceLevelLoad > 1) {

			if (bp.ballPersonType != BallPerson.BallPersonType.Black || bp.isMagic)
				return;
				}
		// A player ball cued out of this carriage set less than 0.1 s ago is not taken back on.
		if (bp.playerControlled && whiteBallFiredFromCarriageSet == carriageSet && 
				bp.whiteBallController.timeSinceFired < 0.1f && Time.timeSinceLevelLoad > 0.4f) return;

		var carriage = GetCarriageFromBall (bp);
		// A ball already riding any carriage, this one included, is not taken on again.
		if (carriage != null) return;
		
		if (resident == null) 
		{
			Rugs.SFXController.Play ("ROLLER_COASTER_BUMP", audioSource);
			AddResident (bp);
		}
		else if (resident != bp)
		{
			
			
			Rugs.SFXController.Play ("ROLLER_COASTER_BALL_BUMP", audioSource);


			tv = resident.GetPosition() - bp.GetPosition();
			tv.y = 0;


			
			// Example: a separation of (3, 0, 4) normalises to (0.6, 0, 0.8). At an incoming speed
			// of 10 this gives the old resident a force of (180, 0, 240).
			tv = tv.normalized * bp.rb.velocity.magnitude * 30.0f;
			
			RemoveResident(resident, tv);
			AddResident (bp);
		}
		
		
	}
}
