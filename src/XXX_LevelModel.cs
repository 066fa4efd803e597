using UnityEngine;

public class EmptyLevelMode : LevelMode
{
	protected override void Awake()
	{
		if ((Object)LevelMode.instance != (Object)null)
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			base.Awake();
		}
	}
}
