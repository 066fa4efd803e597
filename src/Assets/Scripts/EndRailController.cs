/*
 * Runs the start and end of a rail section around the white ball. Start points the camera at this
 * object's sphere collider, freezes the ball for one second while the full-screen overlay fades to
 * transparent black over 1.5 s, and listens for the ball's trigger entries. The first trigger
 * other than the start collider runs EndSequence, which holds the ball scared in place for two
 * seconds, plays a drop sound, flings it up and sideways, and two seconds later loads the
 * underground final showdown level.
 */
using UnityEngine;
using System.Collections;

public class EndRailController : MonoBehaviour {

	SphereCollider startCameraCollider;
	public SphereCollider endCameraPosition;

	bool endingTriggered;

	public CameraTrackWithOptionalValues cameraTracker;
	
	// Use this for initialization
	void Start () {
		startCameraCollider = GetComponent<SphereCollider>();
		CameraManager.instance.SetSoloTarget(startCameraCollider);
		StartCoroutine(StartSequence());
		BallPerson.WhiteBall1.OnDelegateTriggerEnter += WhiteBallTriggerEnter;
		endingTriggered = false;
	}

	IEnumerator StartSequence(){
		BallPerson.WhiteBall1.freeze = true;

		Color newFullscreen = Color.black;
		newFullscreen.a = 0;
		VignetteController.instance.TweenToFullScreenOverlayColor(newFullscreen, 1.5f, 0);

		yield return new WaitForSeconds(1f);
		BallPerson.WhiteBall1.freeze = false;
		yield return new WaitForSeconds(0.2f);
	}

	void WhiteBallTriggerEnter(Collider col){
		// endingTriggered is set before the coroutine's first yield, so repeated trigger entries
		// start at most one ending.
		if (col != startCameraCollider && !endingTriggered)
		{
			StartCoroutine(EndSequence(endCameraPosition));
		}
	}

	IEnumerator EndSequence(Collider col){
		BallPerson.WhiteBall1.freeze = true;
		endingTriggered = true;
		BallPerson.WhiteBall1.rb.isKinematic = true;
		
		BallPerson.WhiteBall1.forceIsOnTableTrue = true;
		BallPerson.WhiteBall1.MakeBallStand(true);
		BallPerson.WhiteBall1.lookAtThis = cameraTracker.transform;
		BallPerson.WhiteBall1.playFaceAnimation("ScaredStuck");
		BallPerson.WhiteBall1.whiteBallController.disablePlayerControl = true;
		cameraTracker.easeToeaseFromPosition = true;
		
		yield return new WaitForSeconds(2);
		
		Rugs.SFXController.Play("LEVEL_UNDERGROUND_DROPTOBOSS", Rugs.RugsGlobals.Instance.audioSource);
		
		BallPerson.WhiteBall1.freeze = false;
		BallPerson.WhiteBall1.rb.isKinematic = false;
		BallPerson.WhiteBall1.forceIsOnTableTrue = false;
		BallPerson.WhiteBall1.KnockOver();
		// Launch velocity (5, 10, 1): mostly upward with some push along x.
		BallPerson.WhiteBall1.rb.velocity = Vector3.up * 10 + Vector3.right * 5 + Vector3.forward * 1;
		
		yield return new WaitForSeconds(2);
		
		GameController.LoadLevelFromFileName("level_underground_finalShowdown");
	}

	// Update is called once per frame
	void Update () {
	
	}
}
