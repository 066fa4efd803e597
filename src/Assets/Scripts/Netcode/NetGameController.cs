/*
 * Bridges the lobby networking layer and the pool game scene through one persistent instance.
 * NetLobbyManager calls its On* callbacks, and most of them also forward to an optional
 * NetGameModeController. It keeps a name-keyed table of OnlineUserData that links each lobby
 * Player to a slot index and to a BallPerson taken from a four-slot array.
 * UpdatePlayerBallsForLevel has to run when a level loads, to fill that array and rebind existing
 * users; players added or given an index later are bound as they arrive. On each outgoing tick,
 * OnBuildSendPackets queues any pending host overlay message and asks the local ball and the other
 * networked objects, in unique-index order, to build packets, while incoming messages are routed
 * by type or by object ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rugs;
using Rugs.XNet;
using Rugs.XNet.Matchmaking;
using Rugs.XNet.Unity;
using Rugs.XNet.Unity.UI;
using Rugs.XNet.Utility;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Rugs.XNet.Utility.PacketPriority;

public class NetGameController : MonoBehaviour
{
    /// <summary>
    /// Set only by the Awake that runs on the XNetSetupController's own object, and cleared in
    /// OnDestroy, so GetInstance returns null before registration and after teardown.
    /// </summary>
    static NetGameController instance = null;

    /// <summary>
    /// Per-user record linking a lobby Player and its name to an assigned slot, ball and name
    /// label.
    /// </summary>
    public class OnlineUserData
    {
        public string name;
        public BallPerson ballPerson;
        public bool local;
        public Player player;
        public TMP_Text textMesh;
        /// <summary>
        /// ushort.MaxValue means no slot has been assigned yet; SetPlayerBall is skipped or does
        /// nothing while it holds that value.
        /// </summary>
        public ushort whoIndex = ushort.MaxValue;
    }

    [Header("Online Settings")]
    public GameObject usernameTextResource;
    /// <summary>
    /// Keyed by Player.GetName(), so two players reporting the same name share one entry and
    /// AddNewPlayer ignores the second. Created in Awake, so lookups before Awake throw.
    /// </summary>
    protected Dictionary<string, OnlineUserData> users = null;
    /// <summary>
    /// Entry of the local user, set by AddNewPlayer when local is true. OnBuildSendPackets does
    /// nothing while it is null.
    /// </summary>
    protected OnlineUserData myUserData = null;
    NetGameModeController netGameModeController = null;
    /// <summary>
    /// Slots indexed by whoIndex, refilled for each level by UpdatePlayerBallsForLevel; a slot with
    /// no ball holds null.
    /// </summary>
    private BallPerson[] ballPeople = null;
    /// <summary>
    /// Next controller player handed to a local user in online mode. It is reset to 0 per level and
    /// per mode controller, so the first local user bound afterwards gets player 0.
    /// </summary>
    private int localPlayerIndex = 0;
    /// <summary>
    /// During teardown ResetNet passes false to ResetLevel; otherwise it passes true.
    /// </summary>
    private bool isBeingDestroyed = false;

    /// <summary>
    /// Overlay message built on the host by GenerateGUIShowMessage, then sent and cleared by the
    /// next OnBuildSendPackets, so at most one is pending.
    /// </summary>
    GUIShowMessage guiShowMessage = null;

    public NetGameController()
    {
        // Fixed at four slots, so SetPlayerBall ignores any whoIndex of 4 or more.
        ballPeople = new BallPerson[4];
    }

    public static NetGameController GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Only the host of an online lobby queues a message, and a call made while one is still
    /// pending is dropped. For example, with a kResults message waiting, a kRandomResults call does
    /// nothing until OnBuildSendPackets clears the field. scores must not be null; both arrays are
    /// copied with ToArray, so later changes by the caller do not alter what is sent.
    /// </summary>
    public void GenerateGUIShowMessage(GUIShowMessage.OverlayType ot, int[] scores, int[] wins = null)
    {
        if (guiShowMessage == null && NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsHost())
        {
            guiShowMessage = MemoryPoolManager.Alloc<GUIShowMessage>(ushort.MaxValue);
            guiShowMessage.overlayType = ot;
            guiShowMessage.scores = scores.ToArray();
            if (wins != null)
                guiShowMessage.wins = wins.ToArray();
            else
                guiShowMessage.wins = null;
        }
    }

    /// <summary>
    /// Resetting localPlayerIndex means the next local user bound in online mode takes controller
    /// player 0 again.
    /// </summary>
    public void SetNetGameModeController(NetGameModeController controller)
    {
        netGameModeController = controller;
        localPlayerIndex = 0;
    }

    public NetGameModeController GetNetGameModeController()
    {
        return netGameModeController;
    }

    public virtual void OnLobbyUpdate()
    {
        if (netGameModeController != null)
        {
            netGameModeController.OnLobbyUpdate();
        }
    }

    public virtual void OnLobbyExit()
    {
        if (netGameModeController != null)
        {
            netGameModeController.OnLobbyExit();
        }
    }

    public virtual void OnLobbyError()
    {
        if (netGameModeController != null)
        {
            netGameModeController.OnLobbyError();
        }
    }

    /// <summary>
    /// A second Awake after registration returns without disabling itself; only the
    /// XNetSetupController's own object becomes the instance. The users table is created before
    /// registering with NetLobbyManager, so callbacks arriving after registration find it ready.
    /// </summary>
    public void Awake()
    {
        if (instance != null)
        {
            return;
        }

        // GetInstance creates a NetGameController (it's set to DontDestroyOnLoad)
        // But if it's being loaded, it migh result in double instances being created.
        // Just disable it.
        if (XNetSetupController.GetInstance().gameObject != gameObject)
        {
            Debug.Log("NetGameModeController Awake is getting called from a duplicate gameobject that will be removed. Skip it");
            this.enabled = false;
            return;
        }

        instance = this;
        isBeingDestroyed = false;
        users = new Dictionary<string, OnlineUserData>();
        NetLobbyManager.GetInstance().SetNetGameController(this);
        // Keeps this object and the user table across scene loads; per-level ball state is rebuilt
        // by UpdatePlayerBallsForLevel instead.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Clears per-level network state: the lobby level, the NetworkObjID unique ID counter so IDs
    /// restart, the local player counter and any unsent overlay message. The users table survives.
    /// </summary>
    public void ResetNet()
    {
        NetLobbyManager.GetInstance().ResetLevel(!isBeingDestroyed);
        NetworkObjID.ResetUniqueIDCounter();
        localPlayerIndex = 0;
        guiShowMessage = null;
    }

    /// <summary>
    /// Only the registered instance resets networking; duplicate objects disabled in Awake return
    /// here without touching the live instance's state.
    /// </summary>
    public void OnDestroy()
    {
        if (instance != this)
        {
            return;
        }
        // Set before ResetNet so that ResetLevel receives false during teardown.
        isBeingDestroyed = true;
        ResetNet();
        instance = null;
    }

    public OnlineUserData GetMyUserData()
    {
        return myUserData;
    }

    /// <summary>
    /// Looks up by the player's name, so it returns null for a player not yet added or already
    /// removed; p must not be null.
    /// </summary>
    public OnlineUserData GetDataForPlayer(Player p)
    {
        OnlineUserData userData = null;
        users.TryGetValue(p.GetName(), out userData);
        return userData;
    }

    /// <summary>
    /// Linear scan comparing ball references. When nothing matches, FirstOrDefault yields a default
    /// pair with null key and value, which the Equals check detects and turns into null.
    /// </summary>
    public OnlineUserData GetDataForBallPerson(BallPerson bp)
    {
        var element = users.FirstOrDefault(x => x.Value.ballPerson == bp);
        if (element.Equals(default(KeyValuePair<string, OnlineUserData>)))
        {
            return null;
        }

        return element.Value;
    }

    /// <summary>
    /// Returns a new list, so later adds or removes do not change it, although the OnlineUserData
    /// objects are shared.
    /// </summary>
    public List<OnlineUserData> GetPlayerList()
    {
        return users.Values.ToList();
    }

    /// <summary>
    /// Order of steps: reset the lobby level, hide every passed ball, fill ballPeople by lobby
    /// type, and reactivate filled slots with control off and a name label. It then rebinds users
    /// by whoIndex with force, NetInits balls by unique index, applies colours and hats, and
    /// finally NetInits the remaining network objects.
    /// </summary>
    public void UpdatePlayerBallsForLevel(BallPerson[] balls)
    {
        NetLobbyManager.GetInstance().ResetLevel(true);

        for (int i = 0; i < balls.Length; ++i)
        {
            // Every passed ball is hidden first; only those placed in ballPeople are shown again
            // below, so surplus balls stay inactive.
            balls[i].gameObject.SetActive(false);
        }

        if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
        {
            // Online: slot i takes balls[i], so with three balls slots 0 to 2 are filled and slot
            // 3 is null. PlayerIndex is 1-based, and each ball starts remote and disabled until
            // SetPlayerBall binds a user to it.
            for (int i = 0; i < ballPeople.Length; ++i)
            {
                if (i < balls.Length)
                {
                    balls[i].whiteBallController.PlayerIndex = (i + 1);
                    ballPeople[i] = balls[i];
                    ballPeople[i].IsLocal = false;
                    ballPeople[i].whiteBallController.DisableThisBall();
                }
                else
                {
                    ballPeople[i] = null;
                }
            }
        }
        else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
        {
#pragma warning disable 0162
            // Local: balls are consumed in order for active lobby positions only. With players 0
            // and 2 active, slot 0 gets balls[0], slot 1 is null and slot 2 gets balls[1], so
            // balls must hold at least as many entries as there are active players.
            int ballIdx = 0;
            for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); ++i)
            {
                if (!MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i))
                {
                    ballPeople[i] = null;
                }
                else
                {
                    balls[ballIdx].whiteBallController.PlayerIndex = (i + 1);
                    ballPeople[i] = balls[ballIdx];
                    ++ballIdx;
                    ballPeople[i].IsLocal = false;
                    ballPeople[i].whiteBallController.DisableThisBall();
                }
            }
#pragma warning restore 0162
        }

        // Player control stays off here; SetPlayerBall turns it on for slots that get a user. The
        // instantiated label under spriteContainer is the TMP_Text that SetPlayerBall later finds
        // with GetComponentInChildren.
        for (int i = 0; i < ballPeople.Length; ++i)
        {
            BallPerson bp = ballPeople[i];
            if (bp != null)
            {
                bp.gameObject.SetActive(true);
                bp.whiteBallController.disablePlayerControl = true;

                Instantiate(usernameTextResource, bp.spriteContainer.transform, false);
            }
        }

        // Force is needed because users may still point at balls from the previous level. Users
        // without a slot sort last and fall through SetPlayerBall's bounds check. In online mode,
        // this order also decides which local user takes controller player 0.
        List<KeyValuePair<string, OnlineUserData>> userList = new List<KeyValuePair<string, OnlineUserData>>(users.OrderBy(x => x.Value.whoIndex));
        foreach (KeyValuePair<string, OnlineUserData> kv in userList)
        {
            SetPlayerBall(kv.Value, kv.Value.whoIndex, true);
        }

        // Sort the net objects by unique ID. This is the same order on server and client.
        BallPerson[] ballObjects = (BallPerson[])FindObjectsOfType(typeof(BallPerson));
        // Balls get NetInit first. Removing each ball's NetworkObjID from the second list leaves
        // only non-ball objects for the final loop, so no object is initialized twice.
        List<BallPerson> sortedObjects = new List<BallPerson>(ballObjects.OrderBy(x => x.GetUniqueBallObjIndex()));
        NetworkObjID[] netObjects = (NetworkObjID[])FindObjectsOfType(typeof(NetworkObjID));
        List<NetworkObjID> sortedNetObjects = new List<NetworkObjID>(netObjects.OrderBy(x => x.GetUniqueBallObjIndex()));
        for (int i = 0; i < sortedObjects.Count; ++i)
        {
            sortedObjects[i].NetInit();
            sortedNetObjects.Remove(sortedObjects[i].GetComponent<NetworkObjID>());
        }

        if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
        {
            // Online colours follow a count of qualifying balls rather than array position. A ball
            // missing its controller or colour ident is skipped and uses up no table entry, so the
            // next qualifying ball takes that colour.
            int playerIdx = 0;
            for (int i = 0; i < balls.Length; ++i)
            {
                if (balls[i] != null && balls[i].whiteBallController != null && balls[i].netPlayerColourIdent != null)
                {
                    balls[i].SetNetIdent(MultiplayerMenuLevelData.sPlayerColorsRef[playerIdx],
                                                 MultiplayerMenuLevelData.sPlayerHatsRef[playerIdx],
                                                 MultiplayerMenuLevelData.sPlayerHatOffset[playerIdx],
                                                 MultiplayerMenuLevelData.sPlayerTeamCue[playerIdx],
                                                 MultiplayerMenuLevelData.sPlayerTeamSpotlight[playerIdx],
                                                 playerIdx + 1);
                    ++playerIdx;
                }
            }
        }
        else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
        {
#pragma warning disable 0162
            // Local: the identity tables are indexed by lobby position i, so player 2 keeps player
            // 2's colour even when its ball is balls[1].
            int ballIdx = 0;
            for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); ++i)
            {
                if (!MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i))
                {
                    continue;
                }

                balls[ballIdx].SetNetIdent(MultiplayerMenuLevelData.sPlayerColorsRef[i],
                                             MultiplayerMenuLevelData.sPlayerHatsRef[i],
                                             MultiplayerMenuLevelData.sPlayerHatOffset[i],
                                             MultiplayerMenuLevelData.sPlayerTeamCue[i],
                                             MultiplayerMenuLevelData.sPlayerTeamSpotlight[i],
                                             i + 1);
                ++ballIdx;
            }
#pragma warning restore 0162
        }

        // Non-ball network objects are initialized last, after the ball identities are set.
        for (int i = 0; i < sortedNetObjects.Count; ++i)
        {
            sortedNetObjects[i].GetNetObject().NetInit();
        }
    }

    /// <summary>
    /// For each user, in whoIndex order, enables or disables the ball at balls[whoIndex] and stores
    /// the third argument unchanged in disablePlayerControl. Every user needs a whoIndex inside
    /// balls; ushort.MaxValue would index out of range.
    /// </summary>
    public void ActivateBallsWithUsers(BallPerson[] balls, bool active, bool enablePlayerControl)
    {
        List<KeyValuePair<string, OnlineUserData>> userList = new List<KeyValuePair<string, OnlineUserData>>(users.OrderBy(x => x.Value.whoIndex));
        foreach (KeyValuePair<string, OnlineUserData> kv in userList)
        {
            BallPerson bp = balls[kv.Value.whoIndex];
            if (active)
            {
                bp.whiteBallController.EnableThisBall();
            }
            else
            {
                bp.whiteBallController.DisableThisBall();
            }
            bp.whiteBallController.disablePlayerControl = enablePlayerControl;
        }
    }

    /// <summary>
    /// Empties the table but leaves myUserData as it was.
    /// </summary>
    internal void ClearAllPlayers()
    {
        users.Clear();
    }


    /// <summary>
    /// Adds a user once per name; a repeated name is ignored even if its flags differ. With a real
    /// whoIndex the ball is bound at once without force, which needs ballPeople to hold the level's
    /// balls already; otherwise binding waits for UpdatePlayerBallsForLevel or OnAssignWhoIndex.
    /// </summary>
    public virtual void AddNewPlayer(string name, bool local, Player p, ushort whoIndex)
    {
        if (!users.ContainsKey(name))
        {
            OnlineUserData userData = new OnlineUserData();
            userData.name = name;
            userData.local = local;
            userData.player = p;
            userData.whoIndex = whoIndex;
            if (local)
            {
                // A later local user replaces the earlier one here.
                myUserData = userData;
            }

            if (whoIndex != ushort.MaxValue)
            {
                SetPlayerBall(userData, whoIndex, false);
            }

            users.Add(name, userData);
        }
    }

    /// <summary>
    /// Binds a user to the ball in slot whoIndex and sets it up as local or remote. Without force,
    /// a user that already has a ball keeps it; an index of 4 or more, or an empty slot, leaves the
    /// user unchanged. Local users get firing, a controller player and camera focus; remote users
    /// get a PoolPanicPlayer(-1).
    /// </summary>
    private void SetPlayerBall(OnlineUserData user, ushort whoIndex, bool force)
    {
        if (user.ballPerson == null || force == true)
        {
            if (whoIndex < ballPeople.Length)
            {
                user.ballPerson = ballPeople[whoIndex];
                if (user.ballPerson != null)
                {
                    user.ballPerson.whiteBallController.disablePlayerControl = false;
                    // Focused aiming is turned off only for remote users.
                    user.ballPerson.whiteBallController.disableFocusedAiming = !user.local;
                    user.ballPerson.IsLocal = user.local;
                    user.textMesh = user.ballPerson.spriteContainer.GetComponentInChildren<TMP_Text>();
                    if (user.textMesh != null)
                    {
                        user.textMesh.text = user.name;
                        // The label colour comes from the same per-slot colour table, so whoIndex
                        // must also be within that table.
                        user.textMesh.color = MultiplayerMenuLevelData.sPlayerColorsRef[whoIndex];
                    }
                    user.ballPerson.whiteBallController.EnableThisBall();
                    if (user.ballPerson.whiteBallController != null && user.local == true)
                    {
                        user.ballPerson.whiteBallController.disableFire = false;
                        if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
                        {
                            // Online: local users take controller players in the order they are
                            // bound, so the first after a reset gets player 0 and a second gets
                            // player 1, through the post-increment.
                            user.ballPerson.whiteBallController.player = PoolPanicGame.Instance.playerManager.GetPlayer(localPlayerIndex++);
                        }
                        else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
                        {
                            // Local: the controller player follows the slot, and PlayerIndex is
                            // set to whoIndex + 1, matching the 1-based numbering in
                            // UpdatePlayerBallsForLevel.
                            user.ballPerson.whiteBallController.player = PoolPanicGame.Instance.playerManager.GetPlayer(whoIndex);
                            user.ballPerson.whiteBallController.PlayerIndex = (whoIndex + 1);
                        }

                        user.ballPerson.CameraFocusStart(false);
                    }
                    else
                    {
                        user.ballPerson.whiteBallController.player = new PoolPanicPlayer(-1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Records the player without a slot (ushort.MaxValue), so no ball is bound until
    /// OnAssignWhoIndex runs; the mode controller is told only after the entry exists.
    /// </summary>
    public virtual void OnAddNewPlayer(bool local, Player player)
    {
        AddNewPlayer(player.GetName(), local, player, ushort.MaxValue);

        if (netGameModeController != null)
        {
            netGameModeController.OnAddNewPlayer(local, player);
        }
    }

    /// <summary>
    /// Matches users by Player reference, not by name, and updates every matching entry. Assigning
    /// ushort.MaxValue only clears the stored index and keeps the current ball, and a ball already
    /// bound is not replaced because force is false.
    /// </summary>
    public virtual void OnAssignWhoIndex(Player p, ushort whoIndex)
    {
        foreach (KeyValuePair<string, OnlineUserData> kv in users)
        {
            OnlineUserData value = kv.Value;
            if (value.player == p)
            {
                value.whoIndex = whoIndex;

                if (whoIndex != ushort.MaxValue)
                {
                    SetPlayerBall(value, whoIndex, false);
                }
            }
        }

        if (netGameModeController != null)
        {
            netGameModeController.OnAssignWhoIndex(p, whoIndex);
        }
    }

    /// <summary>
    /// The mode controller is notified before the entry is removed, so GetDataForPlayer still finds
    /// the player during that call. The label is then blanked, the ball and index are detached, and
    /// the entry is removed.
    /// </summary>
    public virtual void OnRemovePlayer(Player player)
    {
        if (netGameModeController != null)
        {
            netGameModeController.OnRemovePlayer(player);
        }

        string username = player.GetName();
        if (users.ContainsKey(username))
        {
            OnlineUserData value = null;
            users.TryGetValue(username, out value);
            if (value.textMesh != null)
            {
                value.textMesh.text = string.Empty;
            }
            value.ballPerson = null;
            value.whoIndex = ushort.MaxValue;
            users.Remove(username);
        }
    }

    /// <summary>
    /// Routing order: the mode controller goes first and claims a message by returning true. Spawn
    /// messages, overlay show messages and overlay hide messages are handled next. Any other
    /// message goes to the registered net object with its objId and is dropped if none is
    /// registered.
    /// </summary>
    public virtual void OnHandleMessageRcvd(ushort pktSequence, NetMessage msg)
    {
        if (netGameModeController != null && netGameModeController.OnHandleMessageRcvd(pktSequence, msg))
        {
            return;
        }
        else if (msg is BallPersonSpawnMessage)
        {
            BallPersonSpawnMessage msgTyped = (BallPersonSpawnMessage)msg;
            // A spawn for an ID already registered is ignored, so a repeated message does not
            // create a second ball. A new ball gets a NetworkObjID component, is reset, and then
            // takes the sender's unique ID.
            if (NetLobbyManager.GetInstance().FindRegisteredNetObject(msgTyped.uniqueID) == null)
            {
                if (LevelController.instance != null)
                {
                    BallPerson bp = LevelController.instance.CreateBallSimple(new Vector3(msgTyped.x, 0, msgTyped.z), msgTyped.ballType, -1, true);
                    NetworkObjID noi = (NetworkObjID)bp.gameObject.AddComponent(typeof(NetworkObjID));
                    bp.NetReset();
                    bp.NetInitWithID(msgTyped.uniqueID);
                }
                else
                {
                    Result.LogOutput(Result.eLogType.kWarning, "Tried to create ball without a level controller instance!", CoreBase.eModule.kAll);
                }
            }
        }
        else if (msg is GUIShowMessage)
        {
            // Names come from the current lobby's players in lobby order and are passed to the
            // results menu alongside the scores.
            List<Player> players = Core.GetInstance().GetMatchmaking().GetCurrentLobby().GetPlayers();
            string[] p_names = new string[players.Count];
            for (int j = 0; j < players.Count; j++)
            {
                p_names[j] = players[j].GetName();
            }
            // Open overlays close first, so a message with an overlay type other than the two
            // results kinds only closes menus.
            OverlayMenuBaseController.CloseAll();
            GUIShowMessage castedMsg = (GUIShowMessage)msg;
            if (castedMsg.overlayType == GUIShowMessage.OverlayType.kResults)
            {
                OverlayMenuInNetGameResults menu = (OverlayMenuInNetGameResults)OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InNetGameResults, PoolPanicGame.Instance.playerManager.GetPlayer(0));
                menu.SetData(p_names, castedMsg.scores);
            } 
            else if (castedMsg.overlayType == GUIShowMessage.OverlayType.kRandomResults)
            {
                OverlayMenuInNetGameRandomResults menu = (OverlayMenuInNetGameRandomResults)OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InNetGameRandomResults, PoolPanicGame.Instance.playerManager.GetPlayer(0));
                menu.SetData(p_names, castedMsg.wins, castedMsg.scores);
            } 
        }
        else if (msg is GUIHideMessage)
        {
            OverlayMenuBaseController.CloseAll();
        }
        else
        {
            INetMessageHandler netObj = NetLobbyManager.GetInstance().FindRegisteredNetObject(msg.objId);
            if (netObj != null)
            {
                netObj.NetHandleMsg(pktSequence, msg);
            }
        }
    }

    /// <summary>
    /// Runs only once a local user exists. The pending overlay message goes out at high priority
    /// and is cleared. The local ball builds packets when recording, or when neither testLocally
    /// nor feedbackLoop is set. Every networked object then builds its packets in unique index
    /// order.
    /// </summary>
    public virtual void OnBuildSendPackets()
    {
        if (myUserData != null)
        {
            if (netGameModeController != null)
            {
                netGameModeController.OnBuildSendPackets();
            }

            if (guiShowMessage != null)
            {
                NetLobbyManager.GetInstance().AddPriorityMessage(guiShowMessage, Priority.kHigh);
                guiShowMessage = null;
            }

            if (NetLobbyManager.GetInstance().debugOptions.packetRecordMode == PacketRecorder.Mode.kRecording ||
                (!NetLobbyManager.GetInstance().debugOptions.testLocally && !NetLobbyManager.GetInstance().debugOptions.feedbackLoop))
            {
                if (myUserData.ballPerson != null)
                {
                    myUserData.ballPerson.NetBuildPkts();
                }
            }

            NetworkObjID[] objects = (NetworkObjID[])FindObjectsOfType(typeof(NetworkObjID));
            List<NetworkObjID> sortedObjects = new List<NetworkObjID>(objects.OrderBy(x => x.GetUniqueBallObjIndex()));
            foreach (NetworkObjID noi in sortedObjects)
            {
                INetMessageHandler messageHandler = noi.GetNetObject();
                // White ball people are skipped here, so the local white ball is sent only through
                // myUserData above.
                if (messageHandler is BallPerson)
                {
                    BallPerson bp = (BallPerson)messageHandler;
                    if (bp.ballPersonType == BallPerson.BallPersonType.White)
                    {
                        continue;
                    }
                }
                messageHandler.NetBuildPkts();
            }
        }
    }

    /// <summary>
    /// Returns false when no mode controller is set.
    /// </summary>
    public virtual bool OnLobbyFound(List<Lobby> lobbies)
    {
        if (netGameModeController != null)
        {
            return netGameModeController.OnLobbyFound(lobbies);
        }
        return false;
    }

    /// <summary>
    /// The local ball's network state is reset on entering a lobby, before the mode controller's
    /// handler runs.
    /// </summary>
    public virtual void OnLobbyEnter()
    {
        if (myUserData != null && myUserData.ballPerson != null)
        {
            myUserData.ballPerson.NetReset();
        }

        if (netGameModeController != null)
        {
            netGameModeController.OnLobbyEnter();
        }
    }

    /// <summary>
    /// Mode controller options are added first. At the kPre stage only, four root entries then show
    /// name, X/Z position and state for the users at positions 0 to 3 in the table, read each time
    /// a getter runs.
    /// </summary>
    public virtual void OnAddDebugOptions(NetGameModeController.DebugMenuStage stage)
    {
        if (netGameModeController != null)
        {
            netGameModeController.OnAddDebugOptions(stage);
        }

        if (stage == NetGameModeController.DebugMenuStage.kPre)
        {
            DebugMenu debugMenu = XNetSetupController.GetInstance().GetDebugMenu();
            DebugMenuItemString wb0 = new DebugMenuItemString(debugMenu.GetRootMenu());
            wb0.name = "White Ball 0";
            // Shows N/A while the table has fewer than one user. ElementAt follows the
            // dictionary's enumeration order, not whoIndex, and the delegate reads the live users
            // field.
            wb0.getter = delegate ()
            {
                if (users.Count < 1)
                {
                    return "N/A";
                }

                OnlineUserData userData = users.ElementAt(0).Value;
                if (userData.ballPerson != null)
                {
                    Vector3 pos = userData.ballPerson.rb.transform.position;
                    return userData.name + " " + "X: " + pos.x + " " + "Z: " + pos.z + " " + "State: " + userData.ballPerson.ballPersonState;
                }
                else
                {
                    return "N/A - No ballPerson";
                }
            };
            DebugMenuItemString wb1 = new DebugMenuItemString(debugMenu.GetRootMenu());
            wb1.name = "White Ball 1";
            // Same read as White Ball 0, for the second table entry; the two getters below use the
            // third and fourth.
            wb1.getter = delegate ()
            {
                if (users.Count < 2)
                {
                    return "N/A";
                }

                OnlineUserData userData = users.ElementAt(1).Value;
                if (userData.ballPerson != null)
                {
                    Vector3 pos = userData.ballPerson.rb.transform.position;
                    return userData.name + " " + "X: " + pos.x + " " + "Z: " + pos.z + " " + "State: " + userData.ballPerson.ballPersonState;
                }
                else
                {
                    return "N/A - No ballPerson";
                }
            };
            DebugMenuItemString wb2 = new DebugMenuItemString(debugMenu.GetRootMenu());
            wb2.name = "White Ball 2";
            wb2.getter = delegate ()
            {
                if (users.Count < 3)
                {
                    return "N/A";
                }

                OnlineUserData userData = users.ElementAt(2).Value;
                if (userData.ballPerson != null)
                {
                    Vector3 pos = userData.ballPerson.rb.transform.position;
                    return userData.name + " " + "X: " + pos.x + " " + "Z: " + pos.z + " " + "State: " + userData.ballPerson.ballPersonState;
                }
                else
                {
                    return "N/A - No ballPerson";
                }
            };
            DebugMenuItemString wb3 = new DebugMenuItemString(debugMenu.GetRootMenu());
            wb3.name = "White Ball 3";
            wb3.getter = delegate ()
            {
                if (users.Count < 4)
                {
                    return "N/A";
                }

                OnlineUserData userData = users.ElementAt(3).Value;
                if (userData.ballPerson != null)
                {
                    Vector3 pos = userData.ballPerson.rb.transform.position;
                    return userData.name + " " + "X: " + pos.x + " " + "Z: " + pos.z + " " + "State: " + userData.ballPerson.ballPersonState;
                }
                else
                {
                    return "N/A - No ballPerson";
                }
            };
        }
    }
}
