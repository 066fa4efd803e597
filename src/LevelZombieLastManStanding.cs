/*
 * Runs a zombie last-man-standing level. Start counts every ball but two as targets, and each pot
 * before the white ball dies lowers the count. At zero, or when the cheat runs, LevelComplete
 * freezes all non-player balls, and once the white ball is standing the escape helicopter is
 * called once. The starting zombie walks along +x with behaviours off until its height drops to 5
 * or below. As the white ball's respawner, TriggerRespawn hides and freezes the player and ends
 * the level as failed.
 */
using UnityEngine;

public class LevelZombieLastManStanding : AutoRespawner {

	public BallPerson startingZombie;
	private int ballsLeft;
	private bool levelComplete;
	private bool triggeredOutro;
	private bool whiteBallDead;

	// Use this for initialization
	void Start ()
	{
		whiteBallDead = false;
		startingZombie.disableBehaviours = true;
		LevelController.instance.OnBallEvent += OnBallEvent;
		// Subtracting two gives the number of pots that end the level; for example, 12 balls means
		// 10 pots.
		ballsLeft = BallManager.GetBallCount() - 2;
		triggeredOutro = levelComplete = false;
		LevelController.instance.AddCheat("Call Helicopter", LevelComplete);

		BallPerson.WhiteBall1.SetNewSpawnPoint(this);
	}

	void OnBallEvent (BallEventType ballEvent, BallPerson bp)
	{
		if (ballEvent == BallEventType.Pot)
		{
			// Pots after the player's death are not counted, so a failed level cannot also
			// complete.
			if (whiteBallDead)
			{
				return;
			}

			ballsLeft--;

			if (ballsLeft == 0)
			{
				LevelComplete();
			}
		}
	}

	void LevelComplete()
	{
		for (int i = 0; i < BallManager.GetBallCount(); i++)
		{
			BallPerson bp = BallManager.GetBall(i);

			if (bp.playerControlled)
			{
				continue;
			}

			bp.freeze = true;
			bp.disableBehaviours = true;
		}

		levelComplete = true;
	}

	void FixedUpdate()
	{
		if (levelComplete && !triggeredOutro && BallPerson.WhiteBall1.isStanding())
		{
			EscapeHelicopter.instance.Activate(BallPerson.WhiteBall1);
			triggeredOutro = true;
		}

		if (startingZombie != null)
		{
			if (startingZombie.GetY() > 5)
			{
				// The walk target is 100 units along +x from the zombie's current position,
				// recomputed on every step.
				startingZombie.SetWalkTowards(startingZombie.GetPosition() + Vector3.right * 100, 8, 0.4f);
			}
			else
			{
				startingZombie.disableBehaviours = false;
				startingZombie = null;
			}
		}
	}

	public override bool TriggerRespawn (BallPerson ballPerson)
	{
		if (ballPerson.playerControlled)
		{
			ballPerson.Hide(false, true);
			ballPerson.freeze = true;
			ballPerson.disableAutoFocusControl = true;
			ballPerson.ignoreFocus = true;
			ballPerson.CameraFocusEnd(false);
			ballPerson.ignoreFocus = true;
			whiteBallDead = true;

			LevelController.instance.Mode.EndLevel(false);
		}

		return false;
	}
}
