/*
 * Keeps match progress in static fields across level loads: player names, per-round scores, win
 * counts, winners per round and the round counter. StartMatch resets the counter, sizes the arrays
 * from the local slots or the online lobby and loads the first level. After each round
 * ProgressMatch records results, then either loads the next level or finishes the match.
 * LoadNextLevel increments the counter, so during play it holds the 1-based number of the round
 * being played. Totals go to the local or online lobby controller chosen by lobbyType.
 */
using System.Collections.Generic;
using UnityEngine;

public static class NetLevelProgress
{
    /// <summary>
    /// Indexed like playerScores: by slot number locally, by lobby order online.
    /// </summary>
    public static string[] playerNames = null;

    public static int[] playerWins;
    /// <summary>
    /// Holds only the latest round's scores; playerWins accumulates across rounds.
    /// </summary>
    public static int[] playerScores;
    public static bool[] winnersThisStage;
    /// <summary>
    /// One entry per round, each the wins array passed in for that round.
    /// </summary>
    public static bool[][] winnersByStage;
    static int matchCurrentRound;
    /// <summary>
    /// Set to 1 by StartMatch, so a match ends after its first round.
    /// </summary>
    static int matchMaxRounds;

    public static bool IsFirstRound()
    {
        return matchCurrentRound == 0;
    }

    public static int GetCurrentRound()
    {
        return matchCurrentRound;
    }

    public static int GetMaxRounds()
    {
        return matchMaxRounds;
    }

