/*
 * Drives a knight ball that marches toward an unworn knight hat or the nearest white ball in
 * one-second steps, and sheds its armour in three stages as it is knocked over. Hits arrive
 * through notifyBallHit and go to BashKnight, which counts them, flings off a group of armour
 * pieces and retunes turning and speed. On the third hit it starts a coroutine that replaces the
 * knight with a red ball wearing the broken hat. stoodUpSinceHit is cleared by each counted hit
 * and set again by notifyBallComingToRest, so one knock-down counts once. Start must run before
 * any hit, since it finds the armour transforms.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Rugs;
using UnityEngine;

public class BallBehaviourKnight : BallBehaviour
{
	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
		// A new ball can be bashed straight away.
		this.stoodUpSinceHit = true;
		// Only the Knight type counts hits. Other types using this behaviour get the 25-degree
		// turn and speed 8 at once, the values a knight reaches after its second hit.
		if (this.ballPerson.ballPersonType == BallPerson.BallPersonType.Knight)
		{
			this.hitCount = 0;
		}
		else
		{
			this.maxTurn = 25f;
			this.walkSpeed = 8f;
		}
		this.justFinishedRollSoJumpToRotation = false;
	}

	public override void Start()
	{
		this.KEY_KNIGHT_STEP = Animator.StringToHash("KNIGHT_STEP");
		this.KEY_KNIGHT_STEP_ON_SPOT = Animator.StringToHash("KNIGHT_STEP_ON_SPOT");
		if (this.ballPerson.ballPersonType == BallPerson.BallPersonType.Knight)
		{
			this.flyOff1 = this.ballPerson.spriteContainer.transform.Find("KnightFlyOff1");
			this.flyOff2 = this.ballPerson.spriteContainer.transform.Find("KnightFlyOff2");
			this.flyOff3 = this.ballPerson.spriteContainer.transform.Find("KnightFlyOff3");
			this.brokenHat = this.ballPerson.spriteContainer.transform.Find("KnightHatPeice");
			// If the hat piece has a child, that child is the object later detached and put on the
			// red ball.
			if (this.brokenHat.childCount > 0)
			{
				this.brokenHat = this.brokenHat.GetChild(0);
			}
		}
	}

	public void BashKnight()
	{
		// Ignores hits while the knight is still down from the previous one, and on non-Knight
		// types, whose armour transforms were never looked up.
		if (!this.stoodUpSinceHit || this.ballPerson.ballPersonType != BallPerson.BallPersonType.Knight)
		{
			return;
		}
		this.stoodUpSinceHit = false;
		this.hitCount++;
		// Counts above 3 change nothing more; by then the swap coroutine has already started.
		if (this.hitCount <= 3)
		{
			// The animator float 1, 2 or 3 selects the armour stage.
			this.ballPerson.animator.SetFloat("KnightState", (float)this.hitCount);
			switch (this.hitCount)
			{
			case 1:
				this.ActivateChildrenAndApplyForce(this.flyOff1, 25f);
				// After the first hit the knight turns 20 degrees per step and walks at 7, up from
				// 15 and 5.
				this.maxTurn = 20f;
				this.walkSpeed = 7f;
				break;
			case 2:
				this.maxTurn = 25f;
				this.walkSpeed = 8f;
				this.ActivateChildrenAndApplyForce(this.flyOff2, 35f);
				break;
			case 3:
				this.ActivateChildrenAndApplyForce(this.flyOff3, 47f);
				this.ballPerson.StartCoroutine(this.SwapForRedBall());
				break;
			}
		}
	}

	private IEnumerator SwapForRedBall()
	{
		// The red ball is created while this collider is off, and collisions between the two
		// colliders are then ignored, so the two balls never collide while both exist.
		this.ballPerson.sphere.sphereCollider.enabled = false;
		BallPerson newBall = LevelController.instance.CreateBallSimple(this.ballPerson.GetPosition(), BallPerson.BallPersonType.Red, this.ballPerson.saveIndex, false);
		Physics.IgnoreCollision(newBall.sphere.sphereCollider, this.ballPerson.sphere.sphereCollider);
		this.ballPerson.sphere.sphereCollider.enabled = true;
		// The knocked-over state and the knight's velocities are applied again after each of the
		// next two physics steps, so the red ball carries on the knight's roll.
		newBall.KnockOver();
		newBall.rb.angularVelocity = this.ballPerson.rb.angularVelocity;
		newBall.rb.velocity = this.ballPerson.rb.velocity;
		yield return new WaitForFixedUpdate();
		newBall.KnockOver();
		newBall.rb.angularVelocity = this.ballPerson.rb.angularVelocity;
		newBall.rb.velocity = this.ballPerson.rb.velocity;
		yield return new WaitForFixedUpdate();
		newBall.KnockOver();
		newBall.rb.angularVelocity = this.ballPerson.rb.angularVelocity;
		newBall.rb.velocity = this.ballPerson.rb.velocity;
		// The hat is detached before the knight is destroyed, since destroying the knight's
		// GameObject would also destroy its children.
		this.brokenHat.SetParent(null);
		this.brokenHat.gameObject.SetActive(true);
		this.brokenHat.GetComponent<BallHat>().PutHatOnBall(newBall, false);
		UnityEngine.Object.Destroy(this.ballPerson.gameObject);
		yield break;
	}

	private void ActivateChildrenAndApplyForce(Transform tran, float forcePower)
	{
		// Unparenting lets the pieces fly free instead of following the knight.
		tran.SetParent(null);
		foreach (object obj in tran)
		{
			Transform child = (Transform)obj;
			child.gameObject.SetActive(true);
			Rigidbody childBody = child.GetComponent<Rigidbody>();
			if (childBody != null)
			{
				// Only children with a Rigidbody are pushed; the others just appear.
				childBody.AddForce(Vector3.up * forcePower);
			}
		}
	}

	public override bool Update()
	{
		// While rolling, velocity is damped every frame, more strongly the fewer hits taken. At
		// one hit it is multiplied by 0.9 per frame, so about 0.35 of it is left after ten frames.
		// With no hits there is no damping.
		if (!this.ballPerson.isStanding())
		{
			switch (this.hitCount)
			{
			case 1:
				this.ballPerson.rb.velocity *= 0.9f;
				break;
			case 2:
				this.ballPerson.rb.velocity *= 0.94f;
				break;
			case 3:
				this.ballPerson.rb.velocity *= 0.97f;
				break;
			}
		}
		else if (!this.ballPerson.freeze)
		{
			if (this.stepTime > 0f)
			{
				this.stepTime -= Time.deltaTime;
			}
			else
			{
				// A new step is chosen once per second. When the knight has no hat, an unworn hat
				// in sight is preferred, with a march-on-spot distance of 0. Otherwise a visible
				// white ball is approached to within 20 units.
				bool headingForHat = false;
				float minDistanceBeforeMarchOnSpot = 0f;
				if (this.ballPerson.hat == null)
				{
					hatKnight closestUnWorn = hatKnight.GetClostestUnWorn(this.ballPerson.GetPosition());
					if (closestUnWorn != null && this.ballPerson.HasDirectLineOfSightTo(closestUnWorn.transform))
					{
						this.tv = closestUnWorn.transform.position;
						minDistanceBeforeMarchOnSpot = 0f;
						headingForHat = true;
					}
				}
				if (!headingForHat && this.ballPerson.nearestWhiteBall != null && this.ballPerson.HasDirectLineOfSightTo(this.ballPerson.nearestWhiteBall))
				{
					this.tv = this.ballPerson.nearestWhiteBall.GetPosition();
					minDistanceBeforeMarchOnSpot = 20f;
				}
				this.stepTime = 1f;
				// Both distances set above, 0 and 20, pass this test, so a step is taken every
				// second.
				if (minDistanceBeforeMarchOnSpot >= 0f)
				{
					this.TakeStepTowards(this.tv, minDistanceBeforeMarchOnSpot);
				}
			}
		}
		// currentWalkAngle is in radians; 57.29578 converts it to degrees, and 90 is added to give
		// the facing and travel direction.
		this.ballPerson.facingAngle = (this.ballPerson.travelDirection = this.ballPerson.currentWalkAngle * 57.29578f + 90f);
		return false;
	}

	public void TakeStepTowards(Vector3 pos, float minDistanceBeforeMarchOnSpot)
	{
		// tv points from the target to the knight. Its squared length is compared with the squared
		// threshold, so a threshold of 20 gives 400.
		this.tv = this.ballPerson.GetPosition() - pos;
		bool marchOnSpot = this.tv.sqrMagnitude <= minDistanceBeforeMarchOnSpot * minDistanceBeforeMarchOnSpot;
		this.targetDirection = RugsUtilities.getAngleXZ(this.tv) + 90f;
		this.currentDirection = this.ballPerson.currentWalkAngle * 57.29578f;
		// DeltaAngle gives the signed shortest turn, between -180 and 180 degrees.
		float turnToTarget = Mathf.DeltaAngle(this.currentDirection, this.targetDirection);
		if (!this.justFinishedRollSoJumpToRotation)
		{
			// Each step turns at most maxTurn degrees: with maxTurn 15 and a target 60 degrees
			// away, the knight turns 15. A turn of more than 80 degrees also makes it march on the
			// spot, so it pivots before walking on.
			this.currentDirection += Mathf.Clamp(turnToTarget, -this.maxTurn, this.maxTurn);
			if (Mathf.Abs(turnToTarget) > 80f)
			{
				marchOnSpot = true;
			}
		}
		else
		{
			// The first step after coming to rest snaps straight to the target direction and
			// clears the flag.
			this.justFinishedRollSoJumpToRotation = false;
			this.currentDirection = this.targetDirection;
		}
		this.ballPerson.targetFacingAngle = (this.ballPerson.targetWalkAngle = this.currentDirection * Mathf.Deg2Rad);
		if (marchOnSpot)
		{
			this.ballPerson.currentWalkSpeed = 0f;
			// The standing clip is restarted only from the standing or running clip, so other
			// clips are left alone.
			if (this.ballPerson.currentAnimatorClipHashName == KEY.Standing || this.ballPerson.currentAnimatorClipHashName == KEY.Run)
			{
				this.ballPerson.animator.Play(KEY.Standing, 0, 0f);
			}
			this.ballPerson.PlaySound(this.KEY_KNIGHT_STEP_ON_SPOT, true);
		}
		else
		{
			this.ballPerson.currentWalkSpeed = this.walkSpeed;
			this.ballPerson.PlaySound(this.KEY_KNIGHT_STEP, true);
		}
		this.ballPerson.walkAngleTimeOut = 0.5f;
		this.ballPerson.updateTravelDirection = false;
		this.ballPerson.lookInTravelDirection = true;
		this.ballPerson.holdFacingAngle = true;
	}

	public override bool notify8BallActive(BallPerson _ballPerson)
	{
		return false;
	}

	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		// Counts a hit only on this knight, and only when the second ball is fast enough to knock
		// over at 60.
		if (_ballPerson == this.ballPerson && this.stoodUpSinceHit && _ballPerson2.isFastEnoughToKnockOver(60f))
		{
			this.BashKnight();
		}
		return false;
	}

	public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
	{
		return false;
	}

	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		if (_ballPerson == this.ballPerson)
		{
			// Arms the knight for its next hit and makes its next step face the target directly.
			this.stoodUpSinceHit = true;
			this.justFinishedRollSoJumpToRotation = true;
		}
		return true;
	}

	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
		return false;
	}

	private int hitCount;

	private bool stoodUpSinceHit;

	private Transform flyOff1;

	private Transform flyOff2;

	private Transform flyOff3;

	private Transform brokenHat;

	private float currentDirection;

	private float targetDirection;

	/// <summary>
	/// Degrees the walk direction may change per step.
	/// </summary>
	private float maxTurn = 15f;

	private float walkSpeed = 5f;

	/// <summary>
	/// Seconds left before the next step is chosen.
	/// </summary>
	private float stepTime;

	private bool justFinishedRollSoJumpToRotation;

	private int KEY_KNIGHT_STEP;

	private int KEY_KNIGHT_STEP_ON_SPOT;
}
