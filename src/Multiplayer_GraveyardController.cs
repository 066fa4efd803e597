/*
 * Scores a graveyard round by counting, every frame, how many GraveStoneController objects name
 * each player as the last to touch them. In kFirstToAll, actualScores is that grave count, and the
 * round ends when one player holds every grave or the timer runs out. In kBestScore, each player
 * earns 100 points per held grave every SCORE_DELAY seconds until the timer ends. Gains launch
 * flying coins, and the displayed playerScores trail actualScores through OnFlyingScoreArrived.
 * GetPlayerWithMostGraves gives the ghost its target, and only local games and online hosts run
 * the scoring.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Multiplayer_GraveyardController : NetGameModeCountdownController, IFlyingScoreHandler
{
   public OverlayMenuInNetGameTimer guiTimer;

   public enum GraveYardMode
   {
      kFirstToAll,
      kBestScore
   }

   /// <summary>
   /// Set per scene; Update has branches only for the two listed modes.
   /// </summary>
   public GraveYardMode graveYardMode = GraveYardMode.kFirstToAll;

   const float SCORE_DELAY = 2.0f;
   /// <summary>
   /// Seconds left until the next kBestScore payout, counted down in Update.
   /// </summary>
   float scoreIncTime = SCORE_DELAY;
   GameObject flyingCoinCanvas;

   public void Start()
   {
      base.Start();

      MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4); //start up the game even if p2 is off

      switch (MultiplayerMenuLevelData.lobbyType)
      {
         case MultiplayerMenuLevelData.LobbyType.kLocal:
            InitForLocal();
            break;
         case MultiplayerMenuLevelData.LobbyType.kOnline:
            InitForOnline();
            break;
      }

      flyingCoinCanvas = GameObject.Find("VignetteCanvas");
   }

   /// <summary>
   /// Returns the ball person of the strict leader in actualScores, taken from the player list at
   /// the same index. Ties keep the lowest index, and an all-zero board returns null. In kBestScore
   /// this is the points leader rather than the grave leader.
   /// </summary>
   public BallPerson GetPlayerWithMostGraves()
   {
      List<NetGameController.OnlineUserData> users = NetGameController.GetInstance().GetPlayerList();

      int highestScore = 0;
      BallPerson best = null;
      for (int i = 0; i < actualScores.Length; ++i)
      {
         if (actualScores[i] > highestScore)
         {
            highestScore = actualScores[i];
            best = users[i].ballPerson;
         }
      }
      return best;
   }

   public void Update()
   {
      //only do this for local games or the host game
      if (!NetLobbyManager.GetInstance().IsOnline() ||
         (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll()))
      {
         if (guiTimer != null && guiTimer.IsStarted())
         {
            // count is indexed by the id each grave returns, and ushort.MaxValue marks a grave
            // that nobody has touched yet.
            int[] count = new int[actualScores.Length];
            GraveStoneController[] graves = FindObjectsOfType<GraveStoneController>();
            foreach (GraveStoneController g in graves)
            {
               ushort id = g.GetLastCollidedWhiteBallObjID();
               if (id != ushort.MaxValue)
               {
                  count[id]++;
               }
            }

            if (graveYardMode == GraveYardMode.kFirstToAll)
            {
               for (int i = 0; i < actualScores.Length; ++i)
               {
                  // A frame with a gain spawns one coin of value 1, even when a player gains two
                  // graves at once. Displayed scores are clamped down when graves are lost: shown
                  // 4 while owning 2 becomes 2.
                  if (count[i] > actualScores[i])
                  {
                     SpawnFlyingCoin(i, 1);
                  }
                  if (playerScores[i] > count[i])
                  {
                     playerScores[i] = count[i];
                  }
                  actualScores[i] = count[i];
               }
               int highestScore = 0;
               for (int i = 0; i < actualScores.Length; ++i)
               {
                  if (actualScores[i] >= highestScore)
                  {
                     highestScore = actualScores[i];
                  }
               }

               for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); ++i)
               {
                  playerWins[i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i) && actualScores[i] == highestScore;
               }

               // A player holding every grave ends the round. With no graves in the scene, a count
               // of 0 matches, so the round ends on the first timed frame.
               for (int i = 0; i < count.Length; ++i)
               {
                  if (count[i] == graves.Length)
                  {
                     guiTimer.StopTimer();
                     DisablePlayers();

                     switch (MultiplayerMenuLevelData.gameMode)
                     {
                        case MultiplayerMenuLevelData.GameMode.kRandom:
                           NetRandomLevelProgress.ProgressRandomMatch(actualScores, playerWins);
                           break;
                        case MultiplayerMenuLevelData.GameMode.kTable:
                           NetLevelProgress.ProgressMatch(actualScores, playerWins);
                           break;
                     }
                  }
               }

               if (guiTimer.GetTime() <= 0.0f)
               {
                  guiTimer.StopTimer();
                  DisablePlayers();

                  switch (MultiplayerMenuLevelData.gameMode)
                  {
                     case MultiplayerMenuLevelData.GameMode.kRandom:
                        NetRandomLevelProgress.ProgressRandomMatch(actualScores, playerWins);
                        break;
                     case MultiplayerMenuLevelData.GameMode.kTable:
                        NetLevelProgress.ProgressMatch(actualScores, playerWins);
                        break;
                  }
               }
               else
               {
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
            else if (graveYardMode == GraveYardMode.kBestScore)
            {
               // The while loop pays out once for each elapsed delay, even on long frames. With
               // 0.5 s left and a 2.6 s frame, the timer goes to -2.1, then -0.1, then 1.9, giving
               // two payouts, so a player holding 3 graves earns 600.
               scoreIncTime -= Time.deltaTime;
               while(scoreIncTime <= 0.0f)
               {
                  scoreIncTime += SCORE_DELAY;
                  for (int i = 0; i < actualScores.Length; ++i)
                  {
                     actualScores[i] += (count[i] * 100);
                     if (count[i] > 0)
                     {
                        SpawnFlyingCoin(i, count[i] * 100);
                     }
                  }

               }
               // Every active player tied for the top points wins; an all-zero board makes all
               // active players winners.
               int highestScore = 0;
               for (int i = 0; i < actualScores.Length; ++i)
               {
                  if (actualScores[i] >= highestScore)
                  {
                     highestScore = actualScores[i];
                  }
               }

               for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); ++i)
               {
                  playerWins[i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i) && actualScores[i] == highestScore;
               }
               if (guiTimer.GetTime() <= 0.0f)
               {
                  guiTimer.StopTimer();
                  DisablePlayers();

                  switch (MultiplayerMenuLevelData.gameMode)
                  {
                     case MultiplayerMenuLevelData.GameMode.kRandom:
                        NetRandomLevelProgress.ProgressRandomMatch(actualScores, playerWins);
                        break;
                     case MultiplayerMenuLevelData.GameMode.kTable:
                        NetLevelProgress.ProgressMatch(actualScores, playerWins);
                        break;
                  }
               }
            }
         }
         // Coin movement and displayed-score reporting also run outside the timed period.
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

   /// <summary>
   /// Landed coin value goes to the slot for the one-based playerIndex and is clamped at
   /// actualScores, so the shown score never passes the real one.
   /// </summary>
   public override void OnFlyingScoreArrived(FlyingScore fs, int amount, BallPerson bp)
   {
      //add arrived points, capped at the actual score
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
