/*
 * Runs a timed skiing round that decides winners and match results directly from playerScores;
 * this class never adds to them itself. Start sets up local or online players, and ActivateWorld
 * starts the timer and resets camera focus to the local ball people. Update, run offline or on the
 * host once all clients have loaded, flags the leaders every frame and ends the match when the
 * timer reaches zero.
 */
using Rugs.XNet;
using Rugs.XNet.Utility;
using UnityEngine;

public class Multiplayer_SkiingController : NetGameModeCountdownController
{
    public OverlayMenuInNetGameTimer guiTimer;

    public void Start() {
        base.Start();
        MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4);

        switch (MultiplayerMenuLevelData.lobbyType) {
			case MultiplayerMenuLevelData.LobbyType.kLocal: {
                InitForLocal();
                break;
            }
			case MultiplayerMenuLevelData.LobbyType.kOnline: {
                InitForOnline();
                break;
            }
        }
    }

    public void Update() {
        if (!NetLobbyManager.GetInstance().IsOnline() ||
            (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll()) ) {
            if (guiTimer != null && guiTimer.IsStarted()) {
                // Calculate who won
                int hiScore = 0;
                // Leaders come from playerScores, and every active slot tied at the top wins.
                for (int i = 0; i < playerScores.Length; i++) {
                    if (playerScores[i] >= hiScore) {
                        hiScore = playerScores[i];
                    }
                }
                for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); i++) {
                    playerWins[i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i) && playerScores[i] == hiScore;
                }

                if (guiTimer.GetTime() <= 0.0f) {
                    guiTimer.StopTimer();
                    DisablePlayers();
                    // Determine who won
                    if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) {
                        NetRandomLevelProgress.ProgressRandomMatch(playerScores, playerWins);
                    }
                    else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) {
                        NetLevelProgress.ProgressMatch(playerScores, playerWins);
                    }
                }
                else {
                    // Round scores are pushed only while the timer runs.
                    if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) {
                        NetRandomLevelProgress.UpdateRoundScores(playerScores);
                    }
                    else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) {
                        NetLevelProgress.UpdateRoundScores(playerScores);
                    }
                }
            }
        }
    }

    public override void ActivateWorld() {
        base.ActivateWorld();
        guiTimer.StartTimer();
        // All focus items are cleared and every ball person's focus is ended. Focus is then
        // restarted only for those whose IsLocal is true; null entries are skipped.
        CameraControllerLevel.instance.RemoveAllFocusItems();
        foreach (BallPerson bp in ballPeople) {
            if (bp != null) {
                bp.CameraFocusEnd(true);
                if (bp.IsLocal) {
                    bp.CameraFocusStart(true);
                }
            }
        }
    }
}
