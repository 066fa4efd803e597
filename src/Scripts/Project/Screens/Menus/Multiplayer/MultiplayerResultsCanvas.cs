/*
 * Shows the multiplayer results overlay after a round and at the end of a match. SetData is
 * expected to run before Start, since Start reads the currentLevel and roundWinnerIndex values it
 * writes: it turns per-round winner flags into lists of player indexes and fills in names and
 * scores. In random-level mode, Start builds the level-progress markers and lays out the active
 * players. It then runs RunToNextSequence, which reveals the current round's winners on its
 * marker, unloads the old scene, waits for ResetGameItems, starts the next level and fires the
 * Outro trigger once the loader is idle. At the final round (index 4), or in any non-random mode,
 * FinalLevelSequence waits for runningToNextSequence to clear. It then totals wins, records match
 * winners with the lobby controller, flies the winners' markers to their players, awards bonus
 * hats and moves on the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Rugs;

public class MultiplayerResultsCanvas : OverlayMenuInNetGameRandomResults
{
	public string levelLoad = string.Empty;

	private string[] currentLevels; //level names for highlights

	private Sprite[] currentLevelSprites; //sprites based on previous level names

	/// <summary>
	/// Zero-based index of the round just finished; SetData sets it to currentRound - 1, and index
	/// 4 is treated as the final round.
	/// </summary>
	private int currentLevel = 1;

	private bool playingFinalLevelSequence = false; //playing special wins sequence instead of normal logic

	/// <summary>
	/// True while RunToNextSequence is running; FinalLevelSequence polls it so the two coroutines
	/// do not overlap.
	/// </summary>
	private bool runningToNextSequence = false;

	/// <summary>
	/// Per round, the player slot indexes that won it; each default entry new int[1] holds player 0
	/// until SetData replaces the whole array.
	/// </summary>
	private int[][] roundWinnerIndex = new int[][]
	{
		new int[1],
		new int[1],
		new int[1],
		new int[1],
		new int[1]
	}; //winner of rounds

	/// <summary>
	/// Maps a player slot to the team index used to pick spotlight and hat sprites; here every slot
	/// maps to itself.
	/// </summary>
	private int[] playerToTeam = new int[]
	{
		0,
		1,
		2,
		3
	};

	/// <summary>
	/// True only in random game mode; chooses between the level-marker progress view and a single
	/// table result.
	/// </summary>
	private bool showLevelSlots = true;

	private int playerCount;

	private int maxPlayers;

	private Animator anim;

	public MultiplayerTeamTextures teamTextures;

	//texts
	public TextMeshProUGUI[] namesText;
	public TextMeshProUGUI[] scoreText;
	public TextMeshProUGUI levelDoneText; //"levelnamedone"

	//level progress icons
	public RectTransform progressWhiteBallTransform;
	public Image[] progressLevelMarkers;				 //level icon
	public ProgressMarker[] progressMarkerForRounds; //in final sequence, the actual winning marker that flys to your player
	public Sprite[] progressMarkerTeamSprites;				 //team icons

	//player images
	public Sprite[] spotLightTeamSprites;
	public Animator[] playerBallAnims;
	public RectTransform[] playerTransforms;
	public Image[] playerHatImages;
	public Image[] playerSpotlightImages; //highlights spotlight
	public Image[] playerBonusHatImages; //bonus hats
	public Image[] playerBonusHatStarImages;

	private ProgressLevelMarker[] progressLevelMarkerObjs;

	private int[] playerIndexes = new int[]
	{
		0,
		1,
		2,
		3
	};

	private void Start()
	{
		this.overlayIsInteractive = false;

		// Added at runtime so every SFXController.Play call below has a source to play on.
		this.audioSource = base.gameObject.AddComponent<AudioSource>();

		this.playerCount = MultiplayerMenuLobbyLocal2Controller.GetActivePlayers();
		this.maxPlayers = MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers();

		this.showLevelSlots = (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom);

		this.anim = base.GetComponent<Animator>();

		if (this.roundWinnerIndex == null)
		{
			this.roundWinnerIndex = new int[][]
			{
				new int[] { 1 },
				new int[] { 1 },
				new int[1],
				new int[1],
				new int[] { 1 }
			};
		}

		if (this.showLevelSlots)
		{
			this.currentLevels = NetRandomLevelProgress.GetChosenLevelSlots();
			this.currentLevelSprites = new Sprite[this.currentLevels.Length];

			// The done text is set only when the full slot data has an entry at currentLevel,
			// which avoids an out-of-range read.
			if (NetRandomLevelProgress.levelSlotsFullData != null && 
			    NetRandomLevelProgress.levelSlotsFullData.Length > this.currentLevel)
			{
				this.levelDoneText.text = PoolPanicLanguage.GetText(NetRandomLevelProgress.levelSlotsFullData[this.currentLevel].word) + "\n" + PoolPanicLanguage.GetText(PoolPanicLanguage.Words.DONE);
			}

			// One wrapper per marker Image; HookupImages finds the tie images by child name, so
			// each marker object must contain those children.
			this.progressLevelMarkerObjs = new ProgressLevelMarker[this.progressLevelMarkers.Length];

			for (int i = 0; i < this.progressLevelMarkerObjs.Length; i++)
			{
				this.progressLevelMarkerObjs[i] = new ProgressLevelMarker();
				this.progressLevelMarkerObjs[i].HookupImages(this.progressLevelMarkers[i]);
			}

			// Rounds before the current one show their winners straight away, while the current
			// round is left for RunToNextSequence to reveal; with currentLevel 2, rounds 0 and 1
			// show winners and rounds 2 onward show level icons.
			for (int i = 0; i < this.currentLevel; i++)
			{
				this.currentLevelSprites[i] = Resources.Load<Sprite>("_Images/Screens/multiplayer/ModeImages/SmallCircular/" + currentLevels[i]);

				this.SetRoundWinners(i, this.roundWinnerIndex[i]);
			}

			for (int i = this.currentLevel; i < this.currentLevels.Length; i++)
			{
				this.currentLevelSprites[i] = Resources.Load<Sprite>("_Images/Screens/multiplayer/ModeImages/SmallCircular/" + currentLevels[i]);

				this.progressLevelMarkerObjs[i].SetLevelIcon(this.currentLevelSprites[i]);
			}

			// The white ball sits on the current round's marker.
			this.progressWhiteBallTransform.localPosition = this.progressLevelMarkers[this.currentLevel].rectTransform.localPosition;

			if (this.currentLevel == 4)
			{
				this.progressWhiteBallTransform.GetComponent<Animator>().Play("FinalWalk");
			}

			if (this.currentLevel == 4)
			{
				playingFinalLevelSequence = true;
			}

			// The flag is set before the coroutine starts so that FinalLevelSequence, started just
			// below, waits for the reveal to finish.
			runningToNextSequence = true;
			StartCoroutine(this.RunToNextSequence());
		}
		else
		{
			for (int i = 0; i < this.progressLevelMarkers.Length; i++)
			{
				this.progressLevelMarkers[i].enabled = false;
			}

			this.progressWhiteBallTransform.gameObject.SetActive(false);

			this.levelDoneText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_TABLE) + "\n" + PoolPanicLanguage.GetText(PoolPanicLanguage.Words.DONE);
		}

		// Non-random modes always go straight to the final sequence, with no per-round reveal.
		if ((this.showLevelSlots == false) || (this.currentLevel == 4))
		{
			this.playingFinalLevelSequence = true;
			StartCoroutine(this.FinalLevelSequence());
		}

		// Active players are spaced evenly around zero across an 800-unit width; with playerCount
		// 3, spacing is 800/4 = 200 and offset is -200, giving x = -200, 0, 200. Inactive slots
		// are hidden and take no position.
		float inbetweenSpacing = 800f / (float)(playerCount+1);
		float offset = - (inbetweenSpacing * ((playerCount - 1f) / 2f));

		int curIndex = 0;
		for (int p = 0; p < 4; p++)
		{
			if (MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(p) == false)
			{
				playerTransforms[p].gameObject.SetActive(false);
			}
			else
			{
				this.playerSpotlightImages[p].sprite = this.spotLightTeamSprites[this.playerToTeam[p]];

				Sprite hatSprite = MultiplayerMenuLevelData.sPlayerHatsRef[playerToTeam[p]];
				if (hatSprite != null)
				{
					this.playerHatImages[p].sprite = hatSprite;
				}


				// Players missing from the current round's winner list play the Fail animation.
				if (!this.RoundWinnersContainsIndex(this.currentLevel, p))
				{
					this.playerBallAnims[p].Play("Fail");
				}

				Vector3 wantedPOs = playerTransforms[p].localPosition;
				wantedPOs.x = offset + inbetweenSpacing * curIndex;
				playerTransforms[p].localPosition = wantedPOs;

				curIndex++;
			}
		}
		SFXController.Play( "PARK2_HEADER_WHISTLE", this.audioSource );
	}


	/// <summary>
	/// True if any index in i appears among the winners of roundIndex; used to decide which round
	/// markers stay visible for the match winners.
	/// </summary>
	bool RoundWinnersContainsOneOrMoreIndice(int roundIndex, int[] i)
	{
		for (int p = 0; p < this.roundWinnerIndex[roundIndex].Length; p++)
		{
			for (int j = 0; j < i.Length; j++)
			{
				if (this.roundWinnerIndex[roundIndex][p] == i[j])
				{
					return true;
				}
			}
		}

		return false;
	}

	bool RoundWinnersContainsIndex(int roundIndex, int i)
	{
		// A null round entry, which SetData leaves when its flags were null, counts as having no
		// winners.
		if (this.roundWinnerIndex[roundIndex] == null)
		{
			return false;
		}
		else
		{
			for (int p = 0; p < this.roundWinnerIndex[roundIndex].Length; p++)
			{
				if (this.roundWinnerIndex[roundIndex][p] == i)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Chooses the marker layout by winner count: one full sprite, or halves, thirds or quarters
	/// for ties of 2, 3 or 4. Each sprite is picked from progressMarkerTeamSprites by player index,
	/// and any other count leaves the marker unchanged.
	/// </summary>
	void SetRoundWinners(int roundIndex, int[] winners)
	{
		if (winners.Length == 1)
		{
			this.progressLevelMarkerObjs[roundIndex].SetSingleWinner(this.progressMarkerTeamSprites[winners[0]]);
		}
		else if (winners.Length == 2)
		{
			this.progressLevelMarkerObjs[roundIndex].SetTwoWinners(this.progressMarkerTeamSprites[winners[0]], this.progressMarkerTeamSprites[winners[1]]);
		}
		else if (winners.Length == 3)
		{
			this.progressLevelMarkerObjs[roundIndex].SetThreeWinners(this.progressMarkerTeamSprites[winners[0]], this.progressMarkerTeamSprites[winners[1]], this.progressMarkerTeamSprites[winners[2]]);
		}
		else if (winners.Length == 4)
		{
			this.progressLevelMarkerObjs[roundIndex].SetFourWinners(this.progressMarkerTeamSprites[winners[0]], this.progressMarkerTeamSprites[winners[1]], this.progressMarkerTeamSprites[winners[2]], this.progressMarkerTeamSprites[winners[3]]);
		}
		else if (this.playerCount > 0)
		{
		}
	}

	private void ReadyToBeginNextLevel()
	{
		// Only an offline setup or the online host starts the next level, so online clients wait
		// here for the host's load.
		bool setupIsOnline = NetLobbyManager.GetInstance().IsOnline();

		if (!setupIsOnline || (setupIsOnline && NetLobbyManager.GetInstance().IsHost()))
		{
			// An online host in an online lobby loads in sync with the peers and, in random mode,
			// marks the level as in play; every other allowed case loads the scene locally.
			if (setupIsOnline && MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
			{
				NetLobbyManager.GetInstance().LoadLevelSync(MultiplayerMenuLevelData.nextLevel);

				if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
				{
					NetRandomLevelProgress.SetLevelState(NetRandomLevelProgress.LevelState.kInPlay);
				}
			}
			else
			{
				StartCoroutine(RugsLoadManager.Instance.LoadSceneAsync(MultiplayerMenuLevelData.nextLevel, true));
			}
		}
	}

	/// <summary>
	/// Polled once per frame by the coroutines; after the loader goes idle it fires Outro and
	/// returns true, so the trigger is set only once.
	/// </summary>
	private bool ReadyToActivateNextLevel()
	{
		if (RugsLoadManager.Instance.IsBusy() == false)
		{
			this.anim.SetTrigger("Outro");
			return true;
		}

		return false;
	}

	private IEnumerator FinalLevelSequence()
	{
		// In random mode this waits for RunToNextSequence to finish its reveal before the overall
		// result starts.
		if (this.runningToNextSequence)
		{
			while (this.runningToNextSequence)
			{
				yield return null;
			}
		}

		SFXController.Play("MULTIPLAYER_OVERALL_WINNER", audioSource);


		int[] topScoringPlayers;

		if (this.showLevelSlots)
		{
			// Wins are counted per player slot. With round winners {0},{1},{0,1},{0},{2}, wins
			// becomes [3,2,1,0], highestValue is 3, winCount is 1 and topScoringPlayers is [0];
			// two players on 3 would give winCount 2.
			int[] wins = new int[maxPlayers];

			//count the wins for each player
			for (int i = 0; i < this.roundWinnerIndex.Length; i++)
			{
				for (int p = 0; p < this.roundWinnerIndex[i].Length; p++)
				{
					wins[this.roundWinnerIndex[i][p]]++;
				}
			}

			//set the round wins for each player
			int winCount = 0;
			int highestValue = Rugs.RugsUtilities.GetHighestValueInIntArray(wins);

			for (int p = 0; p < wins.Length; p++)
			{
				this.scoreText[p].text = wins[p].ToString();
				this.scoreText[p].fontSize *= 1.5f;

				if (wins[p] == highestValue)
				{
					winCount++;
				}
			}

			if (winCount == 0) //single player levels but no wins
			{
				Debug.Log("error occured no winners were set correctly");

				Debug.Log("Player wins " + wins);

				Debug.Log("roundWinnerIndex is " + roundWinnerIndex.Length);
				for (int i = 0; i < this.roundWinnerIndex.Length; i++)
				{
					Debug.Log("roundWinnerIndex["+i+"] " + roundWinnerIndex[i]);

					for (int p = 0; p < this.roundWinnerIndex[i].Length; p++)
					{
						wins[this.roundWinnerIndex[i][p]]++;
					}
				}

				winCount = this.playerCount;
				highestValue = -1;
			}

			// Collects, in ascending slot order, every player whose total reaches highestValue, so
			// ties produce several match winners.
			int idx = 0;
			topScoringPlayers = new int[winCount];

			for (int p = 0; p < wins.Length; p++)
			{
				if (wins[p] >= highestValue)
				{
					topScoringPlayers[idx] = p;
					idx++;
				}
			}
		}
		else
		{
			//freeform
			yield return new WaitForSecondsRealtime(5f);
			// In freeform mode the first winner of the current round is the single match winner,
			// chosen after a 5-second real-time pause.
			topScoringPlayers = new int[]
			{
				this.roundWinnerIndex[this.currentLevel][0]
			};
		}

		if (topScoringPlayers.Length > 0)
		{
			//set wins for the platform
			for (int p = 0; p < 4; p++)
			{
				if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
				{
					MultiplayerMenuLobbyController.SetPlayerWonMatch(p, false);
				}
				else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
				{
					MultiplayerMenuLobbyLocal2Controller.SetPlayerWonMatch(p, false);
				}
			}

			for (int i = 0; i < topScoringPlayers.Length; i++)
			{
				if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
				{
					MultiplayerMenuLobbyController.SetPlayerWonMatch(topScoringPlayers[i], true);
				}
				else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
				{
					MultiplayerMenuLobbyLocal2Controller.SetPlayerWonMatch(topScoringPlayers[i], true);
				}
			}


			float wait;

			if (this.showLevelSlots)
			{
				//hide all the off markers
				for (int i = 0; i < this.currentLevels.Length; i++)
				{
					// The per-player flying copies start hidden and are pre-scaled to 1.5 times
					// the marker size before they are shown.
					for (int p = 0; p < 4; p++)
					{
						this.progressMarkerForRounds[i].progressLevelMarkers[p].gameObject.SetActive(false);
						iTween.ScaleTo(this.progressMarkerForRounds[i].progressLevelMarkers[p].gameObject, this.progressLevelMarkers[i].rectTransform.localScale * 1.5f, 0.5f);
					}
				}

				//shrink away all the levels that aren't any players'
				for (int i = 0; i < this.currentLevels.Length; i++)
				{
					// Markers for rounds that no top scorer won shrink to zero.
					if (!this.RoundWinnersContainsOneOrMoreIndice(i, topScoringPlayers))
					{
						iTween.ScaleTo(this.progressLevelMarkers[i].gameObject, Vector3.zero, 1f);
					}
				}

				wait = 0.5f;
				while (wait > 0f)
				{
					yield return null;
					wait -= Time.unscaledDeltaTime;
				}

				//flying
				for (int i = 0; i < this.currentLevels.Length; i++)
				{
					int count = 0;
					for (int p = 0; p < topScoringPlayers.Length; p++)
					{
						if (this.RoundWinnersContainsIndex(i, topScoringPlayers[p]))
						{
							count++;
						}
					}

					int enterIndex = 0;
					int[] flyingIds = new int[count];
					for (int p = 0; p < topScoringPlayers.Length; p++)
					{
						if (this.RoundWinnersContainsIndex(i, topScoringPlayers[p]))
						{
							if (flyingIds.Length > enterIndex)
							{
								flyingIds[enterIndex++] = topScoringPlayers[p];
							}
						}
					}

					if (count > 0)
					{
						this.SetRoundWinners(i, flyingIds);
					}
				}

				// Each still-visible marker is pulsed in turn, one round every 0.25 seconds.
				int ii = 0;
				while (ii < this.currentLevels.Length)
				{
					for (int p = 0; p < topScoringPlayers.Length; p++)
					{
						if (this.RoundWinnersContainsIndex(ii, topScoringPlayers[p]))
						{
							iTween.ScaleTo(this.progressLevelMarkers[ii].gameObject, this.progressLevelMarkers[ii].rectTransform.localScale * 1.5f, 0.5f);
						}
					}

					wait = 0.25f;
					while (wait > 0f)
					{
						yield return null;
						wait -= Time.unscaledDeltaTime;
					}
					ii++;
				}

				wait = 0.25f;
				while (wait > 0f)
				{
					yield return null;
					wait -= Time.unscaledDeltaTime;
				}

				//hide all the old markers
				for (int i = 0; i < this.currentLevels.Length; i++)
				{
					this.progressLevelMarkers[i].gameObject.SetActive(false);
				}

				//show all the correct markers
				for (int i = 0; i < this.currentLevels.Length; i++)
				{
					for (int p = 0; p < topScoringPlayers.Length; p++)
					{
						if (this.RoundWinnersContainsIndex(i, topScoringPlayers[p]))
						{
							int playerIndex = topScoringPlayers[p];

							GameObject newFlyingGO = this.progressMarkerForRounds[i].progressLevelMarkers[playerIndex].gameObject;
							newFlyingGO.transform.localScale = this.progressMarkerForRounds[i].progressLevelMarkers[playerIndex].rectTransform.localScale * 1.5f;
							newFlyingGO.SetActive(true);
						}
					}
				}

				//Move!
				for (int i = 0; i < this.currentLevels.Length; i++)
				{
					for (int p = 0; p < topScoringPlayers.Length; p++)
					{
						if (this.RoundWinnersContainsIndex(i, topScoringPlayers[p]))
						{
							int playerIndex = topScoringPlayers[p];

							GameObject newFlyingGO = this.progressMarkerForRounds[i].progressLevelMarkers[playerIndex].gameObject;							
							iTween.MoveTo(newFlyingGO, this.playerTransforms[playerIndex].position, 1.5f);
						}
					}

					wait = 0.125f;
					while (wait > 0f)
					{
						yield return null;
						wait -= Time.unscaledDeltaTime;
					}
				}
			}

			//bonus hats
			for (int i = 0; i < topScoringPlayers.Length; i++)
			{
				int p = topScoringPlayers[i];

				//bonus hats
				int highestBonusHatLevel = MultiplayerMenuLobbyLocal2Controller.GetMaxHatForPlayer(p, this.teamTextures.teamTextures[p].hatTextures.Length);
				// The hat level is clamped to the last texture index; a returned level of 5 with 4
				// hat textures becomes 3.
				highestBonusHatLevel = Math.Min(highestBonusHatLevel, this.teamTextures.teamTextures[p].hatTextures.Length - 1);
				playerBonusHatImages[p].enabled = true;
				playerBonusHatStarImages[p].enabled = true;
				playerBonusHatImages[p].sprite = this.teamTextures.teamTextures[p].hatTextures[highestBonusHatLevel];

				//highlight balls				
				this.playerBallAnims[p].Play("BigWin");				
			}

			// Any slot below playerCount that is not a top scorer plays BigFail.
			for (int p = 0; p < this.playerCount; p++)
			{
				bool found = false;

				for (int i = 0; i < topScoringPlayers.Length; i++)
				{
					if (topScoringPlayers[i] == p)
					{
						found = true;
					}
				}

				if (!found)
				{
					this.playerBallAnims[p].Play("BigFail");
				}
			}			


			// This wait and the other waits in this coroutine use unscaled time, so they run at
			// the same speed whatever Time.timeScale is.
			wait = 6.5f;
			while (wait > 0f)
			{
				yield return null;
				wait -= Time.unscaledDeltaTime;
			}

			if (this.showLevelSlots)
			{
				//hide all the old markers
				for (int i = 0; i < this.currentLevels.Length; i++)
				{
					this.progressLevelMarkers[i].gameObject.SetActive(false);
				}

				//show all the correct markers
				for (int i = 0; i < this.currentLevels.Length; i++)
				{
					for (int p = 0; p < topScoringPlayers.Length; p++)
					{
						this.progressMarkerForRounds[i].progressLevelMarkers[p].gameObject.SetActive(false);
					}
				}
			}


			//go to the real next screen
			this.UnloadOldScene();

			//wait for things to change			
			while (ResetGameItems.isFinishedLoading == false)
			{
				wait = 0.25f;
				while (wait > 0f)
				{
					yield return null;
					wait -= Time.unscaledDeltaTime;
				}
			}

			// Scores are reset before the next level is requested.
			NetRandomLevelProgress.ResetScores(false);

			this.ReadyToBeginNextLevel();

			//wait until things are all loaded
			while (this.ReadyToActivateNextLevel() == false)
			{
				yield return null;
			}

			//wait for the crossfade to change
			SFXController.Play("MULTIPLAYER_LEVEL_MENU_TRANSITION", audioSource);
		}

		//end
	}

	internal void SetData(string[] playerNames, bool[][] winnersByStage, int[] playerScores, int currentRound)
	{
		// currentRound is one-based.
		this.currentLevel = currentRound - 1;

		// If winnersByStage has fewer entries than currentRound, it is padded with all-false
		// arrays of playerCount entries, which the no-winner rule below then handles.
		if (currentRound > winnersByStage.Length)
		{
			Debug.Log("Something went wrong the winners by stage array is the wrong length " + winnersByStage.Length + " _ on round " + currentRound);
			int oldLength = winnersByStage.Length;
			Array.Resize(ref winnersByStage, currentRound);

			for (int i = oldLength; i < currentRound; i++)
			{
				winnersByStage[i] = new bool[this.playerCount];
			}
		}

		this.roundWinnerIndex = new int[winnersByStage.Length][];

		for (int i = 0; i < this.roundWinnerIndex.Length; i++)
		{
			// A null entry leaves roundWinnerIndex[i] null, which RoundWinnersContainsIndex treats
			// as no winners.
			if (winnersByStage[i] == null)
			{
				continue;
			}

			//does this round have any winners?
			int count = 0;

			for (int p = 0; p < winnersByStage[i].Length; p++)
			{
				if (winnersByStage[i][p])
				{
					count++;
				}
			}

			//if not, all players
			if (count == 0)
			{
				if (winnersByStage[i].Length != this.playerCount)
				{
					winnersByStage[i] = new bool[this.playerCount];
				}

				for (int p = 0; p < winnersByStage[i].Length; p++)
				{
					winnersByStage[i][p] = true;
					count++;
				}
			}

			if (count > 0)
			{
				this.roundWinnerIndex[i] = new int[count];

				int index = 0;
				// Winner indexes are stored in ascending slot order.
				for (int p = 0; p < winnersByStage[i].Length; p++)
				{
					if (winnersByStage[i][p])
					{
						this.roundWinnerIndex[i][index] = p;
						index++;
					}
				}
			}
		}

		//assign names

		int activePlayerIndex = 0;
		// Names and scores are written by slot index, and only active slots are filled.
		for (int p = 0; p < playerNames.Length; p++)
		{
			if (MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(p) == false) 
				continue;

			this.namesText[p].text = playerNames[p];

			playerIndexes[activePlayerIndex] = p;

			activePlayerIndex++;
		}

		for (int p = 0; p < playerScores.Length; p++)
		{
			if (MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(p) == false) 
				continue;			
			
			this.scoreText[p].text = playerScores[p].ToString();
		}
	}


	public void CloseFromAnimation()
	{
		this.Close(false);
	}

	private IEnumerator RunToNextSequence()
	{
		// The level sprite is captured now so the marker can flip back to it during the reveal.
		Sprite currentSprite = this.currentLevelSprites[this.currentLevel];

		// This wait uses scaled Time.deltaTime, unlike FinalLevelSequence, so a changed timeScale
		// stretches these pauses.
		float wait = 5f;

		while (wait >= 0f)
		{
			yield return null;
			wait -= Time.deltaTime;
		}

		SFXController.Play("MULTIPLAYER_ROUND_WINNER", audioSource);

		wait = 7f;
		while (wait >= 0f)
		{
			yield return null;
			wait -= Time.deltaTime;
		}

		// The marker alternates between the winner layout and the level icon with short pauses, so
		// it flickers and ends on the winners; SetLevelIcon hides the tie sections each time.
		this.SetRoundWinners(this.currentLevel, this.roundWinnerIndex[this.currentLevel]);

		wait = 0.125f;
		while (wait >= 0f)
		{
			yield return null;
			wait -= Time.deltaTime;
		}

		this.progressLevelMarkerObjs[this.currentLevel].SetLevelIcon(currentSprite);

		wait = 0.125f;
		while (wait >= 0f)
		{
			yield return null;
			wait -= Time.deltaTime;
		}

		this.SetRoundWinners(this.currentLevel, this.roundWinnerIndex[this.currentLevel]);

		wait = 0.125f;
		while (wait >= 0f)
		{
			yield return null;
			wait -= Time.deltaTime;
		}

		this.progressLevelMarkerObjs[this.currentLevel].SetLevelIcon(currentSprite);

		wait = 0.25f;
		while (wait >= 0f)
		{
			yield return null;
			wait -= Time.deltaTime;
		}

		this.SetRoundWinners(this.currentLevel, this.roundWinnerIndex[this.currentLevel]);

		// In the final round the reveal ends here, and clearing the flag hands control to
		// FinalLevelSequence, which loads the next level itself.
		if (this.playingFinalLevelSequence)
		{
			this.runningToNextSequence = false;
			yield break;
		}

		//wait further

		this.UnloadOldScene();

		//wait for things to change			
		while (ResetGameItems.isFinishedLoading == false)
		{
			wait = 0.25f;
			while (wait >= 0f)
			{
				yield return null;
				wait -= Time.deltaTime;
			}
		}

		wait = 2.5f;
		while (wait >= 0f)
		{
			yield return null;
			wait -= Time.deltaTime;
		}

		// After a further 2.5 seconds the next level is requested, and in random mode the progress
		// tracker is told that the results are done.
		this.ReadyToBeginNextLevel();

		if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
		{
			NetRandomLevelProgress.NotifyResultsDone();
		}

		//wait until things are all loaded
		while (this.ReadyToActivateNextLevel() == false)
		{
			yield return null;
		}


		this.runningToNextSequence = false;
		yield break;
	}

	private void UnloadOldScene()
	{
		// The flag is cleared before the load starts, so the wait loops cannot see a stale true
		// from an earlier load.
		ResetGameItems.isFinishedLoading = false;
		GameController.LoadSceneAsync("ResetGameItems", true, true);
	}


	/// <summary>
	/// Holds a round's per-player marker images, indexed by player slot, which fly to the winners
	/// in the final sequence.
	/// </summary>
	[Serializable]
	public class ProgressMarker //components in deeper level, fly in
	{
		//set these preview sprite when a round is done (can set multiple icons for ties)
		public Image[] progressLevelMarkers;
	}

	//progress level icons
	private class ProgressLevelMarker
	{
		//set this to a level icon preview sprite when loading next level
		private Image winner;

		//all the other icons for ties are hidden and used when we set ties
		private Image half2;
		private Image third2;
		private Image third3;
		private Image quarter2;
		private Image quarter3;
		private Image quarter4;

		public void HookupImages(Image baseImage)
		{
			winner = baseImage;
			half2 = baseImage.transform.Find("LevelMarker-Half").GetComponent<Image>();
			third2 = baseImage.transform.Find("LevelMarker-Thirds").GetComponent<Image>();
			// The second third is a child of the first third image, and the extra quarters are
			// children of the first quarter image.
			third3 = third2.transform.Find("LevelMarker-Thirds2").GetComponent<Image>();
			quarter2 = baseImage.transform.Find("LevelMarker-Quarters").GetComponent<Image>();
			quarter3 = quarter2.transform.Find("LevelMarker-Quarters2").GetComponent<Image>();
			quarter4 = quarter2.transform.Find("LevelMarker-Quarters3").GetComponent<Image>();
		}

		private void ResetVisible()
		{
			half2.gameObject.SetActive(false);
			third2.gameObject.SetActive(false);
			third3.gameObject.SetActive(false);
			quarter2.gameObject.SetActive(false);
			quarter3.gameObject.SetActive(false);
			quarter4.gameObject.SetActive(false);
		}

		public void SetLevelIcon(Sprite a)
		{
			this.ResetVisible();
			this.winner.sprite = a;
		}

		public void SetSingleWinner(Sprite a)
		{
			this.ResetVisible();
			this.winner.sprite = a;
		}

		public void SetTwoWinners(Sprite a, Sprite b)
		{
			this.ResetVisible();
			this.half2.gameObject.SetActive(true);
			this.winner.sprite = a;
			this.half2.sprite = b;
		}

		public void SetThreeWinners(Sprite a, Sprite b, Sprite c)
		{
			this.ResetVisible();
			this.third2.gameObject.SetActive(true);
			this.third3.gameObject.SetActive(true);
			this.winner.sprite = a;
			this.third2.sprite = b;
			this.third3.sprite = c;
		}

		public void SetFourWinners(Sprite a, Sprite b, Sprite c, Sprite d)
		{
			this.ResetVisible();
			this.quarter2.gameObject.SetActive(true);
			this.quarter3.gameObject.SetActive(true);
			this.quarter4.gameObject.SetActive(true);
			this.winner.sprite = a;
			this.quarter2.sprite = b;
			this.quarter3.sprite = c;
			this.quarter4.sprite = d;
		}
	}

	/// <summary>
	/// Overrides the base handler with no action, so back presses do nothing on this screen.
	/// </summary>
	public override void NotifyBackPressed()
	{

	}

}
