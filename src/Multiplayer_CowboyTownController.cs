/*
 * Runs the cowboy-town shooting round. Each bullet that hits a ball person other than its shooter
 * gives the shooter one point in actualScores and launches a flying coin; the displayed
 * playerScores only catch up as coins land in OnFlyingScoreArrived. A static instance is set in
 * Awake and cleared in OnDestroy, but only while it still points here. On the host or in a local
 * game, Update picks winners from actualScores and ends the match through the game-mode progress
 * class when the timer runs out. Every frame it also moves coins and reports the displayed scores.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Multiplayer_CowboyTownController : NetGameModeCountdownController, IFlyingScoreHandler
{
   public static Multiplayer_CowboyTownController instance = null;
   public OverlayMenuInNetGameTimer guiTimer;
   public GameObject[] hats;
   GameObject flyingCoinCanvas;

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
      base.OnBuildSendPackets();
   }

   public void OnBulletHit(BallPerson bp, BallHatCowboyBullet bullet)
   {
      // Hits score nothing before ActivateWorld starts the timer, or when no timer is assigned.
      if (guiTimer == null || !guiTimer.IsStarted())
      {
         return;
      }

      // A bullet hitting its own shooter is ignored.
      if (bp.whiteBallController.playerIndex == bullet.firedByWhiteBallIndex)
      {
         return;
      }

      // firedByWhiteBallIndex is one-based, so shooter 3 credits slot 2. Values that map outside 0
      // to 3 are dropped.
      int playerID = bullet.firedByWhiteBallIndex - 1;
      if (playerID >= 0 && playerID < 4)
      {
         actualScores[playerID]++;
         SpawnFlyingCoin(playerID, 1);
      }
   }

   public void Awake()
   {
      instance = this;
   }

   public void OnDestroy()
   {
      if (instance == this)
      {
         instance = null;
      }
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
      // Hats are turned on for the first activePlayersInGame entries, so the array needs at least
      // that many entries.
      for (int i = 0; i < activePlayersInGame; ++i)
      {
         hats[i].SetActive(true);
      }

      // Coins are drawn on the scene object named VignetteCanvas, which is looked up once here.
      flyingCoinCanvas = GameObject.Find("VignetteCanvas");
   }

   public void Update()
   {
      //only do this for local games or the host game
      if (!NetLobbyManager.GetInstance().IsOnline() || 
         (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll()))
      {
         if (guiTimer != null && guiTimer.IsStarted())
         {
            // Winners come from actualScores rather than the lagging displayed scores, so the
            // leader in hits wins even while coins are still flying.
            int highestScore = 0;
            for (int i = 0; i < actualScores.Length; ++i)
            {
               if (actualScores[i] >= highestScore)
               {
                  highestScore = actualScores[i];
               }
            }
            for (int i = 0; i < actualScores.Length; ++i)
            {
               playerWins[i] = actualScores[i] == highestScore;
            }

            // For every slot below GetMaxPlayers, this pass overwrites the flags set above,
            // leaving only active players tied for the top.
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
         // Coin movement and round-score reporting run every frame on this side, whether or not
         // the timer is running. The values reported are the displayed playerScores.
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
   /// Builds the same debug state packet as the other modes: local x, z plus 90, and horizontal
   /// speed, reported as walking unless rolling.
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

   /// <summary>
   /// Landed coin value is added to the slot for the ball person's one-based playerIndex and
   /// clamped at actualScores, so the shown score never passes the real one. For example, with
   /// actual 5 and shown 4, a coin worth 3 brings the shown score to 5. Ball people without a
   /// whiteBallController only reach the base call.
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
