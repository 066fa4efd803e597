/*
 * Runs a timed mode where holes are shuffled at start, then released one by one by a coroutine
 * that ActivateWorld starts. Every 0.25 s, each standing ball person inside a hole that is giving
 * points scores one point. Update, run offline or on the host, picks the winners. When the timer
 * ends it sets complete, which ends the coroutine loop, and reports the match. Potting your own
 * ball costs up to 10 points, while a ball pushed in by another player earns that player 5.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rugs;
using Rugs.XNet;
using Rugs.XNet.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Multiplayer_HoleCreatorController : NetGameModeCountdownController
{
	public OverlayMenuInNetGameTimer guiTimer;

	/// <summary>
	/// Indexed by position in ballPeople, unlike the score arrays, which use player index minus
	/// one. Sized for four.
	/// </summary>
	bool[] playersGettingPoints;
	/// <summary>
	/// Last tick's flags, used so particles and faces change only on transitions.
	/// </summary>
	bool[] playersGettingPointsLast;
	bool complete;
	public float timeBetweenHoles = 5;
	public HoleCreationWarning[] holeCreators;
	public ParticleSystem[] ballPointsParticles;
	/// <summary>
	/// Index of the next hole to release.
	/// </summary>
	int currentHole;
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

	public new void Start ()
	{
		base.Start ();
        MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4);

		playersGettingPoints = new bool[4];
		playersGettingPointsLast = new bool[4];

		int numPlayers = 0;
		if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal) {
			numPlayers = InitForLocal ();
		} else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline) {
			numPlayers = InitForOnline ();
		}

		// Fisher–Yates shuffle: Random.Range with ints excludes the upper bound, so each slot
		// swaps with itself or a later slot.
		for (int i = 0; i < holeCreators.Length; i++) {
			HoleCreationWarning tmp = holeCreators [i];
			int id = Random.Range (i, holeCreators.Length);
			holeCreators [i] = holeCreators [id];
			holeCreators [id] = tmp;
		}

		flyingCoinCanvas = GameObject.Find ("VignetteCanvas");

    }

	IEnumerator AddUpTheScoresOnTheDoors ()
	{
		// One wait object is reused for every tick.
		WaitForSeconds waitForABit = new WaitForSeconds (.25f);
		// Starts at zero, so the first hole is released on the first tick.
		float timeBeforeReleasingNewHole = 0;
		int playerCount = MultiplayerMenuLobbyLocal2Controller.GetActivePlayers ();
		while (!complete) {
			playersGettingPoints [0] = playersGettingPoints [1] = playersGettingPoints [2] = playersGettingPoints [3] = false;
			for (int c = 0; c < holeCreators.Length; c++) {				
				HoleCreationWarning hole = holeCreators [c];

				for (int i = 0; i < ballPeople.Length; i++) {
					BallPerson ball = ballPeople [i];
					// The loop runs once per hole, so a ball inside two overlapping holes that
					// give points scores twice in one tick.
					if (ball.gameObject.activeInHierarchy && 
						!ball.isDestroyed && 
						hole.isGivingPoints && 
						ball.isStanding () && 
						RugsUtilities.IsWithinRadiusXZ (hole.transform.position, ball.GetPosition (), hole.currentRadius)) {
						actualScores [ball.whiteBallController.PlayerIndex - 1]++;
						SpawnFlyingCoin (ball.whiteBallController.PlayerIndex - 1, 1);
						playersGettingPoints [i] = true;
					}
				}
			}

			for (int i = 0; i < ballPeople.Length; i++) {
				BallPerson ball = ballPeople [i];

				if (ball.gameObject.activeInHierarchy) {
					// Starting to score plays particles and a happy face, and stopping gives a sad
					// face. No change does nothing.
					if (playersGettingPoints [i] && !playersGettingPointsLast [i]) {
						ballPointsParticles [i].Play ();
						ball.playFaceAnimation (KEY.Happy, false);
					} else if (!playersGettingPoints [i] && playersGettingPointsLast [i]) {
						ballPointsParticles [i].Stop ();
						ball.playFaceAnimation (KEY.Sad, false);
					}
				}
				playersGettingPointsLast [i] = playersGettingPoints [i];
			}

            yield return waitForABit;
			timeBeforeReleasingNewHole -= .25f;
			if (timeBeforeReleasingNewHole <= 0) {
				timeBeforeReleasingNewHole = timeBetweenHoles;
				// The last hole gives points for 10 s. The release timer is then set to 100 s.
				// With 3 holes and a 5 s gap, holes come at roughly 0 s, 5 s and 10 s.
				if (currentHole >= holeCreators.Length - 1)
				{
					timeBeforeReleasingNewHole = 100;
					holeCreators [currentHole].timeGivingPoints = 10;
				}
				holeCreators [currentHole].BeginCountDown ();
				currentHole++;
				if (currentHole >= holeCreators.Length)
				{
					timeBeforeReleasingNewHole = 100;
				}
			}
		}
	}

	public void Update ()
	{
		// Offline scoring also needs actualScores to exist. Online, only the host runs it, and
		// only once the level change has finished for all players.
		if ((actualScores != null && !NetLobbyManager.GetInstance ().IsOnline ()) || (NetLobbyManager.GetInstance ().IsHost () && NetLobbyManager.GetInstance ().IsChangeLevelFinishedForAll (false))) {

			if (guiTimer != null && guiTimer.IsStarted()) {

				int maxScore = 0;

				for (int i = 0; i < actualScores.Length; i++) {
					if (actualScores [i] >= maxScore) {
						maxScore = actualScores [i];
					}
				}

				for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers (); ++i) {
					playerWins [i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive (i) && (actualScores [i] == maxScore);
				}

				if (guiTimer.GetTime () <= 0f) {
					// The coroutine checks complete at the top of its loop, so it stops after its
					// current tick.
					complete = true;
					guiTimer.StopTimer ();

					DisablePlayers ();

					if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) {
						NetRandomLevelProgress.ProgressRandomMatch (actualScores, playerWins);
					} else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) {
						NetLevelProgress.ProgressMatch (actualScores, playerWins);
					} 
				}
			}
			UpdateFlyingCoins (flyingCoinCanvas);	
			NetRandomLevelProgress.UpdateRoundScores (playerScores);
		}
	}


	public override void OnWhiteBallPotted (WhiteBallController ball, TablePoly.TableHole pocket)
	{
		// Potting counts only while the round timer is running.
		if (guiTimer == null || !guiTimer.IsStarted()) {
			return;
		}

		List<BallPerson> all = new List<BallPerson> (ballPeople);

		// Looks for the ball person whose player index matches the one recorded as affecting the
		// potted ball.
		BallPerson otherBall = all.Find (x => x.whiteBallController.playerIndex == ball.ballPerson.affectedByPlayerIndex);

		if (otherBall != null) {
			// A self-caused pot, or one with no matching player, loses min(10, score) from both
			// scores. For example 7 becomes 0 and 25 becomes 15.
			if (otherBall.whiteBallController.playerIndex == ball.playerIndex) {
				if (playerScores [ball.playerIndex - 1] > 0) {
					playerScores [ball.playerIndex - 1] -= System.Math.Min (10, playerScores [ball.playerIndex - 1]);
				}
				if (actualScores [ball.playerIndex - 1] > 0) {
					actualScores [ball.playerIndex - 1] -= System.Math.Min (10, actualScores [ball.playerIndex - 1]);
				}
			} else {
				// The player who knocked the ball in gains 5 points and a coin worth 5.
				actualScores [otherBall.whiteBallController.playerIndex - 1] += 5;
				SpawnFlyingCoin (otherBall.whiteBallController.playerIndex - 1, 5);
			}
		} else {
			if (playerScores [ball.playerIndex - 1] > 0) {
				playerScores [ball.playerIndex - 1] -= System.Math.Min (10, playerScores [ball.playerIndex - 1]);
			}
			if (actualScores [ball.playerIndex - 1] > 0) {
				actualScores [ball.playerIndex - 1] -= System.Math.Min (10, actualScores [ball.playerIndex - 1]);
			}
		}

		base.OnWhiteBallPotted (ball, pocket);
	}

	public override void ActivateWorld ()
	{
		base.ActivateWorld ();
		StartCoroutine (AddUpTheScoresOnTheDoors ());
		guiTimer.StartTimer ();
	}

	/// <summary>
	/// Same mirrored self-message as the other modes: it takes the first other ball person's id,
	/// moves z by 90, and throws if nobody else exists.
	/// </summary>
	void DEBUG_CreateBallPersonPacket (BallPerson ballPerson)
	{
		BallPersonStateNetMessage bpm = MemoryPoolManager.Alloc<BallPersonStateNetMessage> (ballPeople.ToList ().First (x => x.NetGetId () != ballPerson.NetGetId ()));
		bpm.x = ballPerson.GetX ();
		bpm.z = ballPerson.GetZ () + 90;
		Vector3 vel = ballPerson.rb.velocity;
		vel.y = 0;
		bpm.velocMag = vel.magnitude;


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
			playerScores [(bp.whiteBallController.playerIndex - 1)] += amount;

			// Keeps the shown score at or below actualScores as coins land.
			if (playerScores[(bp.whiteBallController.playerIndex - 1)] > actualScores[(bp.whiteBallController.playerIndex - 1)])
			{
				playerScores[(bp.whiteBallController.playerIndex - 1)] = actualScores[(bp.whiteBallController.playerIndex - 1)];
			}
		}

		base.OnFlyingScoreArrived (fs, amount, bp);
    }
}
