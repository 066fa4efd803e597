/*
 * Drives a fishing rod that grows out of the worn hat, casts a hook into the nearest pond cut-out
 * of the table, lets a ball get hooked and reels it out. Hat events set the target pole length.
 * FixedUpdate eases the pole tip and the hook through two elastic easers, runs the cast stages and
 * decides when to cast or reel in. LateUpdate then reapplies the rod line, thread, hook and hooked
 * ball positions, and masks the hook below the table surface. CastHook, ReelIn and FishAlert share
 * state through rodTipOffset, hookEasing's target and velocity, castingTimer and the casting flag.
 */
using UnityEngine;
using System;

public class BallHatFishing : MonoBehaviour {

	//object references:
	BallHat ballHat;
	Animator anim;

	/// <summary>
	/// Eases toward targetPoleLength; divided by poleLengthFull it gives the 0..1 extension that
	/// gates casting, reeling and the hook's hang.
	/// </summary>
	private float currentPoleLength;
	private float targetPoleLength;
	public float poleLengthFull = 15;
	private LineRenderer lineRenderer;
	private LineRenderer threadLineRenderer;

	public ForestPondLowerController lowerPondController;
	private BallPerson ballOnHook;


	public GameObject hookObj;
	public SpriteRenderer hookSprite;
	public SpriteRenderer hookMaskSprite;


	private RugsElasticEaserVector3 poleEasing;
	public float v1 = 0.1f;
	public float dampening = 0.97f;
	private RugsElasticEaserVector3 hookEasing;
	public float hookV1 = 0.1f;
	public float hookDampening = 0.97f;
	public float hookCastV1 = 0.1f;
	public float hookCastDampening =0.97f;

	private Vector3 hookRotation;
	/// <summary>
	/// Added to the pole tip target; CastHook, FishAlert and ReelIn kick it, and it decays by 0.98
	/// per step.
	/// </summary>
	private Vector3 rodTipOffset;

	/// <summary>
	/// Eased toward 0 while the pole is extended and toward 180 otherwise, then added to the hook's
	/// z rotation.
	/// </summary>
	float hookAngleAddition = 180;

	/// <summary>
	/// Both distances are measured in XZ from the wearer to the nearest point on the table's
	/// cut-out polygon.
	/// </summary>
	public float reelInDistance = 28;
	public float castOutDistance = 16;


	void Start () {

		timeUntilBallDrop = 0;

		poleEasing = new RugsElasticEaserVector3();
		poleEasing.v1 = v1;
		poleEasing.dampening = dampening;

		hookEasing =  new RugsElasticEaserVector3();
		hookEasing.v1 = hookV1;
		hookEasing.dampening = hookDampening;


		anim = GetComponent<Animator>();

		lineRenderer = GetComponent<LineRenderer>();
		ballHat = GetComponent<BallHat>();
		ballHat.respawnIfFall = true;
		ballHat.maxBelowFloorBeforeRespawn = 11;

		ballHat.NotifyHatOn += new BallHat.FunctionCall(NotifyHatOn);
		ballHat.NotifyHatOff += new BallHat.FunctionCall(NotifyHatOff);
		ballHat.NotifyHatOnFully += new BallHat.FunctionCall(NotifyHatFullyOn);
		lineRenderer.SetVertexCount(2);

		waitBeforeChangingLength = 0;

		tv = rodTipOffset = hookRotation = Vector3.zero;

		casting = false;
		timeBeforeCastAndReel = 3;

		// Hook and mask are detached so their world positions come only from hookEasing and the
		// table height.
		hookObj.transform.SetParent(null, true);
		hookMaskSprite.gameObject.transform.SetParent(null, true);
		hookMaskSprite.gameObject.transform.eulerAngles = Vector3.zero;
		hookMaskSprite.gameObject.transform.localScale = Vector3.one*1.2f;
		hookMaskSprite.sortingOrder = -1;

		hookMaskSprite.enabled = false;
		threadLineRenderer = hookObj.GetComponent<LineRenderer>();
		
	}
	
