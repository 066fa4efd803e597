/*
 * Lets a player wearing this hat fire a shot that knocks over nearby balls; Update runs a 2-second
 * cooldown and, on fire or jump input, calls Fire.
 */
using UnityEngine;
using System.Collections.Generic;

public class GunHat : MonoBehaviour 
{
	BallHat ballHat;
    float timeSinceFired;

	void Start () 
	{
        ballHat = GetComponent<BallHat>();

		ballHat.NotifyHatOn += NotifyHatOn;
		ballHat.NotifyHatOff += NotifyHatOff;
	}



	void Fire()
	{


        // Restarts the Shoot animation from its first frame even if it is already playing.
        ballHat.anim.Play("Shoot", 0, 0);
        Rugs.SFXController.Play("RACE_PISTOL_SHOT", ballHat.AudioSource);
        // The 25-unit radius is measured from the hat's own position.
        List<BallPerson> allNearbyWhiteBalls = BallPerson.GetBallsWithinRadius(transform.position, 25.0f, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Count, ballHat.wearer);
        for(int i = 0; i < allNearbyWhiteBalls.Count; i ++)
        {
            BallPerson wb = allNearbyWhiteBalls[i];
            wb.HoldRollForXSeconds(3f);
            wb.KnockOver();

        }
	}


	// Update is called once per frame
	void Update () 
	{
		if(ballHat.wearer != null && ballHat.wearer.playerControlled)
		{
		    // The cooldown only counts while a player wears the hat, so a new wearer waits over 2
		    // seconds before the first shot.
		    timeSinceFired += Time.deltaTime; 
		    if(timeSinceFired > 2.0f)
		    {
		 	    if(ballHat.wearer.whiteBallController.player.Input.GetFireHard() || ballHat.wearer.whiteBallController.player.Input.GetJump())
		 	    {
		 		    timeSinceFired = 0.0f;
				    Fire();
		 	    }
		    }
		}

	}



	public void NotifyHatOn()
	{
	}

	public void NotifyHatOff()
	{
	}
}
