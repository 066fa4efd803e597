/*
 * Slows rolling ball persons inside this trigger by scaling their velocity on every physics step
 * they stay in it.
 */
using UnityEngine;

public class FrictionPatch : MonoBehaviour {

	public float minRollTime = -1;
	public float frictionRate = 0.5f;
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	void OnTriggerStay(Collider col)
	{
		BallPerson ballpersonColl = BallPersonHelpers.GetBallPersonFromCollider(col);
		
		if(ballpersonColl != null && !ballpersonColl.isStanding())
		{
			if(ballpersonColl.timeInBallPersonState > minRollTime)
			{
				// With 0.5 the speed halves each step.
				ballpersonColl.rb.velocity *= frictionRate;
			}
		}
	}
}
