/*
 * Drops sideways movement while vertical input is above 0.2; aim and triggers pass through
 * unchanged.
 */
using UnityEngine;

public class WhiteBallControlAdjusterPushingCoinSlot : WhiteBallControlAdjuster {
	
	public override void Update(
		ref float moveHorizontal,
		ref float moveVertical,
		ref float aimX,
		ref float aimY,
		ref bool triggerLeft,
		ref bool triggerRight)
	{
		if (moveVertical > 0.2f) moveHorizontal = 0;
	}
	
}
