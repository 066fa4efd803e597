/*
 * Folds horizontal input into vertical and clamps it, separately for movement and aim. With
 * endWhenStill, a nearly still stick switches that part off for good, and later input passes
 * through unchanged.
 */
using UnityEngine;

public class WhiteBallControlAdjusterVerticalOnly : WhiteBallControlAdjuster 
{
	public bool invert = false;
	public bool endWhenStill = true;
	public bool movementActive = true;
	public bool aimActive = true;

	public override void Update(
		ref float moveHorizontal,
		ref float moveVertical,
		ref float aimX,
		ref float aimY,
		ref bool triggerLeft,
		ref bool triggerRight)
	{
		if (movementActive) {
			if (endWhenStill && Mathf.Abs (moveHorizontal) + Mathf.Abs (moveVertical) < 0.2f)
			    movementActive = false;
			else {

			    // For example, h 0.5 and v 0.3 give v 0.8 (or -0.2 when inverted) and h 0.
			    if (invert)
				    moveVertical -= moveHorizontal;
			    else
				    moveVertical += moveHorizontal;

			    moveHorizontal = 0;

			    moveVertical = Mathf.Clamp (moveVertical, -1, 1);
			}
		}
		if (aimActive) {
			if (endWhenStill && Mathf.Abs (aimX) + Mathf.Abs (aimY) < 0.2f)
				aimActive = false;
			else {
				if (invert) {
					aimY -= aimX;
				} else {
					aimY += aimX;
				}
				
				aimX = 0;
				aimY = Mathf.Clamp (aimY, -1, 1);
			}
		}
	}

}
