/*
 * Replaces the aim input with the fixed aim vector on every update; movement and triggers pass
 * through unchanged.
 */
using UnityEngine;

public class WhiteBallControlAdjusterForceAim : WhiteBallControlAdjuster {
	
	public Vector2 aim;
	
	public override void Update(
		ref float moveHorizontal,
		ref float moveVertical,
		ref float aimX,
		ref float aimY,
		ref bool triggerLeft,
		ref bool triggerRight)
	{
		aimX = aim.x;
		aimY = aim.y;
	}
}
