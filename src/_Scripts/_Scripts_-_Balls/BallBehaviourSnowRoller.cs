/*
 * After a hit, this watches whether the ball keeps rolling, and if it stays off its feet and alive
 * for more than one second, it spawns one snow splat prefab bound to this ball. Standing up or
 * being killed first cancels the watch.
 */
using UnityEngine;

public class BallBehaviourSnowRoller : BallBehaviour
{
    private float timeRolling;
    private bool addedSnow;
    private bool lookingToApplySnow;
    /// <summary>
    /// Seconds of continuous rolling needed before the splat appears.
    /// </summary>
    private float timeBeforeAddingSplat = 1.0f;

    public GameObject splatResource;

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
    }

    public override void Start()
	{
        splatResource = Resources.Load<GameObject>("_Prefabs/Snow/snowSplat");
    }

    private void AddSplat()
    {
        GameObject cpsheetObject = GameObject.Instantiate(splatResource);
        CircusPieSplat cps = cpsheetObject.GetComponent<CircusPieSplat>();
        cps.ballPerson = ballPerson;
    }

    public override bool Update()
	{
        if (lookingToApplySnow)
        {
            // Any update where the ball is standing or killed ends the watch, even before the
            // second is up.
            if (!ballPerson.isStanding() && !ballPerson.hasBeenKilled)
            {
                timeRolling += Time.deltaTime;
                if (timeRolling > timeBeforeAddingSplat)
                {
                    lookingToApplySnow = false;
                    AddSplat();
                }
            }
            else
            {
                lookingToApplySnow = false;
            }
            
        }
        
        
        return false;
	}
	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		timeRolling = 0;
        // Each hit restarts the timer; the watch starts only if the ball is not holding a roll.
        lookingToApplySnow = !ballPerson.HoldRoll;
        return false;
	}
}
