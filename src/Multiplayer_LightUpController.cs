/*
 * Runs a light-up round that can be won in two ways. On the host or offline, Update counts which
 * white ball last touched each LightUpController, and every SCORE_DELAY seconds adds 100 points
 * per touched light to that ball's slot. If every light in cluster i is lit in a colour matching
 * ballPeople[i], slot i wins outright at once. Otherwise the leaders are flagged each frame and
 * the match ends when the timer reaches zero. LightsList holds one cluster's lights.
 */
using System.Linq;
using Rugs.XNet;
using Rugs.XNet.Utility;
using UnityEngine;

public class Multiplayer_LightUpController : NetGameModeCountdownController
{
    public OverlayMenuInNetGameTimer guiTimer;
    /// <summary>
    /// Cluster i is checked against ballPeople[i], so the cluster order must match the ballPeople
    /// order.
    /// </summary>
    public LightsList[] lightClusters;

    /// <summary>
    /// Points are paid every 2 s, not every frame.
    /// </summary>
    const float SCORE_DELAY = 2.0f;
    float scoreIncTime = SCORE_DELAY;

    GameObject flyingCoinCanvas;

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
        MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4);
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
        flyingCoinCanvas = GameObject.Find("VignetteCanvas");
    }

    public void Update() {
        if (!NetLobbyManager.GetInstance().IsOnline() ||
            (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll()) ) {
            if (guiTimer != null && guiTimer.IsStarted()) {
                // ballHits[id] counts the lights whose last-colliding white ball id is id, and
                // ushort.MaxValue marks a light no ball has touched. The id is used directly as a
                // score slot, so it must be below actualScores.Length.
                int[] ballHits = new int[actualScores.Length];
                // The lights are searched for every frame, and only active ones are found.
                LightUpController[] lights = FindObjectsOfType<LightUpController>();
                foreach (LightUpController light in lights) {
                    ushort id = light.GetLastCollidedWhiteBallObjID();
                    if (id != ushort.MaxValue) {
                        ballHits[id]++;
                    }
                }
                // winning starts true, so a cluster passes only if none of its lights fails; a
                // cluster with no lights passes at once.
                for (int i = 0; i < lightClusters.Length; i++) {
                    bool winning = true;
                    for (int j = 0; j < lightClusters[i].lights.Length; j++) {
                        LightUpController light = lightClusters[i].lights[j];
                        if (!light.IsLit() || !light.ColorMatches(ballPeople[i])) {
                            winning = false;
                        }
                    }
                    // A cluster win gives slot i sole victory, stops the timer and reports the
                    // match. It returns before this frame's points, timer check and flying-coin
                    // update.
                    if (winning) {
                        for (int p = 0; p < playerWins.Length; p++) {
                            playerWins[p] = (p == i);
                        }
                        guiTimer.StopTimer();
                        DisablePlayers();
                        // Determine who won
                        if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) {
                            NetRandomLevelProgress.ProgressRandomMatch(actualScores, playerWins);
                        }
                        else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) {
                            NetLevelProgress.ProgressMatch(actualScores, playerWins);
                        }
                        return;
                    }
                }

                // ballHits is counted once per frame, so every step of this loop pays the same
                // hits. For example, three lights last touched by slot 1's ball add 300 per 2 s
                // step, but only one coin is launched for that slot.
                scoreIncTime -= Time.deltaTime;
                while (scoreIncTime <= 0.0f) {
                    scoreIncTime += SCORE_DELAY;
                    for (int i = 0; i < actualScores.Length; i++) {
                        actualScores[i] += ballHits[i] * 100;
                        if (ballHits[i] > 0) {
                            SpawnFlyingCoin(i, 1);
                        }
                    }
                }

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

                if (guiTimer.GetTime() <= 0.0f) {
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
                else {
                    if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) {
                        NetRandomLevelProgress.UpdateRoundScores(playerScores);
                    }
                    else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) {
                        NetLevelProgress.UpdateRoundScores(playerScores);
                    }
                }
            }
            // Flying coins are updated on every host or offline frame, unless a cluster win
            // returned earlier.
            UpdateFlyingCoins(flyingCoinCanvas);
        }
    }

    public override void ActivateWorld() {
        base.ActivateWorld();
        guiTimer.StartTimer();
    }

    private void DEBUG_CreateBallPersonPacket(BallPerson ballPerson) {
        var packet = MemoryPoolManager.Alloc<BallPersonStateNetMessage>(ballPeople.First(x => x.NetGetId() != ballPerson.NetGetId()), ushort.MaxValue);
        packet.x = ballPerson.GetX();
        packet.z = ballPerson.GetZ() + 90.0f;

        Vector3 veloc = ballPerson.rb.velocity;
        veloc.y = 0.0f;
        packet.velocMag = veloc.magnitude;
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
    /// Landing coins raise the displayed score for the ball's slot, clamped to actualScores.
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

    /// <summary>
    /// Serializable, so each cluster's lights can be set as an array in the Unity inspector.
    /// </summary>
    [System.Serializable]
    public class LightsList 
    {
        public LightUpController[] lights;
    }
}
