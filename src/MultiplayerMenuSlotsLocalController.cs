/*
 * Runs the local multiplayer join screen. Start resets the three shared slot states and fills in
 * the labels. Each Update reads OK and Cancel from players 1 to 3, marks their slot active or
 * closed, and relabels the slots. The static slotType array holds state only for those three
 * joining players, so later code can read the result through GetActivePlayers.
 */
using UnityEngine;
using UnityEngine.UI;


using Rugs;
using Rugs.XNet;

public class legacy2_MultiplayerMenuSlotsLocalController : MenuOptionsController
{
	public enum SlotType
	{
		kActive,
		kClosed
	}
	/// <summary>
	/// Index i holds the state of player i+1. Because the array is static it outlives this
	/// component, which is why Start resets it.
	/// </summary>
	public static SlotType []	slotType = {SlotType.kClosed, SlotType.kClosed, SlotType.kClosed};

	public Text player1SlotText;
	public Text player2SlotText;
	public Text player3SlotText;
	public Text player4SlotText;
	public Text continueText;
	public Image[] ballSprites;

	private MenuSelectionOption continueMenu;

	public Sprite	closedBallSprite;
	public Sprite	publicBallSprite;

	private void Start()
	{
		GameController.Instance.GameMode = GameController.GameModes.Multiplayer;
		GameController.Instance.CurrentScene = GameController.SceneTypes.Menu;
		slotType[0] = SlotType.kClosed;
		slotType[1] = SlotType.kClosed;
		slotType[2] = SlotType.kClosed;
		HookupMenus();
		base.Start();
	}

	public void TextEnabled(bool enabled)
	{
		player1SlotText.enabled = enabled;
		player2SlotText.enabled = false;
		player3SlotText.enabled = false;
		player4SlotText.enabled = false;
		continueText.enabled = enabled;
	}

	private void HookupMenus()
	{
		player1SlotText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_READY, true);
		player2SlotText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_PRESSBUTTONTOJOIN, true);
		player3SlotText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_PRESSBUTTONTOJOIN, true);
		player4SlotText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_PRESSBUTTONTOJOIN, true);

		continueMenu = new MenuSelectionOption(continueText);
		continueMenu.AddItem(PoolPanicLanguage.Words.MultiplayerMenuContinue_CONTINUE, null);
	}

	public static int GetActivePlayers()
	{
		// Always counts player 0, then adds each active slot. For example, {kActive, kClosed,
		// kActive} gives 4 - 0 - 1 - 0 = 3.
		return 4 - (slotType[0]==SlotType.kActive?0:1) 
				 - (slotType[1]==SlotType.kActive?0:1) 
				 - (slotType[2]==SlotType.kActive?0:1);
	}

	public void Update()
	{
		base.Update();

		player2SlotText.text = PoolPanicLanguage.GetText(slotType[0]==SlotType.kClosed?PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_PRESSBUTTONTOJOIN:PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_READY, true);
		player3SlotText.text = PoolPanicLanguage.GetText(slotType[1]==SlotType.kClosed?PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_PRESSBUTTONTOJOIN:PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_READY, true);
		player4SlotText.text = PoolPanicLanguage.GetText(slotType[2]==SlotType.kClosed?PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_PRESSBUTTONTOJOIN:PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_READY, true);
		// Players 1 to 3 map to slotType[i-1]; player 0 has no slot and its label stays ready.
		for (int i=1;i<4;i++)
		{
            PoolPanicPlayer p = PoolPanicGame.Instance.playerManager.GetPlayer(i);
            if (p.HasInputDevice())
            {
				if (p.Input.GetOKButton(false))
				{
					slotType[i-1] = SlotType.kActive;
				}
				// Cancel is checked after OK, so if both buttons read true in the same frame the
				// slot ends up closed.
				if (p.Input.GetCancelButton(false))
				{
					slotType[i-1] = SlotType.kClosed;
				}
			}
        }
	}
}
