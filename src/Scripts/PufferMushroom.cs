/*
 * Launches a fan of spores when a ball person that is not standing hits it, at most once per
 * second. The collision stores the hit direction and plays the Puff animation, and Puff later uses
 * that direction to place and launch the spores.
 */
using UnityEngine;

public class PufferMushroom : MonoBehaviour {
	/// <summary>
	/// Starts at -10 so the first collision passes the one-second check even at time zero.
	/// </summary>
	private float LastPuffAt = -10;
	private Animator animator;
	public Spore2 SporePrefab;
	public int SporeCount = 20;
	public float SporeEjectDistance = 10;
	public float SporeEjectForce = 100;
	public SporeType Type;
	private Vector3 puffDirection;

	void Start () {
		animator = GetComponent<Animator>();

		CameraManager.instance.AddFocusItem(gameObject);
	}

	void OnCollisionEnter (Collision collision) {
		if(Time.time - LastPuffAt > 1) {
			BallPerson bp = collision.collider.GetComponentInParent<BallPerson>();
			if(bp != null && !bp.isStanding()) {
				animator.Play("Puff");
				LastPuffAt = Time.time;
				puffDirection = collision.relativeVelocity.normalized;
			}
		}
	}

	void Puff() {
		for(int j = 0; j < SporeCount; j++) {
			Spore2 spore = Instantiate(SporePrefab);
			Vector3 d = Quaternion.LookRotation(puffDirection) * Vector3.forward;
			spore.transform.rotation = Quaternion.LookRotation(d);
			// Spreads the spores sideways by 0.5 per index around the centre: with 20 spores the
			// offsets run from -5 to 4.5.
			spore.transform.position = transform.position + d * SporeEjectDistance + transform.right * (j - SporeCount * 0.5f) * 0.5f;
			spore.SetInitialVelocity(d * SporeEjectForce);
			spore.Type = Type;
			
		}
		
	}

	void Grown () {
		CameraManager.instance.RemoveFocusItem(gameObject);
	}

}
