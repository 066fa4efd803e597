/*
 * At start, if a trigger name is set, this level was just completed and an Animator is present,
 * the named trigger fires and the object is kept. Otherwise the object is destroyed when the level
 * is complete, or when it is incomplete if useForIncomplete is set.
 */
using UnityEngine;

public class MapDestroyIfLevelComplete : MonoBehaviour
{
	public bool useForIncomplete;
	public string AnimTriggerIfJustCompleted;
	public LevelMarker levelMarker;

	void Start()
	{

		Animator anim = null;

		if (AnimTriggerIfJustCompleted != string.Empty && GameController.WasLevelJustCompleted(levelMarker.levelIndex, levelMarker.areaIndex))
		{
			anim = GetComponent<Animator>();
			if (anim)
				anim.SetTrigger(AnimTriggerIfJustCompleted);
		}

		// A non-null Animator here means the trigger was fired, so the object survives for its
		// animation.
		if (!anim)
		if ((!useForIncomplete && GameController.IsLevelComplete(levelMarker.areaIndex, levelMarker.levelIndex)) || 
		    (useForIncomplete  && !GameController.IsLevelComplete(levelMarker.areaIndex, levelMarker.levelIndex)))
		{
			Destroy(gameObject);
		}		
	}

	// Update is called once per frame
	void Update()
	{

	}
}
