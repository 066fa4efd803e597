/*
 * Keeps only the first level mode alive, so any later copy destroys its own game object.
 */
using UnityEngine;

public class EmptyLevelMode : LevelMode
{
	protected override void Awake()
	{
		if (LevelMode.instance != null)
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			base.Awake();
		}
	}
}
