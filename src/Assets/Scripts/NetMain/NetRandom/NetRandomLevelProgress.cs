using System;
using System.Collections.Generic;
using Rugs.XNet.Matchmaking;
using UnityEngine;
using UnityEngine.SceneManagement;

// Keep track of multiplayer levels played, and progression rules

public static class NetRandomLevelProgress
{
	/// <summary>
	/// Progression gate. kChangingLevel blocks further ProgressRandomMatch calls and is the only
	/// state in which UpdateScores does anything. kFinished blocks a second FinishRandomMatch.
	/// </summary>
	public enum LevelState
	{
		kChangingLevel,
		kInPlay,
		kFinished
	}

	public static string[] playerNames;
	public static int[] playerWins;
	public static bool[] winnersThisStage;
	/// <summary>
	/// Indexed by round minus one. Each entry is the wins array passed in for that round, stored by
	/// reference rather than copied.
	/// </summary>
	public static bool[][] winnersByStage;

	/// <summary>
	/// Holds the last round's score increments, not running totals. StoreScores adds them into the
	/// lobby totals.
	/// </summary>
	public static int[] playerScores;
	private static int randomMatchCurrentRound;
	private static int randomMatchMaxRounds;
	private static int[] randomMatchLevelWeights;
	private static string[] levelSlots;
	internal static MultiplayerMenuLevelData.NetRandomLevelData[] levelSlotsFullData;

	/// <summary>
	/// Starts as kFinished so FinishRandomMatch does nothing before a match has been prepared.
	/// </summary>
	private static LevelState levelState = LevelState.kFinished;

	public static int GetCurrentRound()
	{
		return randomMatchCurrentRound;
	}

	public static int GetMaxRounds()
	{
		return randomMatchMaxRounds;
	}

	/// <summary>
	/// Every level slot is rolled up front, so the weights drain across the whole match. With three
	/// eligible levels, three rounds and no ignoreAlts, each level is picked once before the
	/// weights recharge.
	/// </summary>
	public static void PrepareForMatch()
	{
		// Make sure old scene has been cleared.
		NotifyResultsDone();

		randomMatchCurrentRound = 0;
		randomMatchMaxRounds = MultiplayerMenuLevelData.roundCount;
		if (MultiplayerMenuLevelData.LobbyType.kLocal == MultiplayerMenuLevelData.lobbyType)
		{
			InitForLocal();
		}
		else if (MultiplayerMenuLevelData.LobbyType.kOnline == MultiplayerMenuLevelData.lobbyType)
		{
			InitForOnline();
		}

		// Allocated only once, sized by the level list at that time. Later matches just reset
		// every weight to 1.
		if (randomMatchLevelWeights == null)
		{
			randomMatchLevelWeights = new int[MultiplayerMenuLevelData.randomLevelNames.Length];
		}

		for (int i = 0; i < randomMatchLevelWeights.Length; i++)
		{
			randomMatchLevelWeights[i] = 1;
		}

		// levelSlotsFullData stays empty here; only SetChosenLevelSlots fills it.
		levelSlots = new string[MultiplayerMenuLevelData.roundCount];
		levelSlotsFullData = new MultiplayerMenuLevelData.NetRandomLevelData[MultiplayerMenuLevelData.roundCount];
		for (int i = 0; i < levelSlots.Length; i++)
		{
			levelSlots[i] = PickRandomLevel();
		}
	}

	public static void StartRandomMatch()
	{
		LoadNextRandomLevel();
	}

	public static void SetLevelState(LevelState ls)
	{
		levelState = ls;
	}

	public static LevelState GetLevelState()
	{
		return levelState;
	}

	/// <summary>
	/// This will be called by the machine that declares it should progress to the next level
	/// </summary>
	/// <param name="scoreInc"></param>
	public static void ProgressRandomMatch(int[] scoreInc, bool[] wins)
	{
		// Drops repeated requests until NotifyResultsDone or the first level load sets kInPlay
		// again, so scores are counted once per round.
		if (LevelState.kChangingLevel == levelState)
		{
			return;
		}

		levelState = LevelState.kChangingLevel;
		// Must follow the state change, because UpdateScores ignores calls in any other state.
		UpdateScores(scoreInc, wins);
		if (!IsRandomMatchComplete())
		{
			LoadNextRandomLevel();
		}
		else
		{
			FinishRandomMatch();
		}
	}

