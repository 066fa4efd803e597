/*
 * Drops a log into a hole. When the log enters a trigger tagged "Hole", its rigidbody becomes
 * kinematic and FixedUpdate eases it toward a target position and rotation over the hole. After
 * 0.75 s the LogDropSequence coroutine drops the target 200 units and starts an accelerating fall.
 * The object is destroyed 3 s after that.
 */
using Rugs;

using System.Collections;
using UnityEngine;

public class TreeTrunkHoleCode : MonoBehaviour {

	private Quaternion targetQuart;
	private Vector3 targetPosition;
	private bool overHole;
	private bool dropping;
	private Rigidbody rb;
	private Collider col;
	public Transform topTran;
	public Transform bottomTran;

	private float topOffset = 12f;
	private float bottomOffset = 12f;

	private float rotationSpeed;
	private float moveSpeed;
	private bool freeFalling;

	private AudioSource audioSource;

	// Use this for initialization
	private void Start () {
		freeFalling = false;
		overHole = false;
		dropping = false;
		rb = GetComponent<Rigidbody>();
		// These are the vertical distances from the pivot to each end marker. StartHoleDrop uses
		// one of them directly as the target y.
		topOffset = Mathf.Abs(topTran.position.y - transform.position.y);
		bottomOffset = Mathf.Abs(bottomTran.position.y - transform.position.y);
		audioSource = gameObject.AddComponent<AudioSource>();
	}

	void FixedUpdate () {
		if (overHole)
		{
			// Once free-falling, the step grows 20% every physics step, so the log speeds up as it
			// drops.
			if (freeFalling)
				moveSpeed *= 1.2f;
			
			transform.position = Vector3.MoveTowards(transform.position, targetPosition, moveSpeed);
			transform.rotation = Quaternion.RotateTowards(transform.rotation, targetQuart, rotationSpeed);
		}
	}

	private void StartHoleDrop(Vector3 position, bool upright)
	{
		// A second hole trigger during a drop is ignored, so the target and speeds are not reset.
		if (overHole)
			return;

		rb.isKinematic = true;
		overHole = true;
		targetPosition = position;

		// The end marker nearer the hole decides the pose. If the bottom is nearer, the log goes
		// to identity rotation; if the top is nearer, it flips 180 degrees about x.
		bool top = RugsUtilities.IsACloserThanB(topTran.position, bottomTran.position, position);

		if (!top)
		{
			targetQuart = Quaternion.Euler(Vector3.zero);
			targetPosition.y = bottomOffset;
		}
		else
		{
			targetQuart = Quaternion.Euler(Vector3.left * 180f);
			targetPosition.y = topOffset;
		}
		// The step sizes cover the whole distance and angle in about 1/1.5 ≈ 0.67 s. For example,
		// 10 units at a 0.02 s physics step gives 0.3 per step, which takes about 33 steps.
		moveSpeed = (targetPosition - transform.position).magnitude * Time.deltaTime * 1.5f;
		rotationSpeed = Quaternion.Angle(transform.rotation, targetQuart) * Time.deltaTime * 1.5f;
		StartCoroutine( LogDropSequence() );

		SFXController.Play("LOG_FALLING_IN_HOLE", audioSource);
	}

	IEnumerator LogDropSequence()
	{
		yield return new WaitForSeconds(0.75f);
		freeFalling = true;

		// Speed is halved before the lowered target is set, so the fall starts slower than the
		// approach. The 1.2× growth in FixedUpdate then takes over.
		moveSpeed *= 0.5f;
		targetPosition.y -= 200f;

		yield return new WaitForSeconds(3f);
		Destroy(gameObject);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Hole"))
		{
			StartHoleDrop(other.transform.position, true);	
		}
	}
}
