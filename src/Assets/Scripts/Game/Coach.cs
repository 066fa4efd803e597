/*
 * Drives a coach along a chain of nav points while it carries frozen ball-person passengers, then
 * unloads them one at a time. Start freezes every passenger. Each Update pins every still-frozen
 * passenger from passengerEmbarking onward to the tracker with the same index. While Traveling,
 * Update moves and turns the coach and spins its wheels, and GetNextNavPoint switches to Arrived
 * on the last segment. Unloading runs through the public NotifyCoachDoorOpen and
 * NotifyBallLeftCoach calls, which knock over, release and redirect passengers in array order.
 */
using UnityEngine;
using System;

public class Coach : MonoBehaviour {
	private Animator anim;

	public string animName;

	public Transform[] navPoints;
	
	public BallPerson[] passengers;
	public Transform[] gotoPoints;

	public bool traveling = false;

	enum CoachState {
		Idling,
		Traveling,
		Arrived,
		DoorsOpening,
		BallsLeaving,
		WaitingForSafety,
		BusEmpty,
	}
	private CoachState currentState;

	public float speed;
	private float targetSpeedPerUnit;
	
	/// <summary>
	/// Starts at -1 so the first GetNextNavPoint call selects the segment from nav point 0 to 1.
	/// </summary>
	private int currentNavPoint;
	private int navPointsTotal;
	
	public Transform frontWheel;
	public Transform frontWheelTurn;
	public Transform backWheel1;
	public Transform backWheel2;
	
	public Transform driverLookAtThis;
	
	private Transform currentTransform;
	private Transform nextTransform;
	private float currentPercent;
	private float distanceBetweenPoints;
	private float currentAngularDistance;
	
	public float countDownToStart;

	/// <summary>
	/// Index of the next passenger to leave; passengers below it have been released and are no
	/// longer pinned.
	/// </summary>
	private int passengerEmbarking;

	private Vector3 tV;
	private Vector3 wheelTurn;

	private Vector3 randomCoachBodyRotationTarget;
	private Vector3 randomCoachBodyRotation;
	private float newRandomRotationTimer;
	private Rigidbody rb;
	private AudioSource audioSource;

	public AudioClip stoppingSound;

	/// <summary>
	/// Indexed in step with passengers, so it needs at least as many entries as there are
	/// passengers.
	/// </summary>
	public GameObject[] trackers = new GameObject[6];

	public string bumpSound = "CARPARK_COACH_HIT";

	void Start(){
		randomCoachBodyRotation = Vector3.zero;
		randomCoachBodyRotationTarget = Vector3.zero;

		anim = GetComponentInParent<Animator>();
		

		navPointsTotal = navPoints.Length;
		currentPercent = 0f;
		currentNavPoint = -1;

		currentState = CoachState.Traveling;
		currentTransform = null;

		targetSpeedPerUnit = 100f;

		wheelTurn = new Vector3(90,0,0);

		rb = GetComponent<Rigidbody>();

		for (int c = 0;c<passengers.Length;c++){
			BallPerson ballPerson = passengers[c];
			ballPerson.freeze = true;
			// The layer is switched back to Ball when NotifyBallLeftCoach releases the passenger.
			ballPerson.rb.gameObject.layer = LayerMask.NameToLayer("BallIgnoreSpecialItem");
		}
		
		audioSource = GetComponent<AudioSource>();
		audioSource.outputAudioMixerGroup = Rugs.SFXController.Instance.mixerGroup;

		passengerEmbarking = 0;
		rb.isKinematic = false;
	}
	
