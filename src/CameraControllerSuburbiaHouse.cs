using UnityEngine;

// a suburbia house room's camera, following the white ball
public class CameraControllerSuburbiaHouse : MonoBehaviour {

	Camera cam;
	Vector3 offsetFromFocus;

	void Awake() {
		cam = GetComponent<Camera>();

		// the point of the floor (y = 0) under the middle of the view
		Vector3 forward = transform.forward;
		Vector3 focus = transform.position;
		// Only a camera tilted downward meets the floor. A level or upward view keeps its own
		// position as the focus, which makes the offset zero.
		if (forward.y < -0.0001f) {
			focus += forward * (-transform.position.y / forward.y);
		}
		offsetFromFocus = transform.position - focus;
	}

	void LateUpdate() {
		if (cam != null && !cam.enabled) {
			return;
		}

		Vector3 target;
		if (GetTargetPosition(out target)) {
			// A factor of 4 * deltaTime closes about 6.7% of the remaining gap per frame at 60
			// fps.
			transform.position = Vector3.Lerp(transform.position, target, 4f * Time.deltaTime);
		}
	}

	public void Snap() {
		Vector3 target;
		if (GetTargetPosition(out target)) {
			transform.position = target;
		}
	}

	bool GetTargetPosition(out Vector3 target) {
		BallPerson ball = BallPerson.WhiteBall1;
		if (ball == null) {
			target = transform.position;
			return false;
		}

		Vector3 focus = ball.GetPosition();
		// The ball's height is dropped so that the camera height comes only from the offset, not
		// from the ball.
		focus.y = 0f;
		target = focus + offsetFromFocus;
		return true;
	}
}
