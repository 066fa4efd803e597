/*
 * Runs one story level. Start loads the level's trophy times, shot target and number of balls
 * needed to light the black ball, then sets lives, the HUD and the shot and cheat hooks. The pot
 * callbacks count balls down toward the black ball, activate it at zero and charge lives for
 * fouls. Update feeds a time percentage to the HUD until EndLevel records the result through
 * GameController and starts a coroutine that picks the next scene. The static fields hold the
 * latest attempt's values, and Start resets sFouled, LastShotsTaken and LastBallsLeft.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoryMode : LevelMode {
	private GamePropertiesLevel levelProperties;
	private bool levelComplete;
	/// <summary>
	/// After Start, secondsForStar2 and secondsForStar3 hold the length of their own band rather
	/// than a cumulative time; 30/60/90 becomes 30/30/30.
	/// </summary>
	public float secondsForStar1;
	public float secondsForStar2;
	public float secondsForStar3;
	/// <summary>
	/// Set to -1 when the level data has no shot count, and copied into LastShotsTotal.
	/// </summary>
	public int shotTrophy;
	private float DPadUpHeldSeconds;
	public GlobalStuff.Levels nextLevelFromStoryMode;

	[HideInInspector]
	public int ballsPottedToActivateBlackBall;
	/// <summary>
	/// Start forces this on unless hard mode is set or noneStandardLifeCount is used, and lives
	/// then sit at -1 and never change.
	/// </summary>
	public bool infiniteSock;

	/// <summary>
	/// Set on the first foul of an attempt so the foul HUD is notified only once.
	/// </summary>
	internal static bool sFouled = false;

	//HARD MODE
	private bool ghostGettingHarder;

	//	PRIVATE
	private int lives;
	private GameObject hardModeGhost;
	public int LivesRemaining
	{
		get
		{
			return this.lives;
		}
	}

	public static StoryMode StoryInstance 
	{
		get 
		{
			// The exact type check means a subclass of StoryMode also yields null.
			if (instance == null || instance.GetType() != typeof(StoryMode))
			{
				return null;
			}
			return (StoryMode)instance;
		}
	}

	/// <summary>
	/// -1 means lives come from GameController; any other value replaces them and keeps infinite
	/// lives off unless infiniteSock was already set in the inspector.
	/// </summary>
	public int noneStandardLifeCount = -1;

	public bool disableFlyTo8Ball;

	internal static int LastShotsTaken;
	internal static int LastShotsTotal;
	internal static int LastBallsLeft;
	internal static int StartBallsCount;
	/// <summary>
	/// Stays -1 until the first Update computes a value.
	/// </summary>
	internal static float LastTimePercent = -1f;

	protected override void Awake()
	{
		base.Awake ();
		this.ghostGettingHarder = false;
		restart = false;
	}

	public virtual void Start()
	{
		//Set story mode
		GameController.Instance.GameMode = GameController.GameModes.Story;
		GameController.Instance.completedLastLevel = false;

		sFouled = false;
		LastShotsTaken = 0;
		LastBallsLeft = 0;
		StartBallsCount = GetBallsLeftInLevel() + this.additionalStartBallCount;
		GameController.Instance.sessionLevelsStarted++;

		//Check for stand alone level & setup appropriately
		if (GameController.Instance.LastPlayedLevel == -1 || Application.isEditor)
		{
			// The level is worked out from the scene's file name first, so the property lookup
			// below uses that area and level.
			GameController.Instance.SetupLevelFromFileName();
		}

		//Check if we've loaded any level properties
		levelProperties = GameProperties.Instance.GetLevelData(GameController.Instance.LastPlayedArea, GameController.Instance.LastPlayedLevel);

		//Check if we've got trophy times
		if (levelProperties != null)
		{
			this.secondsForStar1 = levelProperties.trophyTimes[0];
			this.secondsForStar2 = levelProperties.trophyTimes[1];
			this.secondsForStar3 = levelProperties.trophyTimes[2];

			if(levelProperties.hasTrophyShotCount)
			{
				this.shotTrophy = levelProperties.trophyShots;
			}
			else
			{
				this.shotTrophy = -1;
			}
		}
		else
		{
			//Quick fix to default time unavailable
			this.secondsForStar1 = 30f;
			this.secondsForStar2 = 60f;
			this.secondsForStar3 = 90f;
		}

		// Turns cumulative thresholds into band lengths, with star3 first because it needs the
		// original star2: 90-60=30, then 60-30=30. Skipped when star1 is -1.
		if (secondsForStar1 != -1)
		{
			this.secondsForStar3 = this.secondsForStar3 - this.secondsForStar2;
			this.secondsForStar2 = this.secondsForStar2 - this.secondsForStar1;
		}

		//Setup the cutom trophy minimum shot trophy
		LastShotsTotal = this.shotTrophy;

		if (levelProperties != null)
		{
			// Without level data the inspector value stays.
			this.ballsPottedToActivateBlackBall = levelProperties.ballsNeededToActivate8;
		}
			
		StoryModeCanvasController.instance.SetShotTrophyNumbers( shotTrophy );
		StoryModeCanvasController.instance.UpdateShotCount( 0 );
		StoryModeCanvasController.instance.NotifyBlackBallCountUpdated();
		StoryModeCanvasController.instance.UpdatePreviousTrophyInfo();
		// The minimal trophy UI is used only outside the tavern, away from area 0 level 0, and
		// when alwaysShowTrophyUI is set; the second argument shows the ball count unless the
		// player hid it.
		StoryModeCanvasController.instance.SetMinimalUI(GameController.Instance.PreviousScene != GameController.SceneTypes.Tavern 
			&& GameController.Instance.CurrentScene != GameController.SceneTypes.Tavern 
			&& (GameController.Instance.LastPlayedArea != 0 || GameController.Instance.LastPlayedLevel != 0) 
			&& GameController.Instance.saveData.alwaysShowTrophyUI
			,!GameController.Instance.saveData.hideBallCountUI);

		this.lives = GameController.Instance.lives;

		if (this.noneStandardLifeCount != -1)
		{
			this.lives = this.noneStandardLifeCount;
		}

		this.levelComplete = false;
		this.infiniteSock = this.infiniteSock || (!GameController.Instance.saveData.hardMode && this.noneStandardLifeCount == -1);

		if (this.infiniteSock)
		{
			// -1 marks infinite lives, while the white ball is told it has 3.
			lives = -1;
			WhiteBallController.P1.NotifyLifeChange(3);
		}
		else
		{
			WhiteBallController.P1.NotifyLifeChange(lives);
		}
		StoryModeCanvasController.instance.NotifyInitialLivesSet();

		if(GameController.Instance.saveData.hardMode)
		{
			ReleaseTheGhost();
		}

		// Subscribe to ball shot event
		WhiteBallController.P1.OnDelegateFire += WhiteBallShotTaken;

		LevelController.instance.AddCheat("Win", CheatWin);
		LevelController.instance.AddCheat("Lose", CheatLose);
	}

	private void CheatWin()
	{
		this.EndLevel(true);
	}

	private void CheatLose()
	{
		this.EndLevel(false);
	}

	public void GhostGettingHarder()
	{
		this.ghostGettingHarder = true;
	}

	public void ReleaseTheGhost()
	{
		GameObject ghostPrefab = Resources.Load<GameObject>("_Prefabs/HardModeGhost");
		this.hardModeGhost = ((GameObject)UnityEngine.Object.Instantiate(ghostPrefab));
	}

	/// <summary>
	/// Reports the white ball's ShotsTaken plus one as the shot number shown on the HUD.
	/// </summary>
	public void WhiteBallShotTaken(BallPerson bp, float angle, float speed, bool backSpin = false)
	{
		LastShotsTaken = WhiteBallController.P1.ShotsTaken + 1;
		StoryModeCanvasController.instance.UpdateShotCount( LastShotsTaken);
	}

	public override void OnBallResurrected(BallPerson ball)
	{
		// A resurrected ball has to be potted again, so the count toward the black ball goes back
		// up.
		this.ballsPottedToActivateBlackBall++;
		StoryModeCanvasController.instance.NotifyBlackBallCountUpdated ();
	}

	public override void OnBlackBallRessurected()
	{
		StoryModeCanvasController.instance.NotifyBlackBallPotted( false );
	}

	public override void OnBlackMagic()
	{
		StoryModeCanvasController.instance.NotifyBlackBallActive(true);
	}

	public override void OnBlackMagicRemoved()
	{
		StoryModeCanvasController.instance.NotifyBlackBallActive(false);
	}

	public override void OnBallPotted (BallPerson ball, TablePoly.TableHole pocket)
	{
		// Respawning balls are skipped entirely: no count change, no activation check and no
		// flare.
		if (ball.respawn)
		{
			return;
		}
		if (ball.includeInPotCount)
		{
			this.ballsPottedToActivateBlackBall--;
			StoryModeCanvasController.instance.NotifyBlackBallCountUpdated();
			// Remaining counts 0 to 9 pick a numbered sound, so 3 left plays "BALL_POTTED_GOOD_3";
			// anything else uses the generic one.
			if (ballsPottedToActivateBlackBall < 10 && ballsPottedToActivateBlackBall >= 0)
			{
				ball.pottedSound = "BALL_POTTED_GOOD_" + ballsPottedToActivateBlackBall;
			}
			else
			{
				ball.pottedSound = "BALL_POTTED_GOOD_GENERIC";
			}

			int newBallsLeftCount = this.GetBallsLeftInLevel();

			//don't include the black ball
			if(ball.ballPersonType != BallPerson.BallPersonType.Black && ball.ballPersonType != BallPerson.BallPersonType.White)
			{
				// Takes the potted ball off the count unless it is black or white; the result goes
				// to LastBallsLeft, and the HUD is told when it reaches zero.
				newBallsLeftCount -= 1;
			}

			LastBallsLeft = newBallsLeftCount;
			StoryModeCanvasController.instance.NotifyAllBallsUpdated(newBallsLeftCount == 0);
		}

		// This is checked for every pot that gets this far, including balls not in the pot count.
		bool readyForBlackBall = this.ballsPottedToActivateBlackBall == 0;
		if (readyForBlackBall)
		{
			LevelController.instance.ActivateBlackBall(WhiteBallController.P1.particleColours);
		}

		if (!this.disableFlyTo8Ball)
		{
			PocketFlareFlyToBlackBall flare = null;

			// With no pocket, the flare starts from the throw-in position for the ball, 6 units
			// below it.
			if (pocket != null)
			{
				flare = PocketFlareFlyToBlackBall.Create(pocket.GetGlobalPositionUseAlternativeIfAvailable(), WhiteBallController.P1.particleColours, readyForBlackBall);
			}
			else
			{
				flare = PocketFlareFlyToBlackBall.Create(TableManager.instance.GetThrowInFromPosition(ball.GetPosition(), TableManager.instance.throwInNoneHoleExternalDistance) + Vector3.down * 6f, WhiteBallController.P1.particleColours, readyForBlackBall);
			}

			if(flare != null)
			{
				flare.showThisNumber = ballsPottedToActivateBlackBall;
			}
		}
	}

	public override void OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket)
	{
		// Respawn is the default; the branches below may clear it.
		ball.ballPerson.respawn = true;

		int numberOfP1sInLevel = 0;
		bool hasSwappedToExtraBall = false;

		//CHECK FOR OTHER WHITE BALLS!
		for (int i = 0; i < BallManager.GetBallCount(); i++)
		{
			BallPerson tempBall = BallManager.GetBall(i); 
			if (tempBall != null && tempBall.ballPersonType == BallPerson.BallPersonType.White && tempBall.whiteBallController.PlayerIndex == ball.PlayerIndex && !tempBall.isBeingPotted)
			{
				//We've found another. We need to use this as the white ball...

				if(!hasSwappedToExtraBall  && tempBall.whiteBallController != ball && ball.playerIndex == 1)
				{
					hasSwappedToExtraBall = true;
					WhiteBallController.P1 = tempBall.whiteBallController;
					BallPerson.WhiteBall1 = tempBall;
					BallPerson.WhiteBalls[0] = tempBall;
				}
				numberOfP1sInLevel++;
			}
		}

		BallPerson ballPerson = ball.ballPerson;

		// While another white ball remains, the potted one is simply removed and no life is
		// charged.
		if (numberOfP1sInLevel > 1)
		{
			ballPerson.respawn = false;
			ballPerson.dontDestroyJustFreeze = false;
		}
		else
		{
			if (!StoryMode.sFouled)
			{
				StoryModeCanvasController.instance.NotifyFoulUpdated (true);
				StoryMode.sFouled = true;
			}

			StoryModeCanvasController.instance.NotifyLivesChanged();

			//do this off the life taken callee to ensure its an white ball destroyed event
			if (ballPerson.stoodUpSinceRespawn && !TakeLife())
			{
				ballPerson.respawn = false;
				ballPerson.dontDestroyJustFreeze = true;
			}
		}
	}

	public void Update()
	{
		if (this.levelComplete)
		{
			return;
		}

		// Once levelComplete is set this stops, so LastTimePercent keeps its final value.
		LastTimePercent = GetTimesStarPercentage(LevelController.instance.TimeInLevel);

		StoryModeCanvasController.instance.NotifyTimeUpdated (LastTimePercent);
	}

	public override void AddLife(WhiteBallController ball=null)
	{
		if (this.infiniteSock)
		{
			return;
		}
		this.lives++;
		StoryModeCanvasController.instance.NotifyLivesChanged();
		WhiteBallController.P1.NotifyLifeChange(lives);
	}

	public override bool TakeLife(WhiteBallController ball=null)
	{
		// The foul is recorded even with infinite lives.
		if (!StoryMode.sFouled)
		{
			StoryModeCanvasController.instance.NotifyFoulUpdated (true);
			StoryMode.sFouled = true;
		}
		if (this.infiniteSock)
		{
			return true;
		}
		this.lives--;
		StoryModeCanvasController.instance.NotifyLivesChanged();
		// Lives run down to zero normally; the take after that ends the level. From 1 life: 0 and
		// true, then -1 clamped to 0, EndLevel(false) and false.
		if (this.lives < 0)
		{
			this.lives = 0;
			EndLevel(false);
			return false;
		}
		WhiteBallController.P1.NotifyLifeChange(lives);
		return true;
	}

	public int GetBallsLeftInLevel()
	{
		// Counts balls that are not player controlled, not black, in the pot count and not frozen
		// from a pot, and stores the total in LastBallsLeft.
		int unpottedBalls = 0;
		for (int i = 0; i < BallManager.GetBallCount(); i++)
		{
			BallPerson ball = BallManager.GetBall(i);
			if ((!ball.playerControlled) && (ball.ballPersonType != BallPerson.BallPersonType.Black) && (ball.includeInPotCount) && (!ball.frozenFromPot))
			{
				unpottedBalls++;
			}
		}
		LastBallsLeft = unpottedBalls;
		return unpottedBalls;
	}

	bool restart = false;
	public void Restart()
	{
		// The flag makes LoadEndOfLevelBonus load the RestartLevel scene and then clears it.
		restart = true;
		EndLevel(false);
	}

	public override void EndLevel(bool success = true)
	{
		// Calls while a scene is loading are ignored.
		if (GameController.LoadingActive)
		{
			return;
		}

		//Check if the overlay menu's are active. If so, return and don't end the level.
		if(!success)
		{
			// A failure in the tavern opens the retry overlay and keeps the level running; if an
			// overlay is already open, the level ends normally.
			if(GameController.Instance.PreviousScene == GameController.SceneTypes.Tavern || GameController.Instance.CurrentScene == GameController.SceneTypes.Tavern)
			{
				if(!OverlayMenuBaseController.overlaysActive)
				{
					OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.TavernRetry);
					return;
				}
			}
		}

		// Stops Update from refreshing the timer.
		this.levelComplete = true;

		int ballsRemaining = this.GetBallsLeftInLevel();
		bool nowUnlockedBonus = GameController.SetLevelComplete(success, this.GetStarRating(LevelController.instance.TimeInLevel), LevelController.instance.ballsPottedData, WhiteBallController.P1.ShotsTaken, ballsRemaining, StoryMode.sFouled);

		if(VignetteController.instance != null)
		{
			if (success)
			{
				VignetteController.instance.TweenToFullScreenOverlayColor(Color.white, 1f, 0f);
			}
			else
			{
				VignetteController.instance.TweenToFullScreenOverlayColor(GlobalStuff.ColorBrightMuscle, 1f, 0f);
			}
		}

		StartCoroutine(LoadEndOfLevelBonus(success));
	}
	
	IEnumerator LoadEndOfLevelBonus(bool levelSuccess)
	{
		// Branches run in priority order: debug menu, restart, failed boss level without overlays,
		// world map for any failure or tavern play, and otherwise the bonus round.
		if (GameController.Instance.gameProperties.goToDebugMenuOnLevelEnd)
		{
			GameController.LoadSceneAsync("debug_level_selector");
		}
		else if(restart)
		{
			GameController.LoadSceneAsync("RestartLevel");
			restart = false;
		}
		else if(BossLevelController.Instance != null && !levelSuccess && !OverlayMenuBaseController.overlaysActive)
		{
			GameController.LoadSceneAsync("RestartLevel");
		}
		//WORLD MAP //If leaving from the tavern, pipe back to the game world
		else if(!levelSuccess || GameController.Instance.PreviousScene == GameController.SceneTypes.Tavern || GameController.Instance.CurrentScene == GameController.SceneTypes.Tavern)
		{
			if(!levelSuccess)
			{
				WhiteBallController.P1.ballPerson.playFaceAnimation(KEY.Sad, true);
			}

			GameController.LoadGameWorldAsync(false);
		}
		else //Bonus Round
		{
			GameController.LoadBonusRoundAsync();
		}

		// After one second a failure knocks the white ball over and launches it upward; one more
		// second later the load is finalised.
		yield return new WaitForSeconds(1);

		if(!levelSuccess)
		{
			WhiteBallController.P1.ballPerson.attemptKnockOver(1, true);
			WhiteBallController.P1.ballPerson.rb.velocity = Vector3.up * 500f;
			WhiteBallController.P1.ballPerson.speed = 100f;
		}

		yield return new WaitForSeconds(1);
		GameController.LoadGameWorldAsyncReadyForFinalising();
	}

	public int GetStarRating(float timeInLevel)
	{
		// Bands are summed back into thresholds and limits are inclusive; with 30/30/30, 25s gives
		// 3, 45s gives 2, 80s gives 1 and 95s gives 0.
		if (timeInLevel <= this.secondsForStar1)
		{
			return 3;
		}
		if (timeInLevel <= this.secondsForStar2 + this.secondsForStar1)
		{
			return 2;
		}
		if (timeInLevel <= this.secondsForStar3 + this.secondsForStar2 + this.secondsForStar1)
		{
			return 1;
		}
		return 0;
	}

	public int additionalStartBallCount;

	/// <summary>
	/// Maps time onto 1 down to 0, each band taking a third; with 30/30/30, 45s gives 0.667 -
	/// 15/30/3 = 0.5. Limits are strict, so exactly 30s falls in the second band, and past the last
	/// band the result is 0.
	/// </summary>
	private float GetTimesStarPercentage(float timeInLevel)
	{
		float ratio = 0f;
		if (timeInLevel < this.secondsForStar1)
		{
			ratio = 1f - timeInLevel / this.secondsForStar1 / 3f;
		}
		else if (timeInLevel < this.secondsForStar2 + this.secondsForStar1)
		{
			if(!this.ghostGettingHarder)
			{
				// Entering the second band switches on the ghost's harder behaviour once.
				this.GhostGettingHarder();
			}
			ratio = 0.666666687f - (timeInLevel - this.secondsForStar1) / this.secondsForStar2 / 3f;
		}
		else if (timeInLevel < this.secondsForStar3 + this.secondsForStar2 + this.secondsForStar1)
		{
			ratio = 0.333333343f - (timeInLevel - this.secondsForStar1 - this.secondsForStar2) / this.secondsForStar3 / 3f;
		}
		return ratio;
	}

	public override void OnBlackBallPotted (BallPerson ball, TablePoly.TableHole pocket)
	{
		// The black pot counts as a success if the black ball is active, or if the count has
		// reached zero while a flare is still flying to it.
		if(LevelController.instance.BlackBallActive || (ballsPottedToActivateBlackBall == 0 && PocketFlareFlyToBlackBall.InstanceCount > 0))
		{
			ball.respawn = false;
			ball.pottedSound = "BALL_POTTED_8BALL";

			//The hole that gets activated might not actually be the pocket passed through. It checks for nearby pockets so that it favours pockets with spawn depth
			pocket = LevelController.instance.ActivatePocket(pocket, ball.GetPosition(), WhiteBallController.P1);

			//Final fail safe to ensure the black hole is always set, even if wrongly.
			if(pocket == null && TableManager.GetPocketCount() > 0)
			{
				pocket = TableManager.instance.GetPocket(0);
			}

			if(pocket != null)
			{
				LevelController.instance.SetFlarePocket(pocket);
				ball.currentPocket = pocket;
			}

			// The pocket comes from ActivatePocket, or from pocket 0 if that gives nothing.
			LevelController.instance.isBlackBallPotted = true;
			StoryModeCanvasController.instance.NotifyBlackBallPotted (true);
		}
		else
		{	
			// Potting the black ball early is a foul that can cost a life, and without a life left
			// the ball is not respawned.
			if(!StoryMode.sFouled)
			{
				StoryModeCanvasController.instance.NotifyFoulUpdated (true);
				StoryMode.sFouled = true;
			}

			if (ball.stoodUpSinceRespawn && !TakeLife())
			{
				ball.respawn = false;
				return;
			}
			ball.respawn = true;

			// The forced knock-over applies only when the white ball is neither pinned nor frozen.
			if(!BallPerson.WhiteBall1.HasPin() && !BallPerson.WhiteBall1.freeze)
			{
				// Auto knock over for now to force them pressing a button
				BallPerson.WhiteBall1.HoldRollForXSeconds(2);

				//0 angle is random
				BallPerson.WhiteBall1.attemptKnockOver(0, true);
			}
		}
	}

	public override void OnWhiteBallExit(WhiteBallController ball)
	{
		// EndLevel defaults to success, so the white ball leaving ends the level as a win.
		this.EndLevel();
	}
}
