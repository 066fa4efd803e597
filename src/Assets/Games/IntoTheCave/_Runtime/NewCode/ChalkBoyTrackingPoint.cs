/*
 * Moves a tracking point, and the chalk character's transform copies it every frame. Before
 * bobbing starts, the animator drives the point. After StartBobbing, Update bobs it, walks it
 * toward moveToThisTransform, and can then follow the white ball's X while turning partly to face
 * it.
 */
using UnityEngine;

public class ChalkBoyTrackingPoint : MonoBehaviour
{
	private Vector3 tv;

	private Vector3 startPosition;

	private Vector3 currentPosition;

	public float bobHeight;

	public float bobSpeed;

	public Transform moveThis;

	public TutorialChalkBoy chalkBoy;

	public float walkSpeed;

	public AnimationCurve bobCurve;

	public Transform moveToThisTransform;

	private float sinValue;

	private bool bobbing;

	private bool trackingWhiteBallPosition;

	private bool trackRotation;

	internal bool onArrivalTrackWhiteBall;

	/// <summary>
	/// Starts at zero and eases toward 1 while bobbing, so bob height and turn speed fade in.
	/// </summary>
	private float bobHeightMultiplier;

	private Animator anim;

	public void StartWaggling()
	{
		bobbing = false;
		chalkBoy.SetState(TutorialChalkBoy.ChalkBoyStates.Prone);
		trackRotation = true;
	}

	public void StartWalking()
	{
		chalkBoy.SetState(TutorialChalkBoy.ChalkBoyStates.Walking);
	}

	public void StartBobbing()
	{
		// The animator is switched off so it no longer overrides the position written in Update,
		// and the bob is re-based on the current spot.
		anim.enabled = false;
		bobbing = true;
		currentPosition = (startPosition = base.transform.position);
		trackRotation = false;
	}

	public void StartReleaseFromCube()
	{
		anim.Play("DropFromCube");
	}

	public void HitFloor()
	{
		CameraManager.instance.ApplyScreenShake(1f);
		WhiteBallController.P1.player.Input.VibrateSpecial(PPVibrateHD.BUMP_BALL_HARD);
		WhiteBallController.P1.Vibrate(0.6f, 0.6f, 0.2f, 0.99f);
	}

	private void Start()
	{
		anim = GetComponent<Animator>();
		currentPosition = (startPosition = base.transform.position);
	}

	private void Update()
	{
		if (bobbing)
		{
			bobHeightMultiplier = Mathf.Lerp(bobHeightMultiplier, 1f, Time.deltaTime);
			// The phase is the fractional part of bobSpeed times level time, so one pass of the
			// curve takes 1/bobSpeed seconds.
			sinValue = bobCurve.Evaluate(bobSpeed * Time.timeSinceLevelLoad % 1f);
			if (trackingWhiteBallPosition)
			{
				currentPosition.x = Mathf.MoveTowards(currentPosition.x, BallPerson.WhiteBall1.positionStore.x, Time.deltaTime * walkSpeed);
			}
			if (moveToThisTransform != null)
			{
				currentPosition.x = Mathf.MoveTowards(currentPosition.x, moveToThisTransform.position.x, Time.deltaTime * walkSpeed);
				currentPosition.z = Mathf.MoveTowards(currentPosition.z, moveToThisTransform.position.z, Time.deltaTime * walkSpeed);
				startPosition.y = Mathf.MoveTowards(startPosition.y, moveToThisTransform.position.y, Time.deltaTime * walkSpeed);
				// Within 1 unit of the target in XZ, the target is dropped and X starts following
				// the white ball.
				if (onArrivalTrackWhiteBall && Rugs.RugsUtilities.IsWithinRadiusXZ(currentPosition, moveToThisTransform.position, 1f))
				{
					onArrivalTrackWhiteBall = false;
					moveToThisTransform = null;
					trackingWhiteBallPosition = true;
				}
			}
			// Multiplying the sample by its own absolute value squares it but keeps its sign: 0.5
			// gives 0.25, and -0.5 gives -0.25.
			currentPosition.y = startPosition.y + sinValue * Mathf.Abs(sinValue) * bobHeight * bobHeightMultiplier;
			base.transform.position = currentPosition;
			float angleToWhiteBall = 90f - Rugs.RugsUtilities.getAngleXZ(BallPerson.WhiteBall1.positionStore - currentPosition);
			angleToWhiteBall = Rugs.RugsUtilities.fixAngle(angleToWhiteBall + 180f) - 180f;
			// The turn toward the ball is cut to 30 percent, clamped to 24–65 degrees, and
			// approached at 30 degrees per second times the fade-in.
			angleToWhiteBall *= 0.3f;
			chalkBoy.disableRotation = false;
			chalkBoy.bodyBaseRotation = Quaternion.RotateTowards(chalkBoy.bodyBaseRotation, Quaternion.Euler(0f, Mathf.Clamp(angleToWhiteBall, 24f, 65f), 0f), Time.deltaTime * 30f * bobHeightMultiplier);
		}
		else
		{
			chalkBoy.disableRotation = true;
		}
		moveThis.position = base.transform.position;
		if (trackRotation)
		{
			moveThis.rotation = base.transform.rotation;
		}
	}

	private static float Curve(float t, float stay)
	{
		// Ping-pongs over 1 + stay and subtracts stay/2, so the clamped value rests at 0 or 1 for
		// stay/2 at each end. The cosine then holds at 1 and -1 there.
		float t2 = Mathf.Clamp01(Mathf.PingPong(t, 1f + stay) - stay * 0.5f);
		return Mathf.Cos(t2 * Mathf.PI);
	}
}
