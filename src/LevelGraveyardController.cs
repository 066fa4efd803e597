/*
 * Finishes the graveyard level when GraveStoneController reports zero graves left, or when the
 * "Complete all graves" cheat runs. CompleteGraves is guarded by the completed flag, so it runs
 * once; it sets the church animator to zero graves, forces graves on and queues a black ball
 * sequence. In that sequence the black ball walks and jumps to JumpToThisTransform, talks and
 * screams. ActivateAllGraves then fires lightning, a sound, a white vignette flash and the
 * coroutine that completes the graves. Finally the black ball jumps to an offset spot.
 */
using UnityEngine;

using Rugs.XNet.Unity.UI;
using Rugs;

public class LevelGraveyardController : MonoBehaviour {

	public Animator churchAnimator;
	
	AudioSource audioSource;
	public Transform JumpToThisTransform;
	public Animator lightningAnimator;

	bool completed;
	Vector3 deathPosition;

	// Use this for initialization
	void Start ()
	{
		completed = false;
		audioSource = GetComponent<AudioSource>();

		GraveStoneController.GraveUsedNotifier += NotifyGravesUsed;

		// The landing spot is the jump target flattened to y 0, moved 20 along -x and 10 along +z;
		// for example, a target at (50, 3, 100) gives (30, 0, 110).
		deathPosition = JumpToThisTransform.position;
		deathPosition.y = 0;
		deathPosition.x -= 20;
		deathPosition.z += 10;

		LevelController.instance.AddCheat("Complete all graves", Cheat1);
	}

	void OnDestroy()
	{
		// The notifier is static, so removing the handler stops it from calling into a destroyed
		// component.
		GraveStoneController.GraveUsedNotifier -= NotifyGravesUsed;
	}

	// Update is called once per frame
	void Update () {

		if (completed)
		{
			return;
		}

	}

	public void Cheat1()
	{
		Debug.Log("Cheat 1");

		CompleteGraves();
	}

	private void CompleteGraves()
	{
		if (completed)
		{
			return;
		}

		completed = true;

		churchAnimator.SetInteger("GravesLeft", 0);
		GraveStoneController.ForceOn = true;

		BallPerson blackBall = BallPerson.BlackBall;

		blackBall.ballActions
			.UnFreeze(blackBall)
			.WalkTo(blackBall, JumpToThisTransform, 28, 13, false)
			.JumpTo(blackBall, JumpToThisTransform.position, 1, true, true)
			.Freeze(blackBall)
			.PlayFaceAnimation(blackBall, Animator.StringToHash("Talking"))
			.Wait(2.5f)
			.PlayFaceAnimation(blackBall, Animator.StringToHash("Scream"))
			.Wait(0.5f)
			.CallFunction(blackBall, ActivateAllGraves)
			.Wait(0.15f)
			.UnFreeze(blackBall)
			.JumpTo(blackBall, deathPosition, 1.0f, true, false)
			.Wait(2)
			.PlayFaceAnimation(blackBall, KEY.Idle)
			;
	}

	private void NotifyGravesUsed(int remaining)
	{
		// The animator receives every count, not only zero, so the church state follows each grave
		// used.
		churchAnimator.SetInteger("GravesLeft", remaining);

		if (remaining == 0)
		{
			CompleteGraves();
		}
	}

	void ActivateAllGraves(BallPerson bp)
	{
		lightningAnimator.Play("Strike");
		SFXController.Play("CEMETRY_PRIEST_ACTIVATING_GRAVES", audioSource);
		BallPerson.BlackBall.HoldRollForXSeconds(2);
		StartCoroutine(GraveStoneController.CompleteAllGraves());
		VignetteController.instance.FlashVignette(Color.white, 1.0f, 0.6f);
	}
}
