/*
 * Keeps the snow beast pacing between two targets. Each NextSnowBeastTarget call picks the other
 * target, queues a walk to a point 8 units forward of it and a 2 second wait, and then queues
 * itself as the final action.
 */
using UnityEngine;

using Rugs;

public class LevelSkiCharacters : MonoBehaviour {

	public BallPerson snowBeast;


	public Transform snowBeastTarget1;
	public Transform snowBeastTarget2;

	private Transform currentTransform;

	// Use this for initialization
	void Start ()
	{
		NextSnowBeastTarget(snowBeast);

		for (int i = 0; i < BallManager.GetBallCount(); ++i)
		{
			BallPerson ballAt = BallManager.GetBall(i);
		}
	}

	void NextSnowBeastTarget(BallPerson bp)
	{
		// On the first call currentTransform is null, so target1 is chosen; after that the targets
		// alternate.
		if (currentTransform == snowBeastTarget1)
		{
			currentTransform = snowBeastTarget2;
		}
		else
		{
			currentTransform = snowBeastTarget1;
		}

		bp.ballActions.WalkTo(bp, currentTransform.position + Vector3.forward * 8, 18, 4, true).Wait(2).CallFunction(bp, NextSnowBeastTarget);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
