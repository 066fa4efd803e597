using UnityEngine;

public class WhiteBallControlAdjusterWrestlingRope : WhiteBallControlAdjuster {
	
	public bool invert = false;
	public float rotationMovement = 0;
	public float rotationAim = 0;
	public float rotationAmount = 0;
	public WhiteBallController whiteBall;
	public bool stopOnceStill = true;
	
	public float minAngle = -90f;
	public float maxAngle = 90f;
	
	public float currentAngle = -666;
	public float lastAngle = -666;

	public bool forcedPower = true;
	public float minPower = 0.5f;

	public override void Update(
		ref float moveHorizontal,
		ref float moveVertical,
		ref float aimX,
		ref float aimY,
		ref bool triggerLeft,
		ref bool triggerRight)
	{
		var magnitude = Mathf.Sqrt (aimX * aimX + aimY * aimY);
		
		var forced = false;
		if (magnitude < minPower) {
			if (forcedPower) {
				if (magnitude > 0.2f) {
					aimX = aimX * (minPower / magnitude);
					aimY = aimY * (minPower / magnitude);
					magnitude = minPower;
				} else {
					magnitude = minPower;
					if (Mathf.Approximately (lastAngle, -666)) {
						lastAngle = currentAngle = (minAngle + Mathf.DeltaAngle (minAngle, maxAngle) * 0.5f - 90f) * Mathf.Deg2Rad;
					}
					aimX = Mathf.Cos (lastAngle) * magnitude;
					aimY = Mathf.Sin (lastAngle) * magnitude;
					forced = true;
				}
			}
		}
		else {
			// if we are going outside the range we may need to just slide around pretending we are going with the flow and not blocked. 
		}		


		if (rotationAmount != 0)
			Rugs.RugsUtilities.GetProjectedPoint2D (aimX, aimY, rotationAmount, ref aimX, ref aimY);
		
		// Now we need to check our angle and work out if we are acceptable
		var angle = Rugs.RugsUtilities.getAngle (aimX, aimY);
		var clampedAngle = Rugs.RugsUtilities.clampAngle (angle, minAngle, maxAngle);
		
		// If we changed the angle- force it to whatever it should be and adjust rotation so the next time around we would revert to a less dramatic solution if we are towards the center again
		if (!Mathf.Approximately (angle, clampedAngle)) {
			// Rotation - when we spin it makes it so that if we turn back again we are less biased towards corner shots.
			if (!forced) // need to ignore corners then
				rotationAmount += Mathf.DeltaAngle (angle, clampedAngle) * Mathf.Deg2Rad;
			
			clampedAngle = Rugs.RugsUtilities.fixAngle(clampedAngle - 90f)*Mathf.Deg2Rad;//need it in radians
			aimX = Mathf.Cos (clampedAngle) * magnitude;
			aimY = Mathf.Sin (clampedAngle) * magnitude;
			currentAngle = clampedAngle;
		} else {
			currentAngle = (angle - 90f) * Mathf.Deg2Rad; // make sure we have this in radians;
		}
		
		lastAngle = currentAngle;
	}

}
