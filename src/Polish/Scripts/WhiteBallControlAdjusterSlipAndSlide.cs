/*
 * Turns stick rotation into spin. While aiming, each frame's change in stick angle builds up a
 * decaying rotationSpeed, which adds into rotationAim, and rotationAim then rotates the aim.
 */
using UnityEngine;

public class WhiteBallControlAdjusterSlipAndSlide : WhiteBallControlAdjuster {
	
	public bool invert = false;
	public float rotationMovement = 0;
	public float rotationAim = 0;

	public bool disableSpeed = false;
	
	float lastRotation = 0;
	float rotationSpeed = 0;
	bool isAiming = false;
	float aimingMultiplier = 0;
	
	public override void Update(
		ref float moveHorizontal,
		ref float moveVertical,
		ref float aimX,
		ref float aimY,
		ref bool triggerLeft,
		ref bool triggerRight)
	{
		var checkAngle = Rugs.RugsUtilities.getAngle(aimX, aimY);
		
		if (isAiming)
		{
			// The multiplier eases from 0 toward 1 after aiming starts, so early turns add little
			// speed.
			aimingMultiplier = Mathf.Lerp(aimingMultiplier, 1f, Time.deltaTime);
			
			if (!disableSpeed)
			{
				// For example, a 10-degree turn at multiplier 1 adds about 0.0175, and the decay
				// then leaves about 0.0171.
				rotationSpeed += Rugs.RugsUtilities.shortestDistanceBetweenAngles(checkAngle, lastRotation) * Mathf.Deg2Rad * 0.1f * aimingMultiplier;
				rotationSpeed *= 0.98f;
			}
			else rotationSpeed *= 0.92f;
			
			rotationAim += rotationSpeed;
			
			if (rotationMovement != 0)
				Rugs.RugsUtilities.GetProjectedPoint2D(moveHorizontal, moveVertical, rotationMovement, ref moveHorizontal, ref moveVertical);
			if (rotationAim != 0)
				Rugs.RugsUtilities.GetProjectedPoint2D(aimX, aimY, rotationAim, ref aimX, ref aimY);
		}
		else
		{
			aimingMultiplier = 0;
			rotationSpeed = 0;
			rotationAim = 0;
		}
		
		// This is measured on the rotated aim and picks the next frame's branch; lastRotation
		// keeps the unrotated angle.
		isAiming = Mathf.Abs(aimX) > 0.1f || Mathf.Abs(aimY) > 0.1f;
		
		lastRotation = checkAngle;

	}
	
}
