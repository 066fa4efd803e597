/*
 * Controls balls around the tent. Any ball above Y 65 is sent straight down at speed 80. Balls
 * that collided with the tent are tracked until their collision ends, and each step they are
 * handled by their state. Standing balls are pressed down. The player's ball is sent straight down
 * after 3 seconds in its ball state. Other balls, after 4 seconds, get growing upward force, or
 * are redirected by FireToMiddle when above Y 66. Leaving the collision also calls FireToMiddle.
 */
using System.Collections.Generic;
using UnityEngine;

public class CircusTent : MonoBehaviour {

	public float startCorrectionY;
	private Vector3 tv;
	public float targetPower = 190;

	private List<BallPerson> ballsOnTheTent;

	private void Start() {
		ballsOnTheTent = new List<BallPerson>();
	}

	void FixedUpdate() {
		for (int b = 0; b < BallManager.GetBallCount(); b++) {
			BallPerson bp = BallManager.GetBall(b);
			if (bp.GetY() > 65f) {
				bp.rb.velocity = Vector3.down * 80;
				bp.rb.angularVelocity = Vector3.zero;
			}
		}
		for (int t = 0; t < ballsOnTheTent.Count; t++) {
			BallPerson bp = ballsOnTheTent[t];
			if (bp.isStanding()) {
				bp.rb.AddForce(Vector3.down * 900);
            } else if (bp.playerControlled && bp.timeInBallPersonState > 3f) {
				bp.rb.velocity = Vector3.down * 80;
				bp.rb.angularVelocity = Vector3.zero;
			} else if (bp.timeInBallPersonState > 4f) {
				if (bp.GetY() > 66f) {
					FireToMiddle(bp, 0.95f, -45);
				}
				else if (bp.GetY() > 5.5f) {
					bp.rb.velocity *= 1.01f;
					// Speed is capped at 160. Comparing squared magnitudes avoids a square root.
					if (bp.rb.velocity.sqrMagnitude > 160 * 160) {
						bp.rb.velocity = bp.rb.velocity.normalized * 160;
                    }
					// The upward push is min(t*1.5, 45) * 25, for example 187.5 at t = 5. After 7
					// seconds it adds min((t-7)*4, 45) * 85, for example 340 more at t = 8.
					float upward = Mathf.Min(bp.timeInBallPersonState * 1.5f, 45f) * 25f;
					if (bp.timeInBallPersonState > 7f) {
						upward += Mathf.Min((bp.timeInBallPersonState - 7) * 4, 45) * 85f;
                    }
					bp.rb.AddForce(Vector3.up * upward);
				}
			}
        }
    }

	void OnCollisionEnter(Collision col) {
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
		if (bp != null) {
			ballsOnTheTent.Add(bp);
        }
    }

	private void FireToMiddle(BallPerson bp, float correctionAmount = 0.25f, float maxY = 100f) {
		// Below startCorrectionY the velocity is left alone. Above it, the new direction is the
		// velocity minus twice the position with Y set to -40, rescaled to the original speed. It
		// is then divided by lerp(orig, targetPower, correction) / targetPower. For example, speed
		// 100, target 190 and correction 0.25 give 100 / (122.5/190) ≈ 155. The vertical part is
		// capped at maxY.
		if (bp.GetY() > startCorrectionY) {
			float originalPower = bp.rb.velocity.magnitude;
			tv = bp.GetPosition();
			tv.y = -40f;
			tv = (bp.rb.velocity) - (tv * 2f);
			tv = tv / (tv.magnitude / originalPower);
			tv /= Mathf.Lerp(originalPower, targetPower, correctionAmount) / targetPower;
			tv.y = Mathf.Min(maxY, tv.y);
			bp.rb.velocity = tv;
            // Resetting the state time restarts the staged forces in FixedUpdate, so the ball is
            // not immediately redirected again.
            bp.timeInBallPersonState = 0.1f;
        }
	}

	void OnCollisionExit(Collision col) {
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
		if (bp != null) {
			ballsOnTheTent.Remove(bp);
		FireToMiddle(bp);
        }
    }
}
