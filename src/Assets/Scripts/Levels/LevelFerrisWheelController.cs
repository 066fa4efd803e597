/*
 * Runs a level on a spinning ferris wheel. Each physics step pushes active balls toward negative
 * z, keeps them rolling, and wraps them between the x limits, while the wheel turns about y at an
 * eased speed. When the black ball becomes active it is launched, and one arm of the wheel
 * detaches and falls through iTween. Once the black ball is potted, a timed coroutine starts the
 * wheel's collapse toward a dead position and rotation and then disables all cabin passengers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelFerrisWheelController : MonoBehaviour {
	public static LevelFerrisWheelController instance = null;
	public Transform[] cabins;
	BallPersonCarriage[] cabinEasers;
	public RugsElasticEaserFloat defaultEase;
	Vector3 tv;
	public Transform mainFerrisWheelTransform;
	public float floorY = -76.6f;
	public float MaxX = 150;
	public float MinX = -150;
	public AudioSource audioSource;

	public RugsElasticEaserFloat ferrisWheelSpeed;

	public Vector3 ferrisDeadRotation;
	public Vector3 ferrisDeadPosition;

	bool begunkillingFerris = false;
	bool killingFerris = false;
	Quaternion ferrisDeadQuart;

	bool droppedArm = false;

	internal void SetRandomSpeed() {
		// The new speed is between 8 and 60 with the opposite sign to the current one, so a
		// current of 10 gives a target between -8 and -60.
		ferrisWheelSpeed.target = Random.Range(8f, 60f);
		if(ferrisWheelSpeed.current > 0f) {
			ferrisWheelSpeed.target *= -1;
		}
		Rugs.SFXController.Play("FERRIS_WHEEL_CHANGING_DIRECTION", audioSource, -1f, -1f, false);
	}

	void Awake() {
		begunkillingFerris = false;
		killingFerris = false;
		instance = this;
	}

	void OnDispose() {
		instance = null;
	}

	// Use this for initialization
	void Start () {
		// Prevents flat aim direction
		WhiteBallControlAdjusterHorizontalOnly wcAgh = new WhiteBallControlAdjusterHorizontalOnly();
		wcAgh.updateAim = false;
		WhiteBallController.P1.controlAdjuster = wcAgh;


		cabinEasers = new BallPersonCarriage[cabins.Length];
		// Each cabin's carriage takes the default spring settings and rests at 0.
		for(int i = 0; i < cabins.Length; i++) {
			BallPersonCarriage c = cabins[i].GetComponentInChildren<BallPersonCarriage>();
			c.elasticEaseZ.dampening = defaultEase.dampening;
			c.elasticEaseZ.v1 = defaultEase.v1;
			c.elasticEaseZ.target = 0;
			cabinEasers[i] = c;
		}
		tv = Vector3.zero;
		// Tilts every ball's sprite container 80 degrees about x.
		tv.x = 80;

		for(int i = 0; i < BallManager.GetBallCount(); i++) {
			BallPerson bp = BallManager.GetBall(i);
			bp.spriteContainer.transform.localEulerAngles = tv;
			bp.disableBehaviours = true;
		}

		BallPerson.BlackBall.attemptKnockOver(1f, true);
		BallPerson.BlackBall.animator.SetFloat("Speed", 0);
		BallPerson.BlackBall.HoldRoll = true;
		BallPerson.BlackBall.freeze = true;
		BallPerson.BlackBall.playAnimation(KEY.Sitting);

		// Setting target and current to the same value makes the wheel start at 10 with no easing.
		ferrisWheelSpeed.target = ferrisWheelSpeed.current = 10f;
		ferrisDeadQuart = Quaternion.Euler(ferrisDeadRotation);
	}

	public void NotifyBlackBallActive(Vector3 position) {
		// droppedArm is set at the start of DropArm, so only the first activation launches the
		// ball.
		if(!droppedArm) { 
			BallPerson.BlackBall.animator.SetFloat("Speed", 0);
			BallPerson.BlackBall.HoldRoll = true;
			BallPerson.BlackBall.freeze = false;

			BallPerson.BlackBall.rb.transform.position = position;
			BallPerson.BlackBall.attemptKnockOver(1f, true);
			// Launch velocity is (-20, 0, 80).
			BallPerson.BlackBall.rb.velocity = Vector3.forward * 80f + Vector3.left * 20f;
			StartCoroutine(DropArm());
		}
	}

	IEnumerator DropArm() {
		droppedArm = true;

		Rugs.SFXController.Play("FERRIS_WHEEL_8BALL_ACTIVE", audioSource, -1f, -1f, false);

		yield return new WaitForSeconds(2.1f);

		Transform newChild = mainFerrisWheelTransform.GetChild(0);
		// Unparenting the first child stops it turning with the wheel before it is tweened away.
		newChild.SetParent(null);

		tv.x = 55.9f;
		tv.y = 0;
		tv.z = -74.4f;

		Hashtable easeValues = new Hashtable();
		easeValues.Add("position", tv);
		easeValues.Add("easetype", iTween.EaseType.easeOutBounce);
		easeValues.Add("time", 3f);
		easeValues.Add("delay", 0.5f);
		iTween.MoveTo(newChild.gameObject, easeValues);
		
		easeValues.Clear();
		easeValues.Add("rotation", Vector3.up * -10f);
		easeValues.Add("easetype", iTween.EaseType.easeInOutElastic);
		easeValues.Add("time", 2f);
		iTween.RotateTo(newChild.gameObject, easeValues);

		yield return new WaitForSeconds(1f);
		BallPersonCarriage bpc = newChild.GetComponentInChildren<BallPersonCarriage>();	
		if(bpc != null) {
			bpc.disablePeople = true;
		}

		yield return new WaitForSeconds(1.1f);

		// The table was cleared earlier and delay is not added again, so this final swing starts
		// at once.
		easeValues["time"] = 4f;
		easeValues["rotation"] = Vector3.up * 40f;
		easeValues["easetype"] = iTween.EaseType.easeInOutElastic;
		iTween.RotateTo(newChild.gameObject, easeValues);
	}

	IEnumerator FinishLevel() {
		// The flag is set before the first wait so FixedUpdate starts this coroutine only once.
		// Collapse begins 3.1 seconds in, and passengers are disabled 1.1 seconds after that.
		begunkillingFerris = true;
		yield return new WaitForSeconds(2.5f);
		Rugs.SFXController.Play("FERRIS_WHEEL_ENDING_FALL", audioSource, -1f, -1f, false);
		yield return new WaitForSeconds(0.6f);
		killingFerris = true;
		yield return new WaitForSeconds(1.1f);
		for(int i = 0; i < cabinEasers.Length; i++) {
			cabinEasers[i].disablePeople = true;
		}
	}

	void FixedUpdate() {
		for(int i = 0; i < BallManager.GetBallCount(); i++) {
			BallPerson bp = BallManager.GetBall(i);
			// Balls get no push or wrap for the first 2 seconds after the level loads.
			if(!bp.freeze && bp.isOnTable() && Time.timeSinceLevelLoad > 2f) {
				bp.rb.AddForce(0, 0, -200);

				bp.HoldRoll = true;

				// HoldRoll was just set, so this only checks whether the roll clip is already
				// playing.
				if(bp.currentAnimatorClipHashName != KEY.Roll && bp.HoldRoll) {
					bp.attemptKnockOver();
				}
				// Teleport to the other side
				if(bp.GetX() > MaxX) {
					tv = bp.GetPosition();
					tv.x = MinX + bp.GetX() - MaxX;
					bp.rb.transform.position = tv;
					if(bp.playerControlled) {
						bp.whiteBallController.ClearTrail();
					}
				}
				else if(bp.GetX()  < MinX) {
					tv = bp.GetPosition();
					tv.x = MaxX + bp.GetX() - MinX;
					bp.rb.transform.position = tv;
					if(bp.playerControlled) {
						bp.whiteBallController.ClearTrail();
					}
				}
			}
			else {
				bp.HoldRoll = false;
			}
		}

		if(killingFerris) {
			// Moves 45 units and turns 45 degrees per second toward the dead pose.
			mainFerrisWheelTransform.position = Vector3.MoveTowards(mainFerrisWheelTransform.position, ferrisDeadPosition, 45*Time.deltaTime);
			mainFerrisWheelTransform.rotation = Quaternion.RotateTowards(mainFerrisWheelTransform.rotation, ferrisDeadQuart, 45*Time.deltaTime);
		}
		else {	
			if(LevelController.instance.isBlackBallPotted && !begunkillingFerris) {
				StartCoroutine(FinishLevel());
			}

			tv = Vector3.zero;
			tv.x = 90;
			// Reapplying the defaults each step keeps every cabin on defaultEase's current values.
			for(int i = 0; i < cabinEasers.Length; i++) {
				BallPersonCarriage cabinEase = cabinEasers[i];
				cabinEase.elasticEaseZ.dampening = defaultEase.dampening;
				cabinEase.elasticEaseZ.v1 = defaultEase.v1;
			}
			ferrisWheelSpeed.Update();

			tv = mainFerrisWheelTransform.localEulerAngles;
			// Turns the wheel about y by the eased speed in degrees per second.
			tv.y += Time.deltaTime*ferrisWheelSpeed.current;
			mainFerrisWheelTransform.localEulerAngles = tv;
		}
	}
}
