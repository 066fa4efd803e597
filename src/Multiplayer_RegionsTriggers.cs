/*
 * Handles the neutral box between the two sides. A non-player ball entering it is set back to
 * neutral. A ball leaving it is claimed for region 0 or 1 depending on which side of x = 0 it is
 * on.
 */
using UnityEngine;

public class Multiplayer_RegionsTriggers : MonoBehaviour {

	public Multiplayer_RegionsController regionsController;
	BoxCollider col;
	float middleSize;

	// Use this for initialization
	void Start () {
		col = GetComponent <BoxCollider> ();

		for (int i = 0; i < BallManager.GetBallCount (); i ++)
		{
			BallPerson bp = BallManager.GetBall (i);
			if (bp.ballPersonType == BallPerson.BallPersonType.White)
			{
				continue;
			}

			// At start, balls outside the box are assigned by side without coins, so the scores
			// begin in line with the layout. A ball at x exactly 0 counts as region 0.
			if (!col.bounds.Intersects (bp.sphere.sphereCollider.bounds))
			{
				int index = 0;
				if (bp.GetX () > 0)
				{
					index = 1;
				}
				regionsController.OnBallEnteredRegion (bp, index, false);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	}

	void OnTriggerEnter(Collider col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider (col);
		if (bp != null && !bp.playerControlled)
        {
			regionsController.OnBallEnteredRegion (bp);
		}
	}

	void OnTriggerExit(Collider col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider (col);
		if (bp != null && !bp.playerControlled)
        {
			int index = 0;
			if (bp.GetX () > 0)
            {
				index = 1;
            }
			regionsController.OnBallEnteredRegion (bp, index);
		}
	}
}
