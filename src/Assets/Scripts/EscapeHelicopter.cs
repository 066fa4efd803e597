/*
 * Single-instance helicopter that carries off the winning ball. Activate, accepted only once,
 * plays the animation, takes control from the ball and makes it jump; from then LateUpdate keeps
 * the helicopter at the ball's position plus whiteBallOffset. AttachWhiteBall then pins the ball
 * to the rope, after which LateUpdate eases its pin offset toward -whiteBallPinOffset;
 * LevelComplete ends the level only in story mode.
 */
using UnityEngine;
using Rugs.XNet.Unity.UI;

public class EscapeHelicopter : MonoBehaviour {

	public static EscapeHelicopter instance = null;
	public Transform ropeTransform;
	Animator anim;
	
	bool trackWhiteBall = false;
	bool onLadder = false;
	bool activatedSequence = false;
	
	public Vector3 whiteBallOffset;
	public Vector3 whiteBallPinOffset;

	AudioSource audioSource;

	void Awake(){
		instance = this;
		activatedSequence = false;
	}

	void OnDestroy(){
		instance = null;
	}
	
	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
		onLadder = false;
		audioSource = GetComponent<AudioSource>();
	}

	BallPerson winnerBall;
	
	public void AttachWhiteBall(){
		trackWhiteBall = false;
		if(winnerBall != null){
			winnerBall.SetPinToTransform(ropeTransform, -whiteBallOffset);
			winnerBall.playFaceAnimation(KEY.Happy);
			winnerBall.whiteBallController.Jump();
		}
		onLadder = true;
	}

	public void LevelComplete(){
		if(GameController.Instance.GameMode == GameController.GameModes.Story){
			LevelController.instance.Mode.EndLevel(true);
		}
	}

	void LateUpdate(){
		if(trackWhiteBall){
			transform.position = winnerBall.GetPosition() + whiteBallOffset;
		}
		else if(onLadder){
			// Closes 10% of the remaining gap each frame; Activate must have set winnerBall before
			// onLadder becomes true.
			winnerBall.pinToTransformOffset = Vector3.Lerp(winnerBall.pinToTransformOffset, -whiteBallPinOffset, 0.1f);
		}
	}
	
	public void Activate(BallPerson _winnerBall){
		if(activatedSequence){
			return;
		}
		activatedSequence = true;
		anim.Play("Activate");
		trackWhiteBall = true;
		winnerBall = _winnerBall;
		winnerBall.whiteBallController.disablePlayerControl = true;
		winnerBall.playFaceAnimation(KEY.Sad);
		winnerBall.facingAngle = 0f;
		winnerBall.holdFacingAngle = true;
		winnerBall.whiteBallController.Jump();
		Rugs.SFXController.Play("ZOMBIE4_HELICOPTER", audioSource);
	}
}
