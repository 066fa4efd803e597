/*
 * Builds the in-game player strip for a network or local multiplayer match. Start reads the lobby
 * type and fills one row (bar, name, score) per player from either the online lobby or the local
 * lobby controller. It hides the unused rows along with their ball count displays. Update then
 * polls each player's round score every frame and rewrites a label and ball count only when the
 * value changed, using scoresInt as the cache of what was last shown. The ModeBridge overrides
 * forward black-ball events to the matching ball count display.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

using Rugs.XNet;
using Rugs.XNet.Matchmaking;
using Rugs.XNet.Utility;
using Rugs.XNet.Unity.UI;

public class OverlayMenuInNetGamePlayerDetails : ModeBridge
{
	public Image[] bgBars = null;
	public Text[] playerNames = null;
	public Text[] scores = null;
	/// <summary>
	/// Last score written for each row, which Update compares against so it can skip unchanged
	/// labels. It holds four entries, so scores must have at most four rows.
	/// </summary>
	public int[] scoresInt = null;

	public UIStoryModeBallCount[] ballCountDisplays = null;

	public bool showScores = true;
	
	public void Start()
	{
		// Starting at -1 makes the first Update write every row whose score is anything other than
		// -1.
		scoresInt = new int[] { -1, -1, -1, -1 };

		for ( int i = 0; i < bgBars.Length; i++ )
		{
			// Bars past the end of sPlayerTeamBar get no sprite; for example, four bars with three
			// team sprites leave bar 3 blank.
			if ( i < MultiplayerMenuLevelData.sPlayerTeamBar.Length )
			{
				bgBars[i].sprite = MultiplayerMenuLevelData.sPlayerTeamBar[i];
			}
			else
			{
				bgBars[i].sprite = null;
			}
		}

		int playerCount = 0;

		if ( MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline )
		{
			List<Player> players = Core.GetInstance().GetMatchmaking().GetCurrentLobby().GetPlayers();
			playerCount = players.Count;

			// Rows follow lobby player order, and scores and bgBars are indexed by the same i, so
			// they need at least as many entries as playerNames.
			for ( int i = 0; i < playerNames.Length; i++ )
			{
				if ( i < players.Count )
				{
					playerNames[i].text = players[i].GetName();
					// The format string has no placeholder, so this yields the literal text "0000"
					// and the argument is not used.
					scores[i].text = string.Format( "0000", "0" );
					playerNames[i].enabled = true;
					bgBars[i].enabled = true;
					scores[i].enabled = showScores;
				}
				else
				{
					playerNames[i].text = string.Empty;
					scores[i].text = string.Empty;
					playerNames[i].enabled = false;
					bgBars[i].enabled = false;
					scores[i].enabled = false;
				}
			}

			if ( ballCountDisplays != null && ballCountDisplays.Length > 0 )
			{
				// hide all
				for ( int i = 0; i < ballCountDisplays.Length; ++i )
				{
					ballCountDisplays[i].gameObject.SetActive( false );
				}
				// set the active displays
				for ( int i = 0; i < playerCount; ++i )
				{
					if ( ballCountDisplays.Length > i && ballCountDisplays[i] != null )
					{
						ballCountDisplays[i].gameObject.SetActive( true );
					}
				}
			}
		}
		else if ( MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal )
		{
			playerCount = MultiplayerMenuLobbyLocal2Controller.GetActivePlayers();
			int maxPlayers = MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers();

			// Local rows follow controller slot numbers, so an inactive slot leaves a hidden gap
			// between rows, and the UI arrays need at least maxPlayers entries.
			for ( int i = 0; i < maxPlayers; i++ )
			{
				if ( MultiplayerMenuLobbyLocal2Controller.IsPlayerActive( i ) )
				{
					playerNames[i].text = MultiplayerMenuLevelData.sPlayerName[i];
					scores[i].text = string.Format( "0000", "0" );
					playerNames[i].enabled = true;
					bgBars[i].enabled = true;
					scores[i].enabled = showScores;
				}
				else
				{
					playerNames[i].text = string.Empty;
					scores[i].text = string.Empty;
					playerNames[i].enabled = false;
					bgBars[i].enabled = false;
					scores[i].enabled = false;
				}
			}

			if ( ballCountDisplays != null && ballCountDisplays.Length > 0 )
			{
				// hide all
				for ( int i = 0; i < ballCountDisplays.Length; ++i )
				{
					ballCountDisplays[i].gameObject.SetActive( false );
				}
				// set the active displays
				for ( int i = 0; i < maxPlayers; ++i )
				{
					if ( ballCountDisplays.Length > i && ballCountDisplays[i] != null && MultiplayerMenuLobbyLocal2Controller.IsPlayerActive( i ) )
					{
						ballCountDisplays[i].gameObject.SetActive( true );
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Polls the controller that matches the lobby type each frame; any other lobby type leaves the
	/// labels untouched.
	/// </summary>
	public void Update()
	{
		// update points
		if ( MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline )
		{
			for ( int i = 0; i < scores.Length; i++ )
			{
				int score = MultiplayerMenuLobbyController.GetPlayerRoundScore( i );
				if ( scoresInt[i] != score )
				{
					scoresInt[i] = score;
					// Pads to four digits, so 7 becomes "0007".
					scores[i].text = score.ToString( "0000" ); // 0000
					// ball count display
					if ( ballCountDisplays != null && ballCountDisplays.Length > i )
					{
						ballCountDisplays[i].SetCount( score, false );
					}
				}
			}
		}
		else if ( MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal )
		{
			for ( int i = 0; i < scores.Length; i++ )
			{
				int score = MultiplayerMenuLobbyLocal2Controller.GetPlayerRoundScore( i );
				if ( scoresInt[i] != score )
				{
					scoresInt[i] = score;
					scores[i].text = score.ToString( "0000" ); // 0000
					// ball count display
					if ( ballCountDisplays != null && ballCountDisplays.Length > i )
					{
						ballCountDisplays[i].SetCount( score, false );
					}
				}
			}
		}
	}

	/// <summary>
	/// Ignores balls with no white ball controller. Otherwise playerIndex is treated as one-based,
	/// so player 1 marks display 0.
	/// </summary>
	public override void OnBlackBallPotted( BallPerson ballPerson, TablePoly.TableHole pocket )
	{
		if ( ballPerson.whiteBallController == null )
		{
			return;
		}
		ballCountDisplays[ballPerson.whiteBallController.playerIndex - 1].SetBlackBallPotted( true );
	}

	/// <summary>
	/// Returns false for every ball without changing any state.
	/// </summary>
	public override bool TakeLife( WhiteBallController ball )
	{
		return false;
	}

	/// <summary>
	/// Clears the potted mark on every display, not only on the one that was set.
	/// </summary>
	public override void OnBlackBallRessurected()
	{
		for ( int i = 0; i < ballCountDisplays.Length; i++ )
		{
			ballCountDisplays[i].SetBlackBallPotted( false );
		}
	}

	/// <summary>
	/// Uses the same one-based mapping from playerIndex to display as OnBlackBallPotted, so
	/// playerIndex 2 updates display 1.
	/// </summary>
	public override void UpdateBlackBallActivate( BallPerson bp, bool active )
	{
		if ( bp.whiteBallController != null )
		{
			ballCountDisplays[bp.whiteBallController.playerIndex - 1].SetBlackBallActive( active );
		}
	}
}
