/*
 * Collecting this bonus item gives the collecting white ball an extra life.
 */
using Rugs;
using UnityEngine;

namespace EndlessMode
{
	public class SockBonus : BonusItem
	{
		protected override void OnCollected(WhiteBallController whiteBallController)
		{
			whiteBallController.AddLife();
		}
	}
}
