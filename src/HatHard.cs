/*
 * Makes a hat shield its wearer by listening to the wearer's collisions while worn. A hit from a
 * ball person halves the wearer's velocity and, if the hitter was fast enough, lets the hat come
 * off on a roll. For the next 0.5 seconds, the wearer's velocity is halved again each physics step
 * while it is more than 6 units from the hat on the flat.
 */
using Rugs;
using UnityEngine;

public class HatHard : MonoBehaviour
{
	BallHat ballHat;

	bool firstHit = false;

	BallPerson protecting;
	float timeProtecting = 0;

	// Use this for initialization
	void Start()
	{
		protecting = null;
		timeProtecting = 0;
		ballHat = GetComponent<BallHat>();

		ballHat.NotifyHatOff += HatOff;
		ballHat.NotifyHatOn += HatOn;
	}

	void OnDestroy()
	{
		if(ballHat != null && ballHat.isActiveAndEnabled)
		{
			ballHat.NotifyHatOff -= HatOff;
			ballHat.NotifyHatOn -= HatOn;
		}
	}

	void OnBallCollision(Collision col)
	{
		BallPerson otherBallPerson = BallPersonHelpers.GetBallPersonFromCollision(col);
		if(otherBallPerson != null)
		{
			if(otherBallPerson.isFastEnoughToKnockOver(60))
			{
				ballHat.keepOnForRoll = false;
			}

			ballHat.wearer.rb.velocity *= 0.5f;

			protecting = ballHat.wearer;
			timeProtecting = 0.5f;
		}
	}

	void HatOn()
	{
		protecting = null;
		ballHat.keepOnForRoll = true;
		ballHat.wearer.OnDelegateCollisionEnter += OnBallCollision;
	}

	void HatOff()
	{
		ballHat.keepOnForRoll = false;
		ballHat.wearer.OnDelegateCollisionEnter -= OnBallCollision;
	}

	void FixedUpdate()
	{
		if(protecting != null)
		{
			if(!RugsUtilities.IsWithinRadiusXZ(protecting.GetPosition(), transform.position, 6))
			{
				// Slow protected bois
				protecting.rb.velocity *= 0.5f;
			}

			timeProtecting -= Time.deltaTime;
			if(timeProtecting <= 0)
			{
				protecting = null;
			}
		}
	}
}
