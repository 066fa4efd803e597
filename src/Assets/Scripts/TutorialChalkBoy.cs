/*
 * Animates a figure's legs procedurally. Each ChalkBoyLeg moves its foot sprite either along a
 * sine arc to a raycast ground point (stepping) or in a looping wiggle (prone). It then bends a
 * knee and writes foot, knee and hip into a three-point RugsPolyLine. Every frame the component
 * ticks all legs and tilts the body by the stepping leg's hip rotation. While Walking, once the
 * body has moved minDistanceBeforeStep in XZ and no leg is mid-step, it starts a step with the
 * trailing foot. SetState switches all legs between modes.
 */
using UnityEngine;
using Rugs;

public class TutorialChalkBoy : MonoBehaviour {

	public float minDistanceBeforeStep = 7f;
	internal ChalkBoyStates currentState = ChalkBoyStates.other;
	
	
	[System.Serializable]
	public class ChalkBoyLeg {
		public RugsPolyLine legPoly;
		public SpriteRenderer footSprite;	
		public Transform hipAttachment;	
		public float hipRotationMultiplier = 15f;
		internal float hipRotation = 15f;
		public float legLength;
		internal AudioSource audioSource;
		private float sinStore;
		internal Vector3 kneePosition;
		private Ray ray = new Ray();
		private Vector3 stepStart;
		private Vector3 stepEnd;
		private float stepHeight = 4f;
		public float stepDistance = 3f;
		public float stepSeed = 2f;
		private Vector3 tv;
		private Vector3 tvKnee;
		private Vector3 tvFoot;
		private Vector3 tvHip;
		internal Vector3 targetFootPosition;
		private RaycastHit hit;
		internal float stepPhase;
		private bool stepping;
		private Vector3 stepDirection;

		public State state;
		private bool firstUpdate = true;

		public enum State {
			Stepper,
			ProneWiggle
		}

		public void BeginStep(Vector3 _stepDirection) {
			// The ray is cast down from a point stepDistance ahead of the hip. If nothing is hit
			// within 30 units, no step starts and the foot stays where it is.
			ray.origin = hipAttachment.position +_stepDirection * stepDistance;
			ray.direction = Vector3.down;
			if (Physics.Raycast(ray, out hit, 30f)) {
				stepping = true;
				stepEnd = hit.point + Vector3.up * 1f;
				stepStart = footSprite.transform.position;
				stepPhase = 0f;
			}
		}
		public bool Update() {
			if (state == State.ProneWiggle) {
				// In prone mode the phase runs twice as fast. The foot target sits 5 units down
				// and 5 units against the hip's right, scaled between 0.7 and 1.0 by the sine.
				stepPhase += Time.deltaTime * stepSeed * 2f;
				sinStore = Mathf.Sin(stepPhase * Mathf.PI);
				tv = hipAttachment.position + ((hipAttachment.up) * -5f + (hipAttachment.right) * -5f) * (0.85f + sinStore * 0.15f);
				
				// The first update snaps the foot into place. After that it moves at most 120
				// units per second.
				if (firstUpdate) {
					tvFoot = tv;
					firstUpdate = false;
				} else {
					tvFoot = Vector3.MoveTowards(footSprite.transform.position, tv, Time.deltaTime * 120f);	
				}
				

				footSprite.transform.position = tvFoot;

				tv.x = 0f;
				tv.y = 0f;
				// tvKnee here still holds the previous frame's knee, because it is recomputed
				// below.
				tv.z = RugsUtilities.getAngleXZ(tvFoot - tvKnee);
				footSprite.transform.localEulerAngles = tv;

			} else {
				if (stepping) {
					stepPhase += Time.deltaTime * stepSeed;
					// The phase advances by stepSeed per second, so a step takes 1/stepSeed s (0.5
					// s at the default 2). Clamping lands the final frame exactly on stepEnd.
					stepping = (stepPhase < 0.999f);
					stepPhase = Mathf.Clamp01(stepPhase);

					sinStore = Mathf.Sin(stepPhase * Mathf.PI);

					// sin(phase·π) peaks at mid-step. For example, phase 0.5 lifts the foot
					// stepHeight (4) and sets the hip rotation to 15 at the defaults.
					tv = Vector3.up * stepHeight * sinStore;
					tvFoot = Vector3.Lerp(stepStart, stepEnd, stepPhase) + tv;
					footSprite.transform.position = tvFoot;
					hipRotation = sinStore * hipRotationMultiplier;

					tv.x = 0f;
					tv.y = 0f;
					tv.z = sinStore * 20f;
					footSprite.transform.localEulerAngles = tv;

					if (stepping == false) {
						SFXController.Play("TUTORIAL_INSTRUCTOR_STEP", audioSource);
					}
				} else {
					tvFoot = footSprite.transform.position;
					// A resting foot's tilt eases back toward zero.
					footSprite.transform.localEulerAngles = Vector3.Lerp(footSprite.transform.localEulerAngles, Vector3.zero, Time.deltaTime * 20f);
				}

			}
			

			
			tvHip = (hipAttachment.position);
			tvKnee = tvFoot - tvHip;

			tvKnee *= 0.5f;
			// The knee is the hip–foot midpoint pushed along the hip's right, more when the foot
			// is close. For example, with legLength 10 and the foot 8 below the hip, the
			// half-vector is 4, so the push is 10·0.5·(1−0.4) = 3.
			tvKnee += hipAttachment.right * legLength * 0.5f * (1f - Mathf.Clamp01(tvKnee.magnitude / legLength));	
			tvKnee += tvHip;

			// Point indices 0, 1 and 2 are foot, knee and hip, converted into the polyline's local
			// space.
			legPoly.MovePointTo(legPoly.transform.InverseTransformPoint(tvFoot), 0);
			legPoly.MovePointTo(legPoly.transform.InverseTransformPoint(tvKnee), 1);
			legPoly.MovePointTo(legPoly.transform.InverseTransformPoint(tvHip), 2);

			return stepping;
		}
	}
	public ChalkBoyLeg[] legs;
	public float heightFromFloor;

