/*
 * Shows final names and scores, then counts down and loads levelLoad. Start begins the countdown
 * at once. Update ticks it only offline or on the host, and at zero closes the overlay and loads
 * the level.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using TMPro;
using UnityEngine.EventSystems;

using Rugs.XNet;

public class OverlayMenuInNetGameResults : OverlayMenuBaseController
{
	private bool started = false;
	public float time = 5.0f;
	public List<Text> namesText = new List<Text>();
	public List<Text> scoresText = new List<Text>();

	public static string levelLoad = string.Empty;

	public void Start()
	{
		StartTimer();
	}

	public void Update()
	{
		base.Update();

		bool online = NetLobbyManager.GetInstance().IsOnline();

		if ( started )
		{
			if ( !online || ( online && NetLobbyManager.GetInstance().IsHost() ) )
			{
				if ( time > 0.0f )
				{
					time -= Time.deltaTime;
					if ( time <= 0.0f )
					{
						time = 0.0f;
						Close( false );
						// Unlike the random-level results, only the online flag chooses between
						// the lobby's synced load and a local async scene load.
						if ( online )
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

	/// <summary>
	/// Labels past the end of each array are hidden, and scores are padded to six digits, e.g. 75
	/// shows as 000075.
	/// </summary>
	public void SetData( string[] names, int[] scores )
	{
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

		for ( int i = 0; i < scoresText.Count; i++ )
		{
			if ( i < scores.Length )
			{
				scoresText[i].enabled = true;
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

	public override void NotifyBackPressed()
	{
	}
}
