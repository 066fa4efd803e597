/*
 * Runs a horse ball that other balls can mount and ride, optionally carrying a jousting lance that
 * shoves whatever it touches. A static registry of all horses backs GetClosestJouster. The
 * horseState property is a small state machine: its setter subscribes or unsubscribes the player
 * rider's cue event and resets timeInState. Update advances states over time, lures nearby balls
 * while idle, and steers and accelerates the horse while ridden. Mounting happens in
 * OnCollisionEnter through AddRider, and every dismount goes through RemoveRider. Balls struck by
 * the lance are tracked until they rest or are pocketed; pocketing one earns an achievement.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Rugs;
using UnityEngine;

public class BallBehaviourHorse : BallBehaviour
{
	/// <summary>
	/// Balls struck by the lance since they last came to rest; pocketing one of them sets the
	/// jousting achievement.
	/// </summary>
	private List<BallPerson> hitByJoust;

	private BallBehaviourHorse.horseStates _horseState;

	/// <summary>
	/// While ridden, speed restarts at 30 on each entry to a ridden state and grows by 2 per second
	/// up to 60, which takes 15 seconds.
	/// </summary>
	private float startSpeed = 30f;

	private float maxSpeed = 60f;

	private float currentSpeed = 30f;

	private float acceleration = 2f;

	private string mountedNonePlayerSound = "COWBOYTOWN_HORSE_ON";

	private string mountedPlayerSound = "COWBOYTOWN_HORSE_ON";

	private string joustMountedNonePlayerSound = "JOUSTING_MOUNT_HORSE_RED";

	private string joustMountedPlayerSound = "JOUSTING_MOUNT_HORSE_WHITE";

	private string unMountedSound = "COWBOYTOWN_HORSE_OFF";

	/// <summary>
	/// When set, a ridden horse steers toward it, and GetClosestJouster skips this horse.
	/// </summary>
	public Transform targetWalkTo;

	private Transform cueJoustTransform;

	/// <summary>
	/// False when the sprite has no CueJoust child; every lance step checks it.
	/// </summary>
	private bool hasCueJoust;

	private Collider cueCollider;

	/// <summary>
	/// Seconds since horseState was last assigned; assigning the same state again also resets it.
	/// </summary>
	private float timeInState;

	public BallPerson rider;

	private float currentDirection;

	private float targetDirection;

	internal bool disableRiders;

	public bool assignedToJoust;

	private Vector3 tv;

	/// <summary>
	/// Every horse registers here in Awake and leaves in OnDestroy.
	/// </summary>
	public static List<BallBehaviourHorse> horses = null;

	private Transform legTransform;

	/// <summary>
	/// Starts at 2 so a horse can be mounted straight away, since a ball can only mount once this
	/// exceeds 1 second.
	/// </summary>
	private float timeSinceLastRiderKnockedOff;

	/// <summary>
	/// Seconds during which MoveHorseToPosition refuses to move the horse; set to 2 after a rider
	/// is knocked off.
	/// </summary>
	private float timeUntilWalkAllowed;

	/// <summary>
	/// While true, a ridden horse keeps its walk speed at 0.
	/// </summary>
	public bool waiting;

	/// <summary>
	/// Order matters: Ridden and RiddenByPlayer are the only values above BallJumpingOn, and the
	/// code tests for a rider with that comparison.
	/// </summary>
	public enum horseStates
	{
		Bumped,
		Idle,
		SlowingToStop,
		BallJumpingOn,
		Ridden,
		RiddenByPlayer
	}

	public BallBehaviourHorse.horseStates horseState
	{
		get
		{
			return this._horseState;
		}
		set
		{
			// Leaving RiddenByPlayer reads rider, so rider must still be set when this state
			// changes. Re-entering RiddenByPlayer unsubscribes here first, so the handler is never
			// added twice.
			switch (this._horseState)
			{
			case BallBehaviourHorse.horseStates.SlowingToStop:
				break;
			case BallBehaviourHorse.horseStates.RiddenByPlayer:
				this.rider.whiteBallController.disableCueVisuals = false;
				this.rider.whiteBallController.OnDelegateWhiteBallCueued -= this.OnWhiteBallFired;
				break;
			}
			// Entering a ridden state hides the horse from aiming and restarts the speed ramp at
			// startSpeed.
			if (value > BallBehaviourHorse.horseStates.BallJumpingOn)
			{
				this.ballPerson.ignoreWhenAiming = true;
				this.currentSpeed = this.startSpeed;
			}
			else
			{
				this.ballPerson.ignoreWhenAiming = false;
			}
			if (value != BallBehaviourHorse.horseStates.RiddenByPlayer)
			{
				if (value == BallBehaviourHorse.horseStates.SlowingToStop)
				{
					this.ballPerson.walkAngleTimeOut = 1.5f;
				}
			}
			else
			{
				this.rider.whiteBallController.OnDelegateWhiteBallCueued += this.OnWhiteBallFired;
				this.rider.whiteBallController.disableCueVisuals = true;
			}
			this._horseState = value;
			this.timeInState = 0f;
		}
	}

	internal bool MoveHorseToPosition(Vector3 targetPos, float speed, float minDist)
	{
		// Returns true only when the horse is already within minDist on the XZ plane: minDist 5
		// and distance 4 give 16 <= 25. Otherwise it starts a walk toward the target and returns
		// false. It also returns false while bumped or during the walk lockout.
		if (this.horseState == BallBehaviourHorse.horseStates.Bumped || this.timeUntilWalkAllowed > 0f)
		{
			return false;
		}
		float sqrDistance = RugsUtilities.Vector3XZSqrDistance(this.ballPerson.GetPosition(), targetPos);
		if (sqrDistance > minDist * minDist)
		{
			this.ballPerson.SetWalkTowards(targetPos, speed, 0.1f, false);
			return false;
		}
		return true;
	}

	public override void Awake(BallPerson _ballPerson)
	{
		if (BallBehaviourHorse.horses == null)
		{
			BallBehaviourHorse.horses = new List<BallBehaviourHorse>();
		}
		BallBehaviourHorse.horses.Add(this);
		this.disableRiders = false;
		this._horseState = BallBehaviourHorse.horseStates.Idle;
		this.timeSinceLastRiderKnockedOff = 2f;
		base.Awake(_ballPerson);
		this.hitByJoust = new List<BallPerson>();
	}

	public override void Start()
	{
		this.ballPerson.OnDelegateCollisionEnter += this.OnCollisionEnter;
		// The rider is pinned to this leg sprite while mounted.
		this.legTransform = this.ballPerson.spriteContainer.transform.Find("red_ball_leg_fg_0001");
		this.cueJoustTransform = this.ballPerson.spriteContainer.transform.Find("CueJoust");
		this.hasCueJoust = (this.cueJoustTransform != null);
		this.ballPerson.holdStanding = true;
		if (this.hasCueJoust)
		{
			this.cueCollider = this.cueJoustTransform.GetComponent<Collider>();
			// The lance starts hidden with its trigger off; AddRider grows it and enables the
			// collider.
			this.cueJoustTransform.localScale = Vector3.zero;
			this.cueCollider.enabled = false;
		}
		this.ballPerson.autoAvoidObstacles = (this.ballPerson.autoAvoidHoles = (this.ballPerson.autoAvoidWalls = true));
	}

	public override void OnDestroy()
	{
		// RemoveRider also restores the player rider's cue visuals and event subscription.
		BallBehaviourHorse.horses.Remove(this);
		this.RemoveRider();
		this.ballPerson.OnDelegateCollisionEnter -= this.OnCollisionEnter;
	}

	public override bool Update()
	{
		this.currentDirection = this.ballPerson.currentWalkAngle * 57.29578f;
		if (this.timeUntilWalkAllowed > 0f)
		{
			this.timeUntilWalkAllowed -= Time.deltaTime;
		}
		switch (this.horseState)
		{
		case BallBehaviourHorse.horseStates.Bumped:
			// A bumped horse waits at least 3 seconds and until it is nearly still, then returns
			// to the state that matches its rider.
			if (this.timeInState > 3f && this.ballPerson.speed < 0.1f)
			{
				if (this.rider != null)
				{
					if (this.rider.playerControlled)
					{
						this.horseState = BallBehaviourHorse.horseStates.RiddenByPlayer;
					}
					else
					{
						this.horseState = BallBehaviourHorse.horseStates.Ridden;
					}
				}
				else
				{
					this.horseState = BallBehaviourHorse.horseStates.Idle;
				}
			}
			break;
		case BallBehaviourHorse.horseStates.Idle:
		{
			// After 4 idle seconds, the closest non-frozen ball within 80 units walks to the horse
			// if it is AI-controlled, standing and not busy with an action. The mounting itself
			// happens when it collides, in OnCollisionEnter.
			if (this.timeInState > 4f && !this.disableRiders)
			{
				BallPerson closestNonFrozenBall = BallPerson.GetClosestNonFrozenBall(this.ballPerson.GetPosition(), 80f,
					BallPerson.BallPersonType.Horse,
					BallPerson.BallPersonType.Count,
					BallPerson.WhiteBall1,
					BallPerson.WhiteBall2
				);
				if (closestNonFrozenBall != null && !closestNonFrozenBall.playerControlled && closestNonFrozenBall.isStanding() && !closestNonFrozenBall.ballActions.active)
				{
					closestNonFrozenBall.autoAvoidObstacles = true;
					closestNonFrozenBall.SetWalkTowards(this.ballPerson.GetPosition(), closestNonFrozenBall.defaultWalkSpeed, 0.4f, false);
				}
			}
			break;
		}
		case BallBehaviourHorse.horseStates.BallJumpingOn:
			// BallJumpingOn lasts a single Update before becoming one of the ridden states.
			if (this.rider.playerControlled)
			{
				this.horseState = BallBehaviourHorse.horseStates.RiddenByPlayer;
			}
			else
			{
				this.horseState = BallBehaviourHorse.horseStates.Ridden;
			}
			break;
		case BallBehaviourHorse.horseStates.Ridden:
			if (this.targetWalkTo != null)
			{
				this.targetDirection = PridedexUtils.fixAngle(PridedexUtils.getAngle(this.targetWalkTo.position - this.ballPerson.GetPosition()) - 90f);
			}
			if (this.hasCueJoust)
			{
				this.tv = Vector3.zero;
				// The lance yaw is the negated walk angle converted to degrees.
				this.tv.y = -this.ballPerson.targetWalkAngle * 57.29578f;
				this.cueJoustTransform.localEulerAngles = this.tv;
			}
			if (this.disableRiders || this.ballPerson.freeze)
			{
				// RemoveRider switches the state to SlowingToStop, so the ridden block below is
				// skipped this frame and never touches the cleared rider.
				this.RemoveRider();
			}
			break;
		case BallBehaviourHorse.horseStates.RiddenByPlayer:
			if (this.rider.whiteBallController.player.Input.IsWalking())
			{
				// Steers by the control vector while walking, otherwise keeps the current target
				// walk angle.
				this.targetDirection = PridedexUtils.fixAngle(PridedexUtils.getAngle(this.rider.whiteBallController.currentControlVector) - 90f);
			}
			else
			{
				this.targetDirection = this.ballPerson.targetWalkAngle * 57.29578f;
			}
			if (this.hasCueJoust)
			{
				this.tv = this.cueJoustTransform.localEulerAngles;
				if (this.rider.whiteBallController.aiming)
				{
					this.tv.y = -this.rider.whiteBallController.aimAngle * 57.29578f;
				}
				else
				{
					this.tv.y = -this.ballPerson.currentWalkAngle * 57.29578f;
				}
				// Moves the lance 30 percent of the way to the aim or walk angle each frame,
				// smoothing its swing.
				this.tv.y = Mathf.LerpAngle(this.cueJoustTransform.localEulerAngles.y, this.tv.y, 0.3f);
				this.cueJoustTransform.localEulerAngles = this.tv;
			}
			if (this.disableRiders || this.ballPerson.freeze)
			{
				this.RemoveRider();
			}
			break;
		case BallBehaviourHorse.horseStates.SlowingToStop:
			if (this.timeInState > 1f)
			{
				this.horseState = BallBehaviourHorse.horseStates.Idle;
			}
			break;
		}
		this.timeSinceLastRiderKnockedOff += Time.deltaTime;
		if (this.horseState > BallBehaviourHorse.horseStates.BallJumpingOn)
		{
			// Zeroes the rider's own speed so that only the horse moves it.
			this.rider.speed = 0f;
			if (this.waiting)
			{
				this.ballPerson.currentWalkSpeed = 0f;
			}
			// A rider starting a jump dismounts; timeInState is advanced here because of the early
			// return.
			if (this.rider.currentAnimatorClipHashName == KEY.Jump)
			{
				this.RemoveRider();
				this.timeInState += Time.deltaTime;
				return false;
			}
			else if (this.rider.currentAnimatorClipHashName != KEY.Sitting)
			{
				this.rider.playAnimation(KEY.Sitting, 0);
			}
			// Horses assigned to a joust only keep the rider facing their travel direction;
			// acceleration and steering here are skipped.
			if (this.assignedToJoust)
			{
				this.rider.lookInTravelDirection = true;
				this.rider.facingAngle = (this.rider.travelDirection = this.ballPerson.travelDirection);
				return false;
			}
			this.currentSpeed += Time.deltaTime * this.acceleration;
			if (this.currentSpeed > this.maxSpeed)
			{
				this.currentSpeed = this.maxSpeed;
			}
			if (this.horseState == BallBehaviourHorse.horseStates.RiddenByPlayer)
			{
				// Each frame turns a fraction of the remaining angle: with 40 degrees left, the
				// player's horse turns 20 and an AI horse turns 2.
				this.currentDirection += Mathf.DeltaAngle(this.currentDirection, this.targetDirection) * 0.5f;
			}
			else
			{
				this.currentDirection += Mathf.DeltaAngle(this.currentDirection, this.targetDirection) * 0.05f;
			}
			this.ballPerson.targetWalkAngle = this.currentDirection * Mathf.Deg2Rad;
			if (this.waiting)
			{
				this.ballPerson.currentWalkSpeed = 0f;
			}
			else
			{
				this.ballPerson.currentWalkSpeed = this.currentSpeed;
			}
			this.rider.lookInTravelDirection = true;
			this.rider.holdFacingAngle = true;
			this.rider.facingAngle = (this.rider.travelDirection = this.ballPerson.travelDirection);
		}
		this.timeInState += Time.deltaTime;
		return false;
	}

	public void RemoveRider()
	{
		if (this.rider == null)
		{
			return;
		}
		if (this.rider.playerControlled)
		{
			// For a player rider, the cue event is unsubscribed here as well as in the setter;
			// removing a handler that is not attached has no effect.
			this.rider.whiteBallController.OnDelegateWhiteBallCueued -= this.OnWhiteBallFired;
			this.rider.whiteBallController.disableCueVisuals = false;
			this.rider.PlaySound(this.unMountedSound, false);
		}
		else
		{
			this.ballPerson.PlaySound(this.unMountedSound, false);
		}
		this.rider.lookInTravelDirection = false;
		this.rider.holdFacingAngle = false;
		this.rider.sphere.sphereCollider.enabled = true;
		this.rider.RemovePin();
		this.rider.playAnimation(KEY.RollStart, 0);
		// The state must change before rider is cleared, since the setter uses rider when leaving
		// RiddenByPlayer.
		this.horseState = BallBehaviourHorse.horseStates.SlowingToStop;
		this.rider = null;
		if (this.hasCueJoust)
		{
			// The lance shrinks over one second, while its trigger is disabled at once.
			iTween.ScaleTo(this.cueJoustTransform.gameObject, Vector3.zero, 1f);
			this.cueCollider.enabled = false;
		}
	}

	public void AddRider(BallPerson bp)
	{
		if (this.disableRiders)
		{
			return;
		}
		// A new rider replaces any existing one, which is dismounted first.
		if (this.rider != null)
		{
			this.RemoveRider();
		}
		this.rider = bp;
		this.rider.lookInTravelDirection = true;
		this.rider.holdFacingAngle = true;
		this.horseState = BallBehaviourHorse.horseStates.BallJumpingOn;
		// The rider's collider is turned off and the rider is pinned to the leg, so it travels
		// with the horse without colliding against it.
		this.rider.sphere.sphereCollider.enabled = false;
		this.rider.SetPinToTransform(this.legTransform, Vector3.zero);
		this.rider.playAnimation(KEY.Sitting, 0);
		this.horseState = BallBehaviourHorse.horseStates.BallJumpingOn;
		if (this.hasCueJoust)
		{
			iTween.ScaleTo(this.cueJoustTransform.gameObject, Vector3.one, 1f);
			this.cueCollider.enabled = true;
			// Mount sounds are skipped during the first second after level load, so riders placed
			// at the start mount silently.
			if (Time.timeSinceLevelLoad > 1f)
			{
				if (bp.playerControlled)
				{
					this.ballPerson.PlaySound(this.joustMountedPlayerSound, false);
				}
				else
				{
					this.ballPerson.PlaySound(this.joustMountedNonePlayerSound, false);
				}
			}
		}
		else if (Time.timeSinceLevelLoad > 1f)
		{
			if (bp.playerControlled)
			{
				this.ballPerson.PlaySound(this.mountedPlayerSound, false);
			}
			else
			{
				this.ballPerson.PlaySound(this.mountedNonePlayerSound, false);
			}
		}
	}

	public bool HasRider()
	{
		// False during BallJumpingOn even though rider is already set.
		return this.horseState > BallBehaviourHorse.horseStates.BallJumpingOn;
	}

	private void OnCollisionEnter(Collision col)
	{
		BallPerson ballPersonFromCollision = BallPersonHelpers.GetBallPersonFromCollision(col);
		if (ballPersonFromCollision != null)
		{
			// An idle horse stops on any ball contact. It takes a standing, non-horse ball as
			// rider unless a rider was knocked off within the last second.
			if (this.horseState == BallBehaviourHorse.horseStates.Idle)
			{
				this.ballPerson.currentWalkSpeed = 0f;
				if (ballPersonFromCollision.isStanding() && this.timeSinceLastRiderKnockedOff > 1f && ballPersonFromCollision.ballPersonType != BallPerson.BallPersonType.Horse)
				{
					this.AddRider(ballPersonFromCollision);
				}
			}
			else if (ballPersonFromCollision.isStanding())
			{
				// A horse in any other state knocks standing balls over and doubles their
				// velocity.
				ballPersonFromCollision.attemptKnockOver(1f, true);
				ballPersonFromCollision.rb.velocity *= 2f;
			}
			else if (ballPersonFromCollision.playerControlled && ballPersonFromCollision.isFastEnoughToKnockOver(60f) && this.rider != null)
			{
				// A fast rolling player ball knocks the rider off, blasting it with 30 times the
				// impact speed from the hitter's position, and blocks walking for 2 seconds.
				this.timeSinceLastRiderKnockedOff = 0f;
				BallPerson knockedOffRider = this.rider;
				this.RemoveRider();
				knockedOffRider.rb.AddExplosionForce(col.relativeVelocity.magnitude * 30f, ballPersonFromCollision.GetPosition(), 30f);
				this.timeUntilWalkAllowed = 2f;
			}
			else if (!ballPersonFromCollision.isStanding() && ballPersonFromCollision.isFastEnoughToKnockOver(60f))
			{
				// Any other fast rolling ball, including a player ball when there is no rider,
				// bumps the horse, which then waits in Bumped.
				this.ballPerson.currentWalkSpeed = 0f;
				this.horseState = BallBehaviourHorse.horseStates.Bumped;
				this.ballPerson.rb.AddExplosionForce(col.relativeVelocity.magnitude, ballPersonFromCollision.GetPosition(), 30f);
				this.ballPerson.PlaySound(this.unMountedSound, false);
			}
		}
	}

	private void OnWhiteBallFired(BallPerson whiteBall, BallPerson target, Vector3 firePower)
	{
		if (whiteBall == this.rider)
		{
			// When the player rider fires the cue, it dismounts and the horse is held upright.
			this.ballPerson.holdStanding = true;
			this.RemoveRider();
		}
	}

	public override bool notify8BallActive(BallPerson _ballPerson)
	{
		return false;
	}

	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		return false;
	}

	public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
	{
		if (_aimingAt == this.ballPerson && this.ballPerson.isStanding())
		{
			this.ballPerson.PlaySound(this.joustMountedPlayerSound, false);
		}
		return false;
	}

	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		// A ball that comes to rest without being pocketed no longer counts toward the jousting
		// achievement.
		this.hitByJoust.Remove(_ballPerson);
		return true;
	}

	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
		if (this.hitByJoust.Contains(_ballPerson))
		{
			this.hitByJoust.Remove(_ballPerson);
			PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.JOUSTING_POT);
			this.ballPerson.PlaySound(this.joustMountedPlayerSound, false);
		}
		// A horse falling in a pocket drops its rider.
		if (_ballPerson == this.ballPerson && this.rider != null)
		{
			this.RemoveRider();
		}
		return false;
	}

	public override bool notifyTriggerEnter(BallPerson _ballPerson, Collider col)
	{
		// Reacts only to this horse's own lance touching another ball.
		if (_ballPerson != this.ballPerson && col == this.cueCollider)
		{
			BallBehaviourHorse otherHorse = _ballPerson.GetBehaviourByType<BallBehaviourHorse>();
			if (otherHorse != null && otherHorse.rider != null)
			{
				// Lancing a ridden horse unseats its rider and shoves the rider instead.
				_ballPerson = otherHorse.rider;
				otherHorse.RemoveRider();
			}
			_ballPerson.attemptKnockOver(1f, true);
			this.tv = _ballPerson.GetPosition() - this.ballPerson.GetPosition();
			GameObject bestHole = _ballPerson.GetBestHole(this.tv, 60f);
			// If the chosen hole lies roughly along the push, with a dot product of the two
			// directions above 0.25 (within about 75 degrees), the push is redirected at that
			// hole.
			if (bestHole != null && (RugsUtilities.DotXZ(this.tv.normalized, (bestHole.transform.position - _ballPerson.GetPosition()).normalized) > 0.25f))
			{
				this.tv = bestHole.transform.position - _ballPerson.GetPosition();
			}
			this.ballPerson.PlaySound("JOUSTING_STICK_HIT", false);
			if (SpiderWrapController.spiderWraps != null && SpiderWrapController.spiderWraps.Count > 0)
			{
				for (int i = 0; i < SpiderWrapController.spiderWraps.Count; i++)
				{
					if (SpiderWrapController.spiderWraps[i].ballPerson == _ballPerson)
					{
						// A lanced ball is also released from any spider wrap holding it.
						SpiderWrapController.spiderWraps[i].RemoveFromWrap(2f);
					}
				}
			}
			this.tv.Normalize();
			// The push scales with the horse's speed: at speed 40 the force is 4000.
			this.tv *= this.ballPerson.rb.velocity.magnitude * 100f;
			_ballPerson.rb.AddForce(this.tv);
			// Listed once, however many times it is lanced before resting.
			if (!this.hitByJoust.Contains(_ballPerson))
			{
				this.hitByJoust.Add(_ballPerson);
			}
		}
		return false;
	}

	public static BallBehaviourHorse GetClosestJouster(Vector3 pos, BallBehaviourHorse ignore = null)
	{
		BallBehaviourHorse result = null;
		// Starting at 1E+06 squared means horses 1000 or more units away are never chosen; the
		// result is null when no horse qualifies.
		float closestSqrDistance = 1E+06f;
		for (int i = 0; i < BallBehaviourHorse.horses.Count; i++)
		{
			BallBehaviourHorse horse = BallBehaviourHorse.horses[i];
			// Only ridden horses qualify, and only when they are not assigned to a joust, not
			// walking to a target and not the ignored one.
			if (horse.horseState > BallBehaviourHorse.horseStates.BallJumpingOn && !horse.assignedToJoust && horse.targetWalkTo == null && ignore != horse)
			{
				float sqrDistance = RugsUtilities.Vector3XZSqrDistance(horse.ballPerson.GetPosition(), pos);
				if (sqrDistance < closestSqrDistance)
				{
					closestSqrDistance = sqrDistance;
					result = horse;
				}
			}
		}
		return result;
	}
}
