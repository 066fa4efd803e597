/*
 * Runs a two-side football round in which each potted ball person scores for the left or right
 * side, depending on which half of the table it was in. On the host or in a local game, Update
 * keeps both sides' win flags current and reports scores until the timer started by ActivateWorld
 * runs out. It then stops the timer, disables the players and ends the match through the game-mode
 * progress class.
 */
using UnityEngine;
using UnityEngine.UI;

public class Multiplayer_FootballController : NetGameModeCountdownController
{
   public OverlayMenuInNetGameTimer guiTimer;

   /// <summary>
   /// These are indices into playerScores and playerWins; this mode touches only slots 0 and 1.
   /// </summary>
   private enum BallIndex
   {
      kLeftGoal,
      kRightGoal
   }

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
   }

   public void Update()
   {
      //only do this for local games or the host game
      if (!NetLobbyManager.GetInstance().IsOnline()
          || (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll())
         )
      {
         if (guiTimer != null && guiTimer.IsStarted())
         {
            // A draw marks both sides as winners: 2 to 2 sets both flags, while 3 to 1 sets only
            // slot 0.
            playerWins[0] = playerScores[0] > playerScores[1];
            playerWins[1] = playerScores[1] > playerScores[0];
            playerWins[0] |= playerScores[0] == playerScores[1];
            playerWins[1] |= playerScores[0] == playerScores[1];

            if (guiTimer.GetTime() <= 0.0f)
            {
               guiTimer.StopTimer();
               DisablePlayers();

               switch (MultiplayerMenuLevelData.gameMode)
               {
                  case MultiplayerMenuLevelData.GameMode.kRandom:
                     NetRandomLevelProgress.ProgressRandomMatch(playerScores, playerWins);
                     break;

                  case MultiplayerMenuLevelData.GameMode.kTable:
                     NetLevelProgress.ProgressMatch(playerScores, playerWins);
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
      }
   }

   public override void ActivateWorld()
   {
      base.ActivateWorld();
      guiTimer.StartTimer();
   }

   public override void OnBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket)
   {
      // The side is chosen by world x at the moment of potting. A ball person at exactly x 0 adds
      // no point but still reaches the base handler.
      if (ballPerson.gameObject.transform.position.x < 0.0f)
      {
         playerScores[(int)BallIndex.kLeftGoal]++;
      }
      else if (ballPerson.gameObject.transform.position.x > 0.0f)
      {
         playerScores[(int)BallIndex.kRightGoal]++;
      }

      base.OnBallPotted(ballPerson, pocket);
   }
}
