/*
 * Runs a versus match in which each player's white ball pots ordinary balls to count toward a
 * threshold, and reaching it puts that player "on the black ball". Public methods take 1-based
 * player indices and subtract one to reach the per-player arrays, except SetMultiplayerScore,
 * which takes a 0-based index. Potting ordinary balls raises a player's count and refills the
 * table, potting one's own white ball lowers it, and the black ball either arms a pocket or
 * penalises the player who hit it. The arrays are allocated in Start, so scoring calls made before
 * Start would find them null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;


public class VSMode : LevelMode
{	
	/// <summary>
	/// Sizes updatedScore and bounds the Reset loop, while the count and flag arrays are always
	/// sized to MAX_PLAYERS.
	/// </summary>
	public int playerCount = 2;

	//	IN ORDER OF PRIORTIY
	private Image powerupP1_1;
	private Image powerupP1_2;
	private Image powerupP2_1;
	private Image powerupP2_2;

	public bool disableWhiteRunWhenOnBlack = true;

	public List<PowerUpController.PowerUpTypes> p1PowerUps;
	public List<PowerUpController.PowerUpTypes> p2PowerUps;

	private int pottedBallCountP1;
	private int pottedBallCountP2;
	/// <summary>
	/// Indexed by player index minus one and capped above at ballsPottedToActivateBlackBall by
	/// SetMultiplayerScore.
	/// </summary>
	public int[] pottedBallCount;
	/// <summary>
	/// True exactly when the player's capped count equals the threshold.
	/// </summary>
	private bool[] onBlackBall;
	private bool[] onFinalPocket;

	public const int MAX_PLAYERS = 4;

	private int livesP1;
	private int livesP2;

	public int ballsPottedToActivateBlackBall;
	public MultiplayerCanvasController multiplayerCanvasController;

	/// <summary>
	/// Set true for a player on each score change through AddToMultiplayerScore.
	/// </summary>
	public bool[] updatedScore;

	[HideInInspector]
	public int blackBallPottedByIndex = -1;

	private void Start()
	{
		updatedScore = new bool[this.playerCount];

		if(this.multiplayerCanvasController != null)
		{
			// The displays show balls left, so both start at the full threshold.
			this.multiplayerCanvasController.SetDisplayNumber(1, ballsPottedToActivateBlackBall, MultiplayerCanvasController.FlourishStyle.NONE);
			this.multiplayerCanvasController.SetDisplayNumber(2, ballsPottedToActivateBlackBall, MultiplayerCanvasController.FlourishStyle.NONE);
		}
		pottedBallCountP1 = 0;
		pottedBallCountP2 = 0;

		this.pottedBallCount = new int[MAX_PLAYERS];
		this.onBlackBall = new bool[MAX_PLAYERS];
		this.onFinalPocket = new bool[MAX_PLAYERS];

		for(int i = 0; i < MAX_PLAYERS; i++)
		{
			this.onBlackBall[i] = this.onFinalPocket[i] = false;
		}

		blackBallPottedByIndex = -1;
	}

	private void AddExistingBalls()
	{
		for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
		{
			BallPerson ballPerson = BallManager.Instance.ballPersonList[i];

			if (ballPerson.whiteBallController == null)
			{
				LevelController.instance.AddExistingBall(ballPerson);
			}
		}
	}

	public override void OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket)
	{
		// Clamps the next-ball timer to at most 2.2 seconds, so 5 becomes 2.2 and 1 stays 1.
		this.currentTimeBeforeNextBall = Mathf.Min(2.2f, this.currentTimeBeforeNextBall);
		SetWhiteBallPotted(ball);
	}

	public void SetWhiteBallPotted(WhiteBallController ball)
	{
		// Respawn is set before the online-client return, so every peer marks it, but only the
		// host or an offline game changes the score.
		ball.ballPerson.respawn = true;

		if(NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsClient())
		{
			return;
		}

		int scoreChange = this.pottedBallCount[ball.playerIndex -1];

		// A point is lost only when the count is above zero, so this path never takes the count
		// below zero.
		if(scoreChange > 0)
		{
			//Check if we were on the black ball
			if (pottedBallCount[ball.playerIndex-1] == this.ballsPottedToActivateBlackBall && !IsOnFinalPocket(ball.playerIndex))
			{
				// A count exactly at the threshold means the player was on the black ball, so
				// losing a point takes it off them and restores running.
				DeActivateBlackBallFromPlayer(ball.playerIndex);

				//Enable running
				if(ball != null && this.disableWhiteRunWhenOnBlack)
				{
					ball.canRun = true;
				}
			}
			// With a count of 3 this becomes 2, and the display then shows threshold minus 2.
			AddToMultiplayerScore(ball.PlayerIndex, -1);
		}

		//Turn off black ball effect
		if(blackBallPottedByIndex == ball.playerIndex)
		{
			// Potting your own white ball cancels your armed black-ball effect and resets the
			// black ball and holes.
			blackBallPottedByIndex = -1;
			LevelController.instance.ResetBlackBallAndWorlHoles();
		}
	}

	public void ActivateBlackBallFromPlayer(int playerIndex)
	{
		// WhiteBalls is indexed 0-based, hence the minus one.
		BallPerson ballPerson = BallPerson.WhiteBalls[playerIndex -1];

		if(ballPerson != null)
		{
			onBlackBall[playerIndex -1] = true;
			// The black ball is activated by the player's ball colour.
			LevelController.instance.ActivateBlackBall(ballPerson.GetBallColour(), true);

			//Disable running
			if(ballPerson != null && this.disableWhiteRunWhenOnBlack)
			{
				ballPerson.whiteBallController.canRun = false;
			}
		}
	}

	public void DeActivateBlackBallFromPlayer(int playerIndex)
	{
		BallPerson ballPerson = BallPerson.WhiteBalls[playerIndex -1];

		if(ballPerson != null)
		{
			onBlackBall[playerIndex -1] = false;
			LevelController.instance.DeActivateBlackBall(ballPerson.GetBallColour());
			if(this.disableWhiteRunWhenOnBlack)
			{
				ballPerson.whiteBallController.canRun = true;
			}
		}
	}

	public void Update()
	{
	}

	public override void EndLevel(bool success)
	{
		if(VignetteController.instance != null)
		{
			if (success)
			{
				VignetteController.instance.TweenToFullScreenOverlayColor(Color.white, 1f, 0f);
			}
			else
			{
				VignetteController.instance.TweenToFullScreenOverlayColor(GlobalStuff.ColorBrightMuscle, 1f, 0f);
			}
		}

		// The scene load waits one second in a coroutine after the overlay tween starts.
		StartCoroutine(LoadLevelEnd());
	}

	IEnumerator LoadLevelEnd()
	{
		yield return new WaitForSeconds(1);
		// Loads the scene at build index 4.
		SceneManager.LoadScene(4);
	}

	public int GetPottedBallCount(int playerIndex)
	{
		return pottedBallCount[playerIndex -1];
	}

	public int GetBallsLeft(int playerIndex)
	{
		// With a threshold of 5 and 3 potted this returns 2, and it reaches 0 once the player is
		// on the black ball because counts are capped.
		return ballsPottedToActivateBlackBall - pottedBallCount[playerIndex -1];
	}

	public bool IsOnBlackBall(int playerIndex)
	{
		return onBlackBall[playerIndex -1];
	}

	private bool IsOnFinalPocket(int playerIndex)
	{
		return this.onFinalPocket[playerIndex -1];
	}

	public void Reset()
	{
		if(LevelController.instance.BlackBall != null)
		{
			for(int tempPlayerIndex = 0; tempPlayerIndex < this.playerCount; tempPlayerIndex ++)
			{
				// The loop index is 0-based, so one is added for GetBallsLeft, while WhiteBalls
				// takes it as is.
				if(GetBallsLeft(tempPlayerIndex + 1) <= 0)
				{
					LevelController.instance.ActivateBlackBall( BallPerson.WhiteBalls[tempPlayerIndex].GetBallColour(), true);
				}
			}
		}
			
		blackBallPottedByIndex = -1;
	}

	private EndScreenManager.EndScreens SetEndScreenForPlayerIndex(int playerIndex)
	{
		// The end-screen enum value is the player index plus one, so player 1 selects value 2.
		EndScreenManager.endScreen = (EndScreenManager.EndScreens)(playerIndex + 1);
		return EndScreenManager.endScreen;
	}

	public void AddToMultiplayerScore(int playerIndex, int amount)
	{
		SetMultiplayerScore(playerIndex-1, pottedBallCount[playerIndex-1] + amount);
		this.updatedScore[playerIndex -1] = true;
	}

	public void SetMultiplayerScore(int playerIndex, int pottedCount)
	{
		// With a threshold of 5, a count of 5 plus 1 stays 5.
		this.pottedBallCount[playerIndex] = Math.Min(pottedCount, this.ballsPottedToActivateBlackBall);

		//Setup whether we're on the black ball or not
		this.onBlackBall[playerIndex] = this.pottedBallCount[playerIndex] == this.ballsPottedToActivateBlackBall;

		if(this.multiplayerCanvasController != null)
		{
			this.multiplayerCanvasController.SetDisplayNumber(playerIndex + 1, GetBallsLeft(playerIndex+1), MultiplayerCanvasController.FlourishStyle.SMALL);
		}
	}

	private float timeBetweenBalls;
	protected float currentTimeBeforeNextBall;

	public override void OnBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket)
	{
		// Balls flagged to respawn are skipped entirely, with no score, flare or refill.
		if(!ballPerson.respawn)
		{
			// A value of 0 or less means no player is credited with the pot.
			int affectPlayerIndex = ballPerson.affectedByPlayerIndex;

			Color tempBallColour = Color.white;
			BallPerson brokeTheBall = null;
			WhiteBallController brokeWhiteBallContoller = null;

			if(affectPlayerIndex > 0)
			{
				brokeTheBall = BallPerson.WhiteBalls[affectPlayerIndex -1];
			}

			if (brokeTheBall != null)
			{
				tempBallColour = brokeTheBall.GetBallColour();
				brokeWhiteBallContoller = brokeTheBall.whiteBallController;
			}

			tempBallColour.a = 0.65f;
			ballPerson.generateDestroyedMessage = true;

			if (affectPlayerIndex > 0)
			{
				// This call recomputes onBlackBall, so the check below is true whenever the
				// player's count is at the threshold, and the black ball is then activated again
				// on each later pot.
				this.AddToMultiplayerScore(affectPlayerIndex, 1);
				//Check if we're on the black ball
				if (this.IsOnBlackBall(affectPlayerIndex))
				{
					this.ActivateBlackBallFromPlayer(affectPlayerIndex);
				}

				if(pocket != null)
				{
					// The flare starts at the pocket, or at the ball's rigidbody object when no
					// pocket is given.
					PocketFlareFlyToBlackBall.Create(pocket.GetGlobalPositionUseAlternativeIfAvailable(), false, tempBallColour);
				}
				else
				{
					PocketFlareFlyToBlackBall.Create(ballPerson.rb.gameObject, false, tempBallColour);
				}
			}

			//Add more balls...
			SpawnMoreBalls(ballPerson);
		}
	}

	void SpawnMoreBalls(BallPerson ballPerson)
	{
		//if offline, or online and youre the host
		if (!NetLobbyManager.GetInstance().IsOnline())
		{
			//if the round has started and the current round has not been missed too many times
			if (ballPersonResources.Length > 0 && LevelController.instance.BallsUsed <= LevelController.instance.PowerBarBallCount * 2 && LevelController.instance.BallsActive < 5)
			{
				// The potted ball's handler is cleared before the table is refilled.
				ballPerson.notifyPottedHandler = null;
				while (LevelController.instance.BallsActive < 10)
				{
					LevelController.instance.CreateNewRandomBall(LevelController.instance.GetRandomEmptySpotOnTable(), ballPersonResources);
				}
			}
		}
		else if (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsHost() && ballPersonResources.Length > 0 && LevelController.instance.BallsActive < 5)
		{
			ballPerson.notifyPottedHandler = null;
			while (LevelController.instance.BallsActive < 10)
			{
				LevelController.instance.CreateNewRandomBall(LevelController.instance.GetRandomEmptySpotOnTable(), ballPersonResources);
			}
		}
	}

	public GameObject[] ballPersonResources;

	public BallPerson CreateNewBallFromResourceName(string resourceName, Vector3 position)
	{
		UnityEngine.Object resource = Resources.Load(resourceName);
		// Returns null when no resource has that name.
		if (resource == null)
		{
			return null;
		}
		GameObject ballObject = (GameObject)MonoBehaviour.Instantiate(resource, position, Quaternion.identity);
		BallPerson ballPerson = ballObject.GetComponent<BallPerson>();
		// Only offline games or the host add a NetworkObjID and initialise networking, while every
		// peer registers the ball.
		if (!NetLobbyManager.GetInstance().IsOnline() || (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsHost()))
		{
			NetworkObjID networkObjID = (NetworkObjID)ballObject.AddComponent(typeof(NetworkObjID));
			ballPerson.NetReset();
			ballPerson.NetInit();
		}
		LevelController.instance.RegisterBallPerson(ballPerson, -1);
		return ballPerson;
	}

	public override void OnBallResurrected(BallPerson ball)
	{
	}

	public override void OnBlackBallPotted (BallPerson ballPerson, TablePoly.TableHole pocket)
	{
		int affectPlayerIndex = ballPerson.affectedByPlayerIndex;

		Color tempBallColour = Color.white;
		BallPerson brokeTheBall = null;
		WhiteBallController brokeWhiteBallContoller = null;

		if(affectPlayerIndex > 0)
		{
			brokeTheBall = BallPerson.WhiteBalls[affectPlayerIndex -1];
		}

		if (brokeTheBall != null)
		{
			tempBallColour = brokeTheBall.GetBallColour();
			brokeWhiteBallContoller = brokeTheBall.whiteBallController;
		}

		tempBallColour.a = 0.65f;

		// Only balls of Black type are handled, and any other type is ignored.
		if (ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
		{
			// When the crediting player is on the black ball, the ball pots for real, the pocket
			// is armed for that player's white ball, the player is recorded, and the pocket flare
			// and overlay are tinted.
			if (affectPlayerIndex > 0 && this.IsOnBlackBall(affectPlayerIndex))
			{
				ballPerson.generateDestroyedMessage = true;

				//Make sure we reset the respawn flag so we pot the ball properly.
				ballPerson.respawn = false;
				
				LevelController.instance.ActivatePocket(pocket, ballPerson.GetPosition(), brokeWhiteBallContoller);

				blackBallPottedByIndex = affectPlayerIndex;

				tempBallColour.a = 0.6f;
				LevelController.instance.currentFlarePocketController.CustomColor = tempBallColour;

				if(VignetteController.instance != null)
				{
					VignetteController.instance.TweenToFullScreenOverlayColor(tempBallColour, 10f, 0f);
				}
			}
			else if (ballPerson.stoodUpSinceRespawn && brokeTheBall != null)
			{
				// If the ball had stood up since respawning and a known player hit it, the ball
				// respawns, and that player is held, knocked over and loses a point.
				ballPerson.respawn = true;
				brokeTheBall.HoldRollForXSeconds(2);
				brokeTheBall.attemptKnockOver(0, true);
				if(VignetteController.instance != null)
				{
					VignetteController.instance.FlashVignetteBad(1, 2);
				}

				//Take away points..
				AddToMultiplayerScore(affectPlayerIndex, -1);
			}
			else
			{
				// Otherwise the black ball just respawns.
				ballPerson.respawn = true;
			}
		}
	}

	public override void AddLife(WhiteBallController ball)
	{
	}

	public override bool TakeLife(WhiteBallController ball)
	{
		// Returns true on every call.
		return true;
	}

	public override void OnWhiteBallExit(WhiteBallController ball)
	{
		// The end screen is picked for the exiting player before the level ends with success,
		// which gives a white overlay.
		SetEndScreenForPlayerIndex(ball.PlayerIndex);
		this.EndLevel(true);
	}
}
