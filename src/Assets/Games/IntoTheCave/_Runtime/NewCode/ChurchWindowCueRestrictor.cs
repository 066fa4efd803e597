/*
 * Restricts the aiming direction of a player-controlled ball while it is inside this trigger.
 * Entering attaches one shared adjuster to the ball's controller. Update then recomputes the
 * adjuster's allowed angle window each frame from the ball's local position, and leaving detaches
 * the adjuster and ends aiming.
 */
using UnityEngine;

public class ChurchWindowCueRestrictor : MonoBehaviour
{
	private WhiteBallControlAdjusterChurchWindow whiteBallControlAdjuster;

	private BallPerson whiteBallInside;

	public float angularRangeClose = 90f;

	public float angularRangeFar = 90f;

	private float angularRange = 20f;

	private Vector3 tv;

	public float minPower = 0.5f;

	private void Start()
	{
		whiteBallControlAdjuster = new WhiteBallControlAdjusterChurchWindow();
		// Until a ball enters, the window is centred on zero: with angularRange 20 it spans -10 to
		// 10.
		whiteBallControlAdjuster.minAngle = angularRange * -0.5f;
		whiteBallControlAdjuster.maxAngle = angularRange * 0.5f;
		whiteBallControlAdjuster.minPower = minPower;
	}

	private void Update()
	{
		if (whiteBallInside != null)
		{
			tv = base.transform.InverseTransformPoint(whiteBallInside.GetPosition());
			tv.z *= -1f;
			// Mathf.Lerp clamps tv.z to 0..1, so the width runs from angularRangeClose to
			// angularRangeFar; with 90 and 30 and tv.z 0.5 it is 60.
			angularRange = Mathf.Lerp(angularRangeClose, angularRangeFar, tv.z);
			// tv.x slides the window sideways without changing its width, and the object's yaw is
			// subtracted. With width 60 and yaw 0, tv.x 0 gives -30 to 30 and tv.x 0.5 gives 0 to
			// 60.
			whiteBallControlAdjuster.minAngle = angularRange * (-0.5f + tv.x) - base.transform.eulerAngles.y;
			whiteBallControlAdjuster.maxAngle = angularRange * (0.5f + tv.x) - base.transform.eulerAngles.y;
		}
	}

	private void OnTriggerEnter(Collider col)
	{
		Debug.Log("Entered control adjuster");
		BallPerson ballPersonFromCollider = BallPersonHelpers.GetBallPersonFromCollider(col);
		if (ballPersonFromCollider != null && ballPersonFromCollider.playerControlled)
		{
			ballPersonFromCollider.whiteBallController.disableAim = false;
			whiteBallControlAdjuster.whiteBall = ballPersonFromCollider.whiteBallController;
			ballPersonFromCollider.whiteBallController.disableFocusedAiming = true;
			ballPersonFromCollider.whiteBallController.controlAdjuster = whiteBallControlAdjuster;
			ballPersonFromCollider.whiteBallController.aimStickLengthEased = 1f;
			whiteBallInside = ballPersonFromCollider;
		}
	}

	private void OnTriggerExit(Collider col)
	{
		Debug.Log("Exited control adjuster");
		BallPerson ballPersonFromCollider = BallPersonHelpers.GetBallPersonFromCollider(col);
		if (ballPersonFromCollider != null && ballPersonFromCollider.playerControlled)
		{
			ballPersonFromCollider.whiteBallController.controlAdjuster = null;
			ballPersonFromCollider.whiteBallController.endAiming();
			ballPersonFromCollider.whiteBallController.disableAim = true;
			whiteBallInside = null;
			whiteBallControlAdjuster.whiteBall = null;
		}
	}
}
