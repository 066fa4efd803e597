/*
 * Animates a giant golfer whose feet step between footstep markers and whose putter hand chases
 * nearby balls, then swings at them. Update decides only while animator layer 0 is in Idle. The
 * feetIdle and clubIdle flags, cleared and restored by the coroutines, stop a new foot or club
 * move from starting over a running one. Balls inside the trigger collect in BallsInZone, and
 * OnPutterApex strikes that whole list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GiantGolfer : MonoBehaviour {

	enum AnimLayers {
		Club = 0,
		LeftFoot = 1,
		RightFoot = 2
	}
	
	public Transform LeftFoot;
	public Transform RightFoot;
	public Transform LeftShadow;
	public Transform RightShadow;
	public Transform PutterHand;

	public float PuttForce = 100f;

	Animator animator;
	float LeftFootWaitFor = 0;
	float RightFootWaitFor = 0;
	/// <summary>
	/// Filled and emptied by the trigger callbacks; a non-empty list starts a swing, and
	/// OnPutterApex hits every entry.
	/// </summary>
	List<BallPerson> BallsInZone = new List<BallPerson>();
	public Transform[] Footsteps;
	Transform leftFootFootstep;
	Transform rightFootFootstep;
	/// <summary>
	/// True means the left foot moves next; it flips only when a step actually starts.
	/// </summary>
	bool footFlipFlop = false;
	float PutterHandYOffset;
	Collider LeftFootCollider;
	Collider RightFootCollider;

	public float MinFootWait = 5;
	public float FootChance = 0.01f;
	public float FootstepDuration = 3.0f;
	public float FootstepHeight = 30.0f;
	public float BallWhackRadius = 60.0f;
	public float LegLiftPause = 3.0f;
	public float LegLiftDuration = 5.0f;
	public float LegLiftHeight = 15.0f;

	bool feetIdle = true;
	bool clubIdle = true;

	/// <summary>
	/// Midpoint between the feet, used as the origin for ball distances and footstep choice.
	/// </summary>
	Vector3 Centre {
		get {
			return (RightFoot.transform.position + LeftFoot.transform.position) * 0.5f;
		}
	}

	void Awake() {
		animator = GetComponent<Animator>();
	}
	
	void Start() {
		PutterHandYOffset = PutterHand.position.y;
		LeftFootCollider = LeftFoot.GetComponentInChildren<Collider>();
		RightFootCollider = RightFoot.GetComponentInChildren<Collider>();
	}
	
	void Update() {
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
			//IDLE
			
			if(BallsInZone.Count > 0 && feetIdle && clubIdle) {
				animator.Play("Swing");

				// The ray is cast at height 5 along the hand's forward. The left foot is tested
				// first, and whichever foot it hits is lifted out of the way.
				Vector3 pos = PutterHand.position;
				pos.y = 5;
				Ray putterRay = new Ray(pos, PutterHand.forward);
				RaycastHit hit;
				if(LeftFootCollider.Raycast(putterRay, out hit, 1000)) {
					Debug.Log("left foot in the way");
					StartCoroutine(LiftLeg(LeftFoot));
				} else if(RightFootCollider.Raycast(putterRay, out hit, 1000)) {
					Debug.Log("right foot in the way");
					StartCoroutine(LiftLeg(RightFoot));
				}
			} else {

				if(feetIdle && clubIdle) {
					BallPerson closestBalllPerson = null;
					// The search compares squared distances, so a radius of 60 admits balls up to
					// 3600 away in squared units, and the nearest ball wins.
					float closest = BallWhackRadius * BallWhackRadius;
					for (int i=0; i<BallManager.Instance.ballPersonList.Count; i++) {
						BallPerson baller = BallManager.Instance.ballPersonList[i];
						float dist = (Centre - baller.GetPosition()).sqrMagnitude;
						if (dist < closest) {
							closest = dist;
							closestBalllPerson = baller;
						}
					}
					
					if(closestBalllPerson != null) {
						// The club heads 10 units behind the ball, against the giant's forward, at
						// the hand's starting height.
						Vector3 PickUp = closestBalllPerson.GetPosition() - transform.forward * 10;
						PickUp.y = PutterHandYOffset;
						StartCoroutine(MoveClubTo(PickUp));
					}
				}


				// StartCoroutine runs MoveClubTo up to its first yield straight away, so a club
				// move started just above has already cleared clubIdle and no foot starts this
				// frame.
				if(clubIdle) {

					//LEFT
					if(footFlipFlop) {
						if(feetIdle) {
							LeftFootWaitFor += Time.deltaTime;
							// The roll happens every frame, so the odds depend on frame rate: at
							// 60 fps with FootChance 0.01, a waiting foot starts about 0.6 steps
							// per second on average.
							if(LeftFootWaitFor > MinFootWait && UnityEngine.Random.value < FootChance) {
								Transform nextFootstep = GetNextFootstep();
								if(nextFootstep != null) {
									StartCoroutine(MoveFootTo(LeftFoot, nextFootstep));
									leftFootFootstep = nextFootstep;
									footFlipFlop = !footFlipFlop;
								}
							}
						} else {
							LeftFootWaitFor = 0;
						}
					}
					
					//RIGHT
					else {
						if(feetIdle) {
							RightFootWaitFor += Time.deltaTime;
							if(RightFootWaitFor > MinFootWait && UnityEngine.Random.value < FootChance) {
								Transform nextFootstep = GetNextFootstep();
								if(nextFootstep != null) {
									StartCoroutine(MoveFootTo(RightFoot, nextFootstep));
									rightFootFootstep = nextFootstep;
									footFlipFlop = !footFlipFlop;
								}
							}
						} else {
							RightFootWaitFor = 0;
						}
					}
				}
			}
		}
	}

	IEnumerator LiftLeg(Transform foot) {

		feetIdle = false;

		// The foot holds still for LegLiftPause, then rises and falls over LegLiftDuration.
		float duration = LegLiftPause + LegLiftDuration;
		float t = 0;
		Vector3 startPos = foot.position;
		while(t < duration) {
			t += Time.deltaTime;
			if(t > LegLiftPause) {
				float delta = (t - LegLiftPause) / LegLiftDuration;
				Vector3 pos = foot.position;
				// The height is absolute and follows half a sine: with pause 3 and duration 5, at
				// t = 5.5 the delta is 0.5 and y equals LegLiftHeight.
				pos.y = Mathf.Sin(delta * Mathf.PI) * LegLiftHeight;
				foot.position = pos;
			}
			yield return null;
		}
		foot.position = startPos;

		feetIdle = true;
	}

	/// <summary>
	/// Picks the footstep nearest Centre that lies on WhiteBall1's side, where the dot product is
	/// above zero. Returns null when every candidate is occupied or lies behind.
	/// </summary>
	Transform GetNextFootstep() {
		Transform nextFootstep = null;
		float bestScore = float.MaxValue;
		BallPerson basis = BallPerson.WhiteBall1;
		for(int i=0; i<Footsteps.Length; i++) {
			Transform footstep = Footsteps[i];
			Vector3 stepDir = footstep.position - Centre;
			Vector3 ballDir = basis.GetPosition() - Centre;
			float dot = Vector3.Dot(stepDir, ballDir);
			float sqrDist = stepDir.sqrMagnitude;
			// Skipping both feet's current footsteps keeps the two feet from landing on the same
			// marker.
			if(leftFootFootstep != footstep && rightFootFootstep != footstep && dot > 0 && sqrDist < bestScore) {
				nextFootstep = footstep;
				bestScore = sqrDist;
			}
		}
		return nextFootstep;
	}

	IEnumerator MoveFootTo(Transform foot, Transform nextFootstep) {
		Debug.Log("move foot " + foot.name + " to " + nextFootstep.name);

		feetIdle = false;

		float t = 0;
		Vector3 startPos = foot.transform.position;
		Quaternion startRot = foot.transform.rotation;
		while(t < FootstepDuration) {
			t += Time.deltaTime;
			float delta = t / FootstepDuration;
			
			Vector3 position = foot.position;
			Quaternion rotation = Quaternion.Lerp(startRot, nextFootstep.transform.rotation, delta);
			position.x = Mathf.Lerp(startPos.x, nextFootstep.transform.position.x, delta);
			position.z = Mathf.Lerp(startPos.z, nextFootstep.transform.position.z, delta);
			// The foot arcs along half a sine from the ground up to FootstepHeight and back, at
			// absolute height.
			position.y = Mathf.Sin(Mathf.PI * delta) * FootstepHeight;
			foot.rotation = rotation;
			foot.position = position;
			
			yield return null;
		}
		// The final frame's delta can exceed 1, so the foot is snapped exactly onto the marker.
		foot.position = nextFootstep.transform.position;
		foot.rotation = nextFootstep.transform.rotation;

		feetIdle = true;
	}

	/// <summary>
	/// Uses FootstepDuration for its timing and arcs up to twice FootstepHeight above the target
	/// height before landing on it.
	/// </summary>
	IEnumerator MoveClubTo(Vector3 position) {
		Debug.Log("move club to " + position);

		clubIdle = false;

		float t = 0;
		Vector3 startPos = PutterHand.position;
		while(t < FootstepDuration) {
			t += Time.deltaTime;
			float delta = t / FootstepDuration;
			
			Vector3 nowPosition = PutterHand.position;
			nowPosition.x = Mathf.Lerp(startPos.x, position.x, delta);
			nowPosition.z = Mathf.Lerp(startPos.z, position.z, delta);
			nowPosition.y = position.y + Mathf.Sin(Mathf.PI * delta) * FootstepHeight * 2.0f;
			PutterHand.position = nowPosition;
			
			yield return null;
		}
		PutterHand.position = position;

		clubIdle = true;
	}

	private void OnTriggerEnter (Collider collider) {
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollider(collider);
		if (ballPerson != null) {
			// No duplicate check is made; Remove drops only one matching entry per exit.
			BallsInZone.Add(ballPerson);
		}
	}

	private void OnTriggerExit (Collider collider) {
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollider(collider);
		if (ballPerson != null) {
			BallsInZone.Remove(ballPerson);
		}
	}

	/// <summary>
	/// Applies PuttForce as an impulse along the giant's forward to every ball in the zone and
	/// tries to knock each one over.
	/// </summary>
	void OnPutterApex() {
	
		for (int i=0; i<BallsInZone.Count; i++) {
			BallPerson ballPerson = BallsInZone[i];
			ballPerson.rb.AddForce(transform.forward * PuttForce, ForceMode.Impulse);
			ballPerson.attemptKnockOver(PuttForce, true);
		}

	}
}