	void FixedUpdate () {


		if (TableManager.instance == null) {
			return;
		}


		if(waitBeforeChangingLength>0){
			waitBeforeChangingLength-=Time.deltaTime;
		}else{
			// Extending uses rate 2 and retracting toward zero uses 3, so the rod folds away
			// faster than it grows.
			float velToUse = targetPoleLength>1f ? 2f : 3f;
			currentPoleLength = Mathf.Lerp(currentPoleLength,targetPoleLength, Time.deltaTime * velToUse);
		
			bool newState = currentPoleLength > 0.1f;
			lineRenderer.enabled = newState;
			hookSprite.enabled = newState;
			threadLineRenderer.enabled = newState;
		}
		// The tip sits ahead of the wearer, scaled by 1.67; at full length 15 it is (15+1)*1.67 =
		// 26.72 units forward.
		poleEasing.target = this.transform.position + rodTipOffset + (transform.TransformVector(Vector3.forward*(currentPoleLength+1)*1.67f));
		poleEasing.percentOfApplication = currentPoleLength / poleLengthFull;
		poleEasing.v1 = v1;
		poleEasing.dampening = dampening;
		poleEasing.Update();

		if (!casting) {

			hookEasing.target = 
				poleEasing.current + 
				(transform.TransformVector((Vector3.down+Vector3.back+Vector3.right*0.5f)*1.67f));
			// The factor p*200-199 is 0 at p=0.995 and 1 at p=1, and Vector3.Lerp clamps it, so
			// the hook stays at the pole tip until nearly full extension; p=0.9975 hangs it
			// halfway.
			hookEasing.target = Vector3.Lerp(poleEasing.current, hookEasing.target, Mathf.Min(1,(poleEasing.percentOfApplication * 200) - 199));
			// After a cast, dampening and v1 drift back from the cast values to the resting ones.
			hookEasing.dampening = Mathf.Lerp(hookEasing.dampening, hookDampening, Time.deltaTime);
			hookEasing.v1 = Mathf.Lerp(hookEasing.v1, hookV1, Time.deltaTime);

			rodTipOffset *= 0.98f;

		} else {

			castingTimer+=Time.deltaTime;
			// Stage 0 is the backswing set by CastHook; after 0.3 s the offset flips and doubles
			// (from -4 away from the pond to +8 toward it) and the hook is thrown up with 10% of
			// its horizontal speed.
			if(castingStage == 0){

				if(castingTimer>0.3f){
					castingStage = 1;
					castingTimer = 0;
					rodTipOffset *= -2;
					hookEasing.velocity.y = 6;
					hookEasing.velocity.x = hookEasing.velocity.x * 0.1f;
					hookEasing.velocity.z = hookEasing.velocity.z * 0.1f;
				}

			}else if (castingStage == 1) {

				if(castingTimer>0.3f){
					rodTipOffset *= 0.98f;
				}

				// CastHook sets timeSinceFishAlert to -5, so the first check waits about 7 s;
				// FishAlert resets it to 0, so a hooked ball tugs every 2 s.
				if(castingTimer>2f && timeSinceFishAlert>2){

					if(ballOnHook != null){
						FishAlert();
					}else{
					CheckForFish();
					}


				}
			}


			timeSinceFishAlert+=Time.deltaTime;
		

			hookEasing.dampening = hookCastDampening;
			hookEasing.v1 = hookCastV1;
		}

		hookEasing.percentOfApplication = poleEasing.percentOfApplication;
		hookEasing.Update();

		hookObj.transform.position = hookEasing.current;

		//setup position:
		if (poleEasing.percentOfApplication > 0.98f) {



			// Casting and automatic casting run only once the pole is over 98% extended.
			float distanceToPond = GetDistanceToPond();

			if (casting) {
				hookAngleAddition = Mathf.Lerp(hookAngleAddition, 0, Time.deltaTime*1.6f);

				if (distanceToPond > reelInDistance) {

					ReelIn();


				} else {
					// While the wearer moves, the hook target is re-aimed from the new closest
					// edge point.
					if(ballHat.wearer.speed > 0){
						HookInPondTrackMovingPlayer();
					}
					//keep a look out for fishes!
				}

			}else{
				hookAngleAddition = Mathf.Lerp(hookAngleAddition, 0, Time.deltaTime*10);

				if(ballOnHook != null){

					//Do not move ball!
					ballOnHook.rb.velocity = Vector3.zero;
					ballOnHook.rb.angularVelocity = Vector3.zero;

					// A reeled-in ball is frozen and carried at the hook by LateUpdate for 3 s,
					// then released.
					timeUntilBallDrop+=Time.deltaTime;
					if(timeUntilBallDrop>3){
						ballOnHook.rb.velocity = Vector3.zero;
						ballOnHook = null;
					}


				} else	if (distanceToPond < castOutDistance && ballHat.wearer.speed<2) {

					// Counts time spent near the pond and slow; ReelIn sets it to -4, so after a
					// reel-in the wearer waits about 4.275 s before the next cast.
					castingTimer+=Time.deltaTime;
					if (castingTimer > 0.275f) {
						CastHook();
					}


				} else if (ballHat.wearer.playerControlled) {
					castingTimer = 0;
				} else {
					// AI wearers get a random -4..0 start, staggering their casts.
					castingTimer = UnityEngine.Random.Range(-4f, 0f);
				}
			}

		}else{
			hookAngleAddition = Mathf.Lerp(hookAngleAddition, 180, Time.deltaTime*10);
		}
		// The hook tilts 50 degrees per unit of x velocity, plus hookAngleAddition.
		hookRotation.z = (-hookEasing.velocity.x *50) + hookAngleAddition;
		hookObj.transform.eulerAngles = hookRotation;

		if (lineRenderer.enabled) {
			lineRenderer.SetPosition (0, transform.position + transform.TransformVector(Vector3.forward*1.67f));
			lineRenderer.SetPosition (1, poleEasing.current);

		}

		if (poleEasing.percentOfApplication >= 0.99f) {

			//ai stuff
			if(ballHat.wearer.playerControlled==false)
			{
			// CastHook sets this to 7..13 (integer Random.Range excludes the max); on expiry it
			// restarts at 7 and an AI wearer reels in.
			timeBeforeCastAndReel-=Time.deltaTime;
			if(timeBeforeCastAndReel<0f)
			{
				timeBeforeCastAndReel = 7f;
				if(casting)
				{
					ReelIn();
				}
			}
			}

		} else {
			// A pole below 99% extension, such as one retracting, ends any cast.
			if (casting) {
				ReelIn();
			}
		}
	}
	float timeBeforeCastAndReel;
	float timeSinceFishAlert;
	float timeUntilBallDrop;



