/*
 * Deactivates itself when no ChalkCube instance exists, before the base Awake runs.
 */
using Rugs;
using UnityEngine;

namespace EndlessMode
{
	public class SkydivingChalk : SkyDiveFriend
	{
		protected override void Awake()
		{
			if (ChalkCube.instance == null)
			{
				gameObject.SetActive(false);
			}
			base.Awake();
		}
	}
}
