/*
 * Triangles entering this trigger are locked to the wicket and unlocked on leaving; Bump kicks the
 * wobble spring and tells any listener, and FixedUpdate adds the spring's value to the starting z
 * rotation.
 */
using UnityEngine;

// a wicket that a sliding triangle sticks against; bumped, it wobbles
public class StickyWicket : MonoBehaviour {
	public delegate void BumpDeligate(StickyWicket wicket);
	public BumpDeligate OnBumpDelegate;

	public RugsElasticEaserFloat wobbler = new RugsElasticEaserFloat();

	private Vector3 rotation;

	void Start() {
		// The rest rotation is stored once so the wobble is added to it, not to the last wobbled
		// angle.
		rotation = transform.localEulerAngles;
	}

	void FixedUpdate() {
		wobbler.Update();
		Vector3 r = rotation;
		r.z += wobbler.current;
		transform.localEulerAngles = r;
	}

	public void Bump() {
		wobbler.velocity = 6f;
		if (OnBumpDelegate != null) {
			OnBumpDelegate(this);
		}
	}

	void OnTriggerEnter(Collider other) {
		TriangleController triangle = other.gameObject.GetComponentInParent<TriangleController>();
		if (triangle != null) {
			triangle.SetLock(this, true);
		}
	}

	void OnTriggerExit(Collider other) {
		TriangleController triangle = other.gameObject.GetComponentInParent<TriangleController>();
		if (triangle != null) {
			triangle.SetLock(this, false);
		}
	}
}