	/// <summary>
	/// Reapplies FixedUpdate's placement each rendered frame, since FixedUpdate may not run every
	/// frame.
	/// </summary>
	void LateUpdate(){
		//Squirrel into the next transform before the poster controller does it's own thing! Anti lag :D:D:D

		if (lineRenderer.enabled) {
			lineRenderer.SetPosition (0, transform.position + transform.TransformVector(Vector3.forward*1.67f));
			lineRenderer.SetPosition (1, poleEasing.current);

			hookRotation.z = (-hookEasing.velocity.x *50) + hookAngleAddition;
			hookObj.transform.eulerAngles = hookRotation;
			hookObj.transform.position = hookEasing.current;

			// Within 2 units of the table top while casting, a mask sits at tableY-0.3 under the
			// hook and the hook's order -2 draws it behind the mask's -1.
			hookMaskSprite.enabled = (casting && hookObj.transform.position.y < TableManager.instance.GetTableY()+2);
			if (hookMaskSprite.enabled) {
				tv = hookObj.transform.position;
				tv.y = TableManager.instance.GetTableY () - 0.3f;
				hookMaskSprite.gameObject.transform.position = tv;
				hookSprite.sortingOrder = -2;
			} else {
				hookSprite.sortingOrder = 0;
			}

			if (casting) {
				// Below tableY-0.5 the hook is hidden and its eased y is clamped there, so it
				// rests at that depth.
				hookSprite.enabled = hookObj.transform.position.y > TableManager.instance.GetTableY () - 0.5f;
				if (!hookSprite.enabled) {
					hookEasing.current.y = TableManager.instance.GetTableY () - 0.5f;
				}
			}

			threadLineRenderer.SetPosition(0, poleEasing.current);
			threadLineRenderer.SetPosition(1, hookEasing.current);

			if (ballOnHook != null && casting==false) {
				ballOnHook.rb.transform.position = hookEasing.current;
			}
		}
	}



