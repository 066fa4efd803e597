using UnityEngine;

// A wicket that a sliding triangle sticks against: while a triangle touches it, the triangle cannot be knocked
// towards it, and a knock that way bumps the wicket instead, which wobbles and tells its listeners (a bail
// resting on it falls off).
public class StickyWicket : MonoBehaviour {
	public delegate void BumpDeligate(StickyWicket wicket);
	public BumpDeligate OnBumpDelegate;

	// how hard a bump sets the wicket wobbling
	public float bumpWobble = 6f;
	public RugsElasticEaserFloat wobbler = new RugsElasticEaserFloat();

	private Vector3 rotation;

	void Start() {
		rotation = transform.localEulerAngles;
	}

	void FixedUpdate() {
		wobbler.Update();
		Vector3 r = rotation;
		r.z += wobbler.current;
		transform.localEulerAngles = r;
	}

	public void Bump() {
		wobbler.velocity = bumpWobble;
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
