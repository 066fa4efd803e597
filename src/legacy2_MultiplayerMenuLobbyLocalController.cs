/*
 * Sets up a lobby screen's game type, rounds and colour selectors from the shared level data, and
 * keeps a static table of four player scores that the online host pushes to clients. Start marks
 * the game as a multiplayer menu, closes overlays and builds the selectors before the base class
 * starts. SetPlayerScore raises a pending-send flag. When running as online host,
 * BuildInLevelMessages clears that flag and queues one score message per slot, and
 * OnHandleInLevelMsgsRcvd writes received scores back into the same table.
 */
using UnityEngine;
using UnityEngine.UI;


using Rugs;
using Rugs.XNet;
using Rugs.XNet.Utility;

public class legacy2_MultiplayerMenuLobbyLocalController : MenuOptionsController
{
	public Image [] ballSprites;
	public Text []	nameText;
	public Text []	scoreText;
	public Text		gameTypeText;
	public Text		roundsText;
	public Text []	colourText;
	public Text		continueText;
	public Sprite		publicBallSprite;
	public Sprite		closedBallSprite;

	[HideInInspector]
	public int[]	playerColoursIndex = new int[] {0, 1, 2, 3};	// Hidden
	[HideInInspector]
	public MultiplayerMenuLevelData.LevelType	gameTypes = MultiplayerMenuLevelData.LevelType.kAny;		// Hidden
	[HideInInspector]
	public int		rounds  = 3;					// Hidden

	/// <summary>
	/// Static, so scores outlive the scene; the four slots line up with the four player colours.
	/// </summary>
	private static int [] playerScores = new int[4];
	private float	allowInputUpdate = 0.25f;
	private bool	launched = false;

	/// <summary>
	/// Takes entries 1, 2, 6 and 3 of the ball-person colour table, in that order, for the colour
	/// menu items.
	/// </summary>
	private static Color [] allowedColours = new Color[] 
	{
		BallPerson.BallPersonTypeColours[1],
		BallPerson.BallPersonTypeColours[2],
		BallPerson.BallPersonTypeColours[6],	// goal
		BallPerson.BallPersonTypeColours[3],
	};

	/// <summary>
	/// Copies allowedColours element by element, so GetPlayerColour(i) returns allowedColours[i].
	/// </summary>
	private static Color [] playerColours = new Color[] 
	{
		allowedColours[0],
		allowedColours[1],
		allowedColours[2],
		allowedColours[3],
	};

	public MenuSelectionOption gameTypeMenu;
	public MenuSelectionOption roundsMenu;
	public MenuSelectionOption colourMenu;
	public MenuSelectionOption continueMenu;

	public void Start()
	{
		GameController.Instance.GameMode = GameController.GameModes.Multiplayer;
		GameController.Instance.CurrentScene = GameController.SceneTypes.Menu;

		OverlayMenuBaseController.CloseAll();

		// Menus are built before base.Start runs.
		HookupMenus();
		base.Start();
	}

	private void HookupMenus()
	{	
		gameTypeText.color = Color.white;
		roundsText.color = Color.white;

		gameTypeMenu = new MenuSelectionOption(gameTypeText);
		// Skips the kAny entry. Each other level keeps its LevelData as item data, and RANDOM is
		// appended last with no data.
		for (int i=0;i<MultiplayerMenuLevelData.levelNames.Length;i++)
		{
			MultiplayerMenuLevelData.LevelData l = MultiplayerMenuLevelData.levelNames[i];
			if (l.gameType==MultiplayerMenuLevelData.LevelType.kAny)
				continue;
			gameTypeMenu.AddItem(l.word, l);
		}
		gameTypeMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuGameLevel_RANDOM, null);

		roundsMenu = new MenuSelectionOption(roundsText);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_1, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_2, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_3, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_4, null);
		roundsMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuRounds_5, null);
		
		// Only the first colour label is bound to this menu.
		colourMenu = new MenuSelectionOption(colourText[0]);
		colourMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuColour_RED, allowedColours[0]);
		colourMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuColour_YELLOW, allowedColours[1]);
		colourMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuColour_GOALIE, allowedColours[2]);
		colourMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuColour_MUSCLE, allowedColours[3]);
		
		continueMenu = new MenuSelectionOption(continueText);
		
		// The stored game type's enum value is used directly as an item index.
		gameTypeMenu.SetCurrent((int)MultiplayerMenuLevelData.gameType);
		int val = MultiplayerMenuLevelData.roundCount;
		// A roundCount of -1 falls back to index 2, the third item, which is the three-round
		// entry.
		if (val==-1)	val = 2;
        roundsMenu.SetCurrent(val);
	}

	public static Color GetPlayerColour(int index)
	{
		// Valid for indices 0 to 3; anything else is out of range.
		return playerColours[index];
	}

	public static void SetPlayerScore(int index, int score)
	{
		playerScores[index] = score;
		// Any change, local or received, marks the whole table for resend.
		sendScoresToClients = true;
	}

	public static int GetPlayerScore(int index)
	{
		return playerScores[index];
	}

	private static bool	sendScoresToClients = false;

	public static void BuildInLevelMessages()
	{
		// Send server info
		NetLobbyManager nm = NetLobbyManager.GetInstance();
		// Only an online host sends, and only after a score changed. The flag is cleared before
		// sending, so each batch of changes goes out once.
		if (nm.IsOnline() && nm.IsHost() && sendScoresToClients)
		{
			sendScoresToClients = false;
			// All four scores are sent, not just the changed one, each as its own very high
			// priority message.
			for (int i=0;i<playerScores.Length;i++)
			{	
				LobbyPlayerScore	s = MemoryPoolManager.Alloc<LobbyPlayerScore>(0xFFFF);
				s.index		= i;
				s.score		= GetPlayerScore(i);
				NetLobbyManager.GetInstance().AddPriorityMessage(s, PacketPriority.Priority.kVeryHigh);
			}
		}	
	}

	public static bool OnHandleInLevelMsgsRcvd(ushort pktSequence, NetMessage msg)
	{
			// Receive info from server
		if (msg is LobbyPlayerScore)
		{
			LobbyPlayerScore s = (LobbyPlayerScore)msg;
			// Out-of-range indices are dropped, but the message still counts as handled.
			if (s.index >= 0 && s.index < playerScores.Length)
			{
				SetPlayerScore(s.index, s.score);
			}
			return true;
		}
		// Returning false leaves non-score messages to other handlers.
		return false;
	}
}