	/// <summary>
	/// rx and ry receive the x and z of the closest polygon point; the result is the planar
	/// distance to it.
	/// </summary>
	float GetDistanceToPond(){
		float rx = 0;
		float ry = 0;
		Rugs.RugsUtilities.getClosestPointOnVectorPoly(ref TableManager.instance.tablePoly.cutOutPositions,this.transform.position.x, this.transform.position.z, ref rx,ref ry);

		Vector2 to = new Vector2(rx,ry);
		to.x -= this.transform.position.x;
		to.y -= this.transform.position.z;




		return to.magnitude;
	}

	void CastHook(){
		// Needs a polygon with at least two points; both timers are set before the distance check
		// can return.
		if (TableManager.instance.tablePoly != null && TableManager.instance.tablePoly.cutOutPositions.Length > 1) {
			timeBeforeCastAndReel = UnityEngine.Random.Range(7,14);
			timeSinceFishAlert= -5;
			float x = 0;
			float z = 0;
			float castDistance = 13;
			Rugs.RugsUtilities.getClosestPointOnVectorPoly(ref TableManager.instance.tablePoly.cutOutPositions,this.transform.position.x, this.transform.position.z, ref x,ref z);
			Vector2 to = new Vector2(x,z);
			to.x -= this.transform.position.x;
			to.y -= this.transform.position.z;


			if (to.magnitude > castOutDistance) {
				return;
			}
			to.Normalize();

			// to points from the wearer toward the pond, so the hook is launched away from it and
			// the rod pulled back for the backswing.
			hookEasing.velocity.y = 2;
			hookEasing.velocity.x = -to.x*3;
			hookEasing.velocity.z = -to.y*3;

			castingStage = 0;
			castingTimer = 0;

			rodTipOffset.x = -to.x*4;
			rodTipOffset.z = -to.y*4;

			// The target lies 13 units past the edge point into the pond, 0.5 above the table.
			to = to*castDistance;

			hookEasing.target.x = x + to.x;
			hookEasing.target.z = z + to.y;
			hookEasing.target.y = TableManager.instance.GetTableY () + 0.5f;

			hookAngleAddition = 180;

			casting = true;

			Rugs.SFXController.Play("POND_ROD_CASTING", ballHat.wearer.audioSource);

		}
	}


	void CheckForFish(){
		if (lowerPondController != null) {

			if (ballOnHook == null && ballHat.wearer.playerControlled) {

				// Only player-controlled wearers hook balls; the search centres on pondInner plus
				// the hook position divided by 0.6, radius 20, passing BallPersonType.Count for
				// both type arguments.
				ballOnHook = BallPerson.GetClosestBall (lowerPondController.pondInner.transform.position+(hookObj.transform.position/0.6f), 20,  BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Count);

			}
		}

	}

