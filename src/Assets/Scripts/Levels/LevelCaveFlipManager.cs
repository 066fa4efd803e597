/*
 * Mirrors the play area between floor and ceiling whenever the white ball rises above
 * WhiteBallTriggerY, with a 2-second cooldown between flips. A flip reflects the tracked ball
 * positions, reverses the white ball's velocity, toggles the listed rotations, and moves the stage
 * sideways. Every frame it also copies newly added table pockets as markers under the ceiling and
 * rebuilds the ceiling collider after a delay. It also caps the white ball's speed near the side
 * walls. Once the black ball is potted it is no longer reflected, and the stage cannot flip back
 * from the flipped side.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelCaveFlipManager : MonoBehaviour {
	public float ceilingHeight = 25;
	public Camera cam;
	Vector3 startCameraPosition;
	Quaternion startCameraRotation;
	Quaternion quarternion180;
	
	bool flipped = false;		
	
	Animator anim;

	List<Transform> rotatePositions;
	public Transform[] rotateRotations;
	List<Rigidbody> rotateForce;

	List<GameObject> ceilingHoleMarkers;
	public Transform moveableStage;
	public Transform ceilingTransform;
	CloneMesh ceilingCloneMesh;
	int holeCount = 0;
	public float WhiteBallTriggerY = 15f;

	float timeUntilFlip = 2f;
	/// <summary>
	/// Update adds the frame time before checking for more than 2, so the first flip can happen one
	/// frame after the trigger height is reached.
	/// </summary>
	float timeSinceSplit = 2f;

	/// <summary>
	/// When flipped, the stage is placed this far along negative x.
	/// </summary>
	float moveableStageDistanceX = 135f;

	AudioSource audioSource;

    public BallHat theMainHat;

	// Use this for initialization
	void Start () {
		ceilingHoleMarkers = new List<GameObject>();

		quarternion180 = Quaternion.Euler(0, 0, 180);
		startCameraPosition = cam.transform.position;
		anim = cam.GetComponent<Animator>();
		rotatePositions = new List<Transform>();
		rotatePositions.Add(BallPerson.WhiteBall1.rb.transform);
		rotatePositions.Add(BallPerson.BlackBall.rb.transform);
		rotateForce = new List<Rigidbody>();
		rotateForce.Add(BallPerson.WhiteBall1.rb);
		ceilingCloneMesh = ceilingTransform.GetComponent<CloneMesh>();

		audioSource = gameObject.AddComponent<AudioSource>();
	}

	public float maxWhiteBallVelocityOnWall = 80;
	bool potted8Ball = false;

	// Update is called once per frame
	void Update () {		
		timeUntilFlip -= Time.deltaTime;
		if(timeUntilFlip <= 0) {
			timeUntilFlip = 5;
		}

		if(!potted8Ball && LevelController.instance.isBlackBallPotted) {
			potted8Ball = true;
			// After this, later flips leave the potted black ball where it is.
			rotatePositions.Remove(BallPerson.BlackBall.rb.transform);
		}

		timeSinceSplit += Time.deltaTime;
		// ToggleFlip sets timeSinceSplit to 0 straight away, so a ball that stays above the
		// trigger flips at most once every 2 seconds.
		if(BallPerson.WhiteBall1.GetY() > WhiteBallTriggerY && timeSinceSplit > 2f) {
			BallPerson.WhiteBall1.StartCoroutine(ToggleFlip());
		}

		// Add new holes
		for(int i = 0; i < holeCount; i++) {
			TablePoly.TableHole ph = TableManager.instance.GetPocket(i);
			ceilingHoleMarkers[i].transform.localScale = ph.holeShading.transform.localScale;
		}
		bool isNewCollider = false;
		// Pockets with an index at or above holeCount are new, and each gets a copy of its
		// shading.
		for(int i = holeCount; i < TableManager.GetPocketCount(); i++) {
			TablePoly.TableHole ph = TableManager.instance.GetPocket(i);
			GameObject ll = Instantiate(ph.holeShading);
			// The offset from the stage becomes the local position, because SetParent with
			// worldPositionStays false keeps it as an offset under the ceiling.
			ll.transform.localPosition = ph.holeShading.transform.position - moveableStage.transform.position;
			ll.transform.SetParent(ceilingTransform, false);

			ceilingHoleMarkers.Add(ll);
			holeCount++;

			isNewCollider = true;
		}

		if(isNewCollider) {
			// Each frame that adds pockets starts its own delayed collider rebuild.
			StartCoroutine(UpdateCeilingHoleCollisionsInXSecond(3f));
		}

		// Ball on wall
		if(Mathf.Abs(BallPerson.WhiteBall1.GetX()) > 54) {
			// Comparing squared values avoids a square root; a speed of 100 with a cap of 80 is
			// rescaled to 80 in the same direction.
			if(BallPerson.WhiteBall1.rb.velocity.sqrMagnitude > maxWhiteBallVelocityOnWall*maxWhiteBallVelocityOnWall) {
				BallPerson.WhiteBall1.rb.velocity = BallPerson.WhiteBall1.rb.velocity.normalized * maxWhiteBallVelocityOnWall;
			}
		}
	} 

	IEnumerator UpdateCeilingHoleCollisionsInXSecond(float delay) {
		yield return new WaitForSeconds(delay);
		ceilingCloneMesh.UpdateMeshCollider();
	}
	
	IEnumerator ToggleFlip() {
		// Once the black ball is potted, a flipped stage stays flipped.
		if(potted8Ball && flipped) {
			yield break;
		}
		// RESET THINGS
		timeSinceSplit = 0;

		anim.Play("Spin", 0, 0);
		Rugs.SFXController.Play("CAVE_SPIN", LevelController.instance.audioSourceNoneLooping, -1f, -1f, false);

		flipped = !flipped;

		WhiteBallController.P1.ClearTrail();

		SpinSpecialTransforms();

		// Change this last
		if(flipped) {
			moveableStage.transform.position = Vector3.left * moveableStageDistanceX;
            theMainHat.autoPickup = true;
		}
		else {
			moveableStage.transform.position = Vector3.zero;
            theMainHat.autoPickup = false;
            theMainHat.RemoveHat();
        }

		yield return new WaitForEndOfFrame();
		
		WhiteBallController.P1.ClearTrail();
	}

	/// <summary>
	/// Positions reflect through x = 0 and across ceilingHeight; with 25, a ball at (10, 3) moves
	/// to (-10, 22), and a second call puts it back. Velocity has x and y negated, and z is kept.
	/// Any z angle above 100 becomes 0 and anything else becomes 180, so each flip toggles the
	/// rotation.
	/// </summary>
	void SpinSpecialTransforms() {
		for(int i = 0; i < rotatePositions.Count; i++) {		
			Vector3 local = rotatePositions[i].transform.position;
			local.x = -local.x;
			local.y = ceilingHeight - local.y;
			rotatePositions[i].transform.position = local;
		}
		for(int i = 0; i < rotateForce.Count; i++) {
			Vector3 local = rotateForce[i].velocity;
			local.x = -local.x;
			local.y = -local.y;
			rotateForce[i].velocity = local;
		}
		for(int i = 0; i < rotateRotations.Length; i++) {	
			Vector3 local = rotateRotations[i].transform.eulerAngles;
			if(local.z > 100) {
				local.z = 0;
			}
			else {
				local.z = 180;
			}
			rotateRotations[i].transform.eulerAngles = local;
		}
	}


}
