/*
 * Runs the match options overlay, where five level slots are filled before a multiplayer match
 * starts. OnOpen fixes the round count at five, loads a sprite for each random level and fills the
 * slots from the previously chosen level names. It then starts a slot-machine coroutine that spins
 * the slots and stops them one by one on those choices. Update tracks whether the level row (menu
 * item 1) is selected, cancels a running shuffle when it is, and lets player 0 move the slot
 * highlight with a delay between steps. Clicking a slot or pressing the level row cycles that slot
 * to the next allowed level, and start match writes the slots back to NetRandomLevelProgress
 * before starting.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using TMPro;
using UnityEngine.EventSystems;
using Rugs.XNet.Matchmaking;
using Rugs;

public class OverlayMenuInNetMatchOptions : OverlayMenuBaseController
{
	public Text roundsText;

	private Sprite[] availableLevelSprites;
	/// <summary>
	/// selectedLevels is what each slot currently shows, and selectedLevelsFinal is the target the
	/// shuffle settles on. Both hold indices into randomLevelNames.
	/// </summary>
	private int[] selectedLevels;
	private int[] selectedLevelsFinal;
	/// <summary>
	/// Slot under the highlight, kept in the range 0 to 4 by NextSlot and PreviousSlot.
	/// </summary>
	private int currentIndex;

	public RectTransform levelSlotHighlight;
	public Image levelSlotHighlightImage;

	private bool shufflingActive;

	public Image[] images;
	public TextMeshProUGUI[] titles;

	private bool levelSelectSelected;

	private Coroutine shuffleCoRoutine;

	private static float SELECTION_DELAY = 0.3f;
	/// <summary>
	/// Seconds left before player 0 may move the highlight again. It counts down in Update and
	/// resets to SELECTION_DELAY after each step.
	/// </summary>
	private float allowSelectionChange = SELECTION_DELAY;

	private void Start()
	{
		levelSlotHighlightImage = levelSlotHighlight.GetComponent<Image>();
		AddMouseEventsSlots();
	}

	private void AddMouseEventsSlots()
	{
		for ( int index = 0; index < images.Length; index++ )
		{
			// go is declared inside the loop, so each closure captures its own slot object rather
			// than the last one.
			GameObject go = images[index].gameObject;

			EventTrigger trigger = go.AddComponent<EventTrigger>();
			EventTrigger.Entry entry;

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerDown;
			entry.callback.AddListener( ( myObject ) => { OnMouseDownLevelSlot( go ); } );
			trigger.triggers.Add( entry );

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerUp;
			entry.callback.AddListener( ( myObject ) => { OnMouseUpLevelSlot( go ); } );
			trigger.triggers.Add( entry );

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerEnter;
			entry.callback.AddListener( ( myObject ) => { OnMouseEnterLevelSlot( go ); } );
			trigger.triggers.Add( entry );

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerExit;
			entry.callback.AddListener( ( myObject ) => { OnMouseExitLevelSlot( go ); } );
			trigger.triggers.Add( entry );
		}
	}

	protected override void OnOpen()
	{
		// Reopening during a running shuffle returns early and leaves the slots as they are.
		if ( shufflingActive )
		{
			return;
		}

		// Setting the flag while item 0 gets selected lets the next Update take its else branch
		// and hide the slot highlight.
		levelSelectSelected = true;
		SelectMenuItem( menuItems[0].text.gameObject );

		MultiplayerMenuLevelData.roundCount = 5;
		MultiplayerMenuLobbyLocal2Controller.PrepareMatch();

		// These arrays must exist before SelectRandomLevels runs, because SetLevel writes
		// selectedLevels and reads availableLevelSprites.
		selectedLevels = new int[MultiplayerMenuLevelData.roundCount];
		selectedLevelsFinal = new int[MultiplayerMenuLevelData.roundCount];
		availableLevelSprites = new Sprite[MultiplayerMenuLevelData.randomLevelNames.Length];
		for ( int i = 0; i < MultiplayerMenuLevelData.randomLevelNames.Length; i++ )
		{
			availableLevelSprites[i] = Resources.Load<Sprite>( "_Images/Screens/multiplayer/ModeImages/" + MultiplayerMenuLevelData.randomLevelNames[i].name );
		}

		SelectRandomLevels();
		shuffleCoRoutine = StartCoroutine( PlayShuffleIntro() );
	}

	/// <summary>
	/// Each tick advances every still-spinning slot by one level, waits 0.051 seconds of unscaled
	/// time and adds 2 to count. When count reaches the number of random levels it wraps and one
	/// more slot stops. With 10 levels, count goes 2, 4, 6, 8, then 10 wraps to 0, so slot 0 stops
	/// on the fifth tick and slot 4 on the twenty-fifth.
	/// </summary>
	private IEnumerator PlayShuffleIntro()
	{
		shufflingActive = true;

		int stoppedSlots = 0;
		int count = 0;
		WaitForSeconds waitForSecond = new WaitForSeconds( 0.04f );
		float waitTime = 0.04f;

		// Waits one frame before playing the sound and calling SetAsActiveMenu.
		yield return null;

		SFXController.Play( "MULTIPLAYER_LEVEL_MENU_TRANSITION", audioSource, -1f, -1f, false );

		SetAsActiveMenu();

		while ( stoppedSlots < 5 )
		{
			for ( int i = Math.Max( 0, stoppedSlots ); i < 5; i++ )
			{
				NextLevel( i );
			}
			waitTime = 0.051f;
			while ( waitTime > 0 )
			{
				yield return null;
				// Unscaled time keeps the spin running even when the time scale is zero.
				waitTime -= Time.unscaledDeltaTime;
			}
			count += 2;
			if ( count >= MultiplayerMenuLevelData.randomLevelNames.Length )
			{
				count -= MultiplayerMenuLevelData.randomLevelNames.Length;
				stoppedSlots++;
			}

			// Right after a wrap, count is 0 or 1, so this starts at slot 0 and snaps every
			// stopped slot to its final level; on other ticks it starts higher and usually does
			// nothing.
			for ( int i = Math.Max( 0, count - 1 ); i < stoppedSlots; i++ )
			{
				SetLevel( i, selectedLevelsFinal[i] );
			}
		}

		shufflingActive = false;
	}

	/// <summary>
	/// Looks up each remembered level name by exact match. A name that is not found gives -1, which
	/// SetLevel ignores, so that slot keeps its current level while -1 is stored as its final
	/// level.
	/// </summary>
	public void SelectRandomLevels()
	{
		// Reads roundCount entries, so the chosen list needs at least five names.
		List<string> randomLevels = new List<string>( NetRandomLevelProgress.GetChosenLevelSlots() );
		List<MultiplayerMenuLevelData.NetRandomLevelData> levelsList = new List<MultiplayerMenuLevelData.NetRandomLevelData>( MultiplayerMenuLevelData.randomLevelNames );

		for ( int i = 0; i < MultiplayerMenuLevelData.roundCount; i++ )
		{
			int levelIndex = levelsList.FindIndex( x => x.name.CompareTo( randomLevels[i] ) == 0 );

			SetLevel( i, levelIndex );
			selectedLevelsFinal[i] = levelIndex;
		}
	}

	/// <summary>
	/// The title comes from the level's word entry, independent of the sprite.
	/// </summary>
	public void SetLevel( int slotIndex, int levelIndex )
	{
		if ( levelIndex == -1 )
		{
			return;
		}

		selectedLevels[slotIndex] = levelIndex;
		images[slotIndex].sprite = availableLevelSprites[levelIndex];
		// we may have some sprites not by mode name, so we should set both sprite and level name
		titles[slotIndex].text = PoolPanicLanguage.GetText( MultiplayerMenuLevelData.randomLevelNames[levelIndex].word, false );
	}

	/// <summary>
	/// Steps one level forward, wrapping the last index to 0, then keeps stepping until the level
	/// has enough players and an allowed game type; online also requires playableOnline. With 6
	/// levels, index 5 wraps to 0, and if level 0 is not allowed it tries 1. Without an argument it
	/// uses the highlighted slot.
	/// </summary>
	public void NextLevel( int slotIndex = -1 )
	{
		if ( slotIndex == -1 )
		{
			slotIndex = currentIndex;
		}

		int valueToSet = selectedLevels[slotIndex];

		if ( valueToSet >= MultiplayerMenuLevelData.randomLevelNames.Length - 1 )
		{
			valueToSet = 0;
		}
		else
		{
			valueToSet++;
		}

		if ( MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline )
		{
			while ( !NetRandomLevelProgress.HasEnoughPlayers( MultiplayerMenuLevelData.randomLevelNames[valueToSet] ) || ( !MultiplayerMenuLevelData.randomLevelNames[valueToSet].playableOnline || !MultiplayerMenuLevelData.LevelTypeAllowed( MultiplayerMenuLevelData.randomLevelNames[valueToSet].gameType ) ) )
			{
				valueToSet = ( valueToSet + 1 ) % MultiplayerMenuLevelData.randomLevelNames.Length;
			}
		}
		else if ( MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal )
		{
			while ( !NetRandomLevelProgress.HasEnoughPlayers( MultiplayerMenuLevelData.randomLevelNames[valueToSet] ) || !MultiplayerMenuLevelData.LevelTypeAllowed( MultiplayerMenuLevelData.randomLevelNames[valueToSet].gameType ) )
			{
				valueToSet = ( valueToSet + 1 ) % MultiplayerMenuLevelData.randomLevelNames.Length;
			}
		}

		SetLevel( slotIndex, valueToSet );
	}

	public override void NotifySelected( string name )
	{
		base.NotifySelected( name );

		switch ( name )
		{
			// Choosing rounds does nothing beyond the base handling.
			case "rounds":
				break;
			case "select_levels":
				NextLevel();
				break;
			case "start_match":
				// The overlay closes first. For random matches each slot's level is then stored as
				// the chosen level, and only after that is the match started.
				Close( false );

				if ( MultiplayerMenuLevelData.gameType == MultiplayerMenuLevelData.LevelType.kRandom )
				{
					for ( int i = 0; i < selectedLevels.Length; i++ )
					{
						NetRandomLevelProgress.SetChosenLevelSlots( i, MultiplayerMenuLevelData.randomLevelNames[selectedLevels[i]] );
					}
				}
				MultiplayerMenuLobbyLocal2Controller.StartMatch();
				break;
		}
	}

	protected bool IsSelectionChangeAllowed()
	{
		return allowSelectionChange <= 0.0f;
	}

	protected void SelectionChanged()
	{
		allowSelectionChange = SELECTION_DELAY;
	}

	/// <summary>
	/// The selection delay uses scaled Time.deltaTime, unlike the shuffle, which uses unscaled
	/// time.
	/// </summary>
	private void Update()
	{
		allowSelectionChange -= Time.deltaTime;

		base.Update();

		// Moving onto item 1 ends any shuffle at once and snaps all five slots to their final
		// levels.
		if ( currentMenuItemIndex == 1 && !levelSelectSelected )
		{
			if ( shufflingActive )
			{
				StopCoroutine( shuffleCoRoutine );
				shufflingActive = false;
				for ( int i = 0; i < 5; i++ )
				{
					SetLevel( i, selectedLevelsFinal[i] );
				}
			}
			levelSlotHighlightImage.enabled = true;
			levelSelectSelected = true;
		}
		else if ( currentMenuItemIndex != 1 && levelSelectSelected )
		{
			levelSlotHighlightImage.enabled = false;
			levelSelectSelected = false;
		}

		// Only player 0's left and right input moves the highlight, and only while the level row
		// is selected.
		PoolPanicPlayer p = PoolPanicPlayerManager.Instance.GetPlayer( 0 );
		if ( p != null && IsSelectionChangeAllowed() )
		{
			if ( levelSelectSelected )
			{
				if ( p.Input.GetMenuRight() )
				{
					NextSlot();
					SelectionChanged();
				}
				else if ( p.Input.GetMenuLeft() )
				{
					PreviousSlot();
					SelectionChanged();
				}
			}
		}
	}

	/// <summary>
	/// Wraps from slot 4 back to 0 and moves the highlight onto that slot's image.
	/// </summary>
	public void NextSlot()
	{
		currentIndex++;
		if ( currentIndex == 5 )
		{
			currentIndex = 0;
		}
		levelSlotHighlight.localPosition = images[currentIndex].rectTransform.localPosition;
	}

	/// <summary>
	/// Wraps from slot 0 back to slot 4.
	/// </summary>
	public void PreviousSlot()
	{
		currentIndex--;
		if ( currentIndex == -1 )
		{
			currentIndex = 4;
		}
		levelSlotHighlight.localPosition = images[currentIndex].rectTransform.localPosition;
	}

	public void SetCurrentSlot( int slot )
	{
		currentIndex = slot;
		levelSlotHighlight.localPosition = images[currentIndex].rectTransform.localPosition;
	}

	/// <summary>
	/// Returns -1 when the object is not one of the slot images.
	/// </summary>
	private int GetSlotFromGameObject( GameObject gO )
	{
		for ( int i = 0; i < images.Length; i++ )
		{
			if ( images[i].gameObject == gO )
			{
				return i;
			}
		}
		return -1;
	}

	public override void NotifyBackPressed()
	{
		base.NotifyBackPressed();

		// Tells the local lobby controller that the player returned to its screen, after the base
		// back handling.
		MultiplayerMenuLobbyLocal2Controller.ReturnedToScreen( true );
	}

	/// <summary>
	/// Hover counts only while this is the current overlay and the opener uses keyboard and mouse,
	/// or no opener is set. It moves the highlight and selects the level row if it is not already
	/// selected.
	/// </summary>
	public void OnMouseEnterLevelSlot( GameObject menuItem )
	{
		if ( !isCurrentOverlay )
		{
			return;
		}

		if ( playerWhoOpenedMe != null && playerWhoOpenedMe.Input.GetControlType() != ControlTypes.KEYBOARDMOUSE )
		{
			return;
		}

		int slot = GetSlotFromGameObject( menuItem );

		if ( slot != -1 )
		{
			SetCurrentSlot( slot );
		}

		if ( !levelSelectSelected )
		{
			SelectMenuItem( menuItems[1].text.gameObject );
		}
		PoolPanicPlayerManager.Instance.SetCursor( PoolPanicPlayerManager.PPCursors.hand );
	}

	/// <summary>
	/// Restores the regular cursor with the same control type check, but without the current
	/// overlay check.
	/// </summary>
	public void OnMouseExitLevelSlot( GameObject menuItem )
	{
		if ( playerWhoOpenedMe != null && playerWhoOpenedMe.Input.GetControlType() != ControlTypes.KEYBOARDMOUSE )
		{
			return;
		}

		PoolPanicPlayerManager.Instance.SetCursor( PoolPanicPlayerManager.PPCursors.regular );
	}

	/// <summary>
	/// A click cycles the clicked slot, not the highlighted one.
	/// </summary>
	public void OnMouseDownLevelSlot( GameObject menuItem )
	{
		if ( !isCurrentOverlay )
		{
			return;
		}

		int slot = GetSlotFromGameObject( menuItem );

		if ( slot != -1 )
		{
			NextLevel( slot );
		}
	}

	/// <summary>
	/// The pointer up trigger is registered but this handler does nothing.
	/// </summary>
	public void OnMouseUpLevelSlot( GameObject menuItem )
	{
	}
}
