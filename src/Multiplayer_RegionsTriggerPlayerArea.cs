/*
 * Forwards one player area's trigger events to the regions controller. A non-player ball that
 * enters is claimed for region slot playerIndex with a flying coin, and one that leaves returns to
 * neutral.
 */
using UnityEngine;

public class Multiplayer_RegionsTriggerPlayerArea : MonoBehaviour {

	public Multiplayer_RegionsController regionsController;
	Collider col;
	float middleSize;
	public int playerIndex;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	void OnTriggerEnter(Collider col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider (col);
		if (bp != null && !bp.playerControlled)
        {
			regionsController.OnBallEnteredRegion (bp, playerIndex, true);
		}
	}

	void OnTriggerExit(Collider col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider (col);
		if (bp != null && !bp.playerControlled)
        {
			regionsController.OnBallEnteredRegion (bp, -1, true);
		}
	}
}
