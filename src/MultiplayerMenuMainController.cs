/*
 * Drives a five-row multiplayer setup menu. Start builds one MenuSelectionOption per row, each
 * bound to a Text, and registers them in menuOptions in top-to-bottom order. Every frame, Update
 * redraws the rows and marks the one at selectedOption. It also lights one ball sprite per chosen
 * player, then reads gamepad and keyboard input to move between rows or step the selected row's
 * value. A single cooldown timer gates all of these actions, and pressing the action button on the
 * continue row loads the lobby scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using System.Collections.Generic;

using Rugs;
using InControl;

public class MultiplayerMenuMainController : MonoBehaviour
{
	/// <summary>
	/// Seconds left before another input may act. It counts down each frame and is reset to
	/// SELECTION_DELAY whenever an action is taken, so a held stick or d-pad repeats every 0.2 s
	/// instead of every frame.
	/// </summary>
	private float allowSelectionChange = 0.0f;
	/// <summary>
	/// Index into menuOptions of the highlighted row, kept in 0..menuOptions.Count-1 by the
	/// wrapping in Update.
	/// </summary>
	private int selectedOption = 0;
	public Text lobbyTypeText;
	public Text playerCountText;
	public Text gameTypeText;
	public Text roundsText;
	public Text continueText;

	public SpriteRenderer[]	ballSpritesRenderers;
	public Sprite			enabledBallSprite;
	public Sprite			disabledBallSprite;

	private MenuSelectionOption	lobbyTypeMenu;
	private MenuSelectionOption	playerCountMenu;
	private MenuSelectionOption	gameTypeMenu;
	private MenuSelectionOption	roundsMenu;
	private MenuSelectionOption	continueMenu;

	/// <summary>
	/// Used both as the cooldown in seconds and as the stick deflection an axis must pass to count
	/// as a press.
	/// </summary>
	private float SELECTION_DELAY = 0.2f;

	/// <summary>
	/// Row order here is the navigation order; Start fills it before Update indexes it with
	/// selectedOption.
	/// </summary>
	private List<MenuSelectionOption> menuOptions = new List<MenuSelectionOption>();

	private void Start()
	{
		HookupMenus();
	}

	private void HookupMenus()
	{
		lobbyTypeMenu = new MenuSelectionOption(lobbyTypeText);
		lobbyTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuLobbyType_ONLINE, null);
		lobbyTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuLobbyType_LOCAL, null);
		
		playerCountMenu = new MenuSelectionOption(playerCountText);
		// The player counts are stored as item data so Update can read the chosen number back with
		// GetCustomData.
		playerCountMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuPlayerCount_2, 2);
		playerCountMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuPlayerCount_3, 3);
		playerCountMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuPlayerCount_4, 4);

		gameTypeMenu = new MenuSelectionOption(gameTypeText);
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameType_TABLE, null);
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_TABLETIME, null);
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_TABLEOPPCOLOUR, null);
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_MINIGOLF, null);
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_HOCKEY, null);		
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_SURVIVAL, null);		
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_FARMHERD, null);		
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_SUMO, null);		
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_GRAVE, null);
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_GRAVESCORE, null);
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_FOOTBALL, null);
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_SKI, null);

		roundsMenu = new MenuSelectionOption(roundsText);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_1, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_2, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_3, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_4, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_5, null);
		
		continueMenu = new MenuSelectionOption(continueText);
		continueMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuContinue_CONTINUE, null);

		// Adding order fixes navigation: index 0 is lobby type and index 4 is continue.
		menuOptions.Add(lobbyTypeMenu);
		menuOptions.Add(playerCountMenu);
		menuOptions.Add(gameTypeMenu);
		menuOptions.Add(roundsMenu);
		menuOptions.Add(continueMenu);
	}

	private void Update()
	{		
		for (int i=0;i<menuOptions.Count;i++)
		{
			// Each row is told whether it is the highlighted one.
			menuOptions[i].UpdateItem(i==selectedOption);
		}

		// Reads the data of the current player-count item, so players is 2, 3 or 4.
		int players = (int)playerCountMenu.GetCustomData();
		// Example: with players 3 and four renderers, indices 0 to 2 get the enabled sprite and
		// index 3 the disabled one.
		for (int i=0;i<ballSpritesRenderers.Length;i++)
		{
			if (i<players)
			{
				ballSpritesRenderers[i].sprite = enabledBallSprite;
			}
			else
			{
				ballSpritesRenderers[i].sprite = disabledBallSprite;
			}
		}
		allowSelectionChange -= Time.deltaTime;
		// Up and down are exclusive through the else. Stick, d-pad and arrow key all feed the same
		// branch, but the arrow key only counts on the frame it is pressed.
		if (InputManager.ActiveDevice.LeftStickY>SELECTION_DELAY ||
			InputManager.ActiveDevice.DPadUp ||
			Input.GetKeyDown(KeyCode.UpArrow))
		{
			if (allowSelectionChange<=0.0f)
			{
				allowSelectionChange = SELECTION_DELAY;
				selectedOption --;
				// Wraps upward: from row 0 it becomes -1, then -1 + 5 = 4, the continue row.
				if (selectedOption<0)
					selectedOption += menuOptions.Count;
			}
		}
		else
		if (InputManager.ActiveDevice.LeftStickY<-SELECTION_DELAY ||
			InputManager.ActiveDevice.DPadDown ||
			Input.GetKeyDown(KeyCode.DownArrow))
		{
			if (allowSelectionChange<=0.0f)
			{
				allowSelectionChange = SELECTION_DELAY;
				// Wraps downward: from row 4, (4 + 1) % 5 = 0.
				selectedOption = (selectedOption + 1) % menuOptions.Count;
			}
		}

		// Horizontal input changes the value of the selected row. Every branch resets the shared
		// timer, so at most one action runs per frame even if vertical and horizontal input arrive
		// together.
		if (InputManager.ActiveDevice.LeftStickX>SELECTION_DELAY ||
			InputManager.ActiveDevice.DPadRight ||
			Input.GetKeyDown(KeyCode.RightArrow))
		{
			if (allowSelectionChange<=0.0f)
			{
				allowSelectionChange = SELECTION_DELAY;
				menuOptions[selectedOption].Next();
			}
		}
		else
		if (InputManager.ActiveDevice.LeftStickX<-SELECTION_DELAY ||
			InputManager.ActiveDevice.DPadLeft ||
			Input.GetKeyDown(KeyCode.LeftArrow))
		{
			if (allowSelectionChange<=0.0f)
			{
				allowSelectionChange = SELECTION_DELAY;
				menuOptions[selectedOption].Previous();
			}
		}

		// The press consumes the cooldown on any row, but only the continue row leads anywhere.
		if (InputManager.ActiveDevice.Action1 || Input.GetKeyDown(KeyCode.Space))
		{
			if (allowSelectionChange<=0.0f)
			{
				allowSelectionChange = SELECTION_DELAY;
				if (menuOptions[selectedOption]==continueMenu)
				{
					SceneManager.LoadScene("level_Multiplayer_MenuLobby");
				}
			}
		}
	}
}
