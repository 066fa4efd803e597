/*
 * Runs a versus round in which players are turned into zombies. Start picks local or online setup,
 * which sizes a per-player zombie flag array, and the two zombie callbacks then mark players as
 * converted. Each conversion start pays 100 to every still-human player found in the player list,
 * and once one or fewer remain it sets finished and stops all zombies biting. The
 * conversion-complete callback that follows starts a short extra countdown and sends survivors to
 * the helicopter. Update runs that countdown, picks the top scorers as winners and passes scores
 * and wins to the level progress for the current game mode.
 */
using UnityEngine;
using System.Collections.Generic;
using Rugs.XNet;
using Rugs.XNet.Utility;
using UnityEngine.Networking;
using Rugs.XNet.Matchmaking;
using System.Linq;

[RequireComponent(typeof(VSModeZombie))]
public class ZombieVSModeNetController : NetGameModeCountdownController, IZombieNotifications
{
   public ZombieVSModeNetController()
   {
   }

   public void Start()
   {
      base.Start();

      MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4);

      OverlayMenuBaseController.CloseAll();

      this.vsModeScript = base.GetComponent<VSMode>();

      if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
      {
         this.InitForLocal();
      }
      else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
      {
         this.InitForOnline();
      }

      // Update passes this object to UpdateFlyingCoins every frame; GameObject.Find gives null
      // when no object has this name.
      this.flyingCoinCanvas = GameObject.Find("VignetteCanvas (1)");
   }

   protected override int InitForLocal()
   {
      int max = MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers();

      // One flag per lobby slot, indexed by player index minus one. It must exist before either
      // zombie callback runs, since both index it directly.
      this.zombies = new bool[max];

      return base.InitForLocal();
   }

   protected override int InitForOnline()
   {
      List<Player> players = Core.GetInstance().GetMatchmaking().GetCurrentLobby().GetPlayers();

      // Online play sizes the flags by the current lobby's player count rather than the local
      // maximum.
      this.zombies = new bool[players.Count];

      return base.InitForOnline();
   }

   public void Zombie_OnConvertionToZombieStarted(BallPerson bp)
   {
      // Once the round is decided, later conversions add no more coins or score.
      if (this.finished)
      {
         return;
      }

      if (bp.whiteBallController != null)
      {
         // Player index is one higher than the slot, so player 1 maps to slot 0; anything below
         // slot 0 is ignored.
         int playerIndex = bp.whiteBallController.playerIndex - 1;

         if (playerIndex >= 0)
         {
            int countLeft = 0;

            this.zombies[playerIndex] = true;

            List<NetGameController.OnlineUserData> players = NetGameController.GetInstance().GetPlayerList();

            for (int i = 0; i < this.zombies.Length; i++)
            {
               // The Find lambda captures this per-iteration copy.
               int idx = i;

               if (this.zombies[i])
               {
                  continue;
               }

               // Slots with no listed user are skipped and are not counted as survivors.
               NetGameController.OnlineUserData user = players.Find(x => x.whoIndex == idx);

               if (user == null)
               {
                  continue;
               }

               user.ballPerson.playFaceAnimation(KEY.Happy, false);
               this.SpawnFlyingCoin(idx, bp.positionStore, 100);
               // With four players, the first bite gives the other three 100 each and countLeft is
               // 3, so play goes on. When the third player is bitten, countLeft is 1 and the round
               // finishes.
               this.actualScores[idx] += 100;

               countLeft++;
            }

            if (countLeft <= 1)
            {
               // If the zombie list is null, finished stays false and later conversions keep
               // paying out.
               if (BallBehaviourZombie.zombies != null)
               {
                  this.finished = true;

                  // stop all zombies from biting
                  for (int i = 0; i < BallBehaviourZombie.zombies.Count; i++)
                  {
                     BallBehaviourZombie.zombies[i].canBite = false;
                  }
               }
            }
         }
      }
   }

   public void Zombie_OnConvertedToZombie(BallPerson bp)
   {
      // This acts only after the round is finished, and only once, because doingExtraCountDown is
      // set below.
      if (this.finished == false || this.doingExtraCountDown)
      {
         return;
      }

      if (bp.whiteBallController != null)
      {
         int playerIndex = bp.whiteBallController.playerIndex - 1;

         if (playerIndex >= 0)
         {
            this.doingExtraCountDown = true;

            // Round scores are pushed to the progress for the current mode before survivors are
            // rescued.
            if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
            {
               NetRandomLevelProgress.UpdateRoundScores(this.playerScores);
            }
            else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
            {
               NetLevelProgress.UpdateRoundScores(this.playerScores);
            }

            this.zombies[playerIndex] = true;

            List<NetGameController.OnlineUserData> players = NetGameController.GetInstance().GetPlayerList();

            for (int i = 0; i < this.zombies.Length; i++)
            {
               int idx = i;

               if (this.zombies[i])
               {
                  continue;
               }

               NetGameController.OnlineUserData user = players.Find(x => x.whoIndex == idx);

               if (user == null)
               {
                  continue;
               }

               user.ballPerson.playFaceAnimation(KEY.Happy, true);

               // Survivors still get the happy face when there is no helicopter instance.
               if (EscapeHelicopter.instance != null)
               {
                  EscapeHelicopter.instance.Activate(user.ballPerson);
               }
            }
         }
      }
   }

   public void Update()
   {
      this.UpdateFlyingCoins(this.flyingCoinCanvas);

      switch (MultiplayerMenuLevelData.gameMode)
      {
         case MultiplayerMenuLevelData.GameMode.kRandom:
            NetRandomLevelProgress.UpdateRoundScores(this.playerScores);
            break;
         case MultiplayerMenuLevelData.GameMode.kTable:
            NetLevelProgress.UpdateRoundScores(this.playerScores);
            break;
      }

      // While the round is live, each human white ball person whose last roll was under one second
      // ago cannot aim. Zombies are left alone.
      if (this.finished == false && this.isRunning)
      {
         for (int i = 0; i < this.ballPeople.Length; i++)
         {
            BallPerson ballPerson = this.ballPeople[i];

            if (ballPerson == null)
            {
               continue;
            }

            if (ballPerson.gameObject.activeInHierarchy == false)
            {
               continue;
            }

            if (ballPerson.ballPersonType == BallPerson.BallPersonType.White)
            {
               if (ballPerson.HasBehaviour(typeof(BallBehaviourZombie)) == false)
               {
                  ballPerson.whiteBallController.disableAim = ballPerson.timeSinceRoll < 1;
               }
            }
         }
      }

      if (this.doingExtraCountDown && this.isRunning)
      {
         // extraCountDown starts at 0.1, so results follow about a tenth of a second of running
         // frames.
         if (this.extraCountDown > 0)
         {
            this.extraCountDown -= Time.deltaTime;
         }
         else
         {
            this.DisablePlayers();

            // Best starts at 0, and >= keeps the highest score. Every active slot equal to it
            // wins, so scores 200, 300, 300, 0 make slots 1 and 2 winners.
            int best = 0;

            for (int i = 0; i < this.actualScores.Length; i++)
            {
               if (this.actualScores[i] >= best)
               {
                  best = this.actualScores[i];
               }
            }

            for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); i++)
            {
               this.playerWins[i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i) && this.actualScores[i] == best;
            }

            if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
            {
               NetRandomLevelProgress.ProgressRandomMatch(this.actualScores, this.playerWins);
            }
            else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
            {
               NetLevelProgress.ProgressMatch(this.actualScores, this.playerWins);
            }

            // Clearing isRunning ends this branch, so results are sent only once.
            this.isRunning = false;
         }
      }
   }

   public override void ActivateWorld()
   {
      base.ActivateWorld();

      // The aim lock and the extra countdown only run once this is set.
      this.isRunning = true;
   }

   private void DEBUG_CreateBallPersonPacket(BallPerson ballPerson, ushort index)
   {
      // The message is built on the first ball person that is not the given one. The method
      // returns if there is no such ball person.
      BallPerson other = this.ballPeople.FirstOrDefault(x => x != ballPerson);

      if (other == null)
      {
         return;
      }

      BallPersonStateNetMessage message = MemoryPoolManager.Alloc<BallPersonStateNetMessage>(other, 65535);

      // The message carries the given ball person's position shifted 30 along x, and its
      // horizontal speed only.
      message.x = ballPerson.GetX() + 30;
      message.z = ballPerson.GetZ();

      Vector3 velo = ballPerson.rb.velocity;
      velo.y = 0.0f;

      message.velocMag = velo.magnitude;

      // Every state other than rolling is sent as walking.
      switch (ballPerson.ballPersonState)
      {
         case BallPerson.BallPersonState.StateWalking:
         default:
         {
            message.s = BallPersonStateNetMessage.State.kWalk;
            break;
         }
         case BallPerson.BallPersonState.StateRolling:
         {
            message.s = BallPersonStateNetMessage.State.kRoll;
            break;
         }
      }

      NetLobbyManager.GetInstance().AddPriorityMessage(message, PacketPriority.Priority.kVeryHigh);
   }

   public override void OnFlyingScoreArrived(FlyingScore fs, int amount, BallPerson bp)
   {
      if (bp.whiteBallController != null)
      {
         // The shown score grows as flying scores arrive but is clamped to the actual score. For
         // example, actual 100, shown 80 and an arrival of 50 give 100, not 130.
         this.playerScores[bp.whiteBallController.playerIndex - 1] += amount;
         if (this.playerScores[bp.whiteBallController.playerIndex - 1] > this.actualScores[bp.whiteBallController.playerIndex - 1])
         {
            this.playerScores[bp.whiteBallController.playerIndex - 1] = this.actualScores[bp.whiteBallController.playerIndex - 1];
         }
      }

      base.OnFlyingScoreArrived(fs, amount, bp);
   }

   private VSMode vsModeScript;

   private bool finished;

   private bool isRunning;

   private bool doingExtraCountDown;

   private GameObject flyingCoinCanvas;

   private float scoreInc = 1;

   private float extraCountDown = 0.1f;

   private bool[] zombies;
}
