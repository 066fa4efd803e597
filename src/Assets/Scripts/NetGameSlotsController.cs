/*
 * Runs a quick-match flow from the multiplayer menu: search for lobbies, join the first one found,
 * or create a new game when none is found or the join call fails. The lobby callbacks and the
 * public entry points mostly set flags and state, and Update performs the queued create or join
 * only on a frame when matchmaking does not report busy. After OnLobbyEnter, Update waits for the
 * local connection to reach joined and then loads the lobby scene, or it shows an error prompt on
 * error or disconnect. The attempt is cancelled with an error prompt if it stays in the creating
 * or joining state for 30 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rugs.XNet.Matchmaking.LobbyVariable;
using LobbyVariable = Rugs.XNet.Matchmaking.LobbyVariable;
using Rugs.XNet.Matchmaking;
using Rugs.XNet.Utility;


public class NetGameSlotsController : NetGameModeController
{
	/// <summary>
	/// Seconds left before a create or join attempt is abandoned. It is counted down only in the
	/// creating or joining states and restored to 30 by DoCancel.
	/// </summary>
	float connectingTimeout = 30.0f;

	private enum ConnectType
	{
		kNone,
		kCreating,
		kSearching,
		kJoining,
		kConnected,
		kError
	}

	ConnectType connectType = ConnectType.kNone;
	MultiplayerMenuGameTypeController gameTypeController;
	bool createGame = false;
	bool joinGame = false;
	bool handleConnection = false;
	/// <summary>
	/// The lobby chosen by OnLobbyFound. It stays null when a game is created directly.
	/// </summary>
	Lobby joinLobby = null;
	/// <summary>
	/// Ensures the host writes the search variables only once per lobby. The error and exit
	/// callbacks reset it.
	/// </summary>
	bool hasSetCreateVars = false;

	public void Start()
	{
		// Game mode and scene are set before base.Start runs.
		GameController.Instance.GameMode = GameController.GameModes.Multiplayer;
		GameController.Instance.CurrentScene = GameController.SceneTypes.Menu;
		base.Start();
		OverlayMenuBaseController.CloseAll();

		gameTypeController = gameObject.GetComponent<MultiplayerMenuGameTypeController>();
		NetLevelProgress.ResetScores(true);
		NetRandomLevelProgress.ResetScores(true);
		PoolPanicPlayerManager.Instance.ResetPlayers(false);
	}

	public void Update()
	{
		Rugs.XNet.Matchmaking.Matchmaking m = Rugs.XNet.Core.GetInstance().GetMatchmaking();
		// Queued work and connection checks wait until matchmaking is not busy, so no request is
		// issued while another is in progress.
		if (m != null && m.IsBusy() != Rugs.XNet.Result.eReturnCode.kBusy)
		{
			if (createGame)
			{
				// The flag is cleared before acting so each request runs once. A failed DoJoin
				// sets createGame again, and the create then happens on a later non-busy frame.
				createGame = false;
				DoCreate();
			}

			if (joinGame)
			{
				joinGame = false;
				DoJoin();
			}

			if (handleConnection)
			{
				// Stays pending while the connection state is neither joined, error nor
				// disconnected, and checks again each frame.
				if (NetLobbyManager.GetInstance().GetConnectManagerLocalConnectionState() == NetConnectionManager.ConnectionState.kJoined)
				{
					handleConnection = false;
					OverlayMenuBaseController.CloseAll();
					SceneManager.LoadScene("level_Multiplayer_MenuLobby");
				}
				else if (NetLobbyManager.GetInstance().GetConnectManagerLocalConnectionState() == NetConnectionManager.ConnectionState.kError 
						 || NetLobbyManager.GetInstance().GetConnectManagerLocalConnectionState() == NetConnectionManager.ConnectionState.kDisconnected)
				{
					handleConnection = false;
					OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTERROR);
					OverlayMenuNetPromptMessage.allowCloseOnBackButton = true;
					OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0));
				}
			}
			else if (connectType == ConnectType.kJoining || connectType == ConnectType.kCreating)
			{
				connectingTimeout = connectingTimeout - Time.deltaTime;
				if (connectingTimeout <= 0.0)
				{
					DoCancel();
					OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTERROR);
					OverlayMenuNetPromptMessage.allowCloseOnBackButton = true;
					OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0));
				}
			}
		}
	}

	/// <summary>
	/// Writes game mode, round count and public player slots as integer lobby variables with
	/// kSearch visibility. A failure is only logged.
	/// </summary>
	public void SetCreateVars(int gameType, int roundCount, int publicPlayers)
	{
		List<VarBase> vars = new List<VarBase>();
		vars.Add(new ModifyVarInt("gameMode", gameType));
		vars.Add(new ModifyVarInt("rounds", roundCount));
		vars.Add(new ModifyVarInt("publicPlayers", publicPlayers));

		if (!Rugs.XNet.Result.IsSuccessful(Rugs.XNet.Core.GetInstance().GetMatchmaking().ModifyVars(vars, LobbyVariable.eVarVis.kSearch)))
		{
			Rugs.XNet.Result.LogOutput(Rugs.XNet.Result.eLogType.kError, "Failed to modify SLOT variables!", Rugs.XNet.CoreBase.eModule.kAll);
		}
	}

	/// <summary>
	/// Drops any queued create or join and closes overlays. Leave is called only when a lobby was
	/// found and an attempt is under way. joinLobby itself is not cleared here.
	/// </summary>
	public void DoCancel()
	{
		joinGame = false;
		createGame = false;
		OverlayMenuBaseController.CloseAll();

		if (joinLobby != null)
		{
			if (connectType == ConnectType.kCreating || connectType == ConnectType.kJoining || connectType == ConnectType.kConnected)
			{
				Rugs.XNet.Core.GetInstance().GetMatchmaking().Leave(joinLobby);
			}
		}

		connectType = ConnectType.kNone;
		connectingTimeout = 30.0f;
	}

	private void DoJoin()
	{
		// If joinLobby is null or the Join call fails, the else branch falls back to creating a
		// game.
		if (joinLobby != null && Rugs.XNet.Result.IsSuccessful(Rugs.XNet.Core.GetInstance().GetMatchmaking().Join(joinLobby)))
		{
			connectType = ConnectType.kJoining;
			OverlayMenuNetGameInfoMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTING);
			OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetInfoMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0));
		}
		else
		{
			// Resets to kNone so the state guard in DoCreate lets the queued create run.
			connectType = ConnectType.kNone;
			createGame = true;
		}
	}

	public void DoSearch()
	{
		// A new search starts only from the idle or error state, so repeated calls during an
		// attempt are ignored.
		if (connectType != ConnectType.kNone && connectType != ConnectType.kError)
		{
			return;
		}

		// Results arrive through OnLobbyFound.
		if (NetLobbyManager.GetInstance().Search(null))
		{
			Rugs.XNet.Result.LogOutput(Rugs.XNet.Result.eLogType.kInfo, "Searching!", Rugs.XNet.CoreBase.eModule.kAll);
			connectType = ConnectType.kSearching;
		}
		else
		{
			Rugs.XNet.Result.LogOutput(Rugs.XNet.Result.eLogType.kError, "Failed to search!", Rugs.XNet.CoreBase.eModule.kAll);
			OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTERROR);
			OverlayMenuNetPromptMessage.allowCloseOnBackButton = true;
			OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0));
			connectType = ConnectType.kNone;
		}
	}

	private void DoCreate()
	{
		// Uses the same idle-or-error guard as DoSearch.
		if (connectType != ConnectType.kNone && connectType != ConnectType.kError)
		{
			return;
		}

		if (NetLobbyManager.GetInstance().CreateGame())
		{
			Rugs.XNet.Result.LogOutput(Rugs.XNet.Result.eLogType.kInfo, "Creating!", Rugs.XNet.CoreBase.eModule.kAll);
			connectType = ConnectType.kCreating;
			OverlayMenuNetGameInfoMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTING);
			OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetInfoMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0));
		}
		else
		{
			Rugs.XNet.Result.LogOutput(Rugs.XNet.Result.eLogType.kError, "Failed to create!", Rugs.XNet.CoreBase.eModule.kAll);
			OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTERROR);
			OverlayMenuNetPromptMessage.allowCloseOnBackButton = true;
			OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0));
			connectType = ConnectType.kNone;
		}
	}

	/// <summary>
	/// Always takes the first lobby in the list, and the actual join is queued for Update. An empty
	/// list queues a create instead. The method returns true in every case.
	/// </summary>
	public override bool OnLobbyFound(List<Lobby> lobbies)
	{
		if (lobbies.Count > 0)
		{
			joinGame = true;
			joinLobby = lobbies[0];
		}
		else
		{
			connectType = ConnectType.kNone;
			createGame = true;
		}

		return true;
	}

	public override void OnLobbyError()
	{
		// The error state lets DoSearch or DoCreate start again.
		connectType = ConnectType.kError;
		hasSetCreateVars = false;
		OverlayMenuBaseController.CloseAll();
	}

	public override void OnLobbyExit()
	{
		connectType = ConnectType.kError;
		hasSetCreateVars = false;
		OverlayMenuBaseController.CloseAll();
	}

	public override void OnLobbyEnter()
	{
		// The scene change is left to Update, which waits for the connection manager to report
		// joined.
		connectType = ConnectType.kConnected;
		handleConnection = true;
	}

	public override void OnAddNewPlayer(bool local, Player p)
	{
		base.OnAddNewPlayer(local, p);
		// Only the host writes the variables, and only for the first player added after entering
		// or re-entering a lobby. Public slots are fixed at 4.
		if (!hasSetCreateVars && NetLobbyManager.GetInstance().IsHost())
		{
			hasSetCreateVars = true;
			SetCreateVars((int)MultiplayerMenuLevelData.gameType, MultiplayerMenuLevelData.roundCount, 4);
		}
	}
}