	/// <summary>
	/// Aims like CastHook, but without a velocity kick and with a unit-length rod offset toward the
	/// pond.
	/// </summary>
	void HookInPondTrackMovingPlayer(){

		float x = 0;
		float z = 0;
		float castDistance = 13;
		Rugs.RugsUtilities.getClosestPointOnVectorPoly(ref TableManager.instance.tablePoly.cutOutPositions,this.transform.position.x, this.transform.position.z, ref x,ref z);
		Vector2 to = new Vector2(x,z);
		to.x -= this.transform.position.x;
		to.y -= this.transform.position.z;

		to.Normalize();
		rodTipOffset.x = to.x;
		rodTipOffset.z = to.y;

		to = to*castDistance;

		hookEasing.target.x = x + to.x;
		hookEasing.target.z = z + to.y;
		hookEasing.target.y = TableManager.instance.GetTableY () + 0.5f;
	}


	/// <summary>
	/// Tugs the rod toward the hook and dips the hook to show a bite.
	/// </summary>
	void FishAlert(){

		if (ballHat.wearer.whiteBallController != null) {
			ballHat.wearer.whiteBallController.Vibrate(0.4f, 0.1f, 0.3f, 0.9f);
		}

		timeSinceFishAlert = 0;
		Vector2 to = new Vector2(hookObj.transform.position.x,hookObj.transform.position.z);
		to.x -= this.transform.position.x;
		to.y -= this.transform.position.z;

		to.Normalize();
		rodTipOffset.x = to.x*4;
		rodTipOffset.z = to.y*4;

		hookEasing.velocity.y -=0.5f;
		Rugs.SFXController.Play("POND_ROD_FISH_BITE", ballHat.wearer.audioSource);
	}


	/// <summary>
	/// Takes the ball out through the pond controller and knocks it over; ballOnHook stays set so
	/// FixedUpdate carries it for 3 s.
	/// </summary>
	void ReelIn(){

		if (ballOnHook != null) {


			if(lowerPondController!=null){
			lowerPondController.TransferOutPond(ballOnHook);
			}

			timeUntilBallDrop=0;

			ballOnHook.attemptKnockOver(1, true);
			ballOnHook.rb.velocity = Vector3.zero;
			ballOnHook.rb.angularVelocity = Vector3.zero;


			Rugs.SFXController.Play("POND_ROD_REEL_IN_FISH", ballHat.wearer.audioSource);

		}


		// The rod offset yanks away from the hook.
		castingTimer = -4;
		casting = false;
		Vector2 to = new Vector2(hookObj.transform.position.x,hookObj.transform.position.z);
		to.x -= this.transform.position.x;
		to.y -= this.transform.position.z;

		to.Normalize();
		rodTipOffset.x = -to.x*4;
		rodTipOffset.z = -to.y*4;

	}


	/// <summary>
	/// Delay before the pole starts growing after the hat is fully on.
	/// </summary>
	private float waitBeforeChangingLength;

	private float castingTimer;
	private int castingStage=0;
	private bool casting;


	private void NotifyHatOn(){


	}
	private void NotifyHatFullyOn(){
		anim.SetBool("HatOn",true);

		Rugs.SFXController.Play("POND_ROD_HAT_ON", ballHat.wearer.audioSource);

		targetPoleLength = poleLengthFull;
		waitBeforeChangingLength = 0.55f;
		castingTimer=0;

	}
	private void NotifyHatOff(){
		
		// Cleared before ReelIn, so removing the hat neither transfers nor knocks over the hooked
		// ball.
		if (ballOnHook != null) {
			ballOnHook.rb.velocity = Vector3.zero;
			ballOnHook = null;
		}
		if(casting){
			ReelIn();
		}
		anim.SetBool("HatOn",false);

		Rugs.SFXController.Play("POND_ROD_HAT_OFF", ballHat.wearer.audioSource);

		// Target 0 retracts at rate 3; the rod, hook and thread hide once the length drops below
		// 0.1.
		targetPoleLength = 0;
	}


	Vector3 tv;
}
