/*
 * Builds the selectors for a game type filter and a round count filter, each starting with an ANY
 * entry, plus a continue item. Start marks the game as a multiplayer menu, builds the selectors
 * and then runs the base start. Right after building, the current indices are turned into the two
 * static fields, which other code can read without an instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Rugs;
using InControl;
using Rugs.XNet;

public class legacy2_MultiplayerMenuOptionsController : MenuOptionsController
{	
	/// <summary>
	/// Overwritten by HookupMenus with the current game-type index minus one.
	/// </summary>
	public static MultiplayerMenuLevelData.LevelType	gameType = MultiplayerMenuLevelData.LevelType.kRandom;
	public static int									roundCount = 5;

	public Text gameTypeText;
	public Text roundsText;
	public Text continueText;

	private MenuSelectionOption gameTypeMenu;
	private MenuSelectionOption roundsMenu;
	private MenuSelectionOption continueMenu;

	private void Start()
	{
		GameController.Instance.GameMode = GameController.GameModes.Multiplayer;
		GameController.Instance.CurrentScene = GameController.SceneTypes.Menu;

		HookupMenus();
		base.Start();
	}

	private void HookupMenus()
	{	
		gameTypeMenu = new MenuSelectionOption(gameTypeText);
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_ANY, null);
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
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_ANY, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_1, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_2, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_3, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_4, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_5, null);

		continueMenu = new MenuSelectionOption(continueText);
		continueMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuContinue_CONTINUE, null);

		// Subtracting one maps the leading ANY item to -1 and TABLE at index 1 to enum value 0, so
		// each later item's position minus one is taken as its LevelType value.
		gameType = (MultiplayerMenuLevelData.LevelType)(gameTypeMenu.GetCurrent()-1);
		// Likewise ANY gives -1 and the 1-round item gives 0, so roundCount is the zero-based
		// round choice, not the number of rounds. For example, the 3 item at index 3 stores 2.
		roundCount = roundsMenu.GetCurrent()-1;
	}
}
