/*
 * Runs the first multiplayer screen, where the player toggles between online and local lobby types
 * and either confirms or backs out. Start resets the choice to online, fills the two labels and
 * shows the matching highlight. Selection events from the base class then change the shared lobby
 * type. Confirming loads the slots scene for online or the game-type scene for local.
 */
using System;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Rugs;
using InControl;

public class MultiplayerMenuStartController : MenuOptionsController
{	
	public Text localText;
	public Text onlineText;
	public GameObject onlineHighlight;
	public GameObject localHighlight;

	private void Start()
	{
		MultiplayerMenuLevelData.lobbyType = MultiplayerMenuLevelData.LobbyType.kOnline;
		GameController.Instance.GameMode = GameController.GameModes.Multiplayer;
		GameController.Instance.CurrentScene = GameController.SceneTypes.Menu;

		onlineText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuLobbyType_ONLINE, true);
		localText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuLobbyType_LOCAL, true);

		SetHighlight();

		base.Start();
	}
	
	protected override void NotifyMenuSelectionChanged(MenuSelectionType t, int playerIndex, bool primary)
	{
		// Events from non-primary input are ignored.
		if (!primary)
			return;

		if (t == MenuSelectionType.kOK)
		{
			if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
			{
				SceneManager.LoadScene("level_Multiplayer_MenuSlots");
			}
			else
			if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
			{
				SceneManager.LoadScene("level_Multiplayer_MenuGameType");
			}
		}
		else
		if (t == MenuSelectionType.kCancel)
		{
			GameController.LoadMainMenu(false);
		}
		else
		{
			if (t == MenuSelectionType.kLeft)
			{
				// Steps back one. Below zero it wraps by adding the enum's name count minus one,
				// so from value 0 with N names it lands on N - 1.
				int vis = (int)MultiplayerMenuLevelData.lobbyType - 1;
				if (vis < 0)
				{
					MultiplayerMenuLevelData.lobbyType += (System.Enum.GetNames(typeof(MultiplayerMenuLevelData.LobbyType)).Length - 1);
				}
				else
				{
					MultiplayerMenuLevelData.lobbyType = (MultiplayerMenuLevelData.LobbyType)vis;
				}
			}
			else
			if (t == MenuSelectionType.kRight)
			{
				// Steps forward modulo the number of enum names, so the last value wraps to 0;
				// this relies on the values running from 0 upward.
				MultiplayerMenuLevelData.lobbyType = (MultiplayerMenuLevelData.LobbyType)(((int)MultiplayerMenuLevelData.lobbyType + 1) % System.Enum.GetNames(typeof(MultiplayerMenuLevelData.LobbyType)).Length);
			}
			// Any other event type only refreshes the highlight.
			SetHighlight();
		}
	}

	private void SetHighlight()
	{
		// Both are cleared first, so exactly one shows for online or local, and none for any other
		// lobby type value.
		onlineHighlight.SetActive(false);
		localHighlight.SetActive(false);
		if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
		{
			onlineHighlight.SetActive(true);
		}
		else
		if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
		{
			localHighlight.SetActive(true);
		}
	}
}
