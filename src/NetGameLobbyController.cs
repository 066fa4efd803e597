/*
 * Runs the networked lobby on top of NetGameModeController: on the host it keeps the matchmaking
 * lobby joinable only while places remain, and it turns lobby errors or exits into a prompt or a
 * direct load of the level_Multiplayer_MenuSlots scene. Each player's lobby choices travel as a
 * LobbyPlayerMessage. OnBuildSendPackets sends the local player's level type, colour and hat.
 * OnHandleMessageRcvd passes received choices to MultiplayerMenuLobbyController.SetPlayerOptions
 * and then calls StorePlayerSettings on the lobby controller that Start finds on the same
 * GameObject. Level types cross the network as integers that are mapped back through
 * MultiplayerMenuLevelData.levelNames.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rugs.XNet;
using Rugs.XNet.Matchmaking;
using Rugs.XNet.Utility;
using Rugs;

public class NetGameLobbyController : NetGameModeController
{
    private MultiplayerMenuLobbyController multiplayerMenuLobbyController;
    /// <summary>
    /// Cached once in Start; OnLobbyExit reads it to decide whether to show the host-quit prompt.
    /// </summary>
    private bool isClient = false;

    /// <summary>
    /// Joinability is set at once so the lobby state is right before any player joins or leaves. An
    /// open InNetGameResults overlay is kept while any other overlay is closed. The lobby
    /// controller is fetched last, and OnLobbyExit and OnHandleMessageRcvd dereference it, so they
    /// need Start to have run first.
    /// </summary>
    public void Start()
    {
        base.Start();
        isClient = NetLobbyManager.GetInstance().IsClient();
        CheckIfLobbyClosable();
        OverlayMenuBaseController overlay = OverlayMenuBaseController.GetCurrentOpenOverlay();
        if (overlay == null || overlay.overlayType != OverlayMenuBaseController.OverlayTypes.InNetGameResults)
        {
            OverlayMenuBaseController.CloseAll();
        }
        multiplayerMenuLobbyController = base.gameObject.GetComponent<MultiplayerMenuLobbyController>();
    }

    public override void OnLobbyError()
    {
        base.OnLobbyError();
        OverlayMenuBaseController.CloseAll();
        // The prompt's static message and levelLoad are set before OpenMenu, so they are already
        // in place when the overlay opens for player 0.
        OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTERROR, true);
        OverlayMenuNetPromptMessage.levelLoad = "level_Multiplayer_MenuSlots";
        OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
    }

    public override void OnLobbyExit()
    {
        base.OnLobbyExit();
        OverlayMenuBaseController.CloseAll();
        // A client that did not quit by its own choice gets the host-quit prompt; the host, or a
        // client that quit itself, loads the menu slots scene with no prompt.
        if (isClient && multiplayerMenuLobbyController.manuallyQuit == false)
        {
            OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_HOSTQUIT, true);
            OverlayMenuNetPromptMessage.levelLoad = "level_Multiplayer_MenuSlots";
            OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
        }
        else
        {
            SceneManager.LoadScene("level_Multiplayer_MenuSlots");
        }
    }

    public override void OnAddNewPlayer(bool local, Player p)
    {
        base.OnAddNewPlayer(local, p);
        CheckIfLobbyClosable();
    }

    public override void OnRemovePlayer(Player player)
    {
        base.OnRemovePlayer(player);
        CheckIfLobbyClosable();
    }

    /// <summary>
    /// Check if the lobby is full, and can't accept anymore player so lobby will always close
    /// </summary>
    private void CheckIfLobbyClosable()
    {
        if (NetLobbyManager.GetInstance().IsHost())
        {
            // spotsLeft starts at 1 and gains one for each kInvite, kLocal or kPublic slot. With
            // slots kInvite, kLocal and two of other types it is 3, so the lobby is made
            // unjoinable while exactly three players are present and joinable for any other count.
            int spotsLeft = 1;
            for (int i = 0; i < MultiplayerMenuSlotsController.slotType.Length; i++)
            {
                if (MultiplayerMenuSlotsController.slotType[i] == MultiplayerMenuSlotsController.SlotType.kInvite
                    || MultiplayerMenuSlotsController.slotType[i] == MultiplayerMenuSlotsController.SlotType.kLocal
                    || MultiplayerMenuSlotsController.slotType[i] == MultiplayerMenuSlotsController.SlotType.kPublic)
                {
                    spotsLeft++;
                }
            }

            if (NetLobbyManager.GetInstance().GetNumPlayers() == spotsLeft)
            {
                Core.GetInstance().GetMatchmaking().SetLobbyJoinable(false);
            }
            else
            {
                Core.GetInstance().GetMatchmaking().SetLobbyJoinable(true);
            }
        }
    }

    public override bool OnHandleMessageRcvd(ushort pktSequence, NetMessage msg)
    {
        // Only LobbyPlayerMessage is handled, and true reports it as consumed; every other message
        // type returns false.
        if (msg is LobbyPlayerMessage)
        {
            LobbyPlayerMessage lobbyPlayerMessage = (LobbyPlayerMessage)msg;
            if (NetLobbyManager.GetInstance().debugOptions.feedbackLoop || NetLobbyManager.GetInstance().debugOptions.testLocally)
            {
                // If debug mode, just simulate input for all players
                for (int i = 0; i < MultiplayerMenuLobbyController.gameTypes.Length; i++)
                {
                    // arena is read as an index into levelNames, and a negative or too-large value
                    // becomes kRandom; this includes any LevelType from kRecolor (12) up, since
                    // the sender puts the raw enum value in arena.
                    MultiplayerMenuLobbyController.SetPlayerOptions(i,
                        (lobbyPlayerMessage.arena < 0 || lobbyPlayerMessage.arena >= MultiplayerMenuLevelData.levelNames.Length) ? 
                        MultiplayerMenuLevelData.LevelType.kRandom :
                        MultiplayerMenuLevelData.levelNames[lobbyPlayerMessage.arena].gameType, lobbyPlayerMessage.colour, lobbyPlayerMessage.hat);
                }
            }
            else
            {
                // who picks the slot to update. A value outside gameTypes changes no options, but
                // StorePlayerSettings below still runs.
                int n = lobbyPlayerMessage.who;
                if (n >= 0 && n < MultiplayerMenuLobbyController.gameTypes.Length)
                {
                    // Store new game option
                    MultiplayerMenuLobbyController.SetPlayerOptions(n,
                        (lobbyPlayerMessage.arena < 0 || lobbyPlayerMessage.arena >= MultiplayerMenuLevelData.levelNames.Length) ?
                        MultiplayerMenuLevelData.LevelType.kRandom :
                        MultiplayerMenuLevelData.levelNames[lobbyPlayerMessage.arena].gameType, lobbyPlayerMessage.colour, lobbyPlayerMessage.hat);
                }
            }
            multiplayerMenuLobbyController.StorePlayerSettings();
            return true;
        }
        
        return false;
    }

    public override void OnBuildSendPackets()
    {
        // Nothing is sent while the local player is alone in the lobby.
        if (NetLobbyManager.GetInstance().GetNumPlayers() > 1)
        {
            LobbyPlayerMessage lobbyPlayerMessage = MemoryPoolManager.Alloc<LobbyPlayerMessage>(ushort.MaxValue);

            // The local connect-manager index selects this player's entries in the three static
            // option arrays; the receiver maps arena back through levelNames, so types 0 to 11
            // arrive unchanged and the rest arrive as kRandom.
            int index = NetLobbyManager.GetInstance().GetConnectManagerLocalIndex();
            lobbyPlayerMessage.arena = (int)MultiplayerMenuLobbyController.gameTypes[index];
            lobbyPlayerMessage.colour = MultiplayerMenuLobbyController.playerColoursIndex[index];
            lobbyPlayerMessage.hat = MultiplayerMenuLobbyController.playerHatIndex[index];
            NetLobbyManager.GetInstance().AddPriorityMessage(lobbyPlayerMessage, PacketPriority.Priority.kVeryHigh);
        }
    }
}
