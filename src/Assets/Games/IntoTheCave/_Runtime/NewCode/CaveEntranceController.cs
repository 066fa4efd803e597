/*
 * Opens and closes a cave face as the first white ball moves along Z. To open, the eyeball walks
 * and jumps into its socket. To close, the eyeball is thrown back out. Update switches between the
 * two states, and triggering blocks new switches while a sequence runs. Separately, the mouth
 * trigger callbacks set an animator bool while that ball is in the mouth.
 */
using System.Collections;
using UnityEngine;

public class CaveEntranceController : MonoBehaviour
{
	public Animator EntryFaceAnim;

	public Transform eyeBallEyeSocketTransform;

	public BallPerson eyeBall;

	private Collider entryCollider;

	public ColliderWithDelegates mouthTriggerDelegates;

	private SpriteRenderer socketRenderer;

	private bool inRange;

	/// <summary>
	/// Stays set for a whole open or close sequence so Update starts no second one.
	/// PlayBallInFaceAnim or the end of CloseFaceCave clears it.
	/// </summary>
	private bool triggering;

	private bool open;

	private void Start()
	{
		entryCollider = EntryFaceAnim.transform.GetComponent<Collider>();
		// Keeps the eyeball from hitting the face collider on its way into the socket.
		Physics.IgnoreCollision(eyeBall.sphere.sphereCollider, entryCollider);
		mouthTriggerDelegates.OnTriggerEnterDelegate += OnMouthTriggerEnter;
		mouthTriggerDelegates.OnTriggerExitDelegate += OnMouthTriggerExit;
		socketRenderer = eyeBallEyeSocketTransform.GetComponent<SpriteRenderer>();
		triggering = false;
		// A positive scene offset starts with the face open and the eyeball hidden, skipping the
		// walk-in.
		if (MiniMapSceneTrigger.SceneOffset.z > 0.1f)
		{
			ForceOpen();
		}
	}

	private void OnMouthTriggerEnter(Collider other)
	{
		if (BallPerson.WhiteBall1.sphere.sphereCollider == other)
		{
			BallPerson.WhiteBall1.PlaySound("MAP_CAVE_EYES_DOWN");
			EntryFaceAnim.SetBool("WhiteBallInMouth", value: true);
		}
	}

	private void OnMouthTriggerExit(Collider other)
	{
		if (BallPerson.WhiteBall1.sphere.sphereCollider == other)
		{
			BallPerson.WhiteBall1.PlaySound("MAP_CAVE_EYES_UP");
			EntryFaceAnim.SetBool("WhiteBallInMouth", value: false);
		}
	}

	private void OpenCaveFace()
	{
		triggering = true;
		eyeBall.ballActions.WalkTo(eyeBall, eyeBallEyeSocketTransform).PlaySFX(eyeBall, "MAP_CAVE_EYEBALL_JOIN_FACE").JumpTo(eyeBall, eyeBallEyeSocketTransform.position, 0.5f)
			.CallFunction(eyeBall, PlayBallInFaceAnim);
	}

	private bool isFaceCloseAnimationFinished()
	{
		// The close counts as finished once the socket sprite renderer is disabled.
		return !socketRenderer.enabled;
	}

	private IEnumerator CloseFaceCave()
	{
		triggering = true;
		EntryFaceAnim.Play("CaveFaceClose");
		eyeBall.PlaySound("MAP_CAVE_EYEBALL_LEAVE_FACE");
		WaitWhile waitHere = new WaitWhile(() => !isFaceCloseAnimationFinished());
		yield return waitHere;
		eyeBall.Show();
		eyeBall.rb.transform.position = eyeBallEyeSocketTransform.position;
		// Throws the eyeball out of the socket at (-7, 10, -7).
		eyeBall.rb.velocity = Vector3.left * 7f + Vector3.back * 7f + Vector3.up * 10f;
		triggering = false;
		open = false;
	}

	private void ForceOpen()
	{
		EntryFaceAnim.Play("CaveFaceOpenIdle");
		eyeBall.Hide(true);
		open = true;
	}

	private void PlayBallInFaceAnim(BallPerson bp)
	{
		EntryFaceAnim.Play("CaveFaceOpen");
		eyeBall.Hide(true);
		open = true;
		triggering = false;
	}

	private void Update()
	{
		if (triggering)
		{
			return;
		}
		if (open)
		{
			// The face closes below -6 and opens above -4, and the gap between them stops a ball
			// near one line from flipping the face every frame.
			if (BallPerson.WhiteBall1.GetZ() < -6f)
			{
				StartCoroutine(CloseFaceCave());
			}
		}
		else if (BallPerson.WhiteBall1.GetZ() > -4f)
		{
			OpenCaveFace();
		}
	}
}
