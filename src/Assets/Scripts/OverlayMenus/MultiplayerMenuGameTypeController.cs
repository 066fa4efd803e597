/*
 * Handles a menu where the primary player switches between party and table modes and then starts
 * online matchmaking or a local lobby. Start adds a NetGameSlotsController, sets localized labels
 * and resets the mode to kRandom. When matchmaking exists, Start also registers searchable lobby
 * integers. NotifyMenuSelectionChanged handles input: OK and left/right act only while the local
 * connection is unused or disconnected, while Cancel always backs out. The chosen mode lives in
 * the static MultiplayerMenuLevelData.gameMode, and SetHighlight mirrors it on screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rugs.XNet;
using Rugs.XNet.Utility;
using Rugs.XNet.Matchmaking;
using Rugs.XNet.Matchmaking.LobbyVariable;
using LobbyVariable = Rugs.XNet.Matchmaking.LobbyVariable;


public class MultiplayerMenuGameTypeController : MenuOptionsController
{
	public Text randomText;
	public Text tableText;
	public GameObject randomHighlight;
	public GameObject tableHighlight;

	private NetGameSlotsController netSlotsHandler;

	private void Start()
	{
		// The handler is added at runtime so that OK and Cancel can call DoSearch and DoCancel on
		// it.
		netSlotsHandler = gameObject.AddComponent<NetGameSlotsController>();
		randomText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuGameType_PARTY);
		tableText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuGameType_TABLE);
		MultiplayerMenuLevelData.gameMode = MultiplayerMenuLevelData.GameMode.kRandom;
		SetHighlight();
		base.Start();

		Core c = Core.GetInstance();
		if (c != null && c.GetMatchmaking() != null)
		{
			List<VarBase> register = new List<VarBase>();
			// The defaults are -1, -1 and 3, all with search visibility. A failed registration
			// only logs a warning, and the menu carries on.
			register.Add(new RegisterVarInt("gameMode", -1, LobbyVariable.eVarVis.kSearch));
			register.Add(new RegisterVarInt("rounds", -1, LobbyVariable.eVarVis.kSearch));
			register.Add(new RegisterVarInt("publicPlayers", 3, LobbyVariable.eVarVis.kSearch));

			if (!Result.IsSuccessful(Core.GetInstance().GetMatchmaking().RegisterVars(register)))
			{
				Result.LogOutput(Result.eLogType.kWarning, "Failed to register lobby variables!", CoreBase.eModule.kAll);
			}
		}
	}

	public void OnDestroy()
	{
	}

	protected override void NotifyMenuSelectionChanged(MenuSelectionType t, int playerIndex, bool primary)
	{
		// Input from a non-primary selection is ignored entirely.
		if (!primary)
		{
			return;
		}

		bool canMove = (NetLobbyManager.GetInstance().GetConnectManagerLocalConnectionState() == NetConnectionManager.ConnectionState.kUnused) ||
					   (NetLobbyManager.GetInstance().GetConnectManagerLocalConnectionState() == NetConnectionManager.ConnectionState.kDisconnected);

		if (t == MenuSelectionType.kOK && canMove)
		{
			if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
			{
				netSlotsHandler.DoSearch();
			}
			else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
			{
				// The player reset runs after the LoadScene call.
				SceneManager.LoadScene("level_Multiplayer_MenuLobbyLocal2");
				PoolPanicPlayerManager.Instance.ResetPlayers(true);
			}
		}
		else if (t == MenuSelectionType.kCancel)
		{
			OverlayMenuBaseController.CloseAll();
			if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
			{
				netSlotsHandler.DoCancel();
				SceneManager.LoadScene("level_Multiplayer_MenuSlots");
			}
			else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
			{
				GameController.LoadMainMenu(true);
			}
		}
		else if (canMove)
		{
			if (t == MenuSelectionType.kLeft)
			{
				// Stepping left below index 0 wraps to gameMode + name count − 1, so 0 becomes the
				// last index.
				int gameMode = (int)MultiplayerMenuLevelData.gameMode - 1;
				if (gameMode < 0)
				{
					MultiplayerMenuLevelData.gameMode = MultiplayerMenuLevelData.gameMode + System.Enum.GetNames(typeof(MultiplayerMenuLevelData.GameMode)).Length - 1;
				}
				else
				{
					MultiplayerMenuLevelData.gameMode = (MultiplayerMenuLevelData.GameMode)gameMode;
				}
			}
			else if (t == MenuSelectionType.kRight)
			{
				// Stepping right wraps by modulo the name count; with two names, 1 becomes 0.
				MultiplayerMenuLevelData.gameMode = (MultiplayerMenuLevelData.GameMode)(((int)MultiplayerMenuLevelData.gameMode + 1) % System.Enum.GetNames(typeof(MultiplayerMenuLevelData.GameMode)).Length);
			}
			SetHighlight();
		}
	}

	/// <summary>
	/// Both highlights are cleared first, so any mode other than kRandom or kTable leaves neither
	/// one shown.
	/// </summary>
	private void SetHighlight()
	{
		randomHighlight.SetActive(false);
		tableHighlight.SetActive(false);
		if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
		{
			randomHighlight.SetActive(true);
		}
		else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
		{
			tableHighlight.SetActive(true);
		}
	}
}
