/*
 * Animates a flag that slides down its pole while dropping and is pushed back up by hard hits from
 * ball people. Update smooths currentPolePosition toward targetPolePosition and moves the flag
 * between the two fixed points. OnCollisionEnter either raises the target or, once raised, knocks
 * the flag back into dropping. Reaching the top latches the raised state, plays the unfurl sound
 * and focuses the camera on the pole top for two seconds.
 */
using UnityEngine;
using Rugs;

public class ForestFlagPole : MonoBehaviour
{
	public static ForestFlagPole instance = null;

	public Transform flagPosition;
	public Transform poleTopTransform;

	private Vector3 topPosition;
	private Vector3 bottomPosition;

	/// <summary>
	/// Fraction from 0 at bottomPosition to 1 at topPosition.
	/// </summary>
	private float currentPolePosition = 0;

	private Animator anim;
	public bool raised = false;

	float returnCameraFocusAfter = 0;

	// Flag Pole Unravel variables.
	float dropSpeed = 0.01f;
	float targetDropSpeed = 0.05f;
	float targetPolePosition = 0;
	bool dropping = false;

	public AudioClip bumpSound;
	public AudioClip successSound;

	float timeSinceLastBump;
	AudioSource audioSource;

	void Start()
	{
		instance = this;

		anim = GetComponent<Animator>();
		dropping = true;
		topPosition = new Vector3(0, 29.4f, 0);
		bottomPosition = new Vector3(0, 5, 0);

		timeSinceLastBump = 0;

		audioSource = GetComponent<AudioSource>();
	}

	private void OnDestroy()
	{
		instance = null;
	}

	void Update()
	{
		currentPolePosition = Mathf.Lerp(currentPolePosition, targetPolePosition, Time.deltaTime * 10f);

		dropSpeed = Mathf.Lerp(dropSpeed, targetDropSpeed, Time.deltaTime * 4f);
		// Lerp never quite reaches a target of 1, so 0.98 is the latch point; it then snaps to
		// exactly 1.
		if (currentPolePosition >= 0.98f && dropping)
		{
			dropping = false;
			currentPolePosition = 1f;
			raised = true;
			anim.SetBool("Raised", raised);

			CameraManager.instance.AddFocusItem(poleTopTransform.gameObject, 2);

			returnCameraFocusAfter = 2;

			SFXController.Play("SCOUTCAMP_FLAG_UNFURL", audioSource);
			audioSource.pitch = 1;
		}

		if (dropping)
		{
			// At the default dropSpeed of 0.05, a 0.35 push drifts back down in about 7 seconds.
			targetPolePosition -= Time.deltaTime * dropSpeed;
			if (targetPolePosition < 0)
			{
				targetPolePosition = 0;
			}
		}

		flagPosition.localPosition = Vector3.Lerp(bottomPosition, topPosition, currentPolePosition);

		if (returnCameraFocusAfter > 0)
		{
			returnCameraFocusAfter -= Time.deltaTime;
			if (returnCameraFocusAfter <= 0)
			{
				returnCameraFocusAfter = 0;
				CameraManager.instance.RemoveFocusItem(poleTopTransform.gameObject);

			}
		}

		timeSinceLastBump += Time.deltaTime;
	}

	void toggleFlagPole()
	{
		raised = !raised;
		anim.SetBool("Raised", raised);

		CameraManager.instance.AddFocusItem(flagPosition.gameObject, 2);

		returnCameraFocusAfter = 2;
	}

	public void OnCollisionEnter(Collision col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
		if (bp != null)
		{
			// A squared speed of 2500 means relative speed above 50.
			if (col.relativeVelocity.sqrMagnitude > 2500f)
			{
				if (timeSinceLastBump >= 1f) // Prevent sound spam.
				{

					// Pitch rises with height, from 0.85 at the bottom to 1.15 at the top.
					SFXController.Play("SCOUTCAMP_FLAGPOLE_HIT", audioSource, -1f, 0.85f + targetPolePosition * 0.3f);

					timeSinceLastBump = 0;

					bp.rb.velocity *= 0.25f;

					// Push the flag up while it's dropping, otherwise knock it down.
					if (dropping)
					{
						targetPolePosition += 0.35f;
						if (targetPolePosition >= 1f)
						{
							targetPolePosition = 1f;
						}
						// Zeroing dropSpeed pauses the fall; Update then eases it back toward
						// targetDropSpeed.
						dropSpeed = 0f;
					}
					else
					{
						dropSpeed = 1f;
						raised = false;
						dropping = true;
						// Starting below 0.98 keeps the raise check from latching again at once,
						// and dropSpeed of 1 makes it fall fast.
						currentPolePosition = 0.95f;
						targetPolePosition = 0.90f;
						anim.SetBool("Raised", raised);
					}

					CameraManager.instance.AddFocusItem(poleTopTransform.gameObject, 2);

					returnCameraFocusAfter = 2;

				}
			}
		}
	}
}
