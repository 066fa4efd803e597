/*
 * Shows the results between rounds of a match, then counts down and loads the next level. Start
 * sets the round-progress label from the random-level tracker or the regular tracker, depending on
 * the game type. It then plays the round-winner sound and starts the countdown. Update ticks the
 * countdown only when offline or on the host. At zero it closes this overlay, opens a loading
 * message for player 0, and loads levelLoad, which must be set before the countdown ends. SetData
 * fills the name, win and score labels.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using TMPro;
using UnityEngine.EventSystems;

using Rugs.XNet;
using Rugs.XNet.Utility;
using Rugs;

public class OverlayMenuInNetGameRandomResults : OverlayMenuBaseController
{
	public Text progressText;

	/// <summary>
	/// Gates the countdown in Update; only StartTimer sets it, and Start calls StartTimer.
	/// </summary>
	private bool started = false;
	private AudioSource audioSource;

	public static string levelLoad = string.Empty;
	/// <summary>
	/// Seconds left before loading; once clamped to zero, Update's time &gt; 0 check stops the load
	/// from running twice.
	/// </summary>
	public float time = 5.0f;

	public List<Text> namesText = new List<Text>();
	public List<Text> winsText = new List<Text>();
	public List<Text> scoresText = new List<Text>();

	public void Start()
	{
		if ( MultiplayerMenuLevelData.gameType == MultiplayerMenuLevelData.LevelType.kRandom )
		{
			if ( NetRandomLevelProgress.IsRandomMatchComplete() )
			{
				progressText.text = string.Empty;
			}
			else
			{
				// With GetCurrentRound returning 3 and GetMaxRounds returning 5, the label reads
				// "2/5".
				progressText.text = ( NetRandomLevelProgress.GetCurrentRound() - 1 ) + "/" + NetRandomLevelProgress.GetMaxRounds();
			}
		}
		else
		{
			if ( NetLevelProgress.IsMatchComplete() )
			{
				progressText.text = string.Empty;
			}
			else
			{
				progressText.text = ( NetLevelProgress.GetCurrentRound() - 1 ) + "/" + NetLevelProgress.GetMaxRounds();
			}
		}

		// The sound plays through an AudioSource added to this object at runtime.
		audioSource = gameObject.AddComponent<AudioSource>();
		SFXController.Play( "MULTIPLAYER_ROUND_WINNER", audioSource, -1f, -1f, false );

		StartTimer();
	}

	public void Update()
	{
		base.Update();

		bool online = NetLobbyManager.GetInstance().IsOnline();

		if ( started )
		{
			// Online clients never count down or load from here.
			if ( !online || ( online && NetLobbyManager.GetInstance().IsHost() ) )
			{
				if ( time > 0.0f )
				{
					time -= Time.deltaTime;
					if ( time <= 0.0f )
					{
						time = 0.0f;

						Close( false );
						OverlayMenuNetGameInfoMessage.message = PoolPanicLanguage.GetText( PoolPanicLanguage.Words.MultiplayerMenuOverlay_LOADING, true );
						OverlayMenuBaseController.OpenMenu( OverlayMenuBaseController.OverlayTypes.NetInfoMessage, PoolPanicGame.Instance.playerManager.GetPlayer( 0 ), false );

						// Being online is not enough for the synced load: the lobby type must also
						// be online, otherwise even the host loads the scene locally.
						if ( online && MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline )
						{
							NetLobbyManager.GetInstance().LoadLevelSync( levelLoad );
						}
						else
						{
							SceneManager.LoadSceneAsync( levelLoad );
						}
					}
				}
			}
		}
	}

	public float GetTime()
	{
		return time;
	}

	public void SetData( string[] names, int[] wins, int[] scores )
	{
		// Each label list is filled on its own: label i shows entry i if the array has one, and
		// labels past the array's length are hidden. Shorter arrays therefore just hide labels,
		// and extra entries are ignored.
		for ( int i = 0; i < namesText.Count; i++ )
		{
			if ( i < names.Length )
			{
				namesText[i].enabled = true;
				namesText[i].text = names[i];
			}
			else
			{
				namesText[i].enabled = false;
			}
		}

		for ( int i = 0; i < winsText.Count; i++ )
		{
			if ( i < wins.Length )
			{
				winsText[i].enabled = true;
				winsText[i].text = string.Format( "{0:0}", wins[i].ToString() );
			}
			else
			{
				winsText[i].enabled = false;
			}
		}

		for ( int i = 0; i < scoresText.Count; i++ )
		{
			if ( i < scores.Length )
			{
				scoresText[i].enabled = true;
				// Pads to six digits, so a score of 420 shows as 000420.
				scoresText[i].text = string.Format( "{0:000000}", scores[i] );
			}
			else
			{
				scoresText[i].enabled = false;
			}
		}
	}

	public void StartTimer()
	{
		started = true;
	}

	/// <summary>
	/// The empty override means back presses do nothing while results are shown.
	/// </summary>
	public override void NotifyBackPressed()
	{
	}
}