    /// <summary>
    /// The max round count must be set before the Init methods, which size winnersByStage from it.
    /// </summary>
    public static void StartMatch()
    {
        matchCurrentRound = 0;
        matchMaxRounds = 1;
        if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal) {
            InitForLocal();
        } else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline) {
            InitForOnline();
        }
        LoadNextLevel();
    }

    /// <summary>
    /// With one max round, the first call finds round 1 &gt;= 1 and finishes the match.
    /// </summary>
    public static void ProgressMatch(int[] scoreInc, bool[] wins)
    {
        UpdateScores(scoreInc, wins);
        if (IsMatchComplete())
        {
            FinishMatch();
        }
        else
        {
            LoadNextLevel();
        }
    }

    public static void FinishMatch()
    {
        if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline) 
        {
            MultiplayerMenuLevelData.nextLevel = "level_Multiplayer_MenuLobby";
        }
        else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal) 
        {
            MultiplayerMenuLevelData.nextLevel = "level_Multiplayer_MenuLobbyLocal2";
        }

        MultiplayerResultsCanvas screen = (MultiplayerResultsCanvas)OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InNetGameRandomResults, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
        screen.SetData(playerNames, winnersByStage, playerScores, NetLevelProgress.GetCurrentRound());

        NetGameController.GetInstance().GenerateGUIShowMessage(GUIShowMessage.OverlayType.kRandomResults,
                                                     playerScores, playerWins) ;
        StoreScores();
    }

    /// <summary>
    /// Writes nothing when playerScores is null; only indices inside both arrays are written, e.g.
    /// four scores and three increments update slots 0 to 2.
    /// </summary>
    public static void UpdateRoundScores(int[] scoreInc)
    {
        // store
        if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
        {
            if (playerScores != null)
            {
                for (int i = 0; i < playerScores.Length; ++i)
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
                for (int i = 0; i < playerScores.Length; ++i)
                {
                    if (i < scoreInc.Length)
                    {
                        MultiplayerMenuLobbyLocal2Controller.SetPlayerRoundScore(i, scoreInc[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scores are replaced, not added; wins add one per true entry, e.g. wins {true,false} turns
    /// playerWins {1,0} into {2,0}.
    /// </summary>
    static void UpdateScores(int[] scoreInc, bool[] wins)
    {
        for (int i = 0; i < playerScores.Length; ++i)
        {
            if (i < scoreInc.Length)
            {
                playerScores[i] = scoreInc[i];
            }
        }

        for (int i = 0; i < playerWins.Length; ++i)
        {
            if (i < wins.Length)
            {
                playerWins[i] += wins[i] ? 1 : 0;
            }
        }

        // Both fields keep the caller's array reference; the index is the counter minus one
        // because LoadNextLevel already incremented it.
        winnersThisStage = wins;
        winnersByStage[NetLevelProgress.GetCurrentRound() - 1] = wins;

        // store; the final round is stored by FinishMatch
        if (!IsMatchComplete())
        {
            StoreScores();
        }
    }

    /// <summary>
    /// Adds playerScores and the current playerWins to the lobby controller's running totals by
    /// index.
    /// </summary>
    static void StoreScores()
    {
        if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline) {
            for (int i = 0; i < playerScores.Length; ++i)
            {
                MultiplayerMenuLobbyController.SetPlayerScore(i, (MultiplayerMenuLobbyController.GetPlayerScore(i) + playerScores[i]));
                MultiplayerMenuLobbyController.SetPlayerWins(i, (MultiplayerMenuLobbyController.GetPlayerWins(i) + playerWins[i]));
            }
        }
        else if(MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
        {
            for (int i = 0; i < playerScores.Length; ++i)
            {
                MultiplayerMenuLobbyLocal2Controller.SetPlayerScore(i, (MultiplayerMenuLobbyLocal2Controller.GetPlayerScore(i) + playerScores[i]));
                MultiplayerMenuLobbyLocal2Controller.SetPlayerWins(i, (MultiplayerMenuLobbyLocal2Controller.GetPlayerWins(i) + playerWins[i]));
            }
        }
    }

    public static bool IsMatchComplete()
    {
        return matchCurrentRound >= matchMaxRounds;
    }

    /// <summary>
    /// resetWinners replaces winnersByStage with five empty entries, not GetMaxRounds entries.
    /// </summary>
    public static void ResetScores(bool resetWinners)
    {
        if (playerScores != null)
        {
            for (int i = 0; i < playerScores.Length; ++i)
            {
                playerScores[i] = 0;
            }
        }
        if (playerWins != null)
        {
            for (int i = 0; i < playerWins.Length; ++i)
            {
                playerWins[i] = 0;
            }
        }

        if (resetWinners) {
            winnersByStage = new bool[5][];
        }
    }

    /// <summary>
    /// Uses the first level entry whose gameType matches the selected one. After round 0 the
    /// results overlay opens with levelLoad set to it; on round 0 the level loads directly, through
    /// the lobby's synced load online or asynchronously offline.
    /// </summary>
    public static void LoadNextLevel()
    {
        List<MultiplayerMenuLevelData.LevelData> list = new List<MultiplayerMenuLevelData.LevelData>(MultiplayerMenuLevelData.levelNames);
        MultiplayerMenuLevelData.LevelData level = list.Find(x => x.gameType == MultiplayerMenuLevelData.gameType);

        if (matchCurrentRound > 0) // only display if not first round
        {
            OverlayMenuInNetGameRandomResults.levelLoad = level.levelName;

            OverlayMenuInNetGameRandomResults screen = (OverlayMenuInNetGameRandomResults)OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InNetGameRandomResults, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
            screen.SetData(playerNames, playerWins, playerScores);
            NetGameController.GetInstance().GenerateGUIShowMessage(GUIShowMessage.OverlayType.kRandomResults,
                                                         playerScores, playerWins) ;
        }
        else // go straight there
        {
            if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
            {
                NetLobbyManager.GetInstance().LoadLevelSync(level.levelName);
            }
            else
            {
                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(level.levelName);
            }
        }

        matchCurrentRound++;
    }

    /// <summary>
    /// Arrays span every slot, active or not, so indices equal slot numbers; each active slot
    /// becomes a player with its slot number as id.
    /// </summary>
    static void InitForLocal() {
        NetGameController.GetInstance().ClearAllPlayers();

        int maxPlayers = MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers();
        for (int i = 0; i < maxPlayers; ++i)
        {
            if (MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i))
            {
                NetGameController.GetInstance().AddNewPlayer(MultiplayerMenuLevelData.sPlayerName[i], true, null, (ushort)i);
                
            }
        }

        playerScores = new int[maxPlayers];
        playerWins = new int[maxPlayers];
        winnersByStage = new bool[ GetMaxRounds() ][];
        playerNames = new string[maxPlayers];
        for (int i = 0; i < playerNames.Length; ++i)
        {
            playerNames[i] = MultiplayerMenuLevelData.sPlayerName[i];
        }
    }

    /// <summary>
    /// Arrays follow the current lobby's player order and count.
    /// </summary>
    static void InitForOnline() {
        List<Rugs.XNet.Matchmaking.Player> players = Rugs.XNet.Core.GetInstance().GetMatchmaking().GetCurrentLobby().GetPlayers();

        playerScores = new int[players.Count];
        playerWins = new int[players.Count];
        playerNames = new string[players.Count];
        winnersByStage = new bool[ GetMaxRounds() ][];
        for (int i = 0; i < playerNames.Length; ++i)
        {
            playerNames[i] = players[i].GetName();
        }
    }
}
