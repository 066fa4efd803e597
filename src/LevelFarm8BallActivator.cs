/*
 * When a stone-type ball is potted, this wakes the black ball: it plays an animator state, shows a
 * sprite on the hat and queues a jump and tantrum. It also subscribes WhiteBallHitBall to the
 * first white ball's hit callback. After that, whenever the white ball strikes a stone while the
 * black ball is idle, a scripted reaction is queued that ends with the black ball rolling at the
 * white ball. The pot handler unsubscribes itself before activating, so one subscription leads to
 * at most one activation.
 */
using UnityEngine;

public class LevelFarm8BallActivator : MonoBehaviour
{
	public Animator anim;
	
	private bool activated8Ball;

	// Use this for initialization
	void Start ()
	{
		LevelController.instance.OnBallEvent += Instance_OnBallEvent;
		activated8Ball = false;
	}

	void Instance_OnBallEvent (BallEventType eventType, BallPerson ballPerson)
	{
		if (eventType == BallEventType.Pot)
		{
			if (ballPerson.ballPersonType == BallPerson.BallPersonType.Stone)
			{
				// Unsubscribing first means a second potted stone cannot call ActivateThe8Ball
				// again and subscribe WhiteBallHitBall twice.
				LevelController.instance.OnBallEvent -= Instance_OnBallEvent;
				ActivateThe8Ball();
			}
		}
	}

	
	// Update is called once per frame
	void Update () {
	
	}

	public void WhiteBallHitBall(BallPerson whiteBall, BallPerson other)
	{
		// The active check stops Clear from cutting short a reaction that is already running, so
		// repeated hits while it plays are ignored.
		if (other.ballPersonType == BallPerson.BallPersonType.Stone && BallPerson.BlackBall != null && !BallPerson.BlackBall.ballActions.active)
		{
			BallPerson.BlackBall.ballActions.Clear(false).
				PlaySFX(BallPerson.BlackBall, "CHURCH_NOTICED_WINDOW_SMASH").
				WalkTo(BallPerson.BlackBall, other.GetPosition(), 35, 26, true, true).
				PlaySFX(BallPerson.BlackBall, "CHURCH_WINDOW_SMASH_TANTRUM").
				PlayAnimation(Animator.StringToHash("Tantrum"), 0).
				Wait(5).
				LookAt(BallPerson.WhiteBall1).
				PlaySFX(BallPerson.BlackBall, "CHURCH_WINDOW_SMASH_REVENGE").
				PlayFaceAnimation(Animator.StringToHash("TalkSingle"), 0).
				Wait(2.5f).
				RollTowards(BallPerson.WhiteBall1.rb.transform, 140, null, 0);
		}
	}

	/// <summary>
	/// Runs as the last step of the activation chain, after the jump and tantrum have played.
	/// </summary>
	void SetupHat(BallPerson bp)
	{
		if (bp.hat != null)
		{
			bp.hat.keepOnForRoll = false;
		}
	}

	public void ActivateThe8Ball()
	{
		activated8Ball = true;
		anim.Play("activate8Ball");

		// Requires the black ball to have a hat whose first child carries a SpriteRenderer;
		// otherwise this line throws.
		BallPerson.BlackBall.hat.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = true;

		BallPerson.WhiteBall1.OnDelegateHitOtherBall += WhiteBallHitBall;

		BallPerson.BlackBall.CameraFocusStart(false);

		// The jump target is 20 units along Vector3.back from where the black ball stands when the
		// chain is queued, not when the jump starts.
		BallPerson.BlackBall.ballActions.
			PlayAnimation(KEY.RollEnd, 0).
			UnFreeze(BallPerson.BlackBall, 0).
			JumpTo(BallPerson.BlackBall, BallPerson.BlackBall.GetPosition() + Vector3.back * 20, 1.2f, true, false).
			PlayAnimation(Animator.StringToHash("Tantrum"), 0).
			CallFunction(BallPerson.BlackBall, SetupHat);
	}
}
