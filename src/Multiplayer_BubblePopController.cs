/*
 * Runs the bubble-pop round's scoring for a local game, or for the host of an online game.
 * ActivateWorld starts the on-screen timer, and scoring stays idle until it does. While the timer
 * runs, Update marks every active player tied for the top playerScores value as a winner and
 * reports the scores to the progress class for the current game mode. When the timer reaches zero,
 * Update stops the timer, disables the players and hands scores and winners over to end the match.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Multiplayer_BubblePopController : NetGameModeCountdownController
{
   public OverlayMenuInNetGameTimer guiTimer;

   public override void OnBuildSendPackets()
   {
      //Setup State
      NetGameController.OnlineUserData mData = NetGameController.GetInstance().GetMyUserData();
      if (mData != null && mData.ballPerson != null)
      {
         if (NetLobbyManager.GetInstance().debugOptions.testLocally || NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
         {
            DEBUG_CreateBallPersonPacket(mData.ballPerson);
         }
      }
      // The debug ball-person packet is queued before the base class builds its own packets.
      base.OnBuildSendPackets();
   }

   public void Start()
   {
      base.Start();

      MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4); //start up the game even if p2 is off

      int activePlayersInGame = 0;
      switch (MultiplayerMenuLevelData.lobbyType)
      {
         case MultiplayerMenuLevelData.LobbyType.kLocal:
            activePlayersInGame = InitForLocal();
            break;
         case MultiplayerMenuLevelData.LobbyType.kOnline:
            activePlayersInGame = InitForOnline();
            break;
      }
   }

   public void Update()
   {
      //only do this for local games or the host game
      if (!NetLobbyManager.GetInstance().IsOnline() ||
         (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll()))
      {
         if (guiTimer != null && guiTimer.IsStarted())
         {
            // highestScore starts at 0 and compares with >=, so ties are all kept. For example,
            // scores {0,4,4,1} give 4 and mark players 1 and 2, while an all-zero board marks
            // every active player as a winner.
            int highestScore = 0;
            for (int i = 0; i < playerScores.Length; ++i)
            {
               if (playerScores[i] >= highestScore)
               {
                  highestScore = playerScores[i];
               }
            }

            for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); ++i)
            {
               playerWins[i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i) && playerScores[i] == highestScore;
            }

            // The match result is handed over only in this branch. While time remains, only
            // running round scores are reported.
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

   public override void ActivateWorld ()
   {
      base.ActivateWorld();
      guiTimer.StartTimer();
   }

   /// <summary>
   /// Used only in the test-locally and feedback-loop debug modes. It builds a state message from
   /// the local ball person's x, its z shifted by 90, and its horizontal speed with vertical
   /// velocity zeroed. Alloc is given the first ballPeople entry whose net id differs from the
   /// local one, and First throws if there is no such entry.
   /// </summary>
   private void DEBUG_CreateBallPersonPacket(BallPerson ballPerson)
   {
      BallPersonStateNetMessage msg = Rugs.XNet.Utility.MemoryPoolManager.Alloc<BallPersonStateNetMessage>(ballPeople.First(x => x.NetGetId() != ballPerson.NetGetId()));
      msg.x = ballPerson.GetX();
      msg.z = ballPerson.GetZ() + 90.0f; //90.0f offset
      Vector3 localVelocity = ballPerson.rb.velocity;
      localVelocity.y = 0.0f;
      msg.velocMag = localVelocity.magnitude;

      switch (ballPerson.ballPersonState)
      {
         // Any state other than rolling, including ones not listed, is reported as walking.
         default:
         case BallPerson.BallPersonState.StateWalking:
            msg.s = BallPersonStateNetMessage.State.kWalk;
            break;

         case BallPerson.BallPersonState.StateRolling:
            msg.s = BallPersonStateNetMessage.State.kRoll;
            break;
      }
      NetLobbyManager.GetInstance().AddPriorityMessage(msg, Rugs.XNet.Utility.PacketPriority.Priority.kVeryHigh);
   }
}
