/*
 * Runs a round in which slicing farm fields earns points. Start subscribes OnFieldSliced to every
 * FarmField in FarmField.farmFields. Each slice during the timer adds pointCount to actualScores
 * and launches flying coins, and OnFlyingScoreArrived raises playerScores towards actualScores as
 * those coins land. Update runs offline, or on the host once all clients have loaded; it flags the
 * leaders and ends the match when the timer reaches zero or no farm fields remain.
 */
using System.Linq;
using Rugs.XNet;
using Rugs.XNet.Utility;
using UnityEngine;

public class Multiplayer_HideAndSeekController : NetGameModeCountdownController
{
    public OverlayMenuInNetGameTimer guiTimer;
    GameObject flyingCoinCanvas;

    /// <summary>
    /// Queues a debug copy of the local ball person's state only under the local-test or
    /// feedback-loop debug options, then builds the normal packets.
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
        MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4);

        // InitForLocal or InitForOnline runs according to lobby type; for any other lobby type
        // neither runs.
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

        // Add special sauce!
        for (int i = 0; i < FarmField.farmFields.Count; i++) {
            // Only fields already in farmFields when Start runs receive the handler.
            FarmField.farmFields[i].OnFieldSlicedDelegate += OnFieldSliced;
        }

        flyingCoinCanvas = GameObject.Find("VignetteCanvas");
    }

    /// <summary>
    /// Slices before the timer starts are ignored. A player-controlled ball person scores for its
    /// own slot. Any other ball person scores for the one-based player in affectedByPlayerIndex,
    /// and -1 means nobody scores. For example, a ball last affected by player 2 that slices 4
    /// points adds 4 to actualScores[1].
    /// </summary>
    void OnFieldSliced(BallPerson bp, int pointCount) {
        if (guiTimer == null || !guiTimer.IsStarted()) {
            return;
        }

        if (bp.playerControlled) {
            actualScores[bp.whiteBallController.playerIndex - 1] += pointCount;
            SpawnFlyingCoin(bp.whiteBallController.playerIndex - 1, pointCount);
        }
        else if (bp.affectedByPlayerIndex > -1) {
            actualScores[bp.affectedByPlayerIndex - 1] += pointCount;
            SpawnFlyingCoin(bp.affectedByPlayerIndex - 1, pointCount);
        }
    }

    public void Update() {
        if (!NetLobbyManager.GetInstance().IsOnline() ||
            (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll()) ) {
            if (guiTimer != null && guiTimer.IsStarted()) {
                // Calculate who won
                int hiScore = 0;
                // Every active slot tied at the top score is flagged in playerWins.
                for (int i = 0; i < playerScores.Length; i++) {
                    if (actualScores[i] >= hiScore) {
                        hiScore = actualScores[i];
                    }
                }
                for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); i++) {
                    playerWins[i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i) && actualScores[i] == hiScore;
                }

                // Thanks to short-circuit evaluation, Count is read only when farmFields is not
                // null.
                if (guiTimer.GetTime() <= 0.0f || FarmField.farmFields == null || FarmField.farmFields.Count == 0) {
                    guiTimer.StopTimer();
                    this.DisablePlayers();
                    // Determine who won
                    if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) {
                        NetRandomLevelProgress.ProgressRandomMatch(actualScores, playerWins);
                    }
                    else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) {
                        NetLevelProgress.ProgressMatch(actualScores, playerWins);
                    }
                }
            }
            // Flying coins and round scores are updated every frame on this path.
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
    /// Landing coins raise the displayed score for the ball person's slot, but never above
    /// actualScores.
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
