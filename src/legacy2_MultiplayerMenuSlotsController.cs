/*
 * Lets the host choose public or friends-only visibility for an online game. Left and Right cycle
 * the choice and move the highlight. OK copies the choice into all three static slots and loads
 * the game-type scene, while Cancel returns to the vs-mode main menu. The static slotType array
 * outlives the scene, so the counting helpers can read it later.
 */
using UnityEngine;
using UnityEngine.UI;


using Rugs;
using Rugs.XNet;

public class MultiplayerMenuSlotsController : MenuOptionsController
{
	public enum GameVisibility
	{
		kPublic,
		kFriends,
	}

	public enum SlotType
	{
		kPublic,
		kInvite,
		kLocal,
		kClosed
	}
	public static SlotType []	slotType = {SlotType.kPublic, SlotType.kClosed, SlotType.kClosed};
	private GameVisibility		localVisibility;

	public Text		publicText;
	public Text		friendsText;
	public GameObject	publicHighlight;
	public GameObject	friendsHighlight;

	private void Start()
	{
		OverlayMenuBaseController.CloseAll();

		publicText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuSlotType_PUBLIC, true);
		friendsText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuSlotType_FRIENDS, true);
		
		localVisibility = GameVisibility.kPublic;
		SetHighlight();

		base.Start();

	}

	protected override void NotifyMenuSelectionChanged(MenuSelectionType t, int playerIndex, bool primary)
	{
		// Only input from the primary player drives this menu; selections from other players are
		// ignored.
		if (!primary)
			return;

		if (t==MenuSelectionType.kOK)
		{
			// apply to the other players
			slotType[0] = (localVisibility==GameVisibility.kPublic?SlotType.kPublic:SlotType.kInvite);
			slotType[1] = (localVisibility==GameVisibility.kPublic?SlotType.kPublic:SlotType.kInvite);
			slotType[2] = (localVisibility==GameVisibility.kPublic?SlotType.kPublic:SlotType.kInvite);

			UnityEngine.SceneManagement.SceneManager.LoadScene("level_Multiplayer_MenuGameType");
		}
		else
		if (t==MenuSelectionType.kCancel)
		{
			GameController.LoadVsModeMainMenu();
		}
		else
		{
			if (t==MenuSelectionType.kLeft)
			{
				int vis = (int)localVisibility - 1;
				if (vis<0)
				{
					// Wraps below zero to the last value: from kPublic (0), adding 2 - 1 moves the
					// choice to kFriends (1).
					localVisibility += (System.Enum.GetNames(typeof(GameVisibility)).Length - 1);
				}
				else
				{
					localVisibility = (GameVisibility)vis;
				}
			}
			else
			if (t == MenuSelectionType.kRight)
			{
				// Wraps past the end: kFriends (1) + 1 = 2, and 2 % 2 gives kPublic.
				localVisibility = (GameVisibility)(((int)localVisibility + 1) % System.Enum.GetNames(typeof(GameVisibility)).Length);
			}
			SetHighlight();
		}
	}

	private void SetHighlight()
	{
		publicHighlight.SetActive(false);
		friendsHighlight.SetActive(false);
		if (localVisibility == GameVisibility.kPublic)
		{
			publicHighlight.SetActive(true);
		}
		else
		if (localVisibility == GameVisibility.kFriends)
		{
			friendsHighlight.SetActive(true);
		}
    }

	public int GetPublicPlayers()
	{
		// Starts from 3 and subtracts each slot that is not kPublic, so it returns how many of the
		// three slots are public.
		return 3 - (slotType[0]==SlotType.kPublic?0:1) 
				 - (slotType[1]==SlotType.kPublic?0:1) 
				 - (slotType[2]==SlotType.kPublic?0:1);
	}

	public static int GetNumInviteSlots()
	{
		int inviteSlots = 0;
		for (int i=0;i<slotType.Length;i++)
		{
			if (slotType[i]==SlotType.kInvite)
				inviteSlots ++;
		}
		return inviteSlots;
	}
}
