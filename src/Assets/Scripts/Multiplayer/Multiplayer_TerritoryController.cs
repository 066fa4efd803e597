/*
 * Runs a timed flag-holding round. Every SCORE_DELAY seconds, each player gains 100 points for
 * each flagpole whose last collision was with their white ball. Offline play, or an online host
 * whose players have all loaded, does the scoring, sets the winner flags and ends the match at
 * timeout. Under the testLocally or feedbackLoop debug options, each packet build also queues a
 * state message made from the local player's ball person.
 */
using System.Linq;
using UnityEngine;
using Rugs;
using Rugs.XNet.Utility;

public class Multiplayer_TerritoryController : NetGameModeCountdownController
{
	public OverlayMenuInNetGameTimer guiTimer;

	private const float SCORE_DELAY = 2.0f;
	private GameObject flyingCoinCanvas;
	/// <summary>
	/// Counts down to the next scoring tick and starts full, so the first award comes SCORE_DELAY
	/// seconds after the timer starts running.
	/// </summary>
	private float scoreIncTime = SCORE_DELAY;

	public override void OnBuildSendPackets() 
	{
		NetGameController.OnlineUserData data = NetGameController.GetInstance().GetMyUserData();
		if (data != null && data.ballPerson != null)
		{
			if (NetLobbyManager.GetInstance().debugOptions.testLocally || NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
			{
				DEBUG_CreateBallPersonPacket(data.ballPerson);
			}
		}

		base.OnBuildSendPackets();
	}
	
	public void Start()
	{
		base.Start();

		MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4);

		int numPlayers = 0;
		if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
		{
			numPlayers = InitForLocal();
		}
		else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
		{
			numPlayers = InitForOnline();
		}
		
		flyingCoinCanvas = GameObject.Find("VignetteCanvas");
	}

	public void Update()
	{
		if (!NetLobbyManager.GetInstance().IsOnline() || (NetLobbyManager.GetInstance().IsHost() && NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll(false)))
		{
			if (guiTimer != null && guiTimer.IsStarted())
			{
				int[] scoreIncrease = new int[actualScores.Length];
				// Recounted every frame: scoreIncrease[i] ends as the number of poles currently
				// held by player i.
				TerritoryFlagpoleController[] flagPoles = TerritoryFlagpoleController.FindObjectsOfType<TerritoryFlagpoleController>();
				foreach(TerritoryFlagpoleController flagPole in flagPoles)
				{
					ushort netIdCollide = flagPole.GetLastCollidedWhiteBallObjID();
					if (netIdCollide != NetworkObjID.NET_ID_NULL) 
					{ 
						// In local play the collided id is used directly as the player index;
						// online it is resolved to the registered BallPerson and its 1-based
						// playerIndex.
						int playerIdx = netIdCollide;
						if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
						{
							playerIdx = ((BallPerson)NetLobbyManager.GetInstance().FindRegisteredNetObject(netIdCollide)).whiteBallController.playerIndex - 1;
						}
						scoreIncrease[playerIdx]++;
					}
				}

				scoreIncTime -= Time.deltaTime;
				// The loop catches up on long frames: with 0.5 s left and a 3 s frame, time drops
				// to -2.5, two ticks run, and it ends at 1.5.
				while (scoreIncTime <= 0.0f)
				{
					scoreIncTime += SCORE_DELAY;
					for (int i = 0; i < actualScores.Length; ++i)
					{
						// Holding 2 poles adds 200 per tick, and each scoring player gets one coin
						// of 1.
						actualScores[i] += scoreIncrease[i] * 100;
						if (scoreIncrease[i] > 0)
						{
							SpawnFlyingCoin(i, 1);
						}
					}
				}

				int victorScore = 0;

				for (int i = 0; i < actualScores.Length; ++i)
				{
					if (actualScores[i] >= victorScore)
					{
						victorScore = actualScores[i];
					}
				}

				for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); ++i)
				{
					playerWins[i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i) && actualScores[i] == victorScore;
				}

				if(guiTimer.GetTime() <= 0.0f)
				{
					guiTimer.StopTimer();
					DisablePlayers();

					if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
					{
						NetRandomLevelProgress.ProgressRandomMatch(actualScores, playerWins);
					}
					else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
					{
						NetLevelProgress.ProgressMatch(actualScores, playerWins);
					}
				} 
				else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
				{
					NetRandomLevelProgress.UpdateRoundScores(playerScores);
				}
				else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
				{
					NetLevelProgress.UpdateRoundScores(playerScores);
				}
			}

			UpdateFlyingCoins(flyingCoinCanvas);
		}
	}

	public override void ActivateWorld()
	{
		base.ActivateWorld();
		
		guiTimer.StartTimer();
	}
	
	private void DEBUG_CreateBallPersonPacket(BallPerson ballPerson)
	{
		// The message is addressed to the first ball person with a different net id, so local
		// state drives another ball person; First throws if no such ball person exists.
		BallPersonStateNetMessage msg = MemoryPoolManager.Alloc<BallPersonStateNetMessage>(ballPeople.First(x => x.NetGetId() != ballPerson.NetGetId()),
			NetworkObjID.NET_ID_NULL);

		msg.x = ballPerson.GetX();
		msg.z = ballPerson.GetZ() + 90.0f;

		// Only horizontal speed is sent, because the vertical component is zeroed before taking
		// the magnitude.
		Vector3 t = ballPerson.rb.velocity;
		t.y = 0.0f;
		msg.velocMag = t.magnitude;

		// Rolling maps to kRoll; every other state falls through the shared default label and is
		// sent as kWalk.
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

		NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
	}

	public override void OnFlyingScoreArrived(FlyingScore fs, int amount, BallPerson bp)
	{
		if (bp.whiteBallController != null)
		{
			playerScores[bp.whiteBallController.playerIndex - 1] += amount;
			// The shown score is capped at the actual score, so a coin that would overshoot is
			// clamped.
			if (playerScores[bp.whiteBallController.playerIndex - 1] > actualScores[bp.whiteBallController.playerIndex - 1])
			{
				playerScores[bp.whiteBallController.playerIndex - 1] = actualScores[bp.whiteBallController.playerIndex - 1];
			}
		}

		base.OnFlyingScoreArrived(fs, amount, bp);
	}
}
