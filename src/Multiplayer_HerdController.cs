/*
 * Runs a herding round in which pocketing balls earns points for the player who owns the pocket,
 * and pocketing a white ball can earn points for another player. Start collects every ball person
 * that has a BallBehaviourHerd behaviour as a sheep, builds one pocket per player from holeMakers,
 * and tints each pocket with its player's colour and hat. The pot callbacks add to actualScores
 * and launch flying coins, and OnFlyingScoreArrived moves playerScores up towards actualScores as
 * each coin lands. Update runs offline, or on the host once every client has loaded the level; it
 * flags the leaders and ends the match when the timer runs out or no sheep remain.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class Multiplayer_HerdController : NetGameModeCountdownController {
    public OverlayMenuInNetGameTimer guiTimer;
    /// <summary>
    /// Sheep found once in Start. OnBallPotted removes each pocketed ball whose type is not the
    /// default, and Update ends the round when this list is empty.
    /// </summary>
    List<BallPerson> sheepList = new List<BallPerson>();

    /// <summary>
    /// Holds one pocket per player, in the order active players were found in Start. OnBallPotted
    /// compares the pocket it is given against these entries.
    /// </summary>
    TablePoly.TableHole[] holes;
    GameObject flyingCoinCanvas;
	
	public HoleMaker4000[] holeMakers;

    /// <summary>
    /// A fake state packet is queued only when the local player has a ball person and either the
    /// local-test or the feedback-loop debug option is on. In every case the base packets are built
    /// afterwards.
    /// </summary>
    public override void OnBuildSendPackets() {
        NetGameController.OnlineUserData userData = NetGameController.GetInstance().GetMyUserData();
        if (userData != null && userData.ballPerson != null) {
            if (NetLobbyManager.GetInstance().debugOptions.testLocally ||
                NetLobbyManager.GetInstance().debugOptions.feedbackLoop) {
                DEBUG_CreateBallPersonPacket(userData.ballPerson);
            }
        }

        base.OnBuildSendPackets();
    }

    public void Start() {
        base.Start();

        // FindObjectsOfType returns only active objects, so a sheep that is inactive when Start
        // runs is never counted.
        var allBallPeople = FindObjectsOfType<BallPerson>();
        for (int i = 0; i < allBallPeople.Length; i++) {
            if (allBallPeople[i].HasBehaviour(typeof(BallBehaviourHerd))) {
                sheepList.Add(allBallPeople[i]);
            }
        }
        MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4);

		// numPlayers stays 0 for any lobby type other than local or online.
		int numPlayers = 0;
		switch (MultiplayerMenuLevelData.lobbyType) {
			case MultiplayerMenuLevelData.LobbyType.kLocal: {
				numPlayers = InitForLocal();
				break;
			}
			case MultiplayerMenuLevelData.LobbyType.kOnline: {
				numPlayers = InitForOnline();
				break;
			}
		}
		holes = new TablePoly.TableHole[numPlayers];

		// The first two pockets are always made, and the third and fourth only when there are
		// three or four players. So there must be at least two players, and holeMakers needs one
		// entry per player.
		holes[0] = holeMakers[0].MakeMeAHole();
		holes[1] = holeMakers[1].MakeMeAHole();

		if (numPlayers == 3) {
			holes[2] = holeMakers[2].MakeMeAHole();
		}
		else if (numPlayers == 4) {
			holes[2] = holeMakers[2].MakeMeAHole();
			holes[3] = holeMakers[3].MakeMeAHole();
		}

		// Each active slot gets the next unused pocket. With two pockets and only slots 0 and 2
		// active, pocket 0 takes slot 0's colour and hat and pocket 1 takes slot 2's. Active slots
		// beyond the pocket count are skipped.
		int numAcutalPlayersMade = 0;
		for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); i++) {
			if (numAcutalPlayersMade >= holes.Length)
				continue;
			if (!MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i))
				continue;

            GameObject hole = holes[numAcutalPlayersMade].holeShading;
            hole.GetComponent<SpriteRenderer>().color = MultiplayerMenuLevelData.sPlayerColorsRef[i];
            // The hat is optional: a pocket without a pole/netPlayerHat child keeps only its
            // colour.
            Transform netHat = hole.transform.Find("pole/netPlayerHat");
            if (netHat != null) {
                netHat.GetComponent<SpriteRenderer>().sprite = MultiplayerMenuLevelData.sPlayerHatsRef[i];
            }
            numAcutalPlayersMade++;
        }

        flyingCoinCanvas = GameObject.Find("VignetteCanvas");
    }

    public void Update() {
        // Scoring and end-of-round checks run offline, or online only on the host after every
        // client has finished changing level.
        if (!NetLobbyManager.GetInstance().IsOnline() ||
            (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll()) ) {
            if (guiTimer != null && guiTimer.IsStarted()) {
                // Calculate who won
                int hiScore = 0;
                for (int i = 0; i < actualScores.Length; i++) {
                    if (actualScores[i] >= hiScore) {
                        hiScore = actualScores[i];
                    }
                }
                for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); i++) {
                    playerWins[i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i) && actualScores[i] == hiScore;
                }

                bool noSheeps = (sheepList.Count == 0);
                if (guiTimer.GetTime() <= 0.0f || noSheeps) {
                    guiTimer.StopTimer();
                    DisablePlayers();
                    // Determine who won
                    if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) {
                        NetRandomLevelProgress.ProgressRandomMatch(actualScores, playerWins);
                    }
                    else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) {
                        NetLevelProgress.ProgressMatch(actualScores, playerWins);
                    }
                }
            }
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

    public override void ActivateWorld() {
        base.ActivateWorld();
        guiTimer.StartTimer();
    }

    /// <summary>
    /// Nothing happens until the timer runs, so pots during the intro score nothing and never reach
    /// the base handler.
    /// </summary>
    public override void OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket) {
        if (guiTimer == null || !guiTimer.IsStarted()) {
            return;
        }

        // Get the list of ballpeople and find the ball that's affected by this player && who is not himself
        List<BallPerson> bad = new List<BallPerson>(ballPeople);
        // The matched ball person is the one whose player index equals the pocketed white ball's
        // affectedByPlayerIndex. If that is the pocketed ball itself, nothing is scored. Otherwise
        // the matched player gets 5 at slot playerIndex - 1, because player indices here are
        // one-based.
        BallPerson victim = bad.Find(x => x.whiteBallController.playerIndex == ball.ballPerson.affectedByPlayerIndex);

        if (victim != null) {
            if (victim.whiteBallController.playerIndex == ball.playerIndex) {
            }
            else {
                actualScores[victim.whiteBallController.playerIndex - 1] += 5;
                SpawnFlyingCoin(victim.whiteBallController.playerIndex - 1, 5);
                
            }
        }

        base.OnWhiteBallPotted(ball, pocket);
    }

    public override void OnBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket) {
        if (guiTimer == null || !guiTimer.IsStarted()) {
            return;
        }

        // Pocket i is credited to players[i].whoIndex, so the order of holes and the order of this
        // player list must line up.
        List<NetGameController.OnlineUserData> players = NetGameController.GetInstance().GetPlayerList();

        // A ball whose type is not the default scores 1 for the pocket's owner and leaves
        // sheepList. Any other ball scores 2, unless it is that owner's own ball person.
        if (ballPerson.ballPersonType != default(BallPerson.BallPersonType)) {
            for (int i = 0; i < holes.Length; i++) {
                if (holes[i] == null) {
                    continue;
                }
                // find a lovely match
                if (holes[i] == pocket) {
                    actualScores[players[i].whoIndex]++;
                    SpawnFlyingCoin(players[i].whoIndex, 1);
                }
            }
            sheepList.Remove(ballPerson);
        }
        else {
            for (int i = 0; i < holes.Length; i++) {
                if (holes[i] == null) {
                    continue;
                }
                // find a lovely match
				if (holes [i] == pocket && players [i].ballPerson != ballPerson) {
					actualScores [players [i].whoIndex] += 2;
                    SpawnFlyingCoin(players[i].whoIndex, 2);
				}
            }
        }

        base.OnBallPotted(ballPerson, pocket);
    }

    private void DEBUG_CreateBallPersonPacket(BallPerson ballPerson) {
        // The packet is allocated against the first other ball person, and its z is shifted by 90
        // from the local position. First throws if there is no other ball person.
        var packet = MemoryPoolManager.Alloc<BallPersonStateNetMessage>(ballPeople.First(x => x.NetGetId() != ballPerson.NetGetId()), ushort.MaxValue);
        packet.x = ballPerson.GetX();
        packet.z = ballPerson.GetZ() + 90.0f;

        // Only horizontal speed is sent: with y zeroed, velocity (3, 5, 4) gives a magnitude of 5.
        Vector3 veloc = ballPerson.rb.velocity;
        veloc.y = 0.0f;
        packet.velocMag = veloc.magnitude;
        // Every state except rolling is sent as walking.
        switch (ballPerson.ballPersonState) {
            case BallPerson.BallPersonState.StateWalking:
            default: {
                packet.s = BallPersonStateNetMessage.State.kWalk;
                break;
            }
            case BallPerson.BallPersonState.StateRolling: {
                packet.s = BallPersonStateNetMessage.State.kRoll;
                break;
            }
        }
        NetLobbyManager.GetInstance().AddPriorityMessage(packet, PacketPriority.Priority.kVeryHigh);
    }

    /// <summary>
    /// Each landing coin raises the displayed score, clamped so it never passes actualScores. With
    /// actual 6 and displayed 5, a 2-point coin gives 7, which is clamped to 6. Ball people without
    /// a white ball controller add nothing.
    /// </summary>
    public override void OnFlyingScoreArrived(FlyingScore fs, int amount, BallPerson bp) {
        if (bp.whiteBallController != null) {
            playerScores[bp.whiteBallController.playerIndex - 1] += amount;
            if (playerScores[bp.whiteBallController.playerIndex - 1] > actualScores[bp.whiteBallController.playerIndex - 1]) {
                playerScores[bp.whiteBallController.playerIndex - 1] = actualScores[bp.whiteBallController.playerIndex - 1];
            }
        }

        base.OnFlyingScoreArrived(fs, amount, bp);
    }
}
