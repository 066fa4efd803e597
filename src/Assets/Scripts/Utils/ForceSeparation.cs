/*
 * While a ball touches this object and isn't over a hole, moves it through PlatformMoveTo to one
 * ball radius from the first contact point, along the direction from that point to the ball's
 * centre.
 */
using UnityEngine;

public class ForceSeparation : MonoBehaviour
{
	RaycastHit hit;

	Vector3 tv;

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	void OnCollisionStay(Collision col)
	{
        BallPerson myBall = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (myBall!=null && !myBall.isOverHole())
		{
			tv = myBall.GetPosition() - col.contacts[0].point;
			// For a radius of 0.5, a contact at the origin and a ball at (0.3,0,0), the ball is
			// moved to (0.5,0,0).
			tv = tv.normalized * myBall.ballRadius * 1f;
            myBall.PlatformMoveTo(tv + col.contacts[0].point);
        }

	}
}