	internal enum ChalkBoyStates {
		Walking,
		Prone,
		other
	}

	private Vector3 targetWalkToPosition;
	private Vector3 positionLastStepStart;
	private Vector3 tv;
	public Transform cubeBody;
	internal Quaternion bodyBaseRotation;
	public bool disableRotation;
	private int currentLeg;
	private float hipRotation;

	internal Animator anim;
	private AudioSource audioSource;

	// Use this for initialization
	void Awake () {
		anim = GetComponent<Animator>();
		audioSource = gameObject.AddComponent<AudioSource>();
		// All legs share the one AudioSource added in Awake, so it exists before Start or SetState
		// use it.
		for (int i = 0; i < legs.Length; i++) {
			legs[i].audioSource = audioSource;
		}
	}

	void Start() {
		positionLastStepStart = cubeBody.position;
		currentLeg = -1;
		bodyBaseRotation = cubeBody.rotation;
	}

	internal void SetState(ChalkBoyStates newState) {
		// Repeating the current state does nothing, so legs are not restarted.
		if (currentState == newState)
			return;

		currentState = newState;

		switch (currentState) {
			case ChalkBoyStates.Walking:
				positionLastStepStart = cubeBody.position;
				for (int i = 0; i < legs.Length; i++) {
					legs[i].state = ChalkBoyLeg.State.Stepper;
					// A zero direction makes each leg re-plant straight below its hip.
					legs[i].BeginStep(Vector3.zero);
				}
			break;

			case ChalkBoyStates.Prone:
				for (int i = 0; i < legs.Length; i++) {
					legs[i].state = ChalkBoyLeg.State.ProneWiggle;
					// The starting phases are staggered by i·π, so the legs do not wiggle in sync.
					legs[i].stepPhase = i * Mathf.PI;
				}
			break;
		}

	}

	// Update is called once per frame
	void Update () {
		bool doingSomething = false;
		for (int i = 0; i < legs.Length; i++) {
			if (legs[i].Update()) {
				doingSomething = true;
				// If several legs are stepping, the last one in array order sets the body tilt.
				hipRotation = legs[i].hipRotation;
			}
		}

		if (disableRotation==false) {
			// The x tilt is applied on top of the base rotation captured in Start.
			cubeBody.rotation = (Quaternion.Euler(hipRotation, 0f, 0f) * bodyBaseRotation);
		}

		if (currentState==ChalkBoyStates.Walking && doingSomething==false && 
				RugsUtilities.Vector3XZSqrDistance(positionLastStepStart, cubeBody.position) > (minDistanceBeforeStep*minDistanceBeforeStep)) {

			currentLeg = (currentLeg + 1) % legs.Length;

			tv = (cubeBody.position - positionLastStepStart);
			// The foot furthest from a point far ahead along the movement is the trailing foot,
			// and that one steps next.
			currentLeg = GetFurthestFootIndex(cubeBody.position + tv * 100f);

			legs[currentLeg].BeginStep(tv.normalized);
			positionLastStepStart = cubeBody.position;
		}
	}

	/// <summary>
	/// Uses squared XZ distance. On ties the earlier index wins.
	/// </summary>
	private int GetClosestFootIndex(Vector3 pos) {
		float minDist = 1000000;
		int returnIndex = 0;
		for (int i = 0; i < legs.Length; i++) {
			float dist = RugsUtilities.Vector3XZSqrDistance(pos, legs[i].footSprite.transform.position);
			if (dist < minDist) {
				minDist = dist;
				returnIndex = i;
			}
		}
		return returnIndex;
	}
	private int GetFurthestFootIndex(Vector3 pos) {
		// Starting at 0 means index 0 is returned when every foot sits exactly on the point.
		float maxDist = 0;
		int returnIndex = 0;
		for (int i = 0; i < legs.Length; i++) {
			float dist = RugsUtilities.Vector3XZSqrDistance(pos, legs[i].footSprite.transform.position);
			if (dist > maxDist) {
				maxDist = dist;
				returnIndex = i;
			}
		}
		return returnIndex;
	}
	/// <summary>
	/// Plays a named sound through the figure's shared AudioSource.
	/// </summary>
	public void PlaySound(string soundName)
	{
		SFXController.Play(soundName, audioSource);
	}
}
