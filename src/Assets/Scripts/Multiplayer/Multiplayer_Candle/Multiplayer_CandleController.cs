/*
 * Runs a timed mode whose scores come from LevelMultiplayerGridController.scores. Offline, or on
 * an online host once every player has finished loading the level, each Update moves actualScores
 * one step per frame toward the grid scores and spawns a coin for each step. It then marks every
 * player on the top score as winning and, when the timer runs out, disables players and reports
 * the match. playerScores is the shown value: it rises as coins land and is capped at
 * actualScores.
 */
using System.Linq;
using Rugs;
using Rugs.XNet;
using Rugs.XNet.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;


public class Multiplayer_CandleController : NetGameModeCountdownController
{
	public OverlayMenuInNetGameTimer guiTimer;

	const float SCORE_DELAY = 2;
	float scoreIncTime = SCORE_DELAY;
	public Color inactiveColor;
	public LevelMultiplayerGridController gridController;
	GameObject flyingCoinCanvas;

    public override void OnBuildSendPackets()
    {
        NetGameController.OnlineUserData myOd = NetGameController.GetInstance().GetMyUserData();
        if (myOd != null && myOd.ballPerson != null)
        {
            if (NetLobbyManager.GetInstance().debugOptions.testLocally || NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
            {
                DEBUG_CreateBallPersonPacket(myOd.ballPerson);   // handling your own message locally
            }
        }

		base.OnBuildSendPackets();
    }

	/// <summary>
	/// numPlayers is filled from the local or online init and not read again.
	/// </summary>
	public new void Start ()
	{
		base.Start ();
        MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4);

		int numPlayers = 0;
		if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal) {
			numPlayers = InitForLocal ();
		} else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline) {
			numPlayers = InitForOnline ();
		}

		// The canvas is found by name and passed to UpdateFlyingCoins each frame.
		flyingCoinCanvas = GameObject.Find ("VignetteCanvas");

    }
	public void Update ()
	{
		// Offline play always runs scoring. Online, only the host runs it, and only after the
		// level change has finished for all players.
		if (!NetLobbyManager.GetInstance ().IsOnline () || 
		(NetLobbyManager.GetInstance ().IsHost () && NetLobbyManager.GetInstance ().IsChangeLevelFinishedForAll (false))) {

			if (guiTimer != null && guiTimer.IsStarted()) {

				for (int i = 0; i < actualScores.Length; i++) {
					// Catch-up is one point per frame. Grid 5 against actual 2 takes three frames
					// and three coins.
					if (actualScores [i] < LevelMultiplayerGridController.scores [i]) {
						actualScores [i]++;

						SpawnFlyingCoin (i,1);
					}

					// If the grid score drops below the shown one, both the actual and the shown
					// score snap down to it at once.
					if (LevelMultiplayerGridController.scores[i] < actualScores[i])
					{
						actualScores[i] = LevelMultiplayerGridController.scores[i];
						playerScores[i] = actualScores[i];
					}
				}

				int maxScore = 0;

				for (int i = 0; i < actualScores.Length; i++) {
					// maxScore starts at 0 and uses >=, so if all scores are zero every active
					// player counts as winning.
					if (actualScores [i] >= maxScore) {
						maxScore = actualScores [i];
					}
				}

				for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers (); ++i) {
					playerWins [i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive (i) && (actualScores [i] == maxScore);
				}
					
				if (guiTimer.GetTime () <= 0) {
					guiTimer.StopTimer ();

					DisablePlayers ();

					if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) {
						NetRandomLevelProgress.ProgressRandomMatch ( actualScores, playerWins);
					} else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) {
						NetLevelProgress.ProgressMatch (actualScores, playerWins);
					}
					// Tells the grid controller the round is over.
					gridController.levelStillActive = false;
				}
			}
			UpdateFlyingCoins (flyingCoinCanvas);
			NetRandomLevelProgress.UpdateRoundScores (playerScores);
		}
	}

	public override void ActivateWorld ()
	{
		base.ActivateWorld ();
		guiTimer.StartTimer ();
	}

	/// <summary>
	/// Copies this player's state into a message under the id of the first other ball person, with
	/// z moved by 90, so local tests see a mirrored player. First throws if no other ball person
	/// exists.
	/// </summary>
	void DEBUG_CreateBallPersonPacket (BallPerson ballPerson)
	{
		BallPersonStateNetMessage bpm = MemoryPoolManager.Alloc<BallPersonStateNetMessage> (ballPeople.ToList ().First (x => x.NetGetId () != ballPerson.NetGetId ()));
		bpm.x = ballPerson.GetX ();
		bpm.z = ballPerson.GetZ () + 90;
		Vector3 vel = ballPerson.rb.velocity;
		vel.y = 0;
		bpm.velocMag = vel.magnitude;


		// Any state other than rolling is sent as walking.
		switch (ballPerson.ballPersonState) {
		case BallPerson.BallPersonState.StateWalking:
		default:
			bpm.s = BallPersonStateNetMessage.State.kWalk;
			break;
		case BallPerson.BallPersonState.StateRolling:
			bpm.s = BallPersonStateNetMessage.State.kRoll;
			break;
		}
		NetLobbyManager.GetInstance ().AddPriorityMessage (bpm, PacketPriority.Priority.kVeryHigh);
	}

	public override void OnFlyingScoreArrived (FlyingScore fs, int amount, BallPerson bp)
    {
		if (bp.whiteBallController != null) {
			// playerIndex is one-based, so subtract one to index the score arrays.
			playerScores [(bp.whiteBallController.playerIndex - 1)] += amount;

			// Coins can't push the shown score above actualScores.
			if (playerScores[(bp.whiteBallController.playerIndex - 1)] > actualScores[(bp.whiteBallController.playerIndex - 1)])
			{
				playerScores[(bp.whiteBallController.playerIndex - 1)] = actualScores[(bp.whiteBallController.playerIndex - 1)];
			}
		}

		base.OnFlyingScoreArrived (fs, amount, bp);
    }
}