	void Update(){		
		

		for (int c = passengerEmbarking;c<passengers.Length;c++){
			BallPerson ballPerson = passengers[c];
			if (ballPerson.freeze){
				// A standing passenger is placed 2 units lower and 1 unit along world forward from
				// its tracker.
				if (ballPerson.isStanding()){
					ballPerson.rb.transform.position = trackers[c].transform.position + Vector3.down*2 + Vector3.forward;
				} else {
					ballPerson.rb.transform.position = trackers[c].transform.position;
				}
			}
		}

		switch (currentState){
		case CoachState.Idling:
			break;
		case CoachState.Traveling:
			
			
			if (driverLookAtThis!=null){
				// The last passenger looks at driverLookAtThis during the trip; GetNextNavPoint
				// clears this on arrival.
				passengers[passengers.Length-1].lookAtThis = driverLookAtThis;
			}
			
			for (int c = 0;c<passengers.Length;c++){
				BallPerson ball = passengers[c];
				ball.freeze = true;
			}
			
			if (countDownToStart>0){
				countDownToStart -= Time.deltaTime;
				
			} else {
				if (currentTransform==null){
					GetNextNavPoint();
				}

				// Speed ramps up by one per second until it is clamped at 1.
				if (speed < 1f ){
					speed += Time.deltaTime;
					if (speed>=1f){
						speed = 1f;
					}
				}

				// Progress is scaled by segment length, so the coach's world speed stays even: at
				// speed 1 over a 50-unit segment with deltaTime 0.02, the step is
				// (100/50)*0.02*0.25 = 0.01, which is 100 frames per segment.
				currentPercent += (((speed * targetSpeedPerUnit)/distanceBetweenPoints) * Time.deltaTime) * 0.25f;
				if (currentPercent>1f){
					// Subtracting 1 instead of zeroing carries the overshoot into the next
					// segment.
					currentPercent--;
					GetNextNavPoint();
				}
				
				if (nextTransform != null){
					tV = Vector3.Lerp(currentTransform.position, nextTransform.position, currentPercent);
				} else {
					tV = currentTransform.position;
				}
				// Only x and z follow the path; the coach keeps its own height.
				tV.y = transform.position.y;
				transform.position = tV;
				
				float angularDistance = 0f;
				if (nextTransform != null){
					// Yaw is flipped by 180 and pitch zeroed. The yaw gap between the two nav
					// points is smoothed below and steers the front wheel.
					tV = Vector3.Lerp(currentTransform.localEulerAngles, nextTransform.localEulerAngles , currentPercent);
					tV.y -= 180;
					tV.x = 0;
					angularDistance = (currentTransform.localEulerAngles.y - nextTransform.localEulerAngles.y);
					
				} else {
					tV = currentTransform.localEulerAngles;
					tV.y -= 180;
					tV.x = 0;
				}

				newRandomRotationTimer += Time.deltaTime;
				if (newRandomRotationTimer>0.2f){
					newRandomRotationTimer = UnityEngine.Random.Range(0f,0.1f);
					randomCoachBodyRotationTarget.x = UnityEngine.Random.Range(-2f,2f);
					randomCoachBodyRotationTarget.y = 0;
					randomCoachBodyRotationTarget.z = UnityEngine.Random.Range(-0.1f,0.1f);
				}

				randomCoachBodyRotation = Vector3.Lerp(randomCoachBodyRotation, randomCoachBodyRotationTarget, Time.deltaTime*15f);
				
				transform.localEulerAngles = tV;
				
				currentAngularDistance = Mathf.Lerp(currentAngularDistance, angularDistance, Time.deltaTime);
				
				// This is applied per frame and not scaled by deltaTime, so at full speed the
				// wheels turn 7.5 degrees every frame.
				wheelTurn.y -= (speed * targetSpeedPerUnit)*0.075f;
				backWheel1.transform.localEulerAngles = wheelTurn;
				backWheel2.transform.localEulerAngles = wheelTurn;
				
				Quaternion quaterniony = Quaternion.Euler(0,0,wheelTurn.y);
				quaterniony = Quaternion.AngleAxis(-currentAngularDistance*1.5f, Vector3.up) * quaterniony;
				
				frontWheelTurn.transform.localRotation = quaterniony;
				
				
			}
			break;
		case CoachState.Arrived:
			break;
		}
	}
	
	void GetNextNavPoint(){
		currentNavPoint ++;
		// With 4 nav points, the calls at indices 0, 1 and 2 set up the three segments, and the
		// call at index 3 arrives.
		if (currentNavPoint >= (navPointsTotal-1)){
			currentState = CoachState.Arrived;
			
			// Holds the coach on the final nav point, because Update lerps nothing once
			// nextTransform is null.
			currentTransform = nextTransform;
			nextTransform = null;
			anim.SetLayerWeight(1,1f);
			anim.Play("coach_stopping");
			
			audioSource.PlayOneShot(stoppingSound, 0.9f);

			// Being kinematic, the coach stops being pushed by collisions once parked.
			rb.isKinematic = true;

			if (driverLookAtThis!=null){
				passengers[passengers.Length-1].lookAtThis = null;
			}

		} else {
			currentTransform = navPoints[currentNavPoint];
			nextTransform = navPoints[currentNavPoint+1];
			
			distanceBetweenPoints = (currentTransform.position - nextTransform.position).magnitude;
		}
	}
	
	public void NotifyCoachDoorOpen(){
		if (passengerEmbarking < passengers.Length){
			passengers[passengerEmbarking].attemptKnockOver (1f,true);
		}
		
		anim.SetTrigger("PassengerLeave");
	}
	
	public void NotifyBallLeftCoach(){
		
		// Must be called only while passengerEmbarking is below passengers.Length, because
		// passengers is indexed directly here.
		BallPerson p = passengers[passengerEmbarking];
		p.freeze = false;
		p.rb.gameObject.layer = LayerMask.NameToLayer("Ball");
		// Gives a random sideways push of up to 1000 either way, plus 4000 along world z.
		p.rb.AddForce(UnityEngine.Random.Range(-1000f,1000f),0f,4000f);
		if (gotoPoints!=null && gotoPoints.Length > passengerEmbarking){
			p.tempWalkTarget.setTarget(gotoPoints[passengerEmbarking].gameObject);
			p.tempWalkTarget.speed = 22f;
			p.tempWalkTarget.minDist = 2f;
			p.tempWalkTarget.cancelIfKnocked = false;
			p.tempWalkTarget.avoidOtherBalls = true;
			p.tempWalkTarget.notifier = p.EnableHats;
			
			p.requestChangeToCurrentWalkTarget(p.tempWalkTarget);
			// Hats stay off during the walk to the goto point; the walk target's notifier is what
			// turns them back on.
			p.DisableHats();
		}
		
		passengerEmbarking++;
		
		anim.SetTrigger("PassengerLeave");

		
		// Knocks over the next waiting passenger so that it is the one released on the following
		// call.
		if (passengerEmbarking < passengers.Length){
			passengers[passengerEmbarking].attemptKnockOver (1f,true);
		}
	}
	
	

	void OnCollisionEnter(Collision collision) {
		BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollision(collision);
		if (ballPerson!=null){
			
			// Only a rolling ball faster than 10 sets off the bump animation and sound.
			if (!ballPerson.isStanding() && ballPerson.speed>10){
				anim.SetTrigger("Bumped");
			Rugs.SFXController.Play(bumpSound, audioSource);
			}
		}
	}
}
