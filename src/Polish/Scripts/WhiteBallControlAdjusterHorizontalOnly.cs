/*
 * Folds vertical input into horizontal, clamps it to [-1, 1] and zeroes vertical. Aim is folded
 * the same way when updateAim is set.
 */
using UnityEngine;

public class WhiteBallControlAdjusterHorizontalOnly : WhiteBallControlAdjuster 
{
	public bool invert = false;

	public bool updateAim = true;
	public bool updateMovement = true;

	public override void Update(
		ref float moveHorizontal,
		ref float moveVertical,
		ref float aimX,
		ref float aimY,
		ref bool triggerLeft,
		ref bool triggerRight)
	{
		if (invert)
		{
			// For example, h 0.6 and v 0.7 give -0.1 here, or 1.3 clamped to 1 otherwise.
			moveHorizontal -= moveVertical;
			if (updateAim)
				aimX -= aimY;
		}
		else
		{
			moveHorizontal += moveVertical;
			if (updateAim) aimX += aimY;
		}
		
		moveHorizontal = Mathf.Clamp(moveHorizontal, -1, 1);
		moveVertical = 0;
		
		if (updateAim)
		{
			aimY = 0;
			aimX = Mathf.Clamp(aimX, -1, 1);
		}
	}

}
