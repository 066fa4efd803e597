/*
 * Runs a timed territory match. Floor regions are tied to player slots, and each ball that is
 * neither white nor frozen scores one point for the owner of the region it sits in. Trigger
 * components report entries and exits to OnBallEnteredRegion, which moves points between owners
 * and recolours the ball. Moving a ball to neutral removes its point. Start tints the floor and
 * neutralises balls, ActivateWorld starts the countdown, and Update settles winners.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using Rugs.XNet;
using Rugs.XNet.Utility;
using Rugs;

public class Multiplayer_RegionsController : NetGameModeCountdownController
{
	public OverlayMenuInNetGameTimer guiTimer;
	
	GameObject flyingCoinCanvas;
	/// <summary>
	/// Balls still in this colour at Start are switched to inactiveColor, the neutral colour that
	/// scores for nobody.
	/// </summary>
	public Color startBallColor = new Color(0.7490196f, 0.7490196f, 0.7490196f, 1.0f);
	public SpriteRenderer[] floorSprites;
	public Color inactiveColor;

	/// <summary>
	/// Set when the countdown ends; after that, region changes no longer move points.
	/// </summary>
	bool finished;
	
	float scoreIncTime = SCORE_DELAY;
	private const float SCORE_DELAY = 2f;
	
	/// <summary>
	/// Player count passed to the lobby hookup; it is also the modulus that cycles the floor
	/// sprites between players.
	/// </summary>
	public int maxPlayers = 2;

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

		finished = false;

		MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, maxPlayers);
		int activePlayers = 0;

		if(MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
		{
			activePlayers = this.InitForLocal();
		}
		else if(MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
		{
			activePlayers = this.InitForOnline();
		}

		base.BuildActualPlayerArray ();

		// Sprite i takes the colour of actualPlayers[i % maxPlayers], darkened 65% toward black.
		// With 2 players, sprites 0,1,2,3 alternate between the first and second player.
		for (int i = 0; i < floorSprites.Length; i++)
		{
			floorSprites [i].color = Color.Lerp (MultiplayerMenuLevelData.sPlayerColorsRef [actualPlayers [i % this.maxPlayers]], Color.black, 0.65f);
		}

		flyingCoinCanvas = GameObject.Find ("VignetteCanvas");

		// White and frozen balls are skipped here and in OnBallEnteredRegion, so they never score.
		for (int i = 0; i < BallManager.GetBallCount (); i ++)
		{
			BallPerson bp = BallManager.GetBall (i);
			if (bp.ballPersonType == BallPerson.BallPersonType.White || bp.freeze == true)
			{
				continue;
			}

			if (bp.Legs.color == startBallColor)
			{
				bp.Legs.color = inactiveColor;
				bp.ballBodyRenderer.material.color = inactiveColor;
			}
		}
	}

	bool QuickColorCompare(Color col1, Color col2)
	{
		return RugsUtilities.FastApproximately (col1.r, col2.r, 0.001f) && RugsUtilities.FastApproximately (col1.g, col2.g, 0.001f) && RugsUtilities.FastApproximately (col1.b, col2.b, 0.001f);
	}

	public void OnBallEnteredRegion(BallPerson bp1, int index = -1, bool spawnIcons = true, bool triggeredFromStartFunc = false)
	{
		if(guiTimer == null || finished)
        {
			return;
        }

		if (bp1.ballPersonType == BallPerson.BallPersonType.White || bp1.freeze == true)
		{
			return;
		}

		// An index of -1 means the neutral area; any other index is a region slot mapped to a
		// player through actualPlayers.
		Color bodyColor;
		if (index == -1)
		{
			bodyColor = inactiveColor;
		}
		else
		{
			bodyColor = MultiplayerMenuLevelData.sPlayerColorsRef [actualPlayers [index]];
		}

		// A ball already in the target colour is left alone, so repeated trigger events for the
		// same region do not score twice.
		if (!QuickColorCompare(bp1.Legs.color, bodyColor))
        {
			// The old owner, found by colour, loses a point from both tallies. For example, player
			// 0's ball moving into player 2's region gives player 0 one point less and player 2
			// one point more.
			for (int j = 0; j < 4; j++)
			{
				if (QuickColorCompare (MultiplayerMenuLevelData.sPlayerColorsRef [j], bp1.Legs.color))
				{
					playerScores [j] --;
					actualScores [j] --;
					break;
				}
			}

			if (index != -1)
			{
				actualScores [actualPlayers [index]] ++;
				// With coins, playerScores catches up when the coin lands. Without coins, the
				// shown score rises at once so that both tallies agree.
				if (spawnIcons)
				{
					SpawnFlyingCoin (actualPlayers [index], 1);
				}
				else
				{
					playerScores [actualPlayers [index]] ++;
				}

				// When triggeredFromStartFunc is set, the new total is also pushed to the lobby
				// round score.
				if (triggeredFromStartFunc)
				{
					MultiplayerMenuLobbyLocal2Controller.SetPlayerRoundScore(actualPlayers [index], actualScores [actualPlayers [index]]);
				}
            }

			bp1.Legs.color = bodyColor;
			bp1.ballBodyRenderer.material.color = bodyColor;
        }
	}

	void CalculateScoreAndWins()
	{
		// Winners are all active players whose score equals the highest score, with the maximum
		// starting from 0, so a tie gives several winners.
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

	}
	
	// Update is called once per frame
	public void Update()
	{
		// Runs offline, or online only on the host after all peers finish the level change.
		if(!NetLobbyManager.GetInstance().IsOnline() || ((NetLobbyManager.GetInstance().IsHost()) && (NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll(false))))
		{	
			if ((guiTimer != null) && (guiTimer.IsStarted ()))
			{
				CalculateScoreAndWins ();

				if(guiTimer.GetTime() <= 0.0f)
				{
					// finished is set first, so later trigger events stop changing scores.
					finished = true;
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
		BallPersonStateNetMessage ballState = MemoryPoolManager.Alloc<BallPersonStateNetMessage>(ballPeople.First(x => x.NetGetId() != ballPerson.NetGetId()), 65535);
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
	
	public override void OnFlyingScoreArrived(FlyingScore fs, int amount, BallPerson bp)
	{
		if (bp.whiteBallController != null)
		{
			playerScores [bp.whiteBallController.playerIndex - 1] += amount;
			
			// Clamped so the shown score never passes actualScores; for example, an actual score
			// of 4 with a shown score of 3 and a 2-point coin shows 4.
			if (playerScores [bp.whiteBallController.playerIndex - 1] > actualScores[bp.whiteBallController.playerIndex - 1])
			{
				playerScores [bp.whiteBallController.playerIndex - 1] = actualScores[bp.whiteBallController.playerIndex - 1];
			}
		}
		
		base.OnFlyingScoreArrived (fs, amount, bp);
	}
}
