/*
 * Runs a timed sumo round. Potting another player's white ball earns the last player to touch it 5
 * points, and potting any other ball earns 1. Potting your own white ball, or one nobody touched,
 * costs 1. actualScores changes at once, while playerScores is the shown score: it rises as flying
 * coins land and is capped at actualScores. Pot events are ignored until ActivateWorld starts the
 * timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class Multiplayer_SumoController : NetGameModeCountdownController
{
	public OverlayMenuInNetGameTimer guiTimer;

	public GameObject[] ballPersonResources;
	private GameObject flyingCoinCanvas;
	
	public void Start()
	{
		base.Start();

		MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4);
		
		if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
		{
			InitForLocal();
		}
		else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
		{
			InitForOnline();
		}

		flyingCoinCanvas = GameObject.Find("VignetteCanvas");
	}

	public void Update()
	{
		// Offline play, or an online host once every player has finished loading the level, runs
		// the scoring; online clients skip it.
		if (!NetLobbyManager.GetInstance().IsOnline() || (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll(false)))
		{
			if (guiTimer != null && guiTimer.IsStarted())
			{
				// The search starts at 0 and uses >=, so every active player tied on the top score
				// wins; with all scores at 0, every active player is marked as winning.
				int victorScore = 0;

				for (int i = 0; i < actualScores.Length; ++i)
				{
					if (actualScores[i] >= victorScore)
					{
						victorScore = actualScores[i];
					}
				}

				for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); ++i)
				{
					playerWins[i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i) && actualScores[i] == victorScore;
				}

				if (guiTimer.GetTime() <= 0.0f)
				{
					guiTimer.StopTimer();
					DisablePlayers();
					
					if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
					{
						NetRandomLevelProgress.ProgressRandomMatch(actualScores, playerWins);
					}
					else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
					{
						NetLevelProgress.ProgressMatch(actualScores, playerWins);
					}
				}
			}
			
			// Coin animation and shown round scores update every frame, even while the timer is
			// not running.
			UpdateFlyingCoins(flyingCoinCanvas);

			switch (MultiplayerMenuLevelData.gameMode)
			{
				case MultiplayerMenuLevelData.GameMode.kRandom:
					NetRandomLevelProgress.UpdateRoundScores(playerScores);
					break;
				case MultiplayerMenuLevelData.GameMode.kTable:
					NetLevelProgress.UpdateRoundScores(playerScores);
					break;
			}
		}
	}

	public override void ActivateWorld()
	{
		base.ActivateWorld();
		
		guiTimer.StartTimer();
	}

	public override void OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket)
	{
		if (guiTimer == null || guiTimer.IsStarted() == false)
		{
			return;
		}

		List<BallPerson> ballPeopleCopy = new List<BallPerson>(ballPeople);
		// Credit goes to the player whose white ball last affected the potted ball; playerIndex is
		// 1-based, hence the - 1 on every array index.
		BallPerson dest = ballPeopleCopy.Find(x => x.whiteBallController.playerIndex == ball.ballPerson.affectedByPlayerIndex);
		
		if (dest != null)
		{
			// Potting your own white ball costs one point in both arrays, clamped at 0; the else
			// branch below applies the same penalty when no player is found.
			if (dest.whiteBallController.playerIndex == ball.playerIndex)
			{
				if (actualScores[ball.playerIndex - 1] > 0)
				{
					--actualScores[ball.playerIndex - 1];
				}
				if (playerScores[ball.playerIndex - 1] > 0)
				{
					--playerScores[ball.playerIndex - 1];
				}
			}
			else
			{
				// Only the actual score rises by 5 here; the shown score catches up when the
				// flying coin arrives.
				actualScores[dest.whiteBallController.playerIndex - 1] += 5;
				SpawnFlyingCoin(dest.whiteBallController.playerIndex - 1, 5);
			}
		}
		else
		{
			if (actualScores[ball.playerIndex - 1] > 0)
			{
				--actualScores[ball.playerIndex - 1];
			}
			if (playerScores[ball.playerIndex - 1] > 0)
			{
				--playerScores[ball.playerIndex - 1];
			}
		}

		base.OnWhiteBallPotted(ball, pocket);
	}

	public override void OnBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket)
	{
		if (guiTimer == null || guiTimer.IsStarted() == false)
		{
			return;
		}

		if (ballPerson.ballPersonType != BallPerson.BallPersonType.White)
		{
			List<BallPerson> ballPeopleCopy = new List<BallPerson>(ballPeople);
			BallPerson dest = ballPeopleCopy.Find(x => x.whiteBallController.playerIndex == ballPerson.affectedByPlayerIndex);

			if (dest != null)
			{
				++actualScores[dest.whiteBallController.playerIndex - 1];
				SpawnFlyingCoin(dest.whiteBallController.playerIndex - 1, 1);
			}
			
			SpawnMoreBalls(ballPerson);
		}
		
		base.OnBallPotted(ballPerson, pocket);
	}

	private void SpawnMoreBalls(BallPerson ballPerson)
	{
		if (!NetLobbyManager.GetInstance().IsOnline() || (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsHost()))
		{
			// Refill only once fewer than 5 balls are active, then spawn until 10 are active; with
			// 4 active, 6 new balls are placed at random empty spots. Online clients never spawn.
			if (ballPersonResources.Length > 0 && LevelController.instance.BallsActive < 5)
			{
				while (LevelController.instance.BallsActive < 10)
				{
					LevelController.instance.CreateNewRandomBall(LevelController.instance.GetRandomEmptySpotOnTable(true, null), ballPersonResources);
				}
			}
		}
	}

	public override void OnFlyingScoreArrived(FlyingScore fs, int amount, BallPerson bp)
	{
		if (bp.whiteBallController != null)
		{
			playerScores[bp.whiteBallController.playerIndex - 1] += amount;
			// With actual 7 and shown 6, a 5-point coin gives 11, which is clamped back to 7.
			if (playerScores[bp.whiteBallController.playerIndex - 1] > actualScores[bp.whiteBallController.playerIndex - 1])
			{
				playerScores[bp.whiteBallController.playerIndex - 1] = actualScores[bp.whiteBallController.playerIndex - 1];
			}
		}
		
		base.OnFlyingScoreArrived(fs, amount, bp);
	}
}
