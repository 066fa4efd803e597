/*
 * Runs a castle level with three scenes, tracked by currentScene. In scene 1 the white ball boards
 * one of two catapults and is launched at a pair of towers. Scene 2 is a side-on corridor where
 * the ball moves only along x. Scene 3 is a room whose wall collapses. Door callbacks set
 * currentScene as the player passes through, and FixedUpdate branches on it: scene 1 is driven by
 * sceneState through SetState, scene 3 by scene3State through SetScene3State. Awake creates both
 * audio sources before Start calls SetState, which plays a sound on one of them.
 */
using UnityEngine;
using Rugs;
using Rugs.XNet.Unity.UI;
using TMPro;

public class LevelCastleManager : MonoBehaviour
{
	public static LevelCastleManager instance = null;
	
	public Camera scene1Camera;
	public Camera scene2Camera;
	public Camera scene3Camera;
	
	public LevelDoor doorScene1;
	public LevelDoor doorScene2_1;
	public LevelDoor doorScene2_2;
	public LevelDoor doorScene3;

	public Vector3 catapultSeatOffset;
	public Collider BusterKeatonTrigger;
	public Animator scene3Animator;
	public Animator scene1Animator;
	public Transform BlackBallPin;

	public BallHat thrownHat;
	/// <summary>
	/// Set by the first top hit on either tower, after which that hit also arms the other tower
	/// with damage 2.
	/// </summary>
	bool firstTowerHit = false;
	private enum States
	{ 
		Scene1OutCatapult,
		Scene1Fired,
		Scene1InCatapult
	}
	
	private enum InsideStates
	{ 		
		Scene3Propped,
		Scene3Wobble,
		Scene3Fall,
		Scene3SetupFall
	}
	public Animator drawBridgeAnimator;
	/// <summary>
	/// Guards the 8-ball throw in FixedUpdate so it happens at most once.
	/// </summary>
	bool dumped8Ball = false;
	private States sceneState = States.Scene1OutCatapult;
	InsideStates scene3State = InsideStates.Scene3Propped;
	int currentScene;
	
	int[] leftTowerStates = {0,0,0};
	int[] rightTowerStates = {0,0,0};
	Animator leftTowerAnimator = null;
	Animator rightTowerAnimator = null;
	public float   maxCatapultDistance = 140f;
	float   catapultPower;
	public RugsPolyLine catapultPowerLine;
	Vector3   catapultPosition;
	Vector3   catapultTarget;
	Vector3   catapultTravel;
	
	public float flyingDownForce = 100f;


