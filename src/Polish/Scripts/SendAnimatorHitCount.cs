/*
 * Counts collisions from ball people whose standing state matches standing, optionally only
 * player-controlled ones, and writes the running total to the named animator integer.
 */
using UnityEngine;

public class SendAnimatorHitCount : MonoBehaviour {

	Animator anim;
	int count = 0;
	public bool standing = false;
	public bool playerOnly = false;
	public string animIntParamName;

	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator> ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnCollisionEnter(Collision col)
	{
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollision(col);
		if (ballPerson != null) {
			if(standing == ballPerson.isStanding())
			{
				if((playerOnly && ballPerson.playerControlled) || !playerOnly)
				{
					// The count is never reset.
					count++;
					anim.SetInteger(animIntParamName, count);
				}
			}
		}
	}
}
