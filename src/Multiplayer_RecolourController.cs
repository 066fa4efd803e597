/*
 * Runs a timed recolour match. Balls that are not player-controlled can be recoloured after a
 * collision while a player is influencing them, and each recolour moves one point from the ball's
 * old colour owner to that player. Start hooks the collision callback and ActivateWorld starts the
 * countdown. Update picks winners each frame and hands the final scores to level progression when
 * time runs out. actualScores change at once, while the shown playerScores catch up as flying
 * coins arrive.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using Rugs.XNet;
using Rugs.XNet.Utility;
using Rugs;

public class Multiplayer_RecolourController : NetGameModeCountdownController
{
	/// <summary>
	/// Countdown that gates scoring: OnBallCollided and Update do nothing until ActivateWorld
	/// starts it.
	/// </summary>
	public OverlayMenuInNetGameTimer guiTimer;
	
	GameObject flyingCoinCanvas;
	
	float scoreIncTime = SCORE_DELAY;
	private const float SCORE_DELAY = 2f;
	
	public override void OnBuildSendPackets()
	{
		// Send the ball person(what you are controlling) packet.
		NetGameController.OnlineUserData userData = NetGameController.GetInstance().GetMyUserData();
		if(userData != null)
		{
			if(userData.ballPerson != null)
			{
				if(NetLobbyManager.GetInstance().debugOptions.testLocally || NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
				{
					DEBUG_CreateBallPersonPacket(userData.ballPerson);
				}
			}
		}

		base.OnBuildSendPackets();
	}
	
	// Use this for initialization
	public void Start()
	{
		base.Start();
		
		MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 4);
		if(MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
		{
			this.InitForLocal();
		}
		else if(MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
		{
			this.InitForOnline();
		}

		// Only balls without a player get the collision hook, so player-controlled balls are never
		// recoloured or scored.
		for (int i = 0; i < BallManager.GetBallCount (); i ++)
		{
			if (!BallManager.GetBall (i).playerControlled)
			{
				BallManager.GetBall (i).OnDelegateHitOtherBall += new BallPerson.DoubleBallPersonDelegate (OnBallCollided);
			}
		}

		flyingCoinCanvas = GameObject.Find ("VignetteCanvas");
	}

	bool QuickColorCompare(Color col1, Color col2)
	{
		// Colours match when red, green and blue each differ by at most 0.001; alpha is ignored.
		return RugsUtilities.FastApproximately (col1.r, col2.r, 0.001f) && RugsUtilities.FastApproximately (col1.g, col2.g, 0.001f) && RugsUtilities.FastApproximately (col1.b, col2.b, 0.001f);
	}

	void OnBallCollided(BallPerson bp1, BallPerson bp2)
	{
		if (guiTimer == null || !guiTimer.IsStarted ())
        {
			return;
        }

		// Nothing happens if no player is influencing the ball or it already has that player's
		// colour, so repeated hits by the same owner score once.
		if (bp1.affectedByPlayerObject != null && 
			!QuickColorCompare(bp1.Legs.color, bp1.affectedByPlayerObject.GetBallColour()))
        {

			// The old owner is found by matching the leg colour against the four player colours.
			// The first match loses a point, and a ball in a neutral colour costs nobody anything.
			for (int j = 0; j < 4; j++)
			{
				if (QuickColorCompare (MultiplayerMenuLevelData.sPlayerColorsRef [j], bp1.Legs.color))
				{
					playerScores [j] --;
					actualScores [j] --;
					break;
				}
			}

			// affectedByPlayerIndex is one-based, so player 1 credits slot 0. Only actualScores
			// rises here; the coin raises playerScores when it lands.
			actualScores[bp1.affectedByPlayerIndex - 1]++;
			SpawnFlyingCoin (bp1.affectedByPlayerIndex - 1, 1);
			bp1.Legs.color = bp1.affectedByPlayerObject.GetBallColour ();
			bp1.ballBodyRenderer.material.color = bp1.affectedByPlayerObject.GetBallColour ();
        }
	}
	
	// Update is called once per frame
	public void Update()
	{
		// Scoring runs offline, or online only on the host once every peer has finished the level
		// change.
		if(!NetLobbyManager.GetInstance().IsOnline() || ((NetLobbyManager.GetInstance().IsHost()) && (NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll(false))))
		{	
			if ((guiTimer != null) && (guiTimer.IsStarted ()))
			{
				// maxScore starts at 0, so every active player tied at the top wins. For example,
				// scores 3,5,5,0 give a maximum of 5 and two winners.
				int maxScore = 0;
				for (int i = 0; i < actualScores.Length; i++)
				{
					if (actualScores [i] >= maxScore)
					{
						maxScore = actualScores [i];
					}
				}

				for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers (); i++)
				{
					playerWins[i] = MultiplayerMenuLobbyLocal2Controller.IsPlayerActive (i) && (actualScores [i] == maxScore);
				}

				if(guiTimer.GetTime() <= 0.0f)
				{
					guiTimer.StopTimer();
					DisablePlayers();
					
					if(MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
					{
						NetRandomLevelProgress.ProgressRandomMatch(actualScores, playerWins);
					}
					else if(MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
					{
						NetLevelProgress.ProgressMatch(actualScores, playerWins);
					}
				}
			}

			this.UpdateFlyingCoins(flyingCoinCanvas);//ACTUALLY DISPLAY THE FLYING COINS
			NetRandomLevelProgress.UpdateRoundScores(playerScores);
		}
	}

	public override void ActivateWorld()
	{
		base.ActivateWorld();
		
		guiTimer.StartTimer();
	}
	
	private void DEBUG_CreateBallPersonPacket(BallPerson ballPerson)
	{
		// Create a message and assign all of its values.
		BallPersonStateNetMessage ballState = MemoryPoolManager.Alloc<BallPersonStateNetMessage>(ballPeople.First(x => x.NetGetId() != ballPerson.NetGetId()), ushort.MaxValue);
		ballState.x = ballPerson.GetX();   
		ballState.z = ballPerson.GetZ() + 90; // Offset
		Vector3 veloc = ballPerson.rb.velocity;
		veloc.y = 0;
		ballState.velocMag = veloc.magnitude;

		switch(ballPerson.ballPersonState)
		{
		case BallPerson.BallPersonState.StateWalking:
		default:
			ballState.s = BallPersonStateNetMessage.State.kWalk;
			break;
		case BallPerson.BallPersonState.StateRolling:
			ballState.s = BallPersonStateNetMessage.State.kRoll;
			break;
		}
		
		// Send the message.
		NetLobbyManager.GetInstance().AddPriorityMessage(ballState, PacketPriority.Priority.kVeryHigh);
	}
	
	/// <summary>
	/// Clamped so the shown score never passes actualScores. For example, with an actual score of 4
	/// and a shown score of 3, a 2-point coin shows 4.
	/// </summary>
	public override void OnFlyingScoreArrived(FlyingScore fs, int amount, BallPerson bp)
	{
		if (bp.whiteBallController != null)
		{
			playerScores [bp.whiteBallController.playerIndex - 1] += amount;

			if (playerScores [bp.whiteBallController.playerIndex - 1] > actualScores[bp.whiteBallController.playerIndex - 1])
			{
				playerScores [bp.whiteBallController.playerIndex - 1] = actualScores[bp.whiteBallController.playerIndex - 1];
			}
		}

		base.OnFlyingScoreArrived (fs, amount, bp);
	}
}