	[System.Serializable]
	public class CastleFrontTower
	{
		Animator towerAnimator= null;
		public Transform  catapultTransform;
		public Transform  catapultCueTransform;
		public Transform  catapultTargetTransform;
		public Collider   catapultTargetCollider;
		public Vector3    cueMovement = new Vector3( -2, -4.4f, -13.5f );
		[HideInInspector]
		public Vector3    startCuePosition;
		public SpriteRenderer [] hitMarkSpriteRenderers;
		LevelCastleManager levelCastleManager;
		int[]   towerStates = {0,0,0};
		public Transform chainPin1;
		public Transform chainPin2;
		public RugsPolyLine chainLine;
		Vector3 lastChainPin1Pos;
		Vector3 lastChainPin2Pos;
		[HideInInspector]
		public bool completed = false;
		internal int hitDamage = 1;
		internal bool justHitAtTop = false;
		/// <summary>
		/// Maps a world-space hit height to one of three sections (0 is the top) and advances that
		/// section's animation state. Returns true only on the hit that first brings the top to 3,
		/// so the caller can react to completion exactly once.
		/// </summary>
		public bool Hit(float hitY) 
		{
			bool  ret = false;

			float towerHeight = 10;
			
			// With 10-unit sections: hitY 25 gives ceil 3, so index 0; 15 gives index 1; 5 gives
			// index 2. Heights above 30 clamp to 0, and heights at or below 0 clamp to 2.
			int hitIndex = Mathf.Clamp( 3-(int)Mathf.Ceil( hitY / towerHeight ), 0, 2 );
			// The top section takes up to 3 damage and the lower sections up to 2, so hits on a
			// maxed section only play the no-progress sound.
			if ( ( hitIndex == 0 && towerStates[ hitIndex ]<3 ) || 
				 ( hitIndex > 0  && towerStates[ hitIndex ]<2 ) )
			{
				// 0 = Battlements ( and therefore roof 
				
				if ( hitIndex == 0 )
				{
					// Top hits add hitDamage (1 or 2, set by the manager) and are capped at 3.
					// Lower hits always add 1.
					towerStates[ hitIndex ] += hitDamage;
					if (towerStates[ hitIndex ]>3)
						towerStates[ hitIndex ] = 3;
					justHitAtTop = true;
				}
				else
				{
					justHitAtTop = false;
					towerStates[ hitIndex ]++;
				}
				
				// The animator state name is the damage count as text, played on the layer
				// matching the section index.
				towerAnimator.Play( towerStates[ hitIndex ].ToString(), hitIndex );

				if (towerStates[ 0  ]==3 && !completed)
				{
					completed = true;
					ret = true;
					Rugs.SFXController.Play( "CATAPULT_HIT_TOWER_COMPLETE", levelCastleManager.audioSource );
				}
				else
				{
					Rugs.SFXController.Play( "CATAPULT_HIT_TOWER_PROGRESS",  levelCastleManager.audioSource );
				}
			}
			else
			{
				Rugs.SFXController.Play( "CATAPULT_HIT_TOWER_NO_PROGRESS", levelCastleManager.audioSource );
			}
			// Hit marks update on every hit, even without progress. A hidden mark within 5 units
			// of the hit height is shown; a shown mark steps to the next sprite in hitMarkSprites.
			for (int i = 0 ; i < hitMarkSpriteRenderers.Length; i++)
			{
				if ( !hitMarkSpriteRenderers[ i ].enabled)
				{
					float dist = Mathf.Abs(hitMarkSpriteRenderers[ i ].transform.position.y - hitY);
					
					if ( dist < 5)
					{
						hitMarkSpriteRenderers[ i ].enabled = true;
					}
				}
				else
				{
					// Only sprites 0 and 1 advance, to 1 and 2, so hitMarkSprites needs at least
					// three entries and a mark already on sprite 2 stays there.
					for (int g = 0; g < 2; g ++)
					{
						if (levelCastleManager.hitMarkSprites[ g ] == hitMarkSpriteRenderers[ i].sprite)
						{
							hitMarkSpriteRenderers[ i ].sprite = levelCastleManager.hitMarkSprites[ g +1 ];
							break;
						}
						
					}
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Must run before Hit, since it caches the target's Animator and the manager used for
		/// sound. It also records the cue rest position that the catapult lerps from.
		/// </summary>
		public void Start( LevelCastleManager _levelCastleManager ) 
		{
			startCuePosition = catapultCueTransform.localPosition;
			towerAnimator = catapultTargetTransform.GetComponent< Animator >();
			levelCastleManager = _levelCastleManager;
			completed = false;
		}

		/// <summary>
		/// Rebuilds the three-point chain line only when a pin has moved since the last rebuild,
		/// avoiding a line refresh every step.
		/// </summary>
		public void Update()
		{
			if (lastChainPin1Pos == chainPin1.position && lastChainPin2Pos == chainPin2.position)
			{
				return;
			}
			chainLine.positions[0] = chainPin1.position;
			// The middle point starts halfway between the pins and 2 units toward -z; the next
			// line drops it to the lower pin's height so the chain sags.
			chainLine.positions[1] = chainPin1.position + ( chainPin2.position- chainPin1.position) * 0.5f + 2f * Vector3.back;
			chainLine.positions[1].y = Mathf.Min(chainPin1.position.y, chainPin2.position.y);
			chainLine.positions[2] = chainPin2.position;
			chainLine.isDirty = true;
			chainLine.NotifyChanged();
			lastChainPin1Pos = chainPin1.position;
			lastChainPin2Pos = chainPin2.position;
		}

	}

	public CastleFrontTower leftTower;
	public CastleFrontTower rightTower;
	
	public GameObject  dirtyMark;
	private CastleFrontTower currentTower;
	private CastleFrontTower otherTower;
	/// <summary>
	/// Every state change resets timeInState and hands aim and control back to the player. The
	/// InCatapult case then takes them away again.
	/// </summary>
	void SetState( States _state )
	{ 
		timeInState = 0;
		WhiteBallController.P1.disableAim = false;
		WhiteBallController.P1.disablePlayerControl = false;
		sceneState = _state;
		switch( sceneState )
		{
		case States.Scene1InCatapult:
			catapultPosition = currentTower.catapultTransform.position + catapultSeatOffset;
			catapultTarget = currentTower.catapultTargetTransform.position;
			// Travel is flattened and normalised into a horizontal unit direction from seat to
			// target, later scaled by power.
			catapultTravel = catapultTarget-catapultPosition;
			catapultTravel.y = 0;
			catapultTravel.Normalize();
			catapultPowerLine.MovePointTo( catapultPosition+Vector3.forward, 0 );
			Rugs.SFXController.Play( "JUMP_INTO_CATAPULT", audioSource );
			// Gives the ball a ballistic velocity from where it stands to the seat. The same 0.8
			// is the timeInState threshold after which FixedUpdate snaps the ball onto the seat.
			Vector3 arcVelocity = catapultPosition - BallPerson.WhiteBall1.GetPosition();
			Rugs.RugsUtilities.GetForceNeededToArriveAtTarget( ref arcVelocity,  0.8f, arcVelocity, Physics.gravity.y );
			BallPerson.WhiteBall1.rb.velocity = arcVelocity;
			BallPerson.WhiteBall1.DisableCollisionControlUntilLand();
			WhiteBallController.P1.disableAim = true;
			WhiteBallController.P1.disablePlayerControl = true;
			catapultPower = 0;
			break;
		// Start also enters this state, so the fire sound and the unfreeze also run once at level
		// start.
		case States.Scene1OutCatapult:
			Rugs.SFXController.Play("FIRE_CATAPULT", audioSourceCatapult );
			WhiteBallController.P1.ballPerson.freeze = false;
			WhiteBallController.P1.ballPerson.playAnimation("Rolling", 0);
			catapultPowerLine.lineRenderer.enabled = false;	
			break;
		}
	}
	
	/// <summary>
	/// Scene 3 runs Propped, then Wobble once all cue props are down, then SetupFall when the
	/// standing ball enters the trigger, then Fall when the ball arrives at the trigger.
	/// </summary>
	void SetScene3State( InsideStates _state )
	{ 
		timeInScene3State = 0;
		scene3State = _state;

		switch( scene3State )
		{
		case InsideStates.Scene3Propped:
			BusterKeatonTrigger.enabled = false;
			break;
		case InsideStates.Scene3Wobble:
		{
			BusterKeatonTrigger.enabled = true;
			scene3Animator.Play("Wobble");
			Rugs.SFXController.Play( "CASTLE_SCENE_3_WALL_WOBBLE", audioSource );
			break;
		}
		// Doors 1 and 3 are linked straight to each other and report exits like the corridor
		// doors, so later trips skip the middle scene's setup.
		case InsideStates.Scene3SetupFall:
			doorScene1.OnDeligateDoorEnterPlayer += NotifyExitedMiddleScene;
			doorScene3.OnDeligateDoorEnterPlayer += NotifyExitedMiddleScene;

			doorScene1.linkedDoor = doorScene3;
			doorScene3.linkedDoor = doorScene1;
			// Disabled so the walk-in can't fire the trigger again. Control stays off until the
			// Fall sequence finishes in FixedUpdate.
			BusterKeatonTrigger.enabled = false;
			WhiteBallController.P1.disablePlayerControl = true;
			BallPerson.WhiteBall1.rb.velocity = Vector3.zero;
			BallPerson.WhiteBall1.currentWalkSpeed = 0;
			BallPerson.WhiteBall1.MoveToObject( BusterKeatonTrigger.gameObject, 1, 12, -1, false, NotifyArrivedAtKeatonSpace );
			break;
		case InsideStates.Scene3Fall:
			Rugs.SFXController.Play( "CASTLE_SCENE_3_WALL_FALL", audioSource );
			// FixedUpdate waits 1.8 seconds in this state while scene3Ended is false, then hands
			// over the hat and sets the flag.
			scene3Ended = false;
			scene3Animator.Play("Fall");
			for ( int g = 0 ; g < BallManager.Instance.ballPersonList.Count; g++ )
			{
				BallManager.Instance.ballPersonList[g].freeze = false;
			}
			BallPerson.WhiteBall1.playFaceAnimation( KEY.Sad);
			BallPerson.BlackBall.freeze = true;
			break;
		}
	}

	/// <summary>
	/// Callback for the MoveToObject call in SetupFall; the string argument is not used.
	/// </summary>
	public void NotifyArrivedAtKeatonSpace( string arrived )
	{
		SetScene3State( InsideStates.Scene3Fall );
	}

	float timeInState;
	float timeInScene3State;
	WhiteBallControlAdjusterHorizontalOnly    horizontalMotionController;
	WhiteBallControlAdjusterRotateUntilStop   verticalMotionController;
	
	public Sprite[]       hitMarkSprites;
	/// <summary>
	/// Counts registered cue props still standing.
	/// </summary>
	int cuePropCount = 0;
	/// <summary>
	/// When the count reaches zero or below, the wall starts to wobble. A call at zero pushes the
	/// count negative and restarts Wobble.
	/// </summary>
	public  void NotifyCuePropDown()
	{
		cuePropCount--;
		if (cuePropCount<=0)
		{
			SetScene3State( InsideStates.Scene3Wobble );
		}
	}

	public void RegisterCueProp()
	{
		cuePropCount++;
	}

	void Awake()
	{
		audioSource = gameObject.AddComponent<AudioSource>();
		audioSourceCatapult = gameObject.AddComponent<AudioSource>();
		cuePropCount = 0;
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}
	/// <summary>
	/// The middle doors report player and non-player crossings. Entering one of them leaves scene 2
	/// and exiting one arrives in it, so the handler names are inverted relative to the door
	/// events.
	/// </summary>
	void Start() 
	{
		currentScene = 1;
		leftTower.Start( this );
		rightTower.Start( this );
		SetState( States.Scene1OutCatapult );
		SetScene3State( InsideStates.Scene3Propped );
		BallPerson.WhiteBall1.OnDelegateCollisionEnter += NotifyWhiteBallCollided;
		BallPerson.WhiteBall1.OnDelegateTriggerEnter += NotifyWhiteBallTriggerEnter;
		doorScene2_1.OnDeligateDoorEnterPlayer += NotifyExitedMiddleScene;
		doorScene2_2.OnDeligateDoorEnterPlayer += NotifyExitedMiddleScene;
		
		doorScene2_1.OnDeligateDoorExitPlayer  += NotifyEnteredMiddleScene;
		doorScene2_2.OnDeligateDoorExitPlayer  += NotifyEnteredMiddleScene;

		doorScene2_1.OnDeligateDoorEnterAny    += NotifyNonPlayerExitedMiddleScene;
		doorScene2_2.OnDeligateDoorEnterAny    += NotifyNonPlayerExitedMiddleScene;
		
		doorScene2_1.OnDeligateDoorExitAny     += NotifyNonPlayerEnteredMiddleScene;
		doorScene2_2.OnDeligateDoorExitAny     += NotifyNonPlayerEnteredMiddleScene;

		doorScene1.OnDeligateDoorEnterAny     += NotifyNonPlayerExitedMiddleScene;
		doorScene3.OnDeligateDoorEnterAny     += NotifyNonPlayerExitedMiddleScene;
	
		horizontalMotionController = new WhiteBallControlAdjusterHorizontalOnly();
		verticalMotionController   = new WhiteBallControlAdjusterRotateUntilStop();
		// Seats the black ball on its pin and ignores collisions with the pin's parent collider so
		// the two don't push apart. FixedUpdate repeats this block at the end of the Fall
		// sequence.
		BallPerson.BlackBall.SetPinToTransform( BlackBallPin, Vector3.zero );
		BallPerson.BlackBall.playAnimation( "Sitting" , 0 );
		BallPerson.BlackBall.ignoreWhenAiming = true;
		Physics.IgnoreCollision( BallPerson.BlackBall.sphere.sphereCollider, BlackBallPin.GetComponentInParent< Collider >() );
		BallPerson.BlackBall.SetBodyTexture( blackBallSitTexture );
		BallPerson.BlackBall.lookAtThis = blackBallLookAt;

		dumped8Ball = false;

		LevelController.instance.AddCheat( "Force Throne Hat On", CheatThrownHat );
	}

	/// <summary>
	/// Debug cheat that jumps to scene 3 and starts the Fall, so the hat is given 1.8 seconds
	/// later.
	/// </summary>
	void CheatThrownHat()
	{
		currentScene = 3;
		SetScene3State( InsideStates.Scene3Fall );
		
	}


	/// <summary>
	/// Once scene3Ended is set, this only updates currentScene and the entry sound; the guard, axis
	/// lock and facing are skipped.
	/// </summary>
	void NotifyEnteredMiddleScene( BallPerson bp, LevelDoor enterDoor, LevelDoor exitDoor )
	{
		if (scene3Ended)
		{
			if (exitDoor == doorScene1)
			{
				currentScene = 1;
				Rugs.SFXController.Play( "CASTLE_SCENE_1_ENTER", audioSource );
			}
			else
			{
				currentScene = 3;
				Rugs.SFXController.Play( "CASTLE_SCENE_3_ENTER", audioSource );
			}
			return;
		}

		Rugs.SFXController.Play( "CASTLE_SCENE_2_ENTER", audioSource );
		
		

		// The sleeping guard is any BallPerson under the arrival camera, knocked over only the
		// first time, while it is still frozen.
		var sleepingGuard = exitDoor.activateThisCamera.GetComponentInChildren< BallPerson >();
		if ( sleepingGuard != null )
		{
			if ( sleepingGuard.freeze )
			{
				sleepingGuard.KnockOver();
				sleepingGuard.freeze = false;;
			}
		}
		WhiteBallController.P1.controlAdjuster = horizontalMotionController;
		
		// Arriving through doorScene2_2 inverts horizontal input and sends the ball left; the
		// other door sends it right. In both cases the current speed is kept.
		horizontalMotionController.invert = exitDoor == doorScene2_2;
		
		if (horizontalMotionController.invert)
		{
			BallPerson.WhiteBall1.currentWalkAngle = BallPerson.WhiteBall1.targetWalkAngle =  BallPerson.WhiteBall1.facingAngle = Mathf.PI * 0.5f;
			BallPerson.WhiteBall1.rb.velocity = Vector3.left*BallPerson.WhiteBall1.rb.velocity.magnitude;
		}
		else
		{
			BallPerson.WhiteBall1.currentWalkAngle = BallPerson.WhiteBall1.targetWalkAngle =  BallPerson.WhiteBall1.facingAngle = Mathf.PI * 1.5f;
			BallPerson.WhiteBall1.rb.velocity = Vector3.right*BallPerson.WhiteBall1.rb.velocity.magnitude;
		}
		currentScene = 2;
		// Freezing z keeps physics in the side-view plane. The exit handler clears this.
		BallPerson.WhiteBall1.rb.constraints = RigidbodyConstraints.FreezePositionZ;
	}
	
	/// <summary>
	/// Restores free 3D motion and turns the ball's speed toward -z, away from the doorway.
	/// </summary>
	void NotifyExitedMiddleScene( BallPerson bp, LevelDoor enterDoor, LevelDoor exitDoor )
	{
		BallPerson.WhiteBall1.rb.constraints = RigidbodyConstraints.None;
		BallPerson.WhiteBall1.rb.velocity  = Vector3.back*BallPerson.WhiteBall1.rb.velocity.magnitude;
		BallPerson.WhiteBall1.rb.angularVelocity = Vector3.zero;
		WhiteBallController.P1.controlAdjuster = verticalMotionController;
		BallPerson.WhiteBall1.currentWalkAngle = BallPerson.WhiteBall1.targetWalkAngle =  BallPerson.WhiteBall1.facingAngle = 180;
		// Seeds the rotation controller from the current stick input so the first step after the
		// door doesn't jump.
		verticalMotionController.rotationMovement = verticalMotionController.GetRadianFromMovement( WhiteBallController.P1.player.Input.GetWalkX(), WhiteBallController.P1.player.Input.GetWalkY(), 180 );
		if (exitDoor == doorScene1)
		{
			currentScene = 1;
			Rugs.SFXController.Play( "CASTLE_SCENE_1_ENTER", audioSource );
		}
		else
		{
			currentScene = 3;
			Rugs.SFXController.Play( "CASTLE_SCENE_3_ENTER", audioSource );
		}
		
	}

	/// <summary>
	/// Non-player balls get the same left or right redirection as the player, but only until scene
	/// 3 has ended.
	/// </summary>
	void NotifyNonPlayerEnteredMiddleScene( BallPerson bp, LevelDoor enterDoor, LevelDoor exitDoor )
	{
		if ( bp.playerControlled )
		{
			return;
		}

		if (scene3Ended)
		{
			return;
		}


		if (exitDoor == doorScene2_2)
		{
			bp.currentWalkAngle = bp.targetWalkAngle =  bp.facingAngle = Mathf.PI * 0.5f;
			bp.rb.velocity = Vector3.left*bp.rb.velocity.magnitude;
		}
		else
		{
			bp.currentWalkAngle = bp.targetWalkAngle =  bp.facingAngle = Mathf.PI * 1.5f;
			bp.rb.velocity = Vector3.right*bp.rb.velocity.magnitude;
		}
	}
	
	void NotifyNonPlayerExitedMiddleScene( BallPerson bp, LevelDoor enterDoor, LevelDoor exitDoor )
	{
		if ( bp.playerControlled )
		{
			return;
		}
		bp.rb.velocity  = Vector3.back*bp.rb.velocity.magnitude;
		bp.rb.angularVelocity = Vector3.zero;
		bp.currentWalkAngle = bp.targetWalkAngle =  bp.facingAngle = 180;
	}

	/// <summary>
	/// Scene 2 only records the ball's position. Tower chains and the 8-ball throw run only while
	/// in scene 1.
	/// </summary>
	void FixedUpdate()
	{
		if ( currentScene == 1 ) 
		{
			switch( sceneState )
			{
			case States.Scene1InCatapult:
				// Before 0.8 seconds the ball is still flying to the seat under SetState's arc;
				// after that it is pinned there every step.
				if (timeInState >= 0.8f)
				{
					WhiteBallController.P1.ballPerson.rb.transform.position = catapultPosition;
					WhiteBallController.P1.ballPerson.freeze = true;
					BallPerson.WhiteBall1.playAnimation( KEY.Roll, 0 );
				}
				Vector2 adjust = WhiteBallController.P1.player.Input.GetAim();
				if ( adjust.sqrMagnitude >= 1)
				{
					adjust.Normalize();
				}
				// Eases power toward the stick magnitude, clamped to 1. From 0 with a full stick
				// and a 0.02 step, power goes 0.02, about 0.04, and so on.
				catapultPower = Mathf.Lerp(catapultPower, adjust.magnitude, Time.deltaTime );

				// Sounds and the aim line toggle only when power crosses 0.2, so each sound plays
				// once per crossing.
				if ( playingCatapultLoop != catapultPower > 0.2f )
				{
					playingCatapultLoop = !playingCatapultLoop;
					if ( playingCatapultLoop )
					{
						Rugs.SFXController.Play( "CATAPULT_DRAW", audioSourceCatapult );
					}
					else
					{
						Rugs.SFXController.Play( "CATAPULT_DRAW_END", audioSourceCatapult );
					}

				}
				catapultPowerLine.lineRenderer.enabled = catapultPower > 0.2f;	
				// Point 2 marks the landing spot on the table and point 1 lifts the arc. At power
				// 0.5 with max 140, point 2 is 70 units out and point 1 is 31.5 out and 17.5 up.
				Vector3 pointOnLine = catapultPosition + catapultTravel*catapultPower*maxCatapultDistance;
				pointOnLine.y = TableManager.instance.GetTableY() - 2.0f;
				catapultPowerLine.MovePointTo( pointOnLine, 2 );
				catapultPowerLine.MovePointTo( catapultPosition + catapultTravel*catapultPower*maxCatapultDistance*0.45f + Vector3.up*catapultPower*maxCatapultDistance*0.25f, 1 );
				
				if (WhiteBallController.P1.player.Input.GetFireHard())
				{
					// Below 0.2 power the ball just rolls out at 19 units per second along the
					// travel direction, with no lift.
					if ( catapultPower < 0.20f )
					{
						catapultPower = 0.04f;
						SetState( States.Scene1OutCatapult );
						BallPerson.WhiteBall1.rb.velocity = catapultTravel*19.0f;
						
						BallPerson.WhiteBall1.attemptKnockOver(0, true );
						BallPerson.WhiteBall1.HoldRollForXSeconds( 0.1f );
						
					}
					else
					{
						SetState( States.Scene1OutCatapult );
						
						float multi = Mathf.Sin(catapultPower*Mathf.PI*0.5f);
						if (multi< 0.75f)
							multi = 0.75f;

						
						// Weak shots are pulled halfway toward 0.55: power 0.3 becomes 0.425,
						// giving 59.5 horizontal speed with max 140.
						if ( catapultPower < 0.55f)
						{
							catapultPower = Mathf.Lerp(catapultPower, 0.55f, 0.50f);
						}
						
						multi = 1.0f;
						
						// Vertical launch speed is a fixed 95% of max (133 at 140), whatever the
						// power.
						BallPerson.WhiteBall1.rb.velocity = catapultTravel*catapultPower*maxCatapultDistance + Vector3.up*maxCatapultDistance*0.95f;
							BallPerson.WhiteBall1.attemptKnockOver(0, true );
						BallPerson.WhiteBall1.HoldRollForXSeconds( 0.1f );
					}
					currentTower.catapultCueTransform.localPosition = currentTower.startCuePosition;
				}
				else
				{
					// While aiming, the cue slides from its rest position by cueMovement scaled by
					// power.
					currentTower.catapultCueTransform.localPosition = Vector3.Lerp( currentTower.startCuePosition, currentTower.startCuePosition + currentTower.cueMovement, catapultPower);;
				}
				break;
			case States.Scene1OutCatapult:
				// Extra downward force while airborne, applied only after the ball has stood up
				// since respawning.
				if ( !BallPerson.WhiteBall1.isOnTable() && BallPerson.WhiteBall1.stoodUpSinceRespawn)
				{
					BallPerson.WhiteBall1.rb.AddForce( Vector3.down*flyingDownForce );
				}
				if (BallPerson.WhiteBall1.hat == null)
				{
					// Boarding needs no hat, an XZ distance under 10 units (squared 100), and more
					// than 1 second since the last state change, so a just-fired ball can't
					// reboard. The left tower is checked first.
					if (RugsUtilities.Vector3XZSqrDistance(BallPerson.WhiteBall1.GetPosition(), leftTower.catapultTransform.position) < 100f && timeInState > 1f)
					{
						currentTower = leftTower;
						otherTower = rightTower;
						SetState(States.Scene1InCatapult);
					}
					else if (RugsUtilities.Vector3XZSqrDistance(BallPerson.WhiteBall1.GetPosition(), rightTower.catapultTransform.position) < 100f && timeInState > 1f)
					{
						currentTower = rightTower;
						otherTower = leftTower;
						SetState(States.Scene1InCatapult);
					}
				}
				break;
			case States.Scene1Fired:
				break;
			}
			timeInState+= Time.deltaTime;
			leftTower.Update();
			rightTower.Update();
			// Once the ball has the hat and comes within 15 units (squared 225) of hole 0, the
			// black ball is unpinned and thrown into that hole.
			if (BallPerson.WhiteBall1.hat!= null && !dumped8Ball && RugsUtilities.Vector3XZSqrDistance(BallPerson.WhiteBall1.GetPosition(), TableManager.instance.GetHolePosition(0)) < 225f)
			{
				Vector3 dump8Ball = TableManager.instance.GetHolePosition(0) - BallPerson.BlackBall.GetPosition();
				Rugs.RugsUtilities.GetForceNeededToArriveAtTarget( ref dump8Ball,  0.8f, dump8Ball, Physics.gravity.y );
				BallPerson.BlackBall.RemovePin();
				BallPerson.BlackBall.rb.velocity = dump8Ball;
				BallPerson.BlackBall.DisableCollisionControlUntilLand();
				Rugs.SFXController.Play("CASTLE_THROW_8_BALL_FROM_CHAIR_TO_POCKET", audioSource);
				dumped8Ball = true;
				// The action chain freezes the white ball, waits 2, then unfreezes it.
				BallPerson.WhiteBall1.ballActions.Freeze(BallPerson.WhiteBall1, 0).Wait(2).UnFreeze(BallPerson.WhiteBall1, 0);
			}
		}
		else if ( currentScene == 2 )
		{
			tv = BallPerson.WhiteBall1.rb.transform.position;
		}
		else // scene == 3
		{
				
			switch( scene3State )
			{
			case InsideStates.Scene3Fall:
				// The hat is handed over and the black ball reseated exactly once, because
				// scene3Ended is then set.
				if ( timeInScene3State > 1.8f && ! scene3Ended)
				{		
					thrownHat.PutHatOnBall( BallPerson.WhiteBall1, true );
					BallPerson.BlackBall.SetPinToTransform( BlackBallPin, Vector3.zero );
					BallPerson.BlackBall.playAnimation( "Sitting" , 0 );
					BallPerson.BlackBall.ignoreWhenAiming = true;
					Physics.IgnoreCollision( BallPerson.BlackBall.sphere.sphereCollider, BlackBallPin.GetComponentInParent< Collider >() );
					BallPerson.BlackBall.SetBodyTexture( blackBallSitTexture );
					BallPerson.BlackBall.lookAtThis = blackBallLookAt;
					WhiteBallController.P1.disablePlayerControl = false;
					LevelController.instance.ActivateBlackBall(false);
					BallPerson.WhiteBall1.playFaceAnimation( KEY.Scared);
					LevelController.instance.ActivateBlackBall(true);
					scene3Ended = true;
				}
				break;
			}
			timeInScene3State+=Time.deltaTime;
		}
	}
	/// <summary>
	/// Set when the Fall sequence completes, and reset each time Fall is entered. Door handlers
	/// check it to skip corridor behaviour.
	/// </summary>
	bool scene3Ended = false;
	public Texture blackBallSitTexture;
	public Transform blackBallLookAt;
	AudioSource audioSource;
	AudioSource audioSourceCatapult;
	bool playingCatapultLoop = false;
	/// <summary>
	/// Counts a hit only when a non-standing ball strikes the current tower's target. A rolling or
	/// flying impact halves the ball's velocity and scores at the contact height.
	/// </summary>
	public void NotifyWhiteBallCollided( Collision col )
	{
		if (currentTower != null && col.collider == currentTower.catapultTargetCollider)
		{
			if (BallPerson.WhiteBall1.isStanding())
			{
				return;
			}
			BallPerson.WhiteBall1.rb.velocity *= 0.5f;
			// The 2-damage bonus follows the player: before scoring, the tower being hit takes it
			// if the other tower holds it. Four top hits alternating left, right, left, right
			// raise the tops 1, 2, 3, 3.
			if (otherTower.hitDamage == 2)
			{
				currentTower.hitDamage = 2;
				otherTower.hitDamage = 1;
			}
			tv = col.contacts[0].point;
			tv.z = currentTower.catapultTargetCollider.transform.position.z- 1.0f;
			bool complete = currentTower.Hit(tv.y);
			// Hit returns true only on a tower's first completion, so the drawbridge drops once,
			// on whichever completion finishes the pair.
			if (complete && leftTower.completed && rightTower.completed)
			{
				drawBridgeAnimator.Play( "Drop" );
				Rugs.SFXController.Play( "CATAPULT_HIT_TOWER_DRAWBRIDGE_DROP", audioSource);
			}

			// After a top hit, damage 2 moves to the tower not just hit.
			if (currentTower.justHitAtTop)
			{
				if (currentTower.hitDamage==2)
				{
					otherTower.hitDamage = 2;
					currentTower.hitDamage = 1;
				}
				else
				{
					otherTower.hitDamage = 1;
					currentTower.hitDamage = 2;
				}
			}
			if (!firstTowerHit)
			{
				if (currentTower.justHitAtTop)
				{
					otherTower.hitDamage = 2;
					firstTowerHit = true;
				}
			}
			scene1Animator.Play("Boom");
		}
	}

	/// <summary>
	/// The trigger is enabled only during Wobble, and the ball must be standing to set up the fall.
	/// </summary>
	public void NotifyWhiteBallTriggerEnter( Collider col )
	{
		if (col == BusterKeatonTrigger && BallPerson.WhiteBall1.isStanding())
		{
			SetScene3State( InsideStates.Scene3SetupFall );
		}
	}

	Vector2 tv2;
	/// <summary>
	/// Scratch vector shared by FixedUpdate and the collision handler.
	/// </summary>
	Vector3 tv;
}
