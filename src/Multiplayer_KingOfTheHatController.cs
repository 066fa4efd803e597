/*
 * Runs a keep-the-hat round: while the timer runs, whoever wears ballHat earns one point per
 * SCORE_DELAY, each shown as a flying coin. Start launches an intro coroutine that walks
 * starterRedBall out, removes the hat and flaps animForFlap, and then sets up the lobby players.
 * Update runs offline, or on the host once all clients have loaded; it accrues hat points, flags
 * the leaders and ends the match only when the timer reaches zero. OnFlyingScoreArrived raises
 * playerScores towards actualScores as coins land.
 */
using System.Collections;
using System.Linq;
using Rugs.XNet;
using Rugs.XNet.Utility;
using UnityEngine;

public class Multiplayer_KingOfTheHatController : NetGameModeCountdownController
{
    public OverlayMenuInNetGameTimer guiTimer;
    public BallHat ballHat;
    public BallPerson starterRedBall;
    public Animator animForFlap;

    /// <summary>
    /// Seconds per hat point, so 0.05 gives 20 points for each second the hat is worn.
    /// </summary>
    const float SCORE_DELAY = 0.05f;
    /// <summary>
    /// Counts down to the next point and carries leftover time between frames, so no partial
    /// interval is lost.
    /// </summary>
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

        // The coroutine starts before lobby setup, but it does nothing until the next fixed
        // update.
        StartCoroutine(introSequence());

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

    IEnumerator introSequence() {
        yield return new WaitForFixedUpdate();	// wait for initializing ballpeople
        starterRedBall.CameraFocusStart();
        // The chain walks to the origin, waits 1 s, takes off the hat, walks 67 units along +z and
        // freezes. The flap animation is started in the same frame the chain is set up.
        starterRedBall.ballActions.
            WalkTo(starterRedBall, Vector3.zero, 22.0f, 2.0f).
            Wait(1.0f).
            TakeOffHat(starterRedBall, ballHat, 0.0f).
            WalkTo(starterRedBall, Vector3.forward * 67.0f, 32.0f, 2.0f).
            Freeze(starterRedBall, 0.0f);
        animForFlap.Play("WaggleFlap");
        // After 4.2 s the camera focus is released and the flap animation plays again.
        yield return new WaitForSeconds(4.2f);
        starterRedBall.CameraFocusEnd();
        animForFlap.Play("WaggleFlap");
    }

    public void Update() {
        if (!NetLobbyManager.GetInstance().IsOnline() ||
            (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll()) ) {
            if (guiTimer != null && guiTimer.IsStarted()) {
                scoreIncTime -= Time.deltaTime;
                // Pays out every whole SCORE_DELAY that has elapsed. Starting at 0.05, a 0.12 s
                // frame leaves -0.07; the loop then runs to -0.02 and then 0.03, giving 2 points
                // with 0.03 carried over.
                while (scoreIncTime <= 0.0f) {
                    scoreIncTime += SCORE_DELAY;
                    // Time is used up even when nobody wears the hat, or the wearer has no white
                    // ball controller, but no point is given.
                    if (ballHat.wearer != null && ballHat.wearer.whiteBallController != null) {
                        actualScores[ballHat.wearer.whiteBallController.playerIndex - 1]++;
                        SpawnFlyingCoin(ballHat.wearer.whiteBallController.playerIndex - 1, 1);
                    }
                }
                // Calculate who won
                int hiScore = 0;
                // Leaders are recomputed every frame, so playerWins matches the current top score
                // on the frame the timer ends. Ties all win.
                for (int i = 0; i < actualScores.Length; i++) {
                    if (actualScores[i] >= hiScore) {
                        hiScore = actualScores[i];
                    }
                }
                for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); i++) {
                    playerWins[i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i) && actualScores[i] == hiScore;
                }

                // In this mode only the timer ends the round.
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
    /// Landing coins raise the displayed score for the wearer's slot, clamped to actualScores.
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
