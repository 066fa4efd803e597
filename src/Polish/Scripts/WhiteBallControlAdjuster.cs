/*
 * Base input hook that does nothing; subclasses rewrite stick and trigger values in place.
 */
using UnityEngine;

public class WhiteBallControlAdjuster {

	public virtual void Update(
		ref float moveHorizontal,
		ref float moveVertical,
		ref float aimX,
		ref float aimY,
		ref bool triggerLeft,
		ref bool triggerRight)
	{
	}

}
