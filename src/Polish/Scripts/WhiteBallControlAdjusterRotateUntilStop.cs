/*
 * Rotates the movement and aim vectors by set amounts through GetProjectedPoint2D, which writes
 * the results back into the same inputs.
 */
using UnityEngine;

public class WhiteBallControlAdjusterRotateUntilStop : WhiteBallControlAdjuster {
	
	public bool invert = false;
	public float rotationMovement = 0;
	public float rotationAim = 0;
	public bool stopOnceStill = true;
	
	public override void Update(
		ref float moveHorizontal,
		ref float moveVertical,
		ref float aimX,
		ref float aimY,
		ref bool triggerLeft,
		ref bool triggerRight)
	{
		// Once the stick's summed axes fall below 0.2, movement rotation is set to zero for good.
		// Aim rotation is never cleared.
		if (stopOnceStill && Mathf.Abs(moveHorizontal) + Mathf.Abs(moveVertical) < 0.2f) rotationMovement = 0;

		if (rotationMovement != 0)
			Rugs.RugsUtilities.GetProjectedPoint2D(moveHorizontal, moveVertical, rotationMovement, ref moveHorizontal, ref moveVertical);
		if (rotationAim != 0)
			Rugs.RugsUtilities.GetProjectedPoint2D(aimX, aimY, rotationAim, ref aimX, ref aimY);
	}	

	public float GetRadianFromMovement(float x, float y, float angle)
	{
		// Y is negated before the angle is taken, and the difference in degrees is returned in
		// radians.
		var checkAngle = Rugs.RugsUtilities.getAngle(x, -y);
		var dist = Rugs.RugsUtilities.shortestDistanceBetweenAngles(checkAngle, angle);
		return dist * Mathf.Deg2Rad;
	}
	
}
