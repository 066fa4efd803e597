/*
 * Holds player control until a countdown finishes and keeps that countdown in step across an
 * online match. Start freezes every ball person, then either starts the countdown at once offline
 * or, online, polls once a second until every peer has finished loading the level. While the timer
 * runs, the host sends its value as a high-priority time sync on every send cycle, and clients
 * restart their own timer from each newer one. The timer's NotifyGo event calls ActivateWorld,
 * which hands control back. Leaving the lobby, a lobby error or dropping below two online players
 * opens a prompt that loads a menu level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Rugs.XNet;
using Rugs.XNet.Utility;
using Rugs.XNet.Matchmaking;

public class NetGameModeCountdownController
: NetGameModeController
{
    /// <summary>
    /// Found among child objects in Start; the network handlers skip time sync work while it is
    /// null.
    /// </summary>
    protected CountDown321Canvas countdownTimer;
    /// <summary>
    /// Dense index to lobby slot number, filled by BuildActualPlayerArray.
    /// </summary>
    internal int[] actualPlayers;
    
    /// <summary>
    /// Starts at -1 so the first sync, whose sequence is 0 or above, passes the newer-than check.
    /// </summary>
    int timeSyncLastSeq = -1;

    /// <summary>
    /// Treated as a lost connection: the prompt shown to the first local player loads the slot menu
    /// level.
    /// </summary>
    public override void OnLobbyExit()
    {
        base.OnLobbyExit();
        OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTIONLOST, true);
        OverlayMenuNetPromptMessage.levelLoad = "level_Multiplayer_MenuSlots";
        OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
    }

    public override void OnLobbyError()
    {
        base.OnLobbyError();
        OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTIONLOST, true);
        OverlayMenuNetPromptMessage.levelLoad = "level_Multiplayer_MenuSlots";
        OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
    }

    /// <summary>
    /// Online, fewer than two players means the match cannot go on, so the prompt returns to the
    /// online lobby level.
    /// </summary>
    public void OnNetGamePlayersChanged()
    {
        NetLobbyManager lobbyManager = NetLobbyManager.GetInstance();
        if (lobbyManager.IsOnline() && (lobbyManager.GetNumPlayers() < 2))
        {
            OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_NOTENOUGHPLAYERS, true);
            OverlayMenuNetPromptMessage.levelLoad = "level_Multiplayer_MenuLobby";
            OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
        }
    }

    /// <summary>
    /// Gathers active slot numbers in slot order, e.g. four slots with 0 and 2 active gives [0, 2];
    /// GetActivePlayers must equal that count or the writes overrun the array.
    /// </summary>
    public void BuildActualPlayerArray() {
    	actualPlayers = new int[MultiplayerMenuLobbyLocal2Controller.GetActivePlayers()];
        int maxPlayers = MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers();
        int aidx=0;
        for(int i=0; i<maxPlayers; i++) {
        	if(!MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i)) { continue; }
        	actualPlayers[aidx++] = i;
        }
    }

    public override void OnRemovePlayer(Player player) {
        base.OnRemovePlayer(player);
        OnNetGamePlayersChanged();
    }

    /// <summary>
    /// Runs on clients, or on the host in feedbackLoop mode. A sync applies only after every peer
    /// finishes the level change, with the null object id and a sequence newer than the last
    /// applied, so repeated or older packets are ignored; every message still reaches the base
    /// handler.
    /// </summary>
    public override bool OnHandleMessageRcvd(ushort pktSequence, NetMessage msg) 
    {
        if(NetLobbyManager.GetInstance().IsClient() || NetLobbyManager.GetInstance().debugOptions.feedbackLoop) {
            if(NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll() && countdownTimer != null &&
              (msg is TimeSyncNetMessage)) {
                TimeSyncNetMessage tsm = (TimeSyncNetMessage)msg;
                if(tsm.objId == NetworkObjID.NET_ID_NULL && pktSequence > timeSyncLastSeq) {
                    countdownTimer.StartCountDown(NetLobbyManager.GetInstance().IsClient());
                    // Subscribing only when nothing is attached keeps repeated syncs from stacking
                    // ActivateWorld calls.
                    if(countdownTimer.NotifyGo == null) {
                        countdownTimer.NotifyGo += ActivateWorld;
                    }
                    // The timer is set 1/15 s below the received value, e.g. 2.0 becomes about
                    // 1.933.
                    countdownTimer.SetTime(tsm.time-(1f/15f));
                    timeSyncLastSeq = pktSequence;
                }
            }
        }
        return base.OnHandleMessageRcvd(pktSequence, msg);;
    }

    /// <summary>
    /// Base packets need a local ball person and neither local-test nor feedback-loop mode.
    /// </summary>
    public override void OnBuildSendPackets() 
    {
        NetGameController.OnlineUserData userData = NetGameController.GetInstance().GetMyUserData();
        if(userData != null && userData.ballPerson != null && !NetLobbyManager.GetInstance().debugOptions.testLocally && !NetLobbyManager.GetInstance().debugOptions.feedbackLoop) {
            base.OnBuildSendPackets();
        }
        if(NetLobbyManager.GetInstance().IsHost()) {
            
            ushort id = NetLobbyManager.GetInstance().GetConnectManagerLocalIndex();

            if(countdownTimer != null && countdownTimer.IsCountingDown()) {
                TimeSyncNetMessage msg = MemoryPoolManager.Alloc<TimeSyncNetMessage>(id);
                msg.time = countdownTimer.GetTime();
                NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
                // The message at -1 or below is queued before stopping, so clients receive that
                // final value.
                if(msg.time <= -1) {
                    countdownTimer.StopCountDown();
                }
            }
        }
    }

    void Awake() {
    }

    public void Start()
    {
        countdownTimer = GetComponentInChildren<CountDown321Canvas>();

        base.Start();
        
        OverlayMenuBaseController overlay = OverlayMenuBaseController.GetCurrentOpenOverlay();

        // A results overlay from the previous round stays open; any other overlay is closed.
        if (overlay == null || overlay.overlayType != OverlayMenuBaseController.OverlayTypes.InNetGameResults)
        {
            OverlayMenuBaseController.CloseAll();
        }

        DisablePlayers();

        NetLobbyManager lobbyManager = NetLobbyManager.GetInstance();

        if(lobbyManager.IsOnline()) {
            OverlayMenuNetGameInfoMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_WAITINGFOROTHERS, true);
            OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetInfoMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
            
            StartCoroutine(Countdown());
        }
        else {
            countdownTimer.StartCountDown();
            countdownTimer.NotifyGo += ActivateWorld;
            Rugs.SFXController.Play("MULTIPLAYER_START_COUNTDOWN", LevelController.instance.audioSourceNoneLooping);
        }
    }

    /// <summary>
    /// Ends after starting the countdown, or without starting it if the session goes offline first.
    /// </summary>
    IEnumerator Countdown() {

        while(NetLobbyManager.GetInstance().IsOnline()) {
            if(NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll()) {

                OverlayMenuBaseController.CloseAll();

                countdownTimer.StartCountDown(NetLobbyManager.GetInstance().IsClient());
                countdownTimer.NotifyGo += ActivateWorld;
                yield break;
            }
			yield return new WaitForSeconds(1f);
		}

	}

    public virtual void ActivateWorld()
    {
        EnablePlayers();
    }

    /// <summary>
    /// Walk speed zeroed by DisablePlayers is not restored here.
    /// </summary>
    public void EnablePlayers()
    {
        foreach (BallPerson ballPerson in BallPerson.WhiteBalls)
        {
            if (ballPerson != null)
            {
                ballPerson.whiteBallController.disablePlayerControl = false;
            }
        }

        EnableBehaviours();
    }

    public void DisablePlayers()
    {
        foreach (BallPerson ballPerson in BallPerson.WhiteBalls)
        {
            if (ballPerson != null)
            {
                ballPerson.whiteBallController.disablePlayerControl = true;
                ballPerson.currentWalkSpeed = 0;
            }
        }

        DisableBehaviours();
    }

    public void EnableBehaviours()
    {
        BallPerson[] ballPeople = FindObjectsOfType<BallPerson>();
        foreach (BallPerson ballPerson in ballPeople)
        {
            ballPerson.disableBehaviours = false;
        }
    }

    /// <summary>
    /// FindObjectsOfType searches the whole scene on each call, reaching ball people outside
    /// WhiteBalls.
    /// </summary>
    public void DisableBehaviours()
    {
        BallPerson[] ballPeople = FindObjectsOfType<BallPerson>();
        foreach (BallPerson ballPerson in ballPeople)
        {
            ballPerson.disableBehaviours = true;
        }
    }
}
