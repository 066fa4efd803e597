/*
 * Runs a round in which each player must pot balls of their own colour. The last player to touch a
 * matching ball gets a point and needs one ball fewer, while a wrong-coloured ball is flagged to
 * respawn. The match ends as soon as any player needs no more balls, or when the timer runs out.
 * Pots are scored even before the timer starts.
 */
using System.Collections.Generic;
using UnityEngine;

public class Multiplayer_Table_OppColour_Controller : NetGameModeCountdownController
{
	public OverlayMenuInNetGameTimer guiTimer;

	/// <summary>
	/// Per-player count of own-colour balls still to pot, indexed by playerIndex - 1 and sized to
	/// the lobby maximum.
	/// </summary>
	private int[] ballsLeft;
	public int ballsRequired = 5;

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

		// Every player starts needing ballsRequired pots, 5 by default.
		ballsLeft = new int[MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers()];
		for (int i = 0; i < ballsLeft.Length; ++i)
		{
			ballsLeft[i] = ballsRequired;
		}
	}

	public void Update()
	{
		if (!NetLobbyManager.GetInstance().IsOnline() || (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll(false)))
		{
			if (guiTimer != null && guiTimer.IsStarted())
			{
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

				// Reaching zero ends the match at once with actualScores; the return skips the
				// timeout and round-score updates for this frame.
				for (int i = 0; i < ballsLeft.Length; ++i)
				{
					if (ballsLeft[i] <= 0)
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

						return;
					}
				}

				if (guiTimer.GetTime() <= 0.0f)
				{
					guiTimer.StopTimer();
					DisablePlayers();
					
					if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
					{
						// On timeout in random mode, the shown playerScores rather than
						// actualScores are passed on.
						NetRandomLevelProgress.ProgressRandomMatch(playerScores, playerWins);
					}
					else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
					{
						// In table mode the timeout opens the results menu directly, returning to
						// the online or local lobby afterwards, and generates a results
						// show-message with actualScores.
						OverlayMenuInNetGameResults.levelLoad = MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline ? "level_Multiplayer_MenuLobby" : "level_Multiplayer_MenuLobbyLocal2";
						
						OverlayMenuInNetGameResults resultsMenu = (OverlayMenuInNetGameResults)OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InNetGameResults, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
						resultsMenu.SetData(playerNames, actualScores);

						NetGameController.GetInstance().GenerateGUIShowMessage(GUIShowMessage.OverlayType.kResults, actualScores, null);
					}
				}
				else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
				{
					NetRandomLevelProgress.UpdateRoundScores(playerScores);
				}
				else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
				{
					NetLevelProgress.UpdateRoundScores(playerScores);
				}
			}
		}
	}

	public override void ActivateWorld()
	{
		base.ActivateWorld();

		guiTimer.StartTimer();
	}

	public override void OnBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket)
	{
		List<BallPerson> ballPeopleCopy = new List<BallPerson>(ballPeople);
		// This search skips ball people that have no white ball.
		BallPerson dest = ballPeopleCopy.Find(x => x.whiteBallController != null && x.whiteBallController.playerIndex == ballPerson.affectedByPlayerIndex);

		if (dest != null)
		{
			// The credited player's identifier colour must match the ball's colour to score; a
			// ball nobody touched is left alone.
			if (dest.netPlayerColourIdent.color == ballPerson.GetBallColour())
			{
				--ballsLeft[dest.whiteBallController.playerIndex - 1];
				// Both score arrays rise together here, so the shown score does not wait for a
				// flying coin.
				++playerScores[dest.whiteBallController.playerIndex - 1];
				++actualScores[dest.whiteBallController.playerIndex - 1];
			}
			else
			{
				ballPerson.respawn = true;
			}
		}

		base.OnBallPotted(ballPerson, pocket);
	}

	public override void OnFlyingScoreArrived(FlyingScore fs, int amount, BallPerson bp)
	{
		if (bp.whiteBallController != null)
		{
			playerScores[bp.whiteBallController.playerIndex - 1] += amount;
			if (playerScores[bp.whiteBallController.playerIndex - 1] > actualScores[bp.whiteBallController.playerIndex - 1])
			{
				playerScores[bp.whiteBallController.playerIndex - 1] = actualScores[bp.whiteBallController.playerIndex - 1];
			}
		}

		base.OnFlyingScoreArrived(fs, amount, bp);
	}
}