	public static bool IsFirstRound()
	{
		return randomMatchCurrentRound == 0;
	}

	public static bool IsRandomMatchComplete()
	{
		// The counter advances on every load, so after the last slot is loaded it equals the max
		// and the next progression finishes the match.
		return randomMatchCurrentRound >= randomMatchMaxRounds;
	}

	/// <summary>
	/// Finish up the random match after the loading screen and save all progress
	/// </summary>
	public static void FinishRandomMatch()
	{
		// Stops the final scores being stored twice.
		if (levelState == LevelState.kFinished)
		{
			return;
		}

		if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
		{
			MultiplayerMenuLevelData.nextLevel = "level_Multiplayer_MenuLobby";
		}
		else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
		{
			MultiplayerMenuLevelData.nextLevel = "level_Multiplayer_MenuLobbyLocal2";
		}


		
		// SHOW RESULT OVERLAY
		MultiplayerResultsCanvas results =  (MultiplayerResultsCanvas)OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InNetGameRandomResults, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0));
		results.SetData(playerNames, winnersByStage, playerScores, GetCurrentRound());
				// SHOW POINTS	
					// There are enough parameters in 'GenerateGUIShowMessage' to basically re-write it on the high-level. Don't think that is desirable as most of this is to the client.
		NetGameController.GetInstance().GenerateGUIShowMessage(GUIShowMessage.OverlayType.kRandomResults, playerScores, playerWins);
		
		// The last round's scores are stored only here, since UpdateScores skips storing once the
		// match is complete.
		StoreScores();

		// Prevent further levels loading
		levelState = LevelState.kFinished;
	}

	public static void UpdateRoundScores(int[] scoreInc)
	{
		// Does nothing without an active LevelController. Only indexes present in both arrays are
		// sent.
		if (LevelController.instance == null || LevelController.instance.isActiveAndEnabled == false)
		{
			return;
		}

		if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
		{
			if (playerScores != null)
			{
				for (int i = 0; i < playerScores.Length; i++)
				{
					if (i < scoreInc.Length)
					{
						MultiplayerMenuLobbyController.SetPlayerRoundScore(i, scoreInc[i]);
					}
				}
			}
		}
		else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
		{
			if (playerScores != null)
			{
				for (int i = 0; i < playerScores.Length; i++)
				{
					if (i < scoreInc.Length)
					{
						MultiplayerMenuLobbyLocal2Controller.SetPlayerRoundScore(i, scoreInc[i]);
					}
				}
			}
		}
	}

	public static void ResetScores(bool resetWinners)
	{
		if (playerScores != null)
		{
			for (int i = 0; i < playerScores.Length; i++)
			{
				playerScores[i] = 0;
			}
		}
		if (playerWins != null)
		{
			for (int i = 0; i < playerWins.Length; i++)
			{
				playerWins[i] = 0;
			}
		}

		// Always clears four local lobby slots, whatever the lobby type.
		for (int i = 0; i < 4; i++)
		{
			MultiplayerMenuLobbyLocal2Controller.SetPlayerRoundScore(i, 0);
		}

		if (resetWinners)
		{
			// Five stages here, independent of the round count used by the Init methods.
			winnersByStage = new bool[5][];
		}
	}

	private static void UpdateScores(int[] scoreInc, bool[] wins)
	{
		// Only passes when called from ProgressRandomMatch, which sets kChangingLevel first.
		if (LevelState.kChangingLevel != levelState)
		{
			return;
		}

		for (int i = 0; i < playerScores.Length; i++)
		{
			if (i < scoreInc.Length)
			{
				playerScores[i] = scoreInc[i];
			}
		}

		for (int i = 0; i < playerWins.Length; i++)
		{
			if (i < wins.Length)
			{
				playerWins[i] = wins[i] ? 1 : 0;
			}
		}

		winnersThisStage = wins;
		// The counter is already one past the slot being played, so round 1 writes index 0.
		// Calling before the first load would index -1.
		winnersByStage[GetCurrentRound() - 1] = wins;

		// flush stored scores after we have finished round (just in case); the final round is stored by FinishRandomMatch
		if (!IsRandomMatchComplete())
		{
			StoreScores();
		}
	}

	private static void StoreScores()
	{
		if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
		{
			for (int i = 0; i < playerScores.Length; i++)
			{
				// Adds this round's increment to the lobby total, e.g. 10 stored plus 3 gives 13.
				MultiplayerMenuLobbyController.SetPlayerScore(i, MultiplayerMenuLobbyController.GetPlayerScore(i) + playerScores[i]);
				MultiplayerMenuLobbyController.SetPlayerWins(i, MultiplayerMenuLobbyController.GetPlayerWins(i) + playerWins[i]);
			}
		}
		else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
		{
			for (int i = 0; i < playerScores.Length; i++)
			{
				MultiplayerMenuLobbyLocal2Controller.SetPlayerScore(i, MultiplayerMenuLobbyLocal2Controller.GetPlayerScore(i) + playerScores[i]);
				MultiplayerMenuLobbyLocal2Controller.SetPlayerWins(i, MultiplayerMenuLobbyLocal2Controller.GetPlayerWins(i) + playerWins[i]);
			}
		}
	}

	public static void SetChosenLevelSlots(int index, MultiplayerMenuLevelData.NetRandomLevelData levelData)
	{
		levelSlotsFullData[index] = levelData;
		levelSlots[index] = levelData.name;
	}

	public static string[] GetChosenLevelSlots()
	{
		return levelSlots;
	}

	/// <summary>
	/// Called by each client after it has loaded a level and finished with an results demos etc
	/// </summary>
	public static void NotifyResultsDone()
	{
		levelState = LevelState.kInPlay;
	}

	/// <summary>
	/// Starts to load the next level. Should only be called by a host
	/// </summary>
	public static void LoadNextRandomLevel()
	{
		//  try to get a timing thats not overly sensitive
		if (GameController.LoadingActive)
		{
			// The round is not advanced when a load is already running.
			return;
		}

		// The caller must check the match isn't complete, so the counter stays below roundCount.
		string levelToLoad = levelSlots[randomMatchCurrentRound];
		//	look up the name of the next level to play


		if (randomMatchCurrentRound > 0)
		{
			// not on the first level after pressing 'rulette'
				// only need next level on clients after the first or local
			MultiplayerMenuLevelData.nextLevel = levelToLoad;
			
						// SHOW RESULT OVERLAY
			MultiplayerResultsCanvas results =  (MultiplayerResultsCanvas)OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InNetGameRandomResults, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0));
			results.SetData(playerNames, winnersByStage, playerScores, GetCurrentRound());
							// SHOW POINTS	
								// There are enough parameters in 'GenerateGUIShowMessage' to basically re-write it on the high-level. Don't think that is desirable as most of this is to the client.
			NetGameController.GetInstance().GenerateGUIShowMessage(GUIShowMessage.OverlayType.kRandomResults, playerScores, playerWins);
		}
		else
		{
				// Host or local
			if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
			{
				//  the host needs to send this info with a chance for the client to recv it!
				NetLobbyManager.GetInstance().LoadLevelSync(levelToLoad);
			}
			else
			{
                SceneManager.LoadSceneAsync(levelToLoad);
			}

			// Only the first round sets kInPlay here. Later rounds only set nextLevel and show
			// results, and stay in kChangingLevel until NotifyResultsDone.
			levelState = LevelState.kInPlay;
		}
		// Incremented for every load, so the counter equals the number of slots used.
		randomMatchCurrentRound++;
	}

	public static bool HasEnoughPlayers(MultiplayerMenuLevelData.NetRandomLevelData ld)
	{
		int playerCount = 0;
		// active lobby players has been shifted to an object
		if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal) playerCount = MultiplayerMenuLobbyLocal2Controller.GetActivePlayers();
		else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline) playerCount = Rugs.XNet.Core.GetInstance().GetMatchmaking().GetCurrentLobby().GetPlayers().Count;

		// Both limits are inclusive. An unknown lobby type counts zero players.
		return (playerCount >= ld.minPlayers) && (playerCount <= ld.maxPlayers);
	}

	/// <summary>
	/// Weighted draw. Every level starts at weight 1. A pick lowers its own weight and those of its
	/// ignoreAlts indices by one, and ineligible levels lose one per call, so weights can go below
	/// zero.
	/// </summary>
	private static string PickRandomLevel()
	{
		// Weight next levels to prefer levels paired with the least played levels
		bool onlineOnly = MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline;
		MultiplayerMenuLevelData.NetRandomLevelData[] ldata = MultiplayerMenuLevelData.randomLevelNames;

		int totalOptions = 0;
		for (int i = 0; i < randomMatchLevelWeights.Length; i++)
		{
			if (onlineOnly && !ldata[i].playableOnline) continue;
			if (!HasEnoughPlayers(ldata[i])) continue;

			if (MultiplayerMenuLevelData.LevelTypeAllowed(ldata[i].gameType))
			{
				totalOptions += randomMatchLevelWeights[i];
			}
		}

		// All eligible weights are used up. Every weight, eligible or not, is set back to 1, and
		// each eligible level counts once.
		if (totalOptions == 0)
		{
			for (int i = 0; i < randomMatchLevelWeights.Length; i++)
			{
				randomMatchLevelWeights[i] = 1; // Start recharging level "weights" to restart!

				if (onlineOnly && !ldata[i].playableOnline) continue;
				if (!HasEnoughPlayers(ldata[i])) continue;
				if (!MultiplayerMenuLevelData.LevelTypeAllowed(ldata[i].gameType)) continue;

				totalOptions++;
			}
		}

		// The upper bound is exclusive. With weights 1,0,1 the total is 2, and randPick 1 passes
		// over the zero-weight level and selects the third.
		int randPick = UnityEngine.Random.Range(0, totalOptions);
		int currentRunningTotal = 0;

		for (int i = 0; i < randomMatchLevelWeights.Length; i++)
		{
			if (onlineOnly && !ldata[i].playableOnline)
			{
				randomMatchLevelWeights[i]--;
				continue;
			}
			else if (!HasEnoughPlayers(ldata[i]))
			{
				// Not enough players is no problem for now as we will override the weight in for the next loop
				randomMatchLevelWeights[i]--;
				continue;
			}
			else if (!MultiplayerMenuLevelData.LevelTypeAllowed(ldata[i].gameType))
			{
				// Level doesn't fit into our enabled level types
				randomMatchLevelWeights[i]--;
				continue;
			}

			if (randPick >= currentRunningTotal && randPick < currentRunningTotal + randomMatchLevelWeights[i])
			{
				// Pick level!
				randomMatchLevelWeights[i]--;

				// Stop same team levels occuring after each other
				if (ldata[i].ignoreAlts != null)
				{
					for (int ii = 0; ii < ldata[i].ignoreAlts.Length; ii++)
					{
						// ignoreAlts entries are indices into randomLevelNames and the weight
						// array.
						randomMatchLevelWeights[ldata[i].ignoreAlts[ii]]--;
					}
				}

				return ldata[i].name;
			}
			else
			{
				currentRunningTotal += randomMatchLevelWeights[i];
			}
		}

		Debug.LogWarning("RANDOM LEVEL returned is NOT WEIGHTED!");
		// Uniform over all levels, ignoring the online, player-count and type filters.
		return ldata[UnityEngine.Random.Range(0, ldata.Length)].name;
	}

	private static void InitForLocal()
	{
		levelState = LevelState.kInPlay;

		// active lobby players has been shifted to an object
		NetGameController.GetInstance().ClearAllPlayers();
		string typename = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_PLAYER, true) + " ";

		// Arrays are sized to the maximum slot count, not the active players, so inactive slots
		// keep their index, a zero score and a name.
		int count = MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers();
		for (int i = 0; i < count; i++)
		{
			if (MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i))
			{
				// Local players use their slot index as the id.
				NetGameController.GetInstance().AddNewPlayer(MultiplayerMenuLevelData.sPlayerName[i], true, null, (ushort)i);
			}
		}

		playerScores = new int[count];
		playerWins = new int[count];
		winnersByStage = new bool[GetMaxRounds()][];
		playerNames = new string[count];
		for (int i = 0; i < playerNames.Length; i++)
		{
			playerNames[i] = MultiplayerMenuLevelData.sPlayerName[i];
		}
	}

	private static void InitForOnline()
	{
		levelState = LevelState.kInPlay;
		
		// Lobby order sets each player's index in the score, win and name arrays.
		List<Player> players = Rugs.XNet.Core.GetInstance().GetMatchmaking().GetCurrentLobby().GetPlayers();

		playerScores = new int[players.Count];
		playerWins = new int[players.Count];
		playerNames = new string[players.Count];
		winnersByStage = new bool[GetMaxRounds()][];
		for (int i = 0; i < playerNames.Length; i++)
		{
			playerNames[i] = players[i].GetName();
		}
	}



}
