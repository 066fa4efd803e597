/*
 * Simulates a rocking ship: every physics step multiplies two sine waves into a signed force that
 * tilts the camera and waves, pushes balls and extra rigidbodies sideways, plays tip and splash
 * sounds and adds to the white ball's sickness. The nested WhiteBallSickness keeps a target level
 * and a smoothed visible level, tints sprites green, wobbles player one's controls through a
 * control adjuster, and runs a puke coroutine once the standing white ball is sick enough inside
 * the trigger area. Start has to prepare the sickness object before FixedUpdate uses it, because
 * that call installs the adjuster and creates the audio source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rugs;
using UnityEngine;

public class LevelPirateShipManager : MonoBehaviour
{
	public LevelPirateShipManager.WhiteBallSickness whiteBallSickness;
	public Transform cameraTransform;
	public Transform waves;
	private Vector3 tv;
	private float force = 0f;
	public float bobBigWaveSpeed = 0.1f;
	public float bobSpeed = 1f;
	public float bobHeight = 10f;
	public Rigidbody[] extraForceAffectedRBs;
	public ParticleSystem particleSplashLeft;
	public ParticleSystem particleSplashRight;
	private bool splashedThisBob;
	private bool whiteBallInSicknessArea;
	public ColliderWithDelegates sicknessAreaTrigger;
	public ParticleSystem pukeParticleSystem;

	private void Start()
	{
		this.whiteBallSickness.Start(this);
		this.whiteBallInSicknessArea = false;
		this.sicknessAreaTrigger.OnTriggerEnterDelegate += this.OnEnterSicknessPurgeCollider;
		this.sicknessAreaTrigger.OnTriggerExitDelegate += this.OnExitSicknessPurgeCollider;
		// Sickness starts at its maximum target, and three seconds later the white ball walks
		// towards the trigger that purges it.
		this.whiteBallSickness.AddToSickness(1f);
		this.whiteBallSickness.Update(false);
		BallPerson.WhiteBall1.ballActions.Wait(3f).WalkTo(BallPerson.WhiteBall1, this.sicknessAreaTrigger.transform.position, 18f, 4f, false, true);
	}
	
	public void OnDestroy()
	{
		this.sicknessAreaTrigger.OnTriggerEnterDelegate -= this.OnEnterSicknessPurgeCollider;
		this.sicknessAreaTrigger.OnTriggerExitDelegate -= this.OnExitSicknessPurgeCollider;
	}
	
	private void FixedUpdate()
	{
		float oldForce = this.force;
		// The slow sine scales the fast one, so the force peaks at bobHeight; at the defaults its
		// magnitude never exceeds 10, so the push and splash branch below only runs when bobHeight
		// is raised above 30.
		this.force = Mathf.Sin(Time.timeSinceLevelLoad * this.bobSpeed) * this.bobHeight * Mathf.Sin(Time.timeSinceLevelLoad * this.bobBigWaveSpeed);
		this.tv = this.cameraTransform.eulerAngles;
		// The camera rolls 0.1 degrees and the waves 0.05 degrees per unit of force.
		this.tv.z = this.force * 0.1f;
		this.cameraTransform.eulerAngles = this.tv;
		this.tv = Vector3.zero;
		this.tv.z =  this.force * 0.05f;
		this.waves.eulerAngles = this.tv;
		this.whiteBallSickness.AddToSickness(Mathf.Abs(this.force * Time.deltaTime) * 0.0005f);
		this.whiteBallSickness.AddToSickness(Mathf.Abs(this.force * Time.deltaTime) * 0.0005f);
		
		// A change of sign in the force marks a tip from one side to the other and plays the
		// matching sound.
		if (oldForce > 0f && this.force < 0f)
		{
			SFXController.Play("SHIP1_TIP_TO_LEFT", LevelController.instance.audioSource, -1f, -1f, false);
		} else if (oldForce < 0f && this.force > 0f)
		{
			SFXController.Play("SHIP1_TIP_TO_RIGHT", LevelController.instance.audioSource, -1f, -1f, false);
		}
		if (Mathf.Abs(this.force) > 30f)
		{
			for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
			{
				var ballPerson = BallManager.Instance.ballPersonList[i];
				
				if (ballPerson.freeze)
				{
					continue;
				}

				// Frozen balls are skipped; rolling balls on the table lose 5% of their x velocity
				// per step when moving against the force, then get half of it.
				if (!ballPerson.isStanding())
				{
					if (ballPerson.isOnTable())
					{
						// if force is in opposite direction to velocity then fast decrease velocity
						if (Mathf.Sign(ballPerson.rb.velocity.x) != Mathf.Sign(this.force))
						{
							this.tv = ballPerson.rb.velocity;
							this.tv.x *= 0.95f;
							ballPerson.rb.velocity = this.tv;
						}
						
						ballPerson.rb.AddForce(Vector3.right * this.force * 0.5f);
					}
					// Above 50 the roll is held.
					ballPerson.HoldRoll = (Mathf.Abs(this.force) > 50f);
					
				} else if (ballPerson.ballPersonType != BallPerson.BallPersonType.Survivor || ballPerson.hat == null)
				{
					ballPerson.rb.AddForce(Vector3.right * this.force);
				}
			}
			// Only one splash plays per swing; the flag clears once the force drops to 30 or less.
			if (!this.splashedThisBob)
			{
				if (this.force > 60f)
				{
					SFXController.Play("SHIP1_WAVE_SPLASH_ON_DECK_RIGHT", LevelController.instance.audioSource, -1f, -1f, false);
					this.particleSplashRight.Play();
					this.splashedThisBob = true;
				}
				else if (this.force < -60f)
				{
					SFXController.Play("SHIP1_WAVE_SPLASH_ON_DECK_LEFT", LevelController.instance.audioSource, -1f, -1f, false);
					this.particleSplashLeft.Play();
					this.splashedThisBob = true;
				}
			}
		}
		else
		{
			this.splashedThisBob = false;
		}
		for (int j = 0; j < this.extraForceAffectedRBs.Length; j++)
		{
			var t = this.extraForceAffectedRBs[j];
			// Scaling by mass gives every extra body the same acceleration whatever its weight.
			t.AddForce(Vector3.right * this.force * t.mass);
		}
		
		this.whiteBallSickness.Update(this.whiteBallInSicknessArea);
	}
	
	private void OnEnterSicknessPurgeCollider(Collider col)
	{
		var bp = col.GetBallPersonFromCollider();
		// Only player-controlled balls switch the flag, and it is read on the next FixedUpdate.
		if (bp != null && bp.playerControlled)
		{
			this.whiteBallInSicknessArea = true;
		}
	}
	
	private void OnExitSicknessPurgeCollider(Collider col)
	{
		var bp = col.GetBallPersonFromCollider();
		if (bp != null && bp.playerControlled)
		{
			this.whiteBallInSicknessArea = false;
		}
	}
	
	[Serializable]
	public class WhiteBallSickness
	{
		private float sicknessLevel = 0f;
		public SpriteRenderer[] spritesToColor;
		private Color sickColor = new Color(0f, 0.75f, 0.2f, 1f);
		private Color currentColor = Color.white;
		private float targetSicknessLevel = 0f;
		private bool feelingSick;
		private WhiteBallControlAdjusterRotateUntilStop controlAdjuster = new WhiteBallControlAdjusterRotateUntilStop();
		private Vector3 tv;
		private int pukeHoldAnimHash;
		private int pukeHoldLoopAnimHash;
		private LevelPirateShipManager myPirateShipManager;
		private AudioSource audioSource;
	
		public void Start(LevelPirateShipManager _myPirateShipManager)
		{
			this.myPirateShipManager = _myPirateShipManager;
			this.controlAdjuster.rotationAim = 0f;
			this.controlAdjuster.rotationMovement = 0f;
			this.controlAdjuster.stopOnceStill = false;
			// Player one's controls go through this adjuster from now on; Update changes its
			// rotationMovement to produce the wobble.
			WhiteBallController.P1.controlAdjuster = this.controlAdjuster;
			this.pukeHoldAnimHash = Animator.StringToHash("PukeHold");
			this.pukeHoldLoopAnimHash = Animator.StringToHash("PukeHoldLoop");
			this.audioSource = BallPerson.WhiteBall1.gameObject.AddComponent<AudioSource>();

		}
	
		public void AddToSickness(float amount)
		{
			this.targetSicknessLevel += amount;
			// The target is capped at 1; the first time it reaches the cap the face animation and
			// the queasy sound play, and PurgeSickness resets this so it can play again.
			if (this.targetSicknessLevel >= 1f)
			{
				this.targetSicknessLevel = 1f;
				if (!this.feelingSick)
				{			
					BallPerson.WhiteBall1.playFaceAnimation("Sickness");
					this.feelingSick = true;
					SFXController.Play("SHIP1_WHITEBALL_QUEASY", this.audioSource, -1f, -1f, false);
				}
			}
		}
		
		public IEnumerator PurgeSickness()
		{
			// Only the target drops to zero; the visible level and colour fade through Update's
			// lerp.
			this.targetSicknessLevel = 0f;
			this.feelingSick = false;
			BallPerson.WhiteBall1.ballActions.Clear(false);
			BallPerson.WhiteBall1.playFaceAnimation(KEY.Happy, false);
			WhiteBallController.P1.disablePlayerControl = true;
			BallPerson.WhiteBall1.currentWalkAngle = Mathf.PI;
			BallPerson.WhiteBall1.facingAngle = 0f;
			BallPerson.WhiteBall1.currentWalkSpeed = 2f;
			BallPerson.WhiteBall1.walkAngleTimeOut = 1.5f;
			this.tv = this.myPirateShipManager.pukeParticleSystem.transform.position;
			this.tv.x = BallPerson.WhiteBall1.GetX();
			this.myPirateShipManager.pukeParticleSystem.transform.position = this.tv;
			this.myPirateShipManager.pukeParticleSystem.Play();
			BallPerson.WhiteBall1.holdFacingAngle = true;
			BallPerson.WhiteBall1.lookAtThis = this.myPirateShipManager.pukeParticleSystem.transform;
			SFXController.Play("SHIP1_VOMIT", this.audioSource, -1f, -1f, false);
			float waitFor = 1.5f;
			var waitForFixedUpdate = new WaitForFixedUpdate();
			// For 1.5 s the puke particles follow the ball's x on each fixed step; control and
			// facing are restored afterwards.
			while (waitFor > 0f)
			{
				waitFor -= Time.deltaTime;
				yield return waitForFixedUpdate;
				this.tv = this.myPirateShipManager.pukeParticleSystem.transform.position;
				this.tv.x = BallPerson.WhiteBall1.GetX();
				this.myPirateShipManager.pukeParticleSystem.transform.position = this.tv;
			}
			BallPerson.WhiteBall1.lookAtThis = null;
			WhiteBallController.P1.disablePlayerControl = false;
			BallPerson.WhiteBall1.holdFacingAngle = false;
			BallPerson.WhiteBall1.ClearWalkTarget();
			yield break;
		}
	
		public void Update(bool inSicknessArea)
		{
			// Moves a fraction deltaTime of the remaining gap each call, so the level approaches
			// the target gradually instead of jumping.
			this.sicknessLevel = Mathf.Lerp(this.sicknessLevel, this.targetSicknessLevel, Time.deltaTime);
			this.currentColor = Color.Lerp(Color.white, this.sickColor, this.sicknessLevel);
			this.currentColor.a = 255f;
			for (int i = 0; i < this.spritesToColor.Length; i++)
			{
				this.spritesToColor[i].color = this.currentColor;
			}
			// There is no wobble until the level passes two thirds: at 0.8 this gives -2 + 3 × 0.8
			// = 0.4, and at 1 the swing reaches about 0.157 radians with a period of pi seconds.
			float sicknessControllWobble = Mathf.Lerp(-2f, 1f, this.sicknessLevel);
			if (sicknessControllWobble < 0f)
			{
				sicknessControllWobble = 0f;
			}
			this.controlAdjuster.rotationMovement = -sicknessControllWobble * Mathf.Sin(Time.timeSinceLevelLoad * 2f) * Mathf.PI * 0.05f;
			if (this.feelingSick)
			{				
				var animState = BallPerson.WhiteBall1.animator.GetCurrentAnimatorStateInfo(1);
				int currentStateShortNameHash = animState.shortNameHash;
				// While sick, the face layer is put back on the puke-hold animation whenever it
				// leaves both hold states.
				if (currentStateShortNameHash != this.pukeHoldAnimHash && currentStateShortNameHash != this.pukeHoldLoopAnimHash)
				{
					BallPerson.WhiteBall1.playFaceAnimation(this.pukeHoldAnimHash, false);
				}
			}
			if (inSicknessArea)
			{
				this.NotifyInSicknessArea();
			}
		}
		
		public void NotifyInSicknessArea()
		{
			// Both the smoothed and target levels must exceed 0.7; purging sets the target to
			// zero, which stops the coroutine from starting again on the next step.
			if (this.sicknessLevel > 0.7f && this.targetSicknessLevel > 0.7f && BallPerson.WhiteBall1.isStanding())
			{
				BallPerson.WhiteBall1.StartCoroutine(this.PurgeSickness());
			}
		}
	}
}
