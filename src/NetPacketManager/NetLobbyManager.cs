/*
 * Runs the game's networked session as a lazily created singleton. It drives matchmaking lobby
 * calls (create, search, join, leave), turns lobby membership changes into connections through
 * NetConnectionManager, and moves packets over a UDP socket. Update adds up frame time and, once
 * per connection-manager tick, does the following in order: updates connections, reads and parses
 * incoming packets, lets registered net objects update, resends unacknowledged packets, finishes a
 * pending leave and builds outgoing packets from the priority queue. The host sends one batch of
 * queued messages to every other player under a shared sequence number, while a client sends only
 * to the host. A host-driven level change is coordinated through per-slot ChangeLevelType states
 * and global messages. LobbyOptions and DebugOptions, both editable from a debug menu, switch
 * reliability, keep-alive, simulated loss, delay, loopback and packet recording.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using Rugs;
using Rugs.XNet;
using Rugs.XNet.Unity;
using Rugs.XNet.Unity.UI;
using Rugs.XNet.Matchmaking;
using Rugs.XNet.Transport;
using Rugs.XNet.Utility;
using Matchmaking = Rugs.XNet.Matchmaking;
using LobbyMessages = Rugs.XNet.Matchmaking.LobbyMessages;

/// <summary>
/// Callers reach the one instance through GetInstance. The private constructor runs Init, which
/// sizes every per-player and per-object array from the lobbyOptions values present at that moment.
/// Init runs only from the constructor, so later changes to maxPlayers or maxSyncObjects do not
/// resize those arrays.
/// </summary>
public class NetLobbyManager
{
    /// <summary>
    /// Base for option sets that are copied in and out as a whole. The lock flag only matters where
    /// a subclass's Set checks IsLocked: LobbyOptions uses it to keep its sizing fields, while
    /// DebugOptions.Set ignores it.
    /// </summary>
    public abstract class LockableDataClass<T>
    {
        private bool locked = false;

        public abstract void Set(T value);
        public abstract void Get(ref T data);
        /// <summary>
        /// Implementations return true when any field of data differs from this instance, so true
        /// means "changed", not "equal".
        /// </summary>
        public abstract bool Compare(T data);

        protected LockableDataClass()
        {
        }

        public virtual bool IsLocked()
        {
            return locked;
        }
        
        /// <summary>
        /// Lock(true) only freezes the fields a subclass's Set chooses to guard. It does not stop
        /// direct field writes, such as the ones the debug menu setters make.
        /// </summary>
        public virtual void Lock(bool enable)
        {
            locked = enable;
        }
    }
    
    /// <summary>
    /// Network settings for the session. Init reads maxPlayers and maxSyncObjects to size arrays
    /// and buffers, so those two only take effect if they are set before the singleton is created.
    /// </summary>
    [Serializable]
    public class LobbyOptions : LockableDataClass<LobbyOptions>
    {
        /// <summary>
        /// Also the slot count for reliable delivery, packet ordering and level-change state.
        /// Connection indices at or above it fall back to slot 0 in the reliable-delivery calls.
        /// </summary>
        public ushort maxPlayers = 4;
        /// <summary>
        /// Passed to ReliableDelivery.DoResends on every tick while ensureReliableDelivery is on.
        /// </summary>
        public int resendUnackedTicks = 4;
        public ushort maxSyncObjects = 256;

        /// <summary>
        /// Packet-level reliability: acks are read from each received packet and every sent packet
        /// is handed to ReliableDelivery for possible resends. ensureReliableDeliveryOld works
        /// instead through kDelivery messages written into the packet body. The two flags are
        /// checked independently.
        /// </summary>
        public bool ensureReliableDelivery = true;
        public bool ensureReliableDeliveryOld = false;
        
        /// <summary>
        /// Copied into the connection manager at the start of every Update, together with
        /// clockSync, so menu changes apply on the next frame.
        /// </summary>
        public bool sendKeepAlive = true;
        public bool kickDeadClients = false;

        public bool clockSync = true;

        public LobbyOptions()
        {
        }

        /// <summary>
        /// Copies every field from value. The exception is maxPlayers and maxSyncObjects, which are
        /// left unchanged while this instance is locked, because arrays have already been sized
        /// from them.
        /// </summary>
        public override void Set(LobbyOptions value)
        {
            if (!IsLocked())
            {
                maxPlayers = value.maxPlayers;
                maxSyncObjects = value.maxSyncObjects;
            }

            resendUnackedTicks = value.resendUnackedTicks;
            ensureReliableDelivery = value.ensureReliableDelivery;
            ensureReliableDeliveryOld = value.ensureReliableDeliveryOld;

            sendKeepAlive = value.sendKeepAlive;
            kickDeadClients = value.kickDeadClients;

            clockSync = value.clockSync;
        }

        /// <summary>
        /// Writes every field into an instance the caller already holds, so data must be non-null.
        /// </summary>
        public override void Get(ref LobbyOptions data)
        {
            data.maxPlayers = maxPlayers;
            data.maxSyncObjects = maxSyncObjects;
            data.resendUnackedTicks = resendUnackedTicks;
            data.ensureReliableDelivery = ensureReliableDelivery;
            data.ensureReliableDeliveryOld = ensureReliableDeliveryOld;
            data.sendKeepAlive = sendKeepAlive;
            data.kickDeadClients = kickDeadClients;
            data.clockSync = clockSync;
        }

        /// <summary>
        /// Example: two instances that match except for resendUnackedTicks (4 against 6) return
        /// true; identical instances return false.
        /// </summary>
        public override bool Compare(LobbyOptions data)
        {
            return data.maxPlayers != maxPlayers ||
                   data.maxSyncObjects != maxSyncObjects ||
                   data.resendUnackedTicks != resendUnackedTicks ||
                   data.ensureReliableDelivery != ensureReliableDelivery ||
                   data.ensureReliableDeliveryOld != ensureReliableDeliveryOld ||
                   data.sendKeepAlive != sendKeepAlive ||
                   data.kickDeadClients != kickDeadClients ||
                   data.clockSync != clockSync;
        }
    }

    /// <summary>
    /// Selects a debug data graph. The first six values follow the graph indices used in
    /// DebugAddSamplesToGraph: 0 packets, 1 messages, 2 per-type message counts, 3 byte sizes, 4
    /// RTT in ticks, 5 RTT in ms. kNone comes last and is the default.
    /// </summary>
    public enum DebugGraphType
    {
        kPackets,
        kMessages,
        kMessageType,
        kPacketSize,
        kRTT,
        kRTTMs,
        kNone,
    }

    /// <summary>
    /// Fault-injection and diagnostic switches. The send and receive paths read most of them on
    /// every tick, so a changed field takes effect on the next network tick.
    /// </summary>
    [Serializable]
    public class DebugOptions : LockableDataClass<DebugOptions>
    {
        public DebugGraphType drawDataGraphDebug = DebugGraphType.kNone;
        public int maxPacketDelayInTicks = 60;

        /// <summary>
        /// When set, each tick runs SendAndRecvLocal in place of the connection, receive, object
        /// update and send steps. Outgoing packets are fed straight back into the parser.
        /// </summary>
        public bool testLocally = false;

        /// <summary>
        /// Lets BuildAndSendData run with only one known player, and makes the host include itself
        /// among the destinations.
        /// </summary>
        public bool feedbackLoop = false;
        /// <summary>
        /// These stop connection messages, or game messages, from being written and from being
        /// handled. Global and delivery messages are unaffected.
        /// </summary>
        public bool blockConnectMessages = false;
        public bool blockGameMessages = false;
        /// <summary>
        /// invalidPacket puts extra characters in front of each outgoing header. invalidMessage
        /// writes a bogus header and junk into the body, and is cleared automatically when
        /// invalidPacket is also set.
        /// </summary>
        public bool invalidPacket = false;
        public bool invalidMessage = false;

        public bool drawAckDebugGraph = false;
        public bool drawAckDebugGraphRecvd = false;
        /// <summary>
        /// The debug menu setter keeps this within 0 to maxPlayers-1 by wrapping out-of-range
        /// values.
        /// </summary>
        public ushort ackDebugGraphPlayer = 0;

        public bool drawPriorityPools = false;
        public PacketPriority.Priority drawPriorityPoolType = PacketPriority.Priority.kVeryLow;

        /// <summary>
        /// Simulated loss percentages used by SendToPlayer and ReceiveData. The menu keeps them
        /// within 0 to 99, and the loss code clamps them to 0 to 100.
        /// </summary>
        public int sendPacketLossPercent = 0;
        public int recvPacketLossPercent = 0;

        /// <summary>
        /// Routes outgoing packets through packetDelayBuffer. BuildAndSendData releases at most one
        /// buffered packet per tick.
        /// </summary>
        public bool delayPackets = false;

        /// <summary>
        /// The requested recorder mode. Update pushes it to the recorder only when it differs from
        /// lastPacketRecorderMode.
        /// </summary>
        public PacketRecorder.Mode packetRecordMode = PacketRecorder.Mode.kNone;

        public float predictionTime = 0f;
        /// <summary>
        /// A one-shot request. AddWriteBufferMsgOverrun consumes it by clearing it and flooding the
        /// priority queue.
        /// </summary>
        public bool oversizedMessageData = false;

        /// <summary>
        /// Caps how many packet rounds BuildAndSendData and SendAndRecvLocal produce in one tick.
        /// On the host, whatever is still queued at the cap is cleared.
        /// </summary>
        public int maxPacketSendsPerTick = 2;

        public DebugOptions()
        {
        }

        /// <summary>
        /// Copies every field, drawDataGraphDebug included, without checking the lock.
        /// </summary>
        public override void Set(DebugOptions value)
        {
            maxPacketDelayInTicks = value.maxPacketDelayInTicks;
            testLocally = value.testLocally;
            feedbackLoop = value.feedbackLoop;
            blockConnectMessages = value.blockConnectMessages;
            blockGameMessages = value.blockGameMessages;

            invalidPacket = value.invalidPacket;
            invalidMessage = value.invalidMessage;
            drawAckDebugGraph = value.drawAckDebugGraph;
            drawAckDebugGraphRecvd = value.drawAckDebugGraphRecvd;
            ackDebugGraphPlayer = value.ackDebugGraphPlayer;

            drawPriorityPools = value.drawPriorityPools;
            drawPriorityPoolType = value.drawPriorityPoolType;

            drawDataGraphDebug = value.drawDataGraphDebug;

            sendPacketLossPercent = value.sendPacketLossPercent;
            recvPacketLossPercent = value.recvPacketLossPercent;

            delayPackets = value.delayPackets;

            packetRecordMode = value.packetRecordMode;

            predictionTime = value.predictionTime;

            oversizedMessageData = value.oversizedMessageData;

            maxPacketSendsPerTick = value.maxPacketSendsPerTick;
        }

        /// <summary>
        /// Writes every field into the caller's existing instance, so data must be non-null.
        /// </summary>
        public override void Get(ref DebugOptions data)
        {
            data.maxPacketDelayInTicks = maxPacketDelayInTicks;
            data.testLocally = testLocally;
            data.feedbackLoop = feedbackLoop;
            data.blockConnectMessages = blockConnectMessages;
            data.blockGameMessages = blockGameMessages;

            data.invalidPacket = invalidPacket;
            data.invalidMessage = invalidMessage;
            data.drawAckDebugGraph = drawAckDebugGraph;
            data.drawAckDebugGraphRecvd = drawAckDebugGraphRecvd;
            data.ackDebugGraphPlayer = ackDebugGraphPlayer;

            data.drawPriorityPools = drawPriorityPools;
            data.drawPriorityPoolType = drawPriorityPoolType;

            data.drawDataGraphDebug = drawDataGraphDebug;

            data.sendPacketLossPercent = sendPacketLossPercent;
            data.recvPacketLossPercent = recvPacketLossPercent;

            data.delayPackets = delayPackets;
            
            data.packetRecordMode = packetRecordMode;

            data.predictionTime = predictionTime;

            data.oversizedMessageData = oversizedMessageData;

            data.maxPacketSendsPerTick = maxPacketSendsPerTick;
        }

        /// <summary>
        /// Returns true when any field differs. predictionTime is compared with exact float
        /// inequality, so any float value that is not identical counts as a change.
        /// </summary>
        public override bool Compare(DebugOptions data)
        {
            return data.maxPacketDelayInTicks != maxPacketDelayInTicks ||
                   data.testLocally != testLocally ||
                   data.feedbackLoop != feedbackLoop ||
                   data.blockConnectMessages != blockConnectMessages ||
                   data.blockGameMessages != blockGameMessages ||

                   data.invalidPacket != invalidPacket ||
                   data.invalidMessage != invalidMessage ||
                   data.drawAckDebugGraph != drawAckDebugGraph ||
                   data.drawAckDebugGraphRecvd != drawAckDebugGraphRecvd ||
                   data.ackDebugGraphPlayer != ackDebugGraphPlayer ||

                   data.drawPriorityPools != drawPriorityPools ||
                   data.drawPriorityPoolType != drawPriorityPoolType ||

                   data.drawDataGraphDebug != drawDataGraphDebug ||

                   data.sendPacketLossPercent != sendPacketLossPercent ||
                   data.recvPacketLossPercent != recvPacketLossPercent ||

                   data.delayPackets != delayPackets ||
                   
                   data.packetRecordMode != packetRecordMode ||

                   data.predictionTime != predictionTime ||
                   
                   data.oversizedMessageData != oversizedMessageData ||

                   data.maxPacketSendsPerTick != maxPacketSendsPerTick;               
        }
    }

    /// <summary>
    /// A lobby member as last seen by UpdatePlayers. whoindex stays ushort.MaxValue until
    /// UpdateKnownPlayers resolves it from the connection manager. Host entries take the connection
    /// manager's host index.
    /// </summary>
    private class KnownPlayer
    {
        public Player player = null;
        public ushort whoindex = ushort.MaxValue;
    }

    /// <summary>
    /// Per-slot progress of a level change, indexed by connection index; the host-side checks treat
    /// slot 0 as the host. A slot moves from kNone through kChangeRequested and kChanging to
    /// kFinished. All slots go back to kNone once everyone has finished or the game is left.
    /// </summary>
    private enum ChangeLevelType
    {
        kNone = 0,
        kChangeRequested,   // We know about a load and are ready
        kChanging,          // Still loading level
        kFinished,          // Sent finished loading and wait for all finish
    }

    /// <summary>
    /// Matchmaking-side state. IsOnline counts kCreating, kJoining, kConnected and kLeaving as
    /// online; kSearching and kDisconnected are not.
    /// </summary>
    public enum LobbyState
    {
        kDisconnected,
        kSearching,
        kJoining,
        kCreating,
        kConnected,
        kLeaving,
    }

    /// <summary>
    /// Created on the first GetInstance call.
    /// </summary>
    private static NetLobbyManager instance = null;

    /// <summary>
    /// Checked by AddLobbyDebugMenuItems and RefillDebugMenuItems. Init runs inside the
    /// constructor, before AllowDebugMenu can be called on the instance, so the menu build inside
    /// Init always returns early. The Network items appear only after a later RefillDebugMenuItems.
    /// </summary>
    private bool allowDebugMenu = false;
    private NetGameController netGameController;
    public LobbyOptions lobbyOptions = new LobbyOptions();
    public DebugOptions debugOptions = new DebugOptions();
    private LobbyState lobbyState = LobbyState.kDisconnected;
    /// <summary>
    /// Replaced by each kFound event and cleared when a search starts and when a lobby is entered.
    /// JoinGame and Join1stGame pick from it.
    /// </summary>
    private List<Lobby> foundLobbies;
    /// <summary>
    /// The lobby this side is in. Set by the created, joined and updated events, and set to null on
    /// leave or error. UpdatePlayers treats null as "left" and tears down all per-player state.
    /// </summary>
    private Lobby currentLobby;
    private Rugs.XNet.Transport.UDPSocket updSocket = null;
    /// <summary>
    /// Players already reported to the game controller. UpdatePlayers diffs this list against the
    /// lobby's player list to find arrivals and departures.
    /// </summary>
    private List<KnownPlayer> knownPlayers;

    /// <summary>
    /// autoJoinGame marks a search started by Join1stGame. When results arrive it becomes joinGame,
    /// and the next Update consumes that by joining the first lobby found. The Join call is
    /// therefore made from Update rather than from inside the lobby event handler.
    /// </summary>
    private bool autoJoinGame = false;
    private bool joinGame = false;

    /// <summary>
    /// Frame time not yet turned into network ticks; Update's loop takes whole tick lengths out of
    /// it.
    /// </summary>
    private float netTimer;
    /// <summary>
    /// Incremented once per network tick. It is a ushort, so it wraps from 65535 to 0.
    /// </summary>
    private ushort localTick = 0;
    /// <summary>
    /// The next id RegisterNetObject hands out. It starts at ushort.MaxValue, so RegisterNetObject
    /// fails until ResetLevel sets it to 0.
    /// </summary>
    private ushort netObjectIndex = ushort.MaxValue;
    /// <summary>
    /// Outgoing sequence counter. The host increments it once per send round and uses that value
    /// for every destination; the client and the loopback path increment it once per packet.
    /// </summary>
    private ushort packetIndex = 0;

    /// <summary>
    /// Set by LeaveGame. ProcessLeavingGame clears queues on each tick and makes the matchmaking
    /// Leave call once the connection has reached a stopped state.
    /// </summary>
    private bool leavingGame;

    /// <summary>
    /// Outgoing messages grouped by priority. Game code and this class add to it, and the send step
    /// packs from it.
    /// </summary>
    private PacketPriority packetPriority;

    /// <summary>
    /// Four-character marker written in every outgoing packet header. An incoming packet whose
    /// header characters do not match exactly is counted as failed and dropped.
    /// </summary>
    protected char[] PACKET_HEADER = new char[] { 'X', 'N', 'E', 'T' };
    protected NetConnectionManager netConnectionManager;
    /// <summary>
    /// Created with capacity 1024 and maxPlayers slots. Every call into it passes a connection
    /// index, and indices at or above maxPlayers are mapped to slot 0.
    /// </summary>
    private ReliableDelivery reliableDelivery;
    private PacketDelayBuffer packetDelayBuffer = null;

    private DebugScrollingGraph[] debugPacketsGraph;

    private DebugPanelArray.PanelData[] debugPacketAcksPanels;
    private DebugPanelArray.PanelData[] debugMessagePoolPanels;

    /// <summary>
    /// Stores incoming buffers stamped with packetRecorderTime while recording, and replays them
    /// through ProcessRcvdData while playing. lastPacketRecorderMode lets Update notice mode
    /// changes made from the menu.
    /// </summary>
    private PacketRecorder packetRecorder = null;
    private PacketRecorder.Mode lastPacketRecorderMode = PacketRecorder.Mode.kNone;
    private PacketOrderBuffer packetOrderBuffer;

    /// <summary>
    /// One ChangeLevelType per connection slot, sized to maxPlayers in Init.
    /// </summary>
    private ChangeLevelType[] changingLevelState;
    /// <summary>
    /// Non-empty while a level change is pending but its async load has not started; it is emptied
    /// as soon as LoadSceneAsync is called. LoadLevelSync only accepts a name while this is empty.
    /// </summary>
    private string levelToLoad = string.Empty;
    private float packetRecorderTime = 0f;
    /// <summary>
    /// Set on the host once every known slot has finished loading. The next BuildGlobalPackets
    /// resets all slots and queues AllChangedLevelMessage.
    /// </summary>
    private bool notifyAllClientsReady = false;

    /// <summary>
    /// The largest packet sequence seen on receive, by plain numeric comparison.
    /// </summary>
    private ushort mostRecentSequence = 0;
    /// <summary>
    /// Added to the packet sequence passed along with each game message to the controller.
    /// </summary>
    private ushort sequenceOffset = 0;

    /// <summary>
    /// Per-interval statistics. DebugAddSamplesToGraph feeds them to the graphs and then zeroes
    /// them. sendPacketAttempts and recvPacketAttempts are different: they drive the simulated loss
    /// pattern and are zeroed whenever loss is off.
    /// </summary>
    private int arrivedPacketDataSize = 0;
    private int sentPacketDataSize = 0;
    private int resentPackets = 0;
    private int arrivedPackets = 0;
    private int sendPacketAttempts = 0;
    private int recvPacketAttempts = 0;
    private int sentPackets = 0;
    private int arrivedPacketsFail = 0;
    private int sentPacketsFail = 0;
    private int recvPacketsFail = 0;
    private int arrivedMessages = 0;
    private int arrivedMessagesFail = 0;
    private int sentMessages = 0;
    /// <summary>
    /// One count per NetMessage.NetMessageType, sized from the enum's name count and indexed by
    /// each received message's msgType. This relies on the enum values running from 0 without gaps.
    /// </summary>
    private int[] messageTypesRecvd;

    /// <summary>
    /// Registered message handlers indexed by object id. Each gets NetUpdate once per tick and
    /// NetReset on ResetLevel.
    /// </summary>
    private INetMessageHandler[] netSyncObjects;

    /// <summary>
    /// The pending scene load. It is non-null from the LoadSceneAsync call until OnChangeLevel sees
    /// isDone.
    /// </summary>
    private AsyncOperation levelLoadAsync = null;
    
    private NetLobbyManager()
    {
        Init();
    }

    public static NetLobbyManager GetInstance()
    {
        if (instance == null)
        {
            instance = new NetLobbyManager();
        }

        return instance;
    }

    /// <summary>
    /// Prepares the object table for a new level. Every registered handler gets NetReset, its slot
    /// is emptied, and ids restart at 0, which is also what first makes RegisterNetObject usable.
    /// </summary>
    public void ResetLevel(bool refillDebugMenu = true)
    {
        netObjectIndex = 0;
        
        for (int index = 0; index < netSyncObjects.Length; index++)
        {
            if (netSyncObjects[index] != null)
            {
                netSyncObjects[index].NetReset();
            }

            netSyncObjects[index] = null;
        }
    }

    /// <summary>
    /// Places handler at a chosen id, replacing whatever was there. It does not move
    /// netObjectIndex, so a later RegisterNetObject call can hand out the same id. Returns false
    /// only when id is outside the table.
    /// </summary>
    public bool RegisterNetObjectWithID(INetMessageHandler handler, ushort id)
    {
        if (id >= netSyncObjects.Length)
        {
            return false;
        }

        netSyncObjects[id] = handler;
        return true;
    }

    /// <summary>
    /// Hands out sequential ids. Example: after ResetLevel, three calls return 0, 1 and 2. With
    /// maxSyncObjects at 256, the call after id 255 returns ushort.MaxValue, as does any call
    /// before the first ResetLevel.
    /// </summary>
    public UInt16 RegisterNetObject(INetMessageHandler handler)
    {
        if (netObjectIndex == ushort.MaxValue ||
            netObjectIndex >= netSyncObjects.Length)
        {
            return ushort.MaxValue;
        }
        // The post-increment stores the handler at the current id and advances the counter for the
        // next call.
        ushort oldIndex = netObjectIndex++;
        netSyncObjects[oldIndex] = handler;
        return oldIndex;
    }

    /// <summary>
    /// Empties the slot without calling NetReset on the handler. Returns false only for an id
    /// outside the table.
    /// </summary>
    public bool UnregisterNetObject(UInt16 id)
    {
        if (id >= netSyncObjects.Length)
        {
            return false;
        }

        netSyncObjects[id] = null;
        return true;
    }

    /// <summary>
    /// ushort.MaxValue is the "no object" id that a failed RegisterNetObject returns, so it maps to
    /// null without a table lookup.
    /// </summary>
    public INetMessageHandler FindRegisteredNetObject(UInt16 id)
    {
        if (id == ushort.MaxValue)
        {
            return null;
        }

        if (id >= netSyncObjects.Length)
        {
            return null;
        }

        return netSyncObjects[id];
    }

    public void AllowDebugMenu(bool allow)
    {
        allowDebugMenu = allow;
    }

    /// <summary>
    /// Rebuilding the menu here gives the new controller its kPre, kMid and kPost slots around the
    /// lobby and global items.
    /// </summary>
    public void SetNetGameController(NetGameController ngc)
    {
        netGameController = ngc;
        RefillDebugMenuItems();
    }

    /// <summary>
    /// Clears the whole debug menu and rebuilds it in a fixed order: controller kPre items, this
    /// class's Network submenu, controller kMid items, global items, controller kPost items. Does
    /// nothing unless a controller is set and the debug menu is allowed.
    /// </summary>
    public void RefillDebugMenuItems()
    {
        if (netGameController != null && allowDebugMenu)
        {
            XNetSetupController setupController = XNetSetupController.GetInstance();
            DebugMenu menu = setupController.GetDebugMenu();
            menu.Clear();

            netGameController.OnAddDebugOptions(NetGameModeController.DebugMenuStage.kPre);
            AddLobbyDebugMenuItems();
            netGameController.OnAddDebugOptions(NetGameModeController.DebugMenuStage.kMid);
            setupController.AddGlobalDebugMenuItems();
            netGameController.OnAddDebugOptions(NetGameModeController.DebugMenuStage.kPost);
        }
    }

    /// <summary>
    /// Counts knownPlayers, which includes the local player once the lobby's list contains it.
    /// </summary>
    public int GetNumPlayers()
    {
        return knownPlayers.Count;
    }

    public ushort GetLocalTick()
    {
        return localTick;
    }

    public Player GetConnectManagerPlayerFromIndex(ushort index)
    {
        return netConnectionManager.GetPlayer(index);
    }

    /// <summary>
    /// Maps a who index to the known player, then to that player's connection index, and returns
    /// its RTT in ticks. Returns 0 when no known player has that who index, which is the same value
    /// a zero RTT would give.
    /// </summary>
    public ushort GetConnectManagerRTT(ushort whoindex)
    {
        KnownPlayer find = knownPlayers.Find(x => x.whoindex == whoindex);
        if (find != null)
        {
            return netConnectionManager.GetRTT(netConnectionManager.GetIndex(find.player));
        }

        return 0;
    }

    /// <summary>
    /// Same lookup as GetConnectManagerRTT, but the RTT is in milliseconds; it also returns 0 for
    /// an unknown who index.
    /// </summary>
    public UInt16 GetConnectManagerRTTMs(UInt16 whoindex)
    {
        KnownPlayer find = knownPlayers.Find(x => x.whoindex == whoindex);
        if (find != null)
        {
            return netConnectionManager.GetRTTMs(netConnectionManager.GetIndex(find.player));
        }

        return 0;
    }

    public ushort GetConnectManagerLocalIndex()
    {
        return netConnectionManager.GetLocalIndex();
    }

    public float GetConnectManagerLocalClockInc()
    {
        return netConnectionManager.GetLocalClockIncrement();
    }

    public NetConnectionManager.ConnectionState GetConnectManagerLocalConnectionState()
    {
        return netConnectionManager.GetLocalState();
    }

    public NetConnectionManager.ConnectionState GetConnectManagerConnectionState(int index)
    {
        return netConnectionManager.GetState(index);
    }

    /// <summary>
    /// Queues msg for the next send step. On the host, the queue is packed once per round and
    /// copied to every destination.
    /// </summary>
    public void AddPriorityMessage(NetMessage msg, PacketPriority.Priority priority)
    {
        packetPriority.AddMessage(msg, priority);
    }

    /// <summary>
    /// Builds the helpers, sizing them from lobbyOptions (maxSyncObjects objects, maxPlayers slots)
    /// and from fixed capacities of 1024. It then subscribes to lobby events if matchmaking exists;
    /// if matchmaking is missing at this point, this class never attaches OnLobbyEvent.
    /// </summary>
    private void Init()
    {
        netSyncObjects = new INetMessageHandler[lobbyOptions.maxSyncObjects];
        netConnectionManager = new NetConnectionManager();
        netConnectionManager.Init(lobbyOptions.maxPlayers, true);
        reliableDelivery = new ReliableDelivery(1024, lobbyOptions.maxPlayers);
        packetPriority = new PacketPriority();
        packetPriority.Init(true);
        updSocket = new Rugs.XNet.Transport.UDPSocket();
        updSocket.Init();
        packetRecorder = new PacketRecorder();
        packetRecorder.Init(1024);
        packetOrderBuffer = new PacketOrderBuffer();
        packetOrderBuffer.Init(lobbyOptions.maxPlayers, 1024);
        packetDelayBuffer = new PacketDelayBuffer();
        packetDelayBuffer.Init(1024);
        changingLevelState = new ChangeLevelType[lobbyOptions.maxPlayers];
        messageTypesRecvd = new int[Enum.GetNames(typeof(NetMessage.NetMessageType)).Length];
        NetMessageType.Init();

        if (Core.GetInstance().GetMatchmaking() != null)
        {
            Core.GetInstance().GetMatchmaking().OnLobbyEvent += OnLobbyEvent;
        }

        AddLobbyDebugMenuItems();
        XNetSetupController.GetInstance().AddGlobalDebugMenuItems();

        knownPlayers = new List<KnownPlayer>();
    }

    /// <summary>
    /// Builds the Network submenu. Each item is attached by passing the submenu to its constructor.
    /// The closures read and write this instance's fields, so menu edits land directly in
    /// lobbyOptions and debugOptions without going through Set or the lock.
    /// </summary>
    public void AddLobbyDebugMenuItems()
    {
        if (!allowDebugMenu)
        {
            return;
        }

        DebugMenu menu = XNetSetupController.GetInstance().GetDebugMenu();

        DebugMenuItemSubmenu menuItemLobby = new DebugMenuItemSubmenu("Network", menu.GetRootMenu());
        menu.AddMenuItem(menuItemLobby);

        // Each toggle item runs its action whenever it is activated; Create, Join and Leave call
        // the public entry points directly.
        DebugMenuItemToggle menuItemLobbyCreate = new DebugMenuItemToggle(menuItemLobby);
        menuItemLobbyCreate.name = "Create Lobby";
        menuItemLobbyCreate.toggleFunc = delegate ()
        {
            CreateGame();
        };

        DebugMenuItemToggle menuItemLobbySearchAndJoin = new DebugMenuItemToggle(menuItemLobby);
        menuItemLobbySearchAndJoin.name = "Join Lobby (1st Found)";
        menuItemLobbySearchAndJoin.toggleFunc = delegate ()
        {
            Join1stGame();
        };

        DebugMenuItemToggle menuItemLobbyLeave = new DebugMenuItemToggle(menuItemLobby);
        menuItemLobbyLeave.name = "Leave Lobby";
        menuItemLobbyLeave.toggleFunc = delegate ()
        {
            LeaveGame();
        };

        // Shows the local connection state, index, level-change slot and ping. The index is
        // compared with ushort.MaxValue before changingLevelState is indexed, so a disconnected
        // local side shows DISCONNECTED instead of indexing out of range.
        DebugMenuItemString menuItemNetState = new DebugMenuItemString(menuItemLobby);
        menuItemNetState.name = "Net Connect State (Local)";
        menuItemNetState.getter = delegate ()
        {
            ushort index = netConnectionManager.GetLocalIndex();

            return netConnectionManager.GetLocalState().ToString() +
                   " Index: " + netConnectionManager.GetLocalIndex() +
                   " LevelState: " + ((index == ushort.MaxValue) ? "DISCONNECTED" : changingLevelState[index].ToString()) +
                   " Ping: " + netConnectionManager.GetLocalRTTMs() + " (" + netConnectionManager.GetLocalRTT() + ")";
        };

        // The remote rows use fixed slots 0 to 3 and index changingLevelState directly, so they
        // need maxPlayers to be at least 4, which is the default.
        DebugMenuItemString menuItemNetState0 = new DebugMenuItemString(menuItemLobby);
        menuItemNetState0.name = "Net Connect State (Remote 0)";
        menuItemNetState0.getter = delegate ()
        {
            return netConnectionManager.GetState(0).ToString() +
                   " Index: 0" +
                   " LevelState: " + changingLevelState[0] +
                   " Ping: " + netConnectionManager.GetRTTMs(0) + " (" + netConnectionManager.GetRTT(0) + ")";
        };

        DebugMenuItemString menuItemNetState1 = new DebugMenuItemString(menuItemLobby);
        menuItemNetState1.name = "Net Connect State (Remote 1)";
        menuItemNetState1.getter = delegate ()
        {
            return netConnectionManager.GetState(1).ToString() +
                   " Index: 1" +
                   " LevelState: " + changingLevelState[1] +
                   " Ping: " + netConnectionManager.GetRTTMs(1) + " (" + netConnectionManager.GetRTT(1) + ")";
        };

        DebugMenuItemString menuItemNetState2 = new DebugMenuItemString(menuItemLobby);
        menuItemNetState2.name = "Net Connect State (Remote 2)";
        menuItemNetState2.getter = delegate ()
        {
            return netConnectionManager.GetState(2).ToString() +
                   " Index: 2" +
                   " LevelState: " + changingLevelState[2] +
                   " Ping: " + netConnectionManager.GetRTTMs(2) + " (" + netConnectionManager.GetRTT(2) + ")";
        };

        DebugMenuItemString menuItemNetState3 = new DebugMenuItemString(menuItemLobby);
        menuItemNetState3.name = "Net Connect State (Remote 3)";
        menuItemNetState3.getter = delegate ()
        {
            return netConnectionManager.GetState(3).ToString() +
                   " Index: 3" +
                   " LevelState: " + changingLevelState[3] +
                   " Ping: " + netConnectionManager.GetRTTMs(3) + " (" + netConnectionManager.GetRTT(3) + ")";
        };

        DebugMenuItemSeparator menuItemSep0 = new DebugMenuItemSeparator(menuItemLobby);

        // Shows the connection manager's local clock, followed by its tick count in brackets.
        DebugMenuItemString menuItemLocalClockTicks = new DebugMenuItemString(menuItemLobby);
        menuItemLocalClockTicks.name = "Local Clock (Ticks)";
        menuItemLocalClockTicks.getter = delegate ()
        {
            return netConnectionManager.GetLocalClock() + " (" + netConnectionManager.GetLocalClockTicks() + ")";
        };

        DebugMenuItemString menuItemLocalClockInc = new DebugMenuItemString(menuItemLobby);
        menuItemLocalClockInc.name = "Local Clock Inc";
        menuItemLocalClockInc.getter = delegate ()
        {
            return netConnectionManager.GetLocalClockIncrement().ToString();
        };

        DebugMenuItemSeparator menuItemSep1 = new DebugMenuItemSeparator(menuItemLobby);

        DebugMenuItemBool menuItemPacketsAckGphShow = new DebugMenuItemBool(menuItemLobby);
        menuItemPacketsAckGphShow.name = "Show PACKETS ACK Graph";
        menuItemPacketsAckGphShow.setter = delegate (bool val)
        {
            debugOptions.drawAckDebugGraph = val;
        };
        menuItemPacketsAckGphShow.getter = delegate ()
        {
            return debugOptions.drawAckDebugGraph;
        };

        DebugMenuItemBool menuItemPacketsAckGphRecvd = new DebugMenuItemBool(menuItemLobby);
        menuItemPacketsAckGphRecvd.name = "Recv PACKETS ACK Graph";
        menuItemPacketsAckGphRecvd.setter = delegate (bool val)
        {
            debugOptions.drawAckDebugGraphRecvd = val;
        };
        menuItemPacketsAckGphRecvd.getter = delegate ()
        {
            return debugOptions.drawAckDebugGraphRecvd;
        };

        // Wraps the index. With maxPlayers at 4, stepping down from 0 gives -1, which becomes 3;
        // stepping up from 3 gives 4, which becomes 0.
        DebugMenuItemInt menuItemPacketsAckGphIndex = new DebugMenuItemInt(menuItemLobby);
        menuItemPacketsAckGphIndex.name = "Index PACKETS ACK Graph";
        menuItemPacketsAckGphIndex.setter = delegate (int val)
        {
            if (val < 0)
            {
                val = lobbyOptions.maxPlayers - 1;
            }
            if (val >= lobbyOptions.maxPlayers)
            {
                val = 0;
            }
            debugOptions.ackDebugGraphPlayer = (ushort)val;
        };
        menuItemPacketsAckGphIndex.getter = delegate ()
        {
            return debugOptions.ackDebugGraphPlayer;
        };

        DebugMenuItemSeparator menuItemSep2 = new DebugMenuItemSeparator(menuItemLobby);

        DebugMenuItemBool menuItemPollesPoolsGphShow = new DebugMenuItemBool(menuItemLobby);
        menuItemPollesPoolsGphShow.name = "Show PRIORITY POOLS Graph";
        menuItemPollesPoolsGphShow.setter = delegate (bool val)
        {
            debugOptions.drawPriorityPools = val;
        };
        menuItemPollesPoolsGphShow.getter = delegate ()
        {
            return debugOptions.drawPriorityPools;
        };

        // Cycles through PacketPriority.Priority using its name count. Incrementing past the last
        // value wraps to 0, and decrementing below 0 wraps to the last value, so both directions
        // assume values numbered from 0 upward.
        DebugMenuItemOption menuItemPollesPoolsGphShowIndex = new DebugMenuItemOption(menuItemLobby);
        menuItemPollesPoolsGphShowIndex.name = "PRIORITY POOLS Graph Type";
        menuItemPollesPoolsGphShowIndex.setter = delegate (bool inc)
        {
            if (inc)
            {
                debugOptions.drawPriorityPoolType = (Rugs.XNet.Utility.PacketPriority.Priority)(((int)debugOptions.drawPriorityPoolType + 1) % Enum.GetNames(typeof(PacketPriority.Priority)).Length);
            }
            else
            {
                debugOptions.drawPriorityPoolType--;
                if ((int)debugOptions.drawPriorityPoolType < 0)
                {
                    debugOptions.drawPriorityPoolType = (Rugs.XNet.Utility.PacketPriority.Priority)(Enum.GetNames(typeof(PacketPriority.Priority)).Length - 1);
                }
            }
        };
        menuItemPollesPoolsGphShowIndex.getter = delegate ()
        {
            return debugOptions.drawPriorityPoolType.ToString();
        };

        DebugMenuItemSeparator menuItemSep3 = new DebugMenuItemSeparator(menuItemLobby);

        // Example: from kNone (6), increment gives (6 + 1) % 7 = 0, which is kPackets. From
        // kPackets, decrement gives -1, which is replaced by 7 - 1 = 6, which is kNone.
        DebugMenuItemOption menuItemDataGphShowIndex = new DebugMenuItemOption(menuItemLobby);
        menuItemDataGphShowIndex.name = "DATA Graph Type";
        menuItemDataGphShowIndex.setter = delegate (bool inc)
        {
            if (inc)
            {
                debugOptions.drawDataGraphDebug = (DebugGraphType)(((int)debugOptions.drawDataGraphDebug + 1) % Enum.GetNames(typeof(DebugGraphType)).Length);
            }
            else
            {
                debugOptions.drawDataGraphDebug--;
                if ((int)debugOptions.drawDataGraphDebug < 0)
                {
                    debugOptions.drawDataGraphDebug = (DebugGraphType)(Enum.GetNames(typeof(DebugGraphType)).Length - 1);
                }
            }
        };
        menuItemDataGphShowIndex.getter = delegate ()
        {
            return debugOptions.drawDataGraphDebug.ToString();
        };

        DebugMenuItemSeparator menuItemSep4 = new DebugMenuItemSeparator(menuItemLobby);

        DebugMenuItemBool menuItemTestLocally = new DebugMenuItemBool(menuItemLobby);
        menuItemTestLocally.name = "Test Locally";
        menuItemTestLocally.setter = delegate (bool value)
        {
            debugOptions.testLocally = value;
        };
        menuItemTestLocally.getter = delegate ()
        {
            return debugOptions.testLocally;
        };

        DebugMenuItemBool menuItemTestLocallyLoop = new DebugMenuItemBool(menuItemLobby);
        menuItemTestLocallyLoop.name = "Feedback Loop";
        menuItemTestLocallyLoop.setter = delegate (bool value)
        {
            debugOptions.feedbackLoop = value;
        };
        menuItemTestLocallyLoop.getter = delegate ()
        {
            return debugOptions.feedbackLoop;
        };

        DebugMenuItemSeparator menuItemSep5 = new DebugMenuItemSeparator(menuItemLobby);

        // Writes lobbyOptions directly, so the lock in LobbyOptions.Set does not apply; the new
        // value is read on the next send or receive.
        DebugMenuItemBool menuItemReliableDelivery = new DebugMenuItemBool(menuItemLobby);
        menuItemReliableDelivery.name = "Reliable Delivery";
        menuItemReliableDelivery.setter = delegate (bool value)
        {
            lobbyOptions.ensureReliableDelivery = value;
        };
        menuItemReliableDelivery.getter = delegate ()
        {
            return lobbyOptions.ensureReliableDelivery;
        };

        DebugMenuItemBool menuItemReliableDeliveryOld = new DebugMenuItemBool(menuItemLobby);
        menuItemReliableDeliveryOld.name = "Reliable Delivery Old";
        menuItemReliableDeliveryOld.setter = delegate (bool value)
        {
            lobbyOptions.ensureReliableDeliveryOld = value;
        };
        menuItemReliableDeliveryOld.getter = delegate ()
        {
            return lobbyOptions.ensureReliableDeliveryOld;
        };

        DebugMenuItemSeparator menuItemSep6 = new DebugMenuItemSeparator(menuItemLobby);

        DebugMenuItemBool menuItemBlockConnects = new DebugMenuItemBool(menuItemLobby);
        menuItemBlockConnects.name = "Block Connect Messages";
        menuItemBlockConnects.setter = delegate (bool value)
        {
            debugOptions.blockConnectMessages = value;
        };
        menuItemBlockConnects.getter = delegate ()
        {
            return debugOptions.blockConnectMessages;
        };

        DebugMenuItemBool menuItemBlockGame = new DebugMenuItemBool(menuItemLobby);
        menuItemBlockGame.name = "Block Game Messages";
        menuItemBlockGame.setter = delegate (bool value)
        {
            debugOptions.blockGameMessages = value;
        };
        menuItemBlockGame.getter = delegate ()
        {
            return debugOptions.blockGameMessages;
        };

        // These three, and Sync Clock below, take effect at the next Update, which copies them
        // into the connection manager.
        DebugMenuItemBool menuItemKeepAlive = new DebugMenuItemBool(menuItemLobby);
        menuItemKeepAlive.name = "Send Keep Alive";
        menuItemKeepAlive.setter = delegate (bool value)
        {
            lobbyOptions.sendKeepAlive = value;
        };
        menuItemKeepAlive.getter = delegate ()
        {
            return lobbyOptions.sendKeepAlive;
        };

        DebugMenuItemBool menuItemDeadClients = new DebugMenuItemBool(menuItemLobby);
        menuItemDeadClients.name = "Kick Dead Clients";
        menuItemDeadClients.setter = delegate (bool value)
        {
            lobbyOptions.kickDeadClients = value;
        };
        menuItemDeadClients.getter = delegate ()
        {
            return lobbyOptions.kickDeadClients;
        };

        DebugMenuItemBool menuItemSyncClock = new DebugMenuItemBool(menuItemLobby);
        menuItemSyncClock.name = "Sync Clock";
        menuItemSyncClock.setter = delegate (bool value)
        {
            lobbyOptions.clockSync = value;
        };
        menuItemSyncClock.getter = delegate ()
        {
            return lobbyOptions.clockSync;
        };

        // Moves predictionTime only one hundredth of the way toward the entered value, then floors
        // it at 0. Example: from 0, entering 1 gives 0.01, while entering -5 gives -0.05, which is
        // clamped back to 0.
        DebugMenuItemFloat menuItemPredictTime = new DebugMenuItemFloat(menuItemLobby);
        menuItemPredictTime.name = "Prediction Time (Client)";
        menuItemPredictTime.setter = delegate (float value)
        {
            float inc = value - debugOptions.predictionTime;
            inc /= 100.0f;
            debugOptions.predictionTime += inc;
            if (debugOptions.predictionTime < 0f)
            {
                debugOptions.predictionTime = 0f;
            }
        };
        menuItemPredictTime.getter = delegate ()
        {
            return debugOptions.predictionTime;
        };

        // Any change made from the menu arms the one-shot overrun test; AddWriteBufferMsgOverrun
        // clears it after one use.
        DebugMenuItemBool menuItemOversizedMessage = new DebugMenuItemBool(menuItemLobby);
        menuItemOversizedMessage.name = "Packet Write Buffer Msg Overrun";
        menuItemOversizedMessage.setter = delegate (bool value)
        {
            debugOptions.oversizedMessageData = true;
        };
        menuItemOversizedMessage.getter = delegate ()
        {
            return debugOptions.oversizedMessageData;
        };

        // Not range-checked. In BuildAndSendData a value of 0 or less still lets one round
        // through, because the cap is checked after the first round; SendAndRecvLocal then sends
        // nothing.
        DebugMenuItemInt menuItemMaxPacketsSent = new DebugMenuItemInt(menuItemLobby);
        menuItemMaxPacketsSent.name = "Max packet SENDS per tick";
        menuItemMaxPacketsSent.setter = delegate (int value)
        {
            debugOptions.maxPacketSendsPerTick = value;
        };
        menuItemMaxPacketsSent.getter = delegate ()
        {
            return debugOptions.maxPacketSendsPerTick;
        };

        DebugMenuItemBool menuItemInvalidPacket = new DebugMenuItemBool(menuItemLobby);
        menuItemInvalidPacket.name = "Invalid Packet";
        menuItemInvalidPacket.setter = delegate (bool value)
        {
            debugOptions.invalidPacket = value;
        };
        menuItemInvalidPacket.getter = delegate ()
        {
            return debugOptions.invalidPacket;
        };

        DebugMenuItemBool menuItemInvalidMessage = new DebugMenuItemBool(menuItemLobby);
        menuItemInvalidMessage.name = "Invalid Message";
        menuItemInvalidMessage.setter = delegate (bool value)
        {
            debugOptions.invalidMessage = value;
        };
        menuItemInvalidMessage.getter = delegate ()
        {
            return debugOptions.invalidMessage;
        };

        DebugMenuItemBool menuItemPacketDelay = new DebugMenuItemBool(menuItemLobby);
        menuItemPacketDelay.name = "Enable Packet Delay";
        menuItemPacketDelay.setter = delegate (bool value)
        {
            debugOptions.delayPackets = value;
        };
        menuItemPacketDelay.getter = delegate ()
        {
            return debugOptions.delayPackets;
        };

        // Keeps the stored value within 0 to 99. A value below 0 is first set to 100 and then,
        // like any value of 100 or more, to 0.
        DebugMenuItemInt menuItemPacketLossSend = new DebugMenuItemInt(menuItemLobby);
        menuItemPacketLossSend.name = "Packet Loss % (Send)";
        menuItemPacketLossSend.setter = delegate (int val)
        {
            if (val < 0)
            {
                val = 100;
            }
            if (val >= 100)
            {
                val = 0;
            }
            debugOptions.sendPacketLossPercent = val;
        };
        menuItemPacketLossSend.getter = delegate ()
        {
            return debugOptions.sendPacketLossPercent;
        };

        // Same wrapping as the send side, applied to the receive loss used in ReceiveData.
        DebugMenuItemInt menuItemPacketLossRecv = new DebugMenuItemInt(menuItemLobby);
        menuItemPacketLossRecv.name = "Packet Loss % (Recvd)";
        menuItemPacketLossRecv.setter = delegate (int val)
        {
            if (val < 0)
            {
                val = 100;
            }
            if (val >= 100)
            {
                val = 0;
            }
            debugOptions.recvPacketLossPercent = val;
        };
        menuItemPacketLossRecv.getter = delegate ()
        {
            return debugOptions.recvPacketLossPercent;
        };

        DebugMenuItemSeparator menuItemSep7 = new DebugMenuItemSeparator(menuItemLobby);
        DebugMenuItemString menuItemPacketRecordMode = new DebugMenuItemString(menuItemLobby);
        menuItemPacketRecordMode.name = "PacketRecord Mode";
        menuItemPacketRecordMode.getter = delegate ()
        {
            return debugOptions.packetRecordMode.ToString();
        };

        // These only set the requested mode. Update applies it to the recorder on the next frame
        // and restarts packetRecorderTime at 0.
        DebugMenuItemToggle menuItemPacketRecordStart = new DebugMenuItemToggle(menuItemLobby);
        menuItemPacketRecordStart.name = "PacketRecord Start";
        menuItemPacketRecordStart.toggleFunc = delegate ()
        {
            debugOptions.packetRecordMode = PacketRecorder.Mode.kRecording;
        };

        DebugMenuItemToggle menuItemPacketRecordStop = new DebugMenuItemToggle(menuItemLobby);
        menuItemPacketRecordStop.name = "PacketRecord Stop";
        menuItemPacketRecordStop.toggleFunc = delegate ()
        {
            debugOptions.packetRecordMode = PacketRecorder.Mode.kNone;
        };

        DebugMenuItemToggle menuItemPacketRecordPlay = new DebugMenuItemToggle(menuItemLobby);
        menuItemPacketRecordPlay.name = "PacketRecord Play";
        menuItemPacketRecordPlay.toggleFunc = delegate ()
        {
            debugOptions.packetRecordMode = PacketRecorder.Mode.kPlaying;
        };

        // Save and Load use the same fixed file name.
        DebugMenuItemToggle menuItemPacketRecordSave = new DebugMenuItemToggle(menuItemLobby);
        menuItemPacketRecordSave.name = "PacketRecord Save";
        menuItemPacketRecordSave.toggleFunc = delegate ()
        {
            packetRecorder.Save("packetRecordSave.dat");
        };

        DebugMenuItemToggle menuItemPacketRecordLoad = new DebugMenuItemToggle(menuItemLobby);
        menuItemPacketRecordLoad.name = "PacketRecord Load";
        menuItemPacketRecordLoad.toggleFunc = delegate ()
        {
            packetRecorder.Load("packetRecordSave.dat");
        };
    }

    public void OnGUI()
    {
    }

    /// <summary>
    /// Called once per frame. It first consumes a pending auto-join and applies any recorder mode
    /// change. It then either replays recorded packets, which skips live networking for the frame,
    /// or copies option flags into the connection manager and runs zero or more fixed network
    /// ticks.
    /// </summary>
    public void Update()
    {
        // Set by OnLobbyListFound when Join1stGame's search found lobbies; this joins the first
        // one.
        if (joinGame)
        {
            joinGame = false;
            JoinGame(0);
        }

        // A mode change restarts the recorder clock, so recording and playback both count time
        // from the moment the mode was switched.
        if (lastPacketRecorderMode != debugOptions.packetRecordMode)
        {
            lastPacketRecorderMode = debugOptions.packetRecordMode;
            packetRecorder.ModeStatus = debugOptions.packetRecordMode;
            packetRecorderTime = 0f;
        }

        // The span from the previous recorder time to the new one selects which recorded entries
        // are replayed this frame.
        float lastPacketRecorderTime = packetRecorderTime;
        packetRecorderTime += Time.deltaTime;
        if (DoPacketRecorderPlayback(lastPacketRecorderTime, packetRecorderTime))
        {
            return;
        }

        netConnectionManager.KeepAlive = lobbyOptions.sendKeepAlive;
        netConnectionManager.KickDeadClients = lobbyOptions.kickDeadClients;
        netConnectionManager.ClockSync = lobbyOptions.clockSync;

        // The connection and its packets run at the connection manager's tick rate, once XNet is up
        if (Core.GetInstance().IsInitialised() != Result.eReturnCode.kOK)
        {
            return;
        }
        // Fixed-step accumulator: each whole tick length in netTimer runs one tick, and the
        // remainder carries over. Example: with half a tick left over and a frame lasting two and
        // a half ticks, three ticks run and nothing is left.
        netTimer += Time.deltaTime;
        while (netTimer >= NetConnectionManager.TicksToTime(1))
        {
            netTimer -= NetConnectionManager.TicksToTime(1);
            localTick++;

            // Loopback replaces the whole live tick; continue skips the rest of the loop body,
            // including resends and the leave handling.
            if (debugOptions.testLocally)
            {
                SendAndRecvLocal();
                continue;
            }

            // Receiving before NetUpdate lets objects act on this tick's messages. Building last
            // lets the packet carry whatever NetUpdate and the level-change logic queued in the
            // same tick.
            netConnectionManager.Update();
            ReceiveData();
            UpdateKnownPlayers();

            for (int index = 0; index < netSyncObjects.Length; index++)
            {
                if (netSyncObjects[index] != null)
                {
                    netSyncObjects[index].NetUpdate();
                }
            }

            DoReliableResends();
            ProcessLeavingGame();
            BuildAndSendData();
        }
    }

    /// <summary>
    /// While playing, replays every entry recorded between lastTime and time through
    /// ProcessRcvdData with connection checks bypassed. It returns true even when no entry falls in
    /// the window, so Update skips live networking for the whole time playback is on.
    /// </summary>
    private bool DoPacketRecorderPlayback(float lastTime, float time)
    {
        if (packetRecorder.ModeStatus == PacketRecorder.Mode.kPlaying)
        {
            int size = packetRecorder.GetDataCount(lastTime, time);
            if (size > 0)
            {
                Player player = null;
                byte[] data = null;
                int length = 0;

                for (uint i = 0; i < size; i++)
                {
                    // The entry index i counts from the first entry in the window that starts at
                    // lastTime.
                    if (packetRecorder.GetData(lastTime, i, ref player, ref data, ref length))
                    {
                        ProcessRcvdData(data, length, player, true);
                    }
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Pushes the counters gathered since the last call into the six graphs and then zeroes them,
    /// so each sample is a per-interval count rather than a running total. The RTT loop covers
    /// slots 0 to 3, reading the local RTT at the local index and the remote RTT at every other
    /// slot.
    /// </summary>
    private void DebugAddSamplesToGraph()
    {
        this.debugPacketsGraph[0].AddSample(arrivedPackets, 0);
        this.debugPacketsGraph[0].AddSample(sentPackets, 1);
        this.debugPacketsGraph[0].AddSample(arrivedPacketsFail, 2);
        this.debugPacketsGraph[0].AddSample(sentPacketsFail, 3);
        this.debugPacketsGraph[0].AddSample(recvPacketsFail, 4);
        this.debugPacketsGraph[0].AddSample(resentPackets, 5);
        this.debugPacketsGraph[1].AddSample(arrivedMessages, 0);
        this.debugPacketsGraph[1].AddSample(sentMessages, 1);
        this.debugPacketsGraph[1].AddSample(arrivedMessagesFail, 2);
        // Per-type counts are zeroed as they are sampled, inside the same loop.
        for (int i = 0; i < messageTypesRecvd.Length; i++)
        {
            this.debugPacketsGraph[2].AddSample(messageTypesRecvd[i], i);
            messageTypesRecvd[i] = 0;
        }
        this.debugPacketsGraph[3].AddSample(arrivedPacketDataSize, 0);
        this.debugPacketsGraph[3].AddSample(sentPacketDataSize, 1);

        ushort myIndex = netConnectionManager.GetLocalIndex();
        for (int iPlr = 0; iPlr < 4; iPlr++)
        {
            if (iPlr == myIndex)
            {
                this.debugPacketsGraph[4].AddSample(netConnectionManager.GetLocalRTT(), iPlr);
                this.debugPacketsGraph[5].AddSample(netConnectionManager.GetLocalRTTMs(), iPlr);
            }
            else
            {
                this.debugPacketsGraph[4].AddSample(netConnectionManager.GetRTT(iPlr), iPlr);
                this.debugPacketsGraph[5].AddSample(netConnectionManager.GetRTTMs(iPlr), iPlr);
            }
        }

        arrivedPackets = 0;
        sentPackets = 0;
        arrivedPacketsFail = 0;
        sentPacketsFail = 0;
        recvPacketsFail = 0;
        resentPackets = 0;
        arrivedPacketDataSize = 0;
        sentPacketDataSize = 0;
        arrivedMessages = 0;
        arrivedMessagesFail = 0;
        sentMessages = 0;
    }

    public LobbyState GetState()
    {
        return lobbyState;
    }

    /// <summary>
    /// Asks matchmaking for a public lobby sized to maxPlayers. Success only means the request was
    /// accepted: the state becomes kCreating, and kConnected comes later with the kCreated event.
    /// On failure the method returns false and leaves lobbyState unchanged.
    /// </summary>
    public bool CreateGame()
    {
        if (XNetSetupController.IsInitialized())
        {
            if (Result.IsSuccessful(Core.GetInstance().GetMatchmaking().Create("ServerTest", lobbyOptions.maxPlayers, Matchmaking.MatchmakingBase.eVisibility.kPublic)))
            {
                AddLog("Called Create()");

                // The local connection is reset before the lobby exists, so UpdatePlayers later
                // finds it unused and creates the host.
                netConnectionManager.ResetLocal();
                lobbyState = LobbyState.kCreating;

                return true;
            }
            else
            {
                AddLog("Create() Failed");
            }
        }
        else
        {
            AddLog("Create() Failed. Not initialised!");
        }

        return false;
    }

    /// <summary>
    /// Starts a search with autoJoinGame set, so OnLobbyListFound will join the first lobby.
    /// lobbyState is set to kJoining after Search returns, whatever Search did, and the method
    /// always returns true.
    /// </summary>
    public bool Join1stGame()
    {
        netConnectionManager.ResetLocal();
        autoJoinGame = true;
        Search();

        lobbyState = LobbyState.kJoining;

        return true;
    }

    public bool IsOnline()
    {
        return lobbyState == LobbyState.kCreating ||
               lobbyState == LobbyState.kJoining ||
               lobbyState == LobbyState.kLeaving ||
               lobbyState == LobbyState.kConnected;
    }

    /// <summary>
    /// True when online and the known player marked IsMe is not the host. It returns false until
    /// the local player has been added to knownPlayers, so early in a join neither IsClient nor
    /// IsHost is true.
    /// </summary>
    public bool IsClient()
    {
        if (!IsOnline())
        {
            return false;
        }

        for (int iKnown = 0; iKnown < knownPlayers.Count; iKnown++)
        {
            if (knownPlayers[iKnown].player.IsMe())
            {
                return !knownPlayers[iKnown].player.IsHost();
            }
        }

        return false;
    }

    /// <summary>
    /// Mirrors IsClient: false until the local player appears in knownPlayers, and false while
    /// offline.
    /// </summary>
    public bool IsHost()
    {
        if (!IsOnline())
        {
            return false;
        }

        for (int iKnown = 0; iKnown < knownPlayers.Count; iKnown++)
        {
            if (knownPlayers[iKnown].player.IsMe())
            {
                return knownPlayers[iKnown].player.IsHost();
            }
        }

        return false;
    }

    /// <summary>
    /// Clears the previous results, then requests a search; the results arrive later through the
    /// kFound event. On either failure path the state drops to kDisconnected, any pending auto-join
    /// is cancelled and the controller gets OnLobbyError.
    /// </summary>
    public bool Search(List<Matchmaking.LobbyVariable.VarBase> searchVarlist = null)
    {
        if (foundLobbies != null)
        {
            foundLobbies.Clear();
        }

        if (XNetSetupController.IsInitialized())
        {
            if (Result.IsSuccessful(Core.GetInstance().GetMatchmaking().Search(searchVarlist)))
            {
                AddLog("Called Search()");
                return true;
            }
            else
            {
                AddLog("Search() Failed");

                lobbyState = LobbyState.kDisconnected;
                autoJoinGame = false;

                if (netGameController != null)
                {
                    netGameController.OnLobbyError();
                }
            }
        }
        else
        {
            AddLog("Search() Failed. Not initialised!");

            lobbyState = LobbyState.kDisconnected;
            autoJoinGame = false;

            if (netGameController != null)
            {
                netGameController.OnLobbyError();
            }
        }

        return false;
    }

    /// <summary>
    /// Joins foundLobbies[index]. An index outside the list returns false without changing state or
    /// notifying the controller. A matchmaking failure sets kDisconnected and reports an error.
    /// Success sets kJoining, and kConnected comes from the kJoined event.
    /// </summary>
    public bool JoinGame(uint index)
    {
        if (XNetSetupController.IsInitialized())
        {
            if (foundLobbies.Count > 0 &&
                index < foundLobbies.Count)
            {
                if (Result.IsSuccessful(Core.GetInstance().GetMatchmaking().Join(foundLobbies[(int)index])))
                {
                    AddLog("Called Join()");
                    lobbyState = LobbyState.kJoining;

                    return true;
                }
                else
                {
                    AddLog("Join() Failed");

                    lobbyState = LobbyState.kDisconnected;

                    if (netGameController != null)
                    {
                        netGameController.OnLobbyError();
                    }
                }
            }
        }
        else
        {
            AddLog("Join() Failed. Not initialised!");

            lobbyState = LobbyState.kDisconnected;

            if (netGameController != null)
            {
                netGameController.OnLobbyError();
            }
        }

        return false;
    }

    /// <summary>
    /// Starts an orderly leave. The connection layer is disconnected now, and the matchmaking Leave
    /// is deferred to ProcessLeavingGame, which waits for the connection state to settle. Returns
    /// false only when already disconnected.
    /// </summary>
    public bool LeaveGame()
    {
        if (lobbyState != LobbyState.kDisconnected)
        {
            leavingGame = true;

            netConnectionManager.Disconnect();

            lobbyState = LobbyState.kLeaving;
            return true;
        }

        return false;
    }

    private void AddLog(string text)
    {
        Debug.Log(text);
    }

    /// <summary>
    /// Requests a synchronised level change. The name is taken only when no change is pending and
    /// no known slot is mid-change; otherwise the call is silently ignored. The change runs from
    /// OnChangeLevel inside BuildAndSendData, which returns early when this side is alone, so with
    /// one player nothing happens unless feedbackLoop is on.
    /// </summary>
    public void LoadLevelSync(string name)
    {
        if (levelToLoad.Length == 0 &&
            IsChangeLevelPossible())
        {
            levelToLoad = name;
        }
    }

    /// <summary>
    /// Routes matchmaking callbacks by status, casting msg to the matching type. Kicked, destroyed
    /// and player entered or left are only logged here; membership changes are handled when a
    /// kUpdated event brings a new lobby snapshot.
    /// </summary>
    private void OnLobbyEvent(LobbyMessages.eMessageStatus m, LobbyMessages.MsgBase msg)
    {
        switch (m)
        {
            case LobbyMessages.eMessageStatus.kUnknown:
            default:
                AddLog("Unknown lobby event message!");
                break;

            case LobbyMessages.eMessageStatus.kCreated:
                OnLobbyCreated((LobbyMessages.MsgCreated)msg);
                break;

            case LobbyMessages.eMessageStatus.kFound:
                OnLobbyListFound((LobbyMessages.MsgFound)msg);
                break;

            case LobbyMessages.eMessageStatus.kJoined:
                OnLobbyEntered((LobbyMessages.MsgJoined)msg);
                break;

            case LobbyMessages.eMessageStatus.kUpdated:
                OnLobbyUpdated((LobbyMessages.MsgUpdated)msg);
                break;

            case LobbyMessages.eMessageStatus.kKicked:
                AddLog("Kicked!");
                break;

            case LobbyMessages.eMessageStatus.kDestroyed:
                AddLog("Destroyed!");
                break;

            case LobbyMessages.eMessageStatus.kLeft:
                OnLobbyLeft((LobbyMessages.MsgLeft)msg);
                break;

            case LobbyMessages.eMessageStatus.kPlayerEntered:
                AddLog("Player entered!");
                break;

            case LobbyMessages.eMessageStatus.kPlayerLeft:
                AddLog("Player left!");
                break;

            case LobbyMessages.eMessageStatus.kError:
                OnLobbyError((LobbyMessages.MsgError)msg);
                break;
        }
    }

    /// <summary>
    /// Full teardown on a matchmaking error. With currentLobby null, UpdatePlayers removes every
    /// known player and clears the queues. Connections, delayed packets and reliable-delivery slots
    /// are then reset, and the controller gets OnLobbyExit.
    /// </summary>
    private void OnLobbyError(LobbyMessages.MsgError msg)
    {
        AddLog("There was an error - Operation: " + msg.op.ToString() + " Error Code: " + msg.error.ToString());
        lobbyState = LobbyState.kDisconnected;
        currentLobby = null;
        UpdatePlayers();
        netConnectionManager.ResetAll();
        packetDelayBuffer.ClearAll();
        for (int i = 0; i < lobbyOptions.maxPlayers; i++)
        {
            reliableDelivery.ClearAll(i);
        }
        if (netGameController != null)
        {
            netGameController.OnLobbyExit();
        }
    }

    /// <summary>
    /// Same teardown as OnLobbyError, without the log line.
    /// </summary>
    private void OnLobbyLeft(LobbyMessages.MsgLeft msg)
    {
        lobbyState = LobbyState.kDisconnected;
        currentLobby = null;
        UpdatePlayers();
        netConnectionManager.ResetAll();
        for (int i = 0; i < lobbyOptions.maxPlayers; i++)
        {
            reliableDelivery.ClearAll(i);
        }
        packetDelayBuffer.ClearAll();

        if (netGameController != null)
        {
            netGameController.OnLobbyExit();
        }
    }

    /// <summary>
    /// Takes the new lobby snapshot and reconciles players and connections before telling the
    /// controller, so OnLobbyUpdate already sees the updated knownPlayers.
    /// </summary>
    private void OnLobbyUpdated(LobbyMessages.MsgUpdated msg)
    {
        currentLobby = msg.lobby;
        UpdatePlayers();

        if (netGameController != null)
        {
            netGameController.OnLobbyUpdate();
        }
    }

    /// <summary>
    /// UpdatePlayers runs while the state is still kCreating, which counts as online, so IsHost
    /// inside it can recognise the creator as host and set up the host connection. Only then is the
    /// state moved to kConnected.
    /// </summary>
    private void OnLobbyCreated(LobbyMessages.MsgCreated msg)
    {
        currentLobby = msg.lobby;
        UpdatePlayers();
        lobbyState = LobbyState.kConnected;

        if (netGameController != null)
        {
            netGameController.OnLobbyEnter();
        }
    }

    /// <summary>
    /// The controller gets first refusal: if OnLobbyFound returns true, it handles the list and
    /// autoJoinGame is left as it was. Otherwise a non-empty list with auto-join pending schedules
    /// a join for the next Update, while an empty list ends in kDisconnected with OnLobbyError;
    /// auto-join is cleared in both cases.
    /// </summary>
    private void OnLobbyListFound(LobbyMessages.MsgFound msg)
    {
        foundLobbies = msg.lobbyList;

        if (netGameController == null ||
            netGameController.OnLobbyFound(foundLobbies) == false)
        {
            if (msg.lobbyList.Count > 0)
            {
                if (autoJoinGame)
                {
                    joinGame = true;
                }
            }
            else
            {
                lobbyState = LobbyState.kDisconnected;

                if (netGameController != null)
                {
                    netGameController.OnLobbyError();
                }
            }

            autoJoinGame = false;
        }
    }

    /// <summary>
    /// Unlike the created path, this does not call UpdatePlayers; players and connections are
    /// reconciled only when OnLobbyUpdated runs.
    /// </summary>
    private void OnLobbyEntered(LobbyMessages.MsgJoined msg)
    {
        foundLobbies.Clear();
        currentLobby = msg.lobby;
        lobbyState = LobbyState.kConnected;

        if (netGameController != null)
        {
            netGameController.OnLobbyEnter();
        }
    }

    /// <summary>
    /// Reconciles knownPlayers with currentLobby. With no lobby, it removes every known player and
    /// clears all send, order, delay and reliable-delivery state. Otherwise it diffs the two lists
    /// using Player.Compare, reports arrivals and departures, leaves the game if the host departed,
    /// and opens a connection for the local player if none is live. Example: known {A, B} against
    /// lobby {B, C} adds C and removes A.
    /// </summary>
    private void UpdatePlayers()
    {
        if (currentLobby == null)
        {
            // Lobby Left, clear all known...
            for (int plrIndex = 0; plrIndex < knownPlayers.Count; plrIndex++)
            {
                netConnectionManager.RemoveConnectionForPlayer(knownPlayers[plrIndex].player);

                if (netGameController != null)
                {
                    netGameController.OnRemovePlayer(knownPlayers[plrIndex].player);
                }
            }

            packetPriority.ClearAll();
            packetOrderBuffer.ResetAll();

            packetDelayBuffer.ClearAll();
            for (int i = 0; i < lobbyOptions.maxPlayers; i++)
            {
                reliableDelivery.ClearAll(i);
            }
            knownPlayers.Clear();
        }
        else
        {
            // Both diff loops compare every pair, so the cost grows with the product of the two
            // list sizes; with at most maxPlayers entries this stays small.
            List<Player> currentLobbyPlayers = currentLobby.GetPlayers();

            List<Player> addedPlayers = new List<Player>();
            List<Player> removedPlayers = new List<Player>();

            // Newly added...
            for (int iCurrent = 0; iCurrent < currentLobbyPlayers.Count; iCurrent++)
            {
                bool found = false;

                for (int iKnown = 0; iKnown < knownPlayers.Count; iKnown++)
                {
                    if (knownPlayers[iKnown].player.Compare(currentLobbyPlayers[iCurrent]))
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    addedPlayers.Add(currentLobbyPlayers[iCurrent]);
                }
            }

            // Removed players...
            for (int iKnown = 0; iKnown < knownPlayers.Count; iKnown++)
            {
                bool found = false;

                for (int iCurrent = 0; iCurrent < currentLobbyPlayers.Count; iCurrent++)
                {
                    if (knownPlayers[iKnown].player.Compare(currentLobbyPlayers[iCurrent]))
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    removedPlayers.Add(knownPlayers[iKnown].player);
                }
            }

            // Deal with the changes...
            for (int iAdded = 0; iAdded < addedPlayers.Count; iAdded++)
            {
                // New entries start with whoindex unassigned. A host entry is also reported with
                // the host index straight away; the others are resolved by UpdateKnownPlayers on a
                // later tick.
                knownPlayers.Add(new KnownPlayer { player = addedPlayers[iAdded] });

                if (netGameController != null)
                {
                    netGameController.OnAddNewPlayer(addedPlayers[iAdded].IsMe(), addedPlayers[iAdded]);

                    if (addedPlayers[iAdded].IsHost())
                    {
                        netGameController.OnAssignWhoIndex(addedPlayers[iAdded], netConnectionManager.GetHostIndex());
                    }
                }
            }

            for (int iRemoved = 0; iRemoved < removedPlayers.Count; iRemoved++)
            {
                // The per-slot reliable and ordering state is cleared while the connection index
                // can still be looked up, before RemoveConnectionForPlayer runs. The bounds check
                // skips players that have no valid slot.
                knownPlayers.RemoveAll(x => x.player.Compare(removedPlayers[iRemoved]));

                ushort index = netConnectionManager.GetIndex(removedPlayers[iRemoved]);
                if (index < lobbyOptions.maxPlayers)
                {
                    reliableDelivery.ClearAll(index);
                    packetOrderBuffer.Reset(index);
                }

                netConnectionManager.RemoveConnectionForPlayer(removedPlayers[iRemoved]);

                if (netGameController != null)
                {
                    netGameController.OnRemovePlayer(removedPlayers[iRemoved]);
                }
            }

            // Losing the host ends the session for this side: LeaveGame starts the disconnect and
            // ProcessLeavingGame finishes it.
            int iHosted = removedPlayers.FindIndex(x => x.IsHost());
            if (iHosted >= 0)
            {
                LeaveGame();
            }

            // Handle connects here...
            NetConnectionManager.ConnectionState state = netConnectionManager.GetLocalState();
            // Connects only when the local side has no live connection, so repeated kUpdated
            // events do not restart it. IsHost works here because the local player was added to
            // knownPlayers above.
            if (state == NetConnectionManager.ConnectionState.kUnused ||
                state == NetConnectionManager.ConnectionState.kDisconnected)
            {
                Player player = currentLobby.GetPlayers().Find(x => x.IsMe());
                if (player != null)
                {
                    if (IsHost())
                    {
                        netConnectionManager.CreateHost(player);
                    }
                    else
                    {
                        netConnectionManager.ConnectToHost(player);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loopback test. Packets are built as a sender would build them and fed straight into
    /// ProcessRcvdData with connection checks bypassed, so messages come back without going through
    /// the socket, connection manager or reliable delivery. Up to maxPacketSendsPerTick rounds run,
    /// each with one packet per player slot, and the loop stops after a round whose last PackAll
    /// reports the queue empty.
    /// </summary>
    private void SendAndRecvLocal()
    {
        if (!debugOptions.blockGameMessages &&
            netGameController != null)
        {
            netGameController.OnBuildSendPackets();
        }

        {
            PackedBitWriter pbw = new PackedBitWriter(1024u, true);
            AddInvalidPacketHeader(pbw);

            bool noMessagesLeftToBeSent = true;
            for (int i = 0; i < debugOptions.maxPacketSendsPerTick; i++)
            {
                for (uint plrIndex = 0; plrIndex < lobbyOptions.maxPlayers; plrIndex++)
                {
                    NetPacket netPacket = new NetPacket();
                    netPacket.header = PACKET_HEADER;
                    netPacket.sequence = packetIndex++;
                    // A fixed session index is written here; on receive, global messages are still
                    // delivered only if it matches the connection manager's current session.
                    netPacket.sessionIndex = 1;
                    netPacket.SerialiseHeader(pbw);

                    AddInvalidMessage(pbw);
                    AddWriteBufferMsgOverrun(pbw);
                    noMessagesLeftToBeSent = packetPriority.PackAll(pbw);

                    ProcessRcvdData(pbw.GetBuffer(), pbw.GetPositionInBytes(), null, true);
                    pbw.ClearAll();
                }
                if (noMessagesLeftToBeSent)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// One-shot stress test. It clears the request, then queues enough very-high-priority
    /// DebugTrafficMessage objects to exceed the writer's length. Example: a 1024-byte writer and
    /// an approximate message size of 100 bytes give 1024 / 100 + 1 = 11 messages.
    /// </summary>
    private void AddWriteBufferMsgOverrun(PackedBitWriter pbw)
    {
        if (debugOptions.oversizedMessageData)
        {
            NetLobbyManager man = NetLobbyManager.GetInstance();
            man.debugOptions.oversizedMessageData = false;

            int size = pbw.GetLengthInBytes();
            size = (size / DebugTrafficMessage.GetApproxSizeInBytes()) + 1;
            for (int iMsg = 0; iMsg < size; iMsg++)
            {
                GetInstance().AddPriorityMessage(MemoryPoolManager.Alloc<DebugTrafficMessage>(), PacketPriority.Priority.kVeryHigh);
            }
        }
    }

    /// <summary>
    /// Entry point for every incoming buffer, whether live, replayed or looped back. It drops data
    /// while the local connection is not communicating (unless checks are bypassed) and records the
    /// data when recording. It then checks the first packet header before handing the whole buffer
    /// to ProcessRevcdPacketBuffer, which parses it again from the start.
    /// </summary>
    private void ProcessRcvdData(byte[] data, int length, Player player, bool bypassConnectionChecks)
    {
        if (!bypassConnectionChecks &&
            !NetConnectionManager.IsCommunicating(netConnectionManager.GetLocalState()))
        {
            // Don't bother processing incoming data since we're not in the right state.
            return;
        }

        // Data is recorded before any validation, so a replay includes packets that failed the
        // checks below.
        if (packetRecorder.ModeStatus == PacketRecorder.Mode.kRecording)
        {
            packetRecorder.Add(packetRecorderTime, player, data, length);
        }

        NetPacket netPacket = new NetPacket();
        NetMessage netMessage = new NetMessage();
        PackedBitReader pbr = new PackedBitReader(data, length, true);

        ushort whoIndex = bypassConnectionChecks ? (ushort)0 : netConnectionManager.GetIndex(player);

        arrivedPacketDataSize += length;

        // Quick check that the header is the right size + data is available...
        pbr.Peek(true);
        // The header is first read with Peek on, only to check that the read stayed within the
        // data. The reader is then switched back and the header read again for real, so a
        // truncated buffer is rejected before anything is consumed.
        netPacket.DeserialiseHeader(pbr);

        bool validHeader = pbr.GetPositionInBits() <= pbr.GetLengthInBits();
        pbr.Peek(false);

        if (!validHeader)
        {
            return;
        }

        netPacket.DeserialiseHeader(pbr);

        // Check the header is valid before trying to process any messages
        if ((netPacket.header == null) ||
            (netPacket.header.Length != PACKET_HEADER.Length))
        {
            // Logged and counted as a failed arrival; the rest of the buffer is discarded.
            AddLog("ERROR! Packet header was invalid (" + netPacket.header + ")! ");
            arrivedPacketsFail++;

            return;
        }

        // Each of the four characters must equal the matching one in PACKET_HEADER; the length
        // check above keeps every index in range for both arrays.
        for (int iIndex = 0; iIndex < netPacket.header.Length; iIndex++)
        {
            if (netPacket.header[iIndex] != PACKET_HEADER[iIndex])
            {
                AddLog("ERROR! Packet header was invalid (" + netPacket.header + ")! ");
                arrivedPacketsFail++;

                return;
            }
        }
        // Counted once per buffer, even when the buffer holds several packets.
        arrivedPackets++;

        ProcessRevcdPacketBuffer(player, data, length, bypassConnectionChecks);
    }

    /// <summary>
    /// Parses a buffer as one or more packets, each a header followed by messages running to the
    /// end of the data. A bad header, an unknown type, a failed allocation or a short body stops
    /// processing for the rest of the buffer; messages already dispatched stay handled.
    /// </summary>
    private void ProcessRevcdPacketBuffer(Player player, byte[] data, int length, bool bypassConnectionChecks)
    {
        NetPacket netPacket = new NetPacket();
        NetMessage netMessage = new NetMessage();
        PackedBitReader pbr = new PackedBitReader(data, length, true);

        // The sender's connection index, used as the reliable-delivery slot; values outside 0 to
        // maxPlayers-1 use slot 0.
        ushort whoIndex = netConnectionManager.GetIndex(player);

        while (true)
        {
            // Brings the peek position level with the real position before each trial header read,
            // so the trial starts where the previous packet ended.
            pbr.SyncPeekToActual();

            // Quick check that the header is the right size + data is available...
            pbr.Peek(true);
            // The outer loop ends here when no complete header remains after the last message.
            netPacket.DeserialiseHeader(pbr);

            bool validHeader = pbr.GetPositionInBits() <= pbr.GetLengthInBits();
            pbr.Peek(false);

            if (!validHeader)
            {
                return;
            }

            netPacket.DeserialiseHeader(pbr);

            // Check the header is valid before trying to process any messages
            if ((netPacket.header == null) ||
                (netPacket.header.Length != PACKET_HEADER.Length))
            {
                AddLog("ERROR! Packet header was invalid (" + netPacket.header + ")! ");
                arrivedPacketsFail++;

                return;
            }

            for (int iIndex = 0; iIndex < netPacket.header.Length; iIndex++)
            {
                if (netPacket.header[iIndex] != PACKET_HEADER[iIndex])
                {
                    AddLog("ERROR! Packet header was invalid (" + netPacket.header + ")! ");
                    arrivedPacketsFail++;

                    return;
                }
            }

            if (mostRecentSequence < netPacket.sequence)
            {
                mostRecentSequence = netPacket.sequence;
            }

            // Packet-level acks are processed for live data only; replayed and looped-back buffers
            // skip them.
            if (!bypassConnectionChecks &&
                lobbyOptions.ensureReliableDelivery)
            {
                if (whoIndex < lobbyOptions.maxPlayers)
                {
                    reliableDelivery.OnReceivePacket(whoIndex, netPacket);
                }
                else
                {
                    reliableDelivery.OnReceivePacket(0, netPacket);
                }
            }

            // Handle all embedded messages...
            bool endOfMsgs = false;
            while (!endOfMsgs && (pbr.GetPositionInBits() < pbr.GetLengthInBits()))
            {
                // Quick check that the header is the right size + data is available...
                pbr.Peek(true);
                // The scratch netMessage is reused for every message header in the buffer; only
                // the pooled msg below is handed on.
                netMessage.OnMemoryPoolAlloc();
                netMessage.DeserialiseHeader(pbr);

                bool validSize = pbr.GetPositionInBits() <= pbr.GetLengthInBits();
                pbr.Peek(false);

                if (!validSize)
                {
                    AddLog("ERROR! Message had an invalid header size!");
                    arrivedMessagesFail++;
                    return;
                }
                netMessage.DeserialiseHeader(pbr);

                // The header's type id is mapped to a concrete message class. An instance is taken
                // from the memory pool and its body deserialised with the same trial-then-real
                // read, and then type, who and objId are copied onto it from the header.
                Type msgType = NetMessageType.GetMessageType(netMessage.type);

                if (msgType == null)
                {
                    AddLog("ERROR! Message type (" + netMessage.type + ") not found! ");
                    arrivedMessagesFail++;
                    return;
                }

                NetMessage msg = (NetMessage)MemoryPoolManager.Alloc(msgType);

                if (msg == null)
                {
                    AddLog("ERROR! Could not allocate message type " + msgType.ToString() + "!");
                    arrivedMessagesFail++;
                    return;
                }

                // Quick check that the body is the right size + data is available...
                pbr.Peek(true);
                msg.Deserialise(pbr);

                validSize = pbr.GetPositionInBits() <= pbr.GetLengthInBits();
                pbr.Peek(false);

                if (!validSize)
                {
                    AddLog("ERROR! Message " + msgType.ToString() + " had an invalid BODY size!");
                    arrivedMessagesFail++;
                    MemoryPoolManager.Free(msg);
                    return;
                }
                msg.Deserialise(pbr);
                msg.type = netMessage.type;
                msg.who = netMessage.who;
                msg.objId = netMessage.objId;

                // Counted before dispatch, so messages later blocked or rejected by session still
                // show in the per-type graph.
                messageTypesRecvd[(int)msg.msgType]++;

                // Dispatch by category. Connection messages go to the connection manager, delivery
                // messages to the old-style reliable delivery, global messages to the level-change
                // logic, and game messages to the controller. With no session set
                // (ushort.MaxValue), game messages still pass while global ones are skipped. A
                // global session mismatch is skipped silently, while a game mismatch is logged and
                // counted as failed.
                if (msg.msgType == NetMessage.NetMessageType.kConnection)
                {
                    if (!bypassConnectionChecks &&
                        !debugOptions.blockConnectMessages)
                    {
                        netConnectionManager.HandleMessage(msg, player);
                    }
                }
                else if (msg.msgType == NetMessage.NetMessageType.kDelivery)
                {
                    if (!bypassConnectionChecks &&
                        lobbyOptions.ensureReliableDeliveryOld)
                    {
                        reliableDelivery.OnReceiveMessage(whoIndex < lobbyOptions.maxPlayers ? whoIndex : (ushort)0, msg);
                    }
                }
                else if (msg.msgType == NetMessage.NetMessageType.kGlobal)
                {
                    ushort sessionIndex = netConnectionManager.GetSessionIndex();
                    if (sessionIndex != ushort.MaxValue &&
                        netPacket.sessionIndex == sessionIndex)
                    {
                        OnReceiveGlobalMsg(msg, player);
                    }
                }
                else if (msg.msgType == NetMessage.NetMessageType.kGame &&
                         !debugOptions.blockGameMessages)
                {
                    ushort sessionIndex = netConnectionManager.GetSessionIndex();
                    if (sessionIndex != ushort.MaxValue &&
                        netPacket.sessionIndex != sessionIndex)
                    {
                        AddLog("ERROR! Packet session index doesn't match current session (" + netPacket.sessionIndex + " vs " + sessionIndex + ")!");
                        arrivedMessagesFail++;
                    }
                    else if (netGameController != null)
                    {
                        // The sum is cast back to ushort, so it wraps: a sequence of 65535 with an
                        // offset of 1 gives 0.
                        netGameController.OnHandleMessageRcvd((ushort)(netPacket.sequence + sequenceOffset), msg);
                    }
                }
                // The message goes back to the pool right after dispatch, so a handler has it only
                // for the duration of its call.
                MemoryPoolManager.Free(msg);

                arrivedMessages++;
            }
        }
    }

    /// <summary>
    /// Fills in who indices once the connection manager knows them. Each unresolved entry is looked
    /// up on every tick and reported through OnAssignWhoIndex. If the lookup still gives
    /// ushort.MaxValue, that value is reported and the entry is looked up again next tick.
    /// </summary>
    private void UpdateKnownPlayers()
    {
        if (knownPlayers.Count > 0)
        {
            for (int iPlayer = 0; iPlayer < knownPlayers.Count; iPlayer++)
            {
                if (knownPlayers[iPlayer].whoindex == ushort.MaxValue)
                {
                    if (knownPlayers[iPlayer].player.IsHost())
                    {
                        knownPlayers[iPlayer].whoindex = netConnectionManager.GetHostIndex();
                    }
                    else
                    {
                        knownPlayers[iPlayer].whoindex = netConnectionManager.GetIndex(knownPlayers[iPlayer].player);
                    }

                    if (netGameController != null)
                    {
                        netGameController.OnAssignWhoIndex(knownPlayers[iPlayer].player, knownPlayers[iPlayer].whoindex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds and sends this tick's outgoing traffic. It returns early when this side is alone, so
    /// the level-change step in BuildGlobalPackets also runs only with other players or
    /// feedbackLoop. The host sends per-destination packets that share one sequence, and a client
    /// sends only to the host. Afterwards, with delayPackets on, one buffered packet is released.
    /// </summary>
    private void BuildAndSendData()
    {
        if (GetNumPlayers() <= 1 &&
            !debugOptions.feedbackLoop)
        {
            // Alone!
            return;
        }

        // Game packets are built only once the local connection has fully joined.
        if (netConnectionManager.GetLocalState() == NetConnectionManager.ConnectionState.kJoined &&
            !debugOptions.blockGameMessages &&
            netGameController != null)
        {
            netGameController.OnBuildSendPackets();
        }

        // Runs the level-change step, which may queue its messages into the same priority queue
        // before packing starts.
        BuildGlobalPackets();

        KnownPlayer localPlayer = knownPlayers.Find(x => x.player.IsMe());

        if (IsHost())
        {
            // With feedbackLoop on, the host is in its own destination list and receives what it
            // sends.
            List<KnownPlayer> destinationPlayers = debugOptions.feedbackLoop ? knownPlayers : knownPlayers.FindAll(x => !x.player.IsMe());

            if (destinationPlayers.Count > 0)
            {
                // Each round writes one packet per destination. Rounds continue until PackAll
                // reports the queue empty or the round cap is hit. Example: with
                // maxPacketSendsPerTick at 2 and a queue that needs three packets, rounds 1 and 2
                // are sent, then the rest is cleared and an error logged.
                int packetSendCount = 0;
                bool noMessagesLeftToBeSent = false;
                while (!noMessagesLeftToBeSent)
                {
                    PackedBitWriter allPlayersPbw = null;
                    // Incremented once per round, so every destination gets the same sequence
                    // number for the same shared content.
                    packetIndex++;

                    for (int iPlr = 0; iPlr < destinationPlayers.Count; iPlr++)
                    {
                        PackedBitWriter pbw = new PackedBitWriter(1024u, true);
                        AddInvalidPacketHeader(pbw);

                        NetPacket netPacket = new NetPacket();
                        netPacket.header = PACKET_HEADER;
                        netPacket.sequence = packetIndex;
                        netPacket.sessionIndex = netConnectionManager.GetSessionIndex();

                        // Reliable delivery fills in its packet data before the header is
                        // serialised, so that data travels in this packet's header.
                        if (lobbyOptions.ensureReliableDelivery)
                        {
                            ushort index = netConnectionManager.GetIndex(destinationPlayers[iPlr].player);
                            if (index < lobbyOptions.maxPlayers)
                            {
                                reliableDelivery.SetPacketData(index, ref netPacket);
                            }
                            else
                            {
                                reliableDelivery.SetPacketData(0, ref netPacket);
                            }
                        }

                        // Trial write of the header. If it reaches the end of the buffer the
                        // packet is not sent, and the round is not counted as done.
                        pbw.Peek(true);
                        netPacket.SerialiseHeader(pbw);

                        if (pbw.GetPositionInBits() >= pbw.GetLengthInBits(false))
                        {
                            pbw.Peek(false);
                            Debug.LogError("Out of buffer space. Could not serialise network packet header!");
                            noMessagesLeftToBeSent = false; // Still need to write messages, although they are likely to fail.
                        }
                        else
                        {
                            pbw.Peek(false);
                            netPacket.SerialiseHeader(pbw);

                            if (lobbyOptions.ensureReliableDeliveryOld)
                            {
                                ushort index = netConnectionManager.GetIndex(destinationPlayers[iPlr].player);
                                if (index < lobbyOptions.maxPlayers)
                                {
                                    // Reliable out should always be messages instead...
                                    pbw.Peek(true);
                                    // If the trial shows the delivery data would not fit, this
                                    // destination gets no packet this round (continue).
                                    reliableDelivery.OnSendMessage(index, netPacket.sequence, pbw);
                                    if (pbw.GetPositionInBits() >= pbw.GetLengthInBits(false))
                                    {
                                        pbw.Peek(false);
                                        Debug.LogError("Out of buffer space. Could not write reliable delivery data!");
                                        noMessagesLeftToBeSent = false; // Still need to write, but it'll fail...
                                        continue;
                                    }
                                    else
                                    {
                                        pbw.Peek(false);
                                        reliableDelivery.OnSendMessage(index, netPacket.sequence, pbw);
                                    }
                                }
                            }

                            // Connection messages are written per destination, because they depend
                            // on the sender and receiver pair.
                            if (!debugOptions.blockConnectMessages)
                            {
                                netConnectionManager.WriteMessages(pbw, localPlayer.player, destinationPlayers[iPlr].player);
                                sentMessages += netConnectionManager.GetNumMessagesWritten();
                            }

                            // The shared messages are packed once per round into a separate
                            // writer, on the first destination whose header fits, and then copied
                            // into each destination's packet. The result of that one PackAll
                            // decides whether another round is needed.
                            if (allPlayersPbw == null)
                            {
                                allPlayersPbw = new PackedBitWriter(1024u, true);
                                AddInvalidMessage(allPlayersPbw);
                                AddWriteBufferMsgOverrun(allPlayersPbw);
                                noMessagesLeftToBeSent = packetPriority.PackAll(allPlayersPbw);
                                sentMessages += packetPriority.GetNumMessagesWritten();
                                packetPriority.ClearUsed();
                            }

                            // Trial copy first; the packet is sent only if the shared block fits
                            // after the per-destination data.
                            pbw.Peek(true);
                            pbw.Copy(allPlayersPbw);
                            if (pbw.GetPositionInBits() >= pbw.GetLengthInBits(false))
                            {
                                pbw.Peek(false);
                                Debug.LogError("Out of buffer space. Could not write common messages!");
                                noMessagesLeftToBeSent = false; // Still need to write, but it'll fail...
                            }
                            else
                            {
                                pbw.Peek(false);
                                pbw.Copy(allPlayersPbw);
                                SendPacket(netPacket, destinationPlayers[iPlr].player, pbw.GetBuffer(), pbw.GetPositionInBytes());
                            }
                        }
                    }

                    if (!noMessagesLeftToBeSent)
                    {
                        if (++packetSendCount >= debugOptions.maxPacketSendsPerTick)
                        {
                            // Oh well...
                            packetPriority.ClearAll();
                            noMessagesLeftToBeSent = true;
                            Result.LogOutput(Result.eLogType.kError, "Exceeded Max Packet Sends Per Tick. Cleared ALL remaining messages from Priority Queue -> This may results in missing sync data!", CoreBase.eModule.kTransport);
                        }
                    }
                }

                // The queue is cleared once the rounds end.
                packetPriority.ClearAll();
            }
        }
        else if (IsClient())
        {
            // A client sends only to the host. Unlike the host, it packs straight into each
            // packet's writer and advances packetIndex for every packet.
            KnownPlayer host = knownPlayers.Find(x => x.player.IsHost());

            if (host != null)
            {
                int packetSendCount = 0;
                bool noMessagesLeftToBeSent = false;
                while (!noMessagesLeftToBeSent)
                {
                    PackedBitWriter pbw = new PackedBitWriter(1024u, true);
                    AddInvalidPacketHeader(pbw);

                    NetPacket netPacket = new NetPacket();
                    netPacket.header = PACKET_HEADER;
                    netPacket.sequence = packetIndex++;
                    netPacket.sessionIndex = netConnectionManager.GetSessionIndex();

                    if (lobbyOptions.ensureReliableDelivery)
                    {
                        ushort index = netConnectionManager.GetIndex(host.player);
                        if (index < lobbyOptions.maxPlayers)
                        {
                            reliableDelivery.SetPacketData(index, ref netPacket);
                        }
                        else
                        {
                            reliableDelivery.SetPacketData(0, ref netPacket);
                        }
                    }

                    pbw.Peek(true);
                    netPacket.SerialiseHeader(pbw);

                    if (pbw.GetPositionInBits() >= pbw.GetLengthInBits(false))
                    {
                        pbw.Peek(false);
                        Debug.LogError("Out of buffer space. Could not serialise network packet header!");
                        noMessagesLeftToBeSent = false; // Still need to write messages, although they are likely to fail.
                    }
                    else
                    {
                        pbw.Peek(false);
                        netPacket.SerialiseHeader(pbw);

                        if (lobbyOptions.ensureReliableDeliveryOld)
                        {
                            ushort index = netConnectionManager.GetIndex(host.player);
                            if (index < lobbyOptions.maxPlayers)
                            {
                                // Reliable out should always be messages instead...
                                reliableDelivery.OnSendMessage(index, netPacket.sequence, pbw);
                            }
                        }

                        // The invalid-message and overrun test hooks go right after the header,
                        // ahead of connection and queued messages.
                        AddInvalidMessage(pbw);
                        AddWriteBufferMsgOverrun(pbw);
                        if (!debugOptions.blockConnectMessages)
                        {
                            netConnectionManager.WriteMessages(pbw, localPlayer.player, host.player);
                            sentMessages += netConnectionManager.GetNumMessagesWritten();
                        }

                        noMessagesLeftToBeSent = packetPriority.PackAll(pbw);
                        sentMessages += packetPriority.GetNumMessagesWritten();

                        // SendPacket sends the packet, or delays it, before ClearUsed runs on the
                        // packed messages.
                        SendPacket(netPacket, host.player, pbw.GetBuffer(), pbw.GetPositionInBytes());
                        packetPriority.ClearUsed();

                        if (!noMessagesLeftToBeSent)
                        {
                            if (++packetSendCount >= debugOptions.maxPacketSendsPerTick)
                            {
                                // Oh well...
                                packetPriority.ClearAll();
                                noMessagesLeftToBeSent = false;
                                Result.LogOutput(Result.eLogType.kError, "Exceeded Max Packet Sends Per Tick. Cleared ALL remaining messages from Priority Queue -> This may results in missing sync data!", CoreBase.eModule.kTransport);
                            }
                        }
                    }
                }
            }
        }

        // Releases at most one delayed packet per tick, registering it with reliable delivery only
        // now, when it actually goes out.
        if (debugOptions.delayPackets)
        {
            Player player = null;
            byte[] data = null;
            int length = 0;
            NetPacket netPacket = null;

            if (packetDelayBuffer.GetData(ref netPacket, ref player, ref data, ref length))
            {
                SendToPlayer(player, data, (uint)length);

                if (lobbyOptions.ensureReliableDelivery)
                {
                    ushort index = netConnectionManager.GetIndex(player);
                    if (index < lobbyOptions.maxPlayers)
                    {
                        reliableDelivery.OnSendPacket(index, player, netPacket, data, length);
                    }
                    else
                    {
                        reliableDelivery.OnSendPacket(0, player, netPacket, data, length);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Either stores the packet in the delay buffer or sends it and registers it with reliable
    /// delivery for resends. In the delay case, registration waits until BuildAndSendData releases
    /// the packet.
    /// </summary>
    private void SendPacket(NetPacket netPacket, Player player, byte[] data, int size)
    {
        if (debugOptions.delayPackets)
        {
            packetDelayBuffer.Add(netPacket, player, data, size);
        }
        else
        {
            SendToPlayer(player, data, (uint)size);

            if (lobbyOptions.ensureReliableDelivery)
            {
                ushort index = netConnectionManager.GetIndex(player);
                if (index < lobbyOptions.maxPlayers)
                {
                    reliableDelivery.OnSendPacket(index, player, netPacket, data, size);
                }
                else
                {
                    reliableDelivery.OnSendPacket(0, player, netPacket, data, size);
                }
            }
        }
    }

    /// <summary>
    /// Test hook: writes four extra characters ahead of the real header, so the header no longer
    /// starts where receivers expect it.
    /// </summary>
    private void AddInvalidPacketHeader(PackedBitWriter pbw)
    {
        if (debugOptions.invalidPacket)
        {
            char[] invalidHeader = new char[] { 'c', 'r', 'u', 'd' };
            pbw.Write(invalidHeader, invalidHeader.Length);
        }
    }

    /// <summary>
    /// Test hook, active only while invalidPacket is off: writes a second packet header and seven
    /// zero ushort values into the body. It stays on for every packet until switched off; when
    /// invalidPacket is on, the request is cleared instead.
    /// </summary>
    private void AddInvalidMessage(PackedBitWriter pbw)
    {
        if (!debugOptions.invalidPacket &&
            debugOptions.invalidMessage)
        {
            NetPacket netPacket = new NetPacket();
            netPacket.header = PACKET_HEADER;
            netPacket.SerialiseHeader(pbw);

            ushort junk = 0;
            pbw.Write(junk);
            pbw.Write(junk);
            pbw.Write(junk);
            pbw.Write(junk);
            pbw.Write(junk);
            pbw.Write(junk);
            pbw.Write(junk);
        }
        else if (debugOptions.invalidMessage)
        {
            debugOptions.invalidMessage = false;
        }
    }

    /// <summary>
    /// Sends one buffer to every member of matchmaking's current lobby except the local player.
    /// </summary>
    private void SendToAll(byte[] data, uint size)
    {
        Lobby lobby = Core.GetInstance().GetMatchmaking().GetCurrentLobby();

        List<Player> allPlayers = lobby.GetPlayers();
        for (int iPlr = 0; iPlr < allPlayers.Count; iPlr++)
        {
            if (!allPlayers[iPlr].IsMe())
            {
                SendToPlayer(allPlayers[iPlr], data, size);
            }
        }
    }

    /// <summary>
    /// Final send step shared by normal sends, resends and delayed packets. A null player, null
    /// data or zero size is ignored. Bytes are counted before the simulated loss check, so dropped
    /// packets still add to sentPacketDataSize.
    /// </summary>
    private void SendToPlayer(Player player, byte[] data, uint size)
    {
        if (player != null &&
            data != null && size > 0)
        {
            sentPacketDataSize += (int)size;

            if (debugOptions.sendPacketLossPercent > 0)
            {
                if (debugOptions.sendPacketLossPercent > 100)
                {
                    debugOptions.sendPacketLossPercent = 100;
                }

                // Deterministic loss pattern: lossInc = 100 / percent, and an attempt is dropped
                // when attempts % 100 is a multiple of lossInc. Example: 25% gives lossInc 4,
                // which drops attempts 4, 8, ..., 100 in each hundred, 25 in all.
                sendPacketAttempts++;
                int remainder = sendPacketAttempts % 100;
                int lossInc = 100 / debugOptions.sendPacketLossPercent;
                if ((remainder % lossInc) == 0)
                {
                    sentPacketsFail++;
                    return;
                }
            }
            else
            {
                // The attempt counter restarts whenever loss is off, so the pattern begins fresh
                // each time loss is switched on.
                sendPacketAttempts = 0;

                if (debugOptions.sendPacketLossPercent < 0)
                {
                    debugOptions.sendPacketLossPercent = 0;
                }
            }

            if (Result.IsFailure(updSocket.Send(new UDPSocket.UDPSendData { player = player }, data, size)))
            {
                AddLog("Failed to SEND Packet Data to " + player.GetName());
                sentPacketsFail++;
            }
            else
            {
                sentPackets++;
            }
        }
    }

    /// <summary>
    /// Drains the socket while data is waiting. Each datagram is read into a buffer of exactly its
    /// reported size, mapped to a lobby player through matchmaking and parsed. Data from a sender
    /// that maps to no player is dropped.
    /// </summary>
    private void ReceiveData()
    {
        Transport.HasData has = new Transport.HasData();

        while (Result.IsSuccessful(updSocket.HasWaitingData(ref has)))
        {
            UDPSocket.UDPHasData udpHasData = (UDPSocket.UDPHasData)has;

            if (udpHasData.messageSize > 0)
            {
                // Same pattern as the send-side loss. A dropped receive returns from ReceiveData
                // without calling Recv, ending the drain for this tick.
                if (debugOptions.recvPacketLossPercent > 0)
                {
                    if (debugOptions.recvPacketLossPercent > 100)
                    {
                        debugOptions.recvPacketLossPercent = 100;
                    }

                    recvPacketAttempts++;
                    int remainder = recvPacketAttempts % 100;
                    int lossInc = 100 / debugOptions.recvPacketLossPercent;
                    if ((remainder % lossInc) == 0)
                    {
                        recvPacketsFail++;
                        return;
                    }
                }
                else
                {
                    recvPacketAttempts = 0;

                    if (debugOptions.recvPacketLossPercent < 0)
                    {
                        debugOptions.recvPacketLossPercent = 0;
                    }
                }

                byte[] data = new byte[udpHasData.messageSize];
                Transport.RecvData recv = new Transport.RecvData();

                if (Result.IsSuccessful(updSocket.Recv(ref recv, ref data)))
                {
                    Player player = Core.GetInstance().GetMatchmaking().GetPlayerFromTransportRecvData(recv);

                    if (player != null)
                    {
                        ProcessRcvdData(data, data.Length, player, false);
                    }
                }
                else
                {
                    AddLog("P2P Message - No Packet Data");
                }
            }
        }
    }

    /// <summary>
    /// Runs the level-change state machine. On the host, it then turns notifyAllClientsReady into a
    /// reset of every slot plus one very-high-priority AllChangedLevelMessage.
    /// </summary>
    private void BuildGlobalPackets()
    {
        OnChangeLevel();
		
		if (notifyAllClientsReady)
        {
            notifyAllClientsReady = false;

            for (int iState = 0; iState < changingLevelState.Length; iState++)
            {
                changingLevelState[iState] = ChangeLevelType.kNone;
            }

            GetInstance().AddPriorityMessage(MemoryPoolManager.Alloc<AllChangedLevelMessage>(), PacketPriority.Priority.kVeryHigh);
        }
    }

    /// <summary>
    /// Level-change protocol. Clients react to the host's ChangeLevelMessage and
    /// AllChangedLevelMessage. The host reacts to each client's ChangeLevelRcvdByClientMessage
    /// (slot to kChanging) and ChangeLevelDoneMessage (slot to kFinished), indexing slots by the
    /// sender's connection index.
    /// </summary>
    private void OnReceiveGlobalMsg(NetMessage msg, Player from)
    {
        if (IsClient())
        {
            if (msg is ChangeLevelMessage)
            {
                // Duplicates are expected, because the host queues ChangeLevelMessage on every
                // tick until its own load starts; the checks below turn a repeat that arrives
                // mid-change into a warning.
                if (SceneManager.GetActiveScene().name != levelToLoad)
                {
                    // Changing level...
                    if (levelLoadAsync == null &&
                        levelToLoad.Length == 0 &&
                        IsChangeLevelPossible())
                    {
                        ChangeLevelMessage levelMsg = (ChangeLevelMessage)msg;
                        levelToLoad = levelMsg.name;

                        // Marks the first knownPlayers.Count slots, by position rather than by who
                        // index, as requested, leaving slots that have already moved on untouched.
                        int plrCount = knownPlayers.Count;
                        for (int i = 0; i < plrCount; i++)
                        {
                            if (changingLevelState[i] == ChangeLevelType.kNone)
                            {
                                changingLevelState[i] = ChangeLevelType.kChangeRequested;
                            }
                        }
                    }
                    else
                    {
                        Result.LogOutput(Result.eLogType.kWarning, "ChangeLevelMessage received whilst already changing level!", CoreBase.eModule.kAll);
                    }
                }
            }
            else if (msg is AllChangedLevelMessage)
            {
                // Resets every slot when any slot is still in progress; a message arriving after
                // every slot is finished or idle only logs a warning.
                if (!IsChangeLevelFinishedForAll())
                {
                    for (int iState = 0; iState < changingLevelState.Length; iState++)
                    {
                        changingLevelState[iState] = ChangeLevelType.kNone;
                    }
                }
                else
                {
                    Result.LogOutput(Result.eLogType.kWarning, "AllChangeLevelMessage received whilst already finished changing!", CoreBase.eModule.kAll);
                }
            }
        }
        else if (IsHost())
        {
            if (msg is ChangeLevelRcvdByClientMessage)
            {
                int index = netConnectionManager.GetIndex(from);

                if (index >= 0 &&
                    index < changingLevelState.Length &&
                    changingLevelState[index] != ChangeLevelType.kFinished)
                {
                    // A slot already finished is not moved back to kChanging by a late
                    // acknowledgement.
                    changingLevelState[index] = ChangeLevelType.kChanging;
                }
            }
            else if (msg is ChangeLevelDoneMessage)
            {
                int index = netConnectionManager.GetIndex(from);

                if (index >= 0 &&
                    index < changingLevelState.Length)
                {
                    changingLevelState[index] = ChangeLevelType.kFinished;

                    // The host's own slot counts too, so this fires only once the host's load has
                    // also finished or it never entered the change.
                    if (IsChangeLevelFinishedForAll())
                    {
                        notifyAllClientsReady = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when every slot that belongs to a known player, matched by whoindex, is kChanging;
    /// slots with no known player are skipped, and excludeHost skips slot 0. Example: known slots 0
    /// and 1 in kChangeRequested and kChanging give true only with excludeHost.
    /// </summary>
    public bool AreAllClientsChangingLevel(bool excludeHost = false)
    {
        for (int i = 0; i < changingLevelState.Length; i++)
        {
            if (excludeHost && i == 0)
            {
                continue;
            }

            if (knownPlayers.FindIndex(x => x.whoindex == i) < 0)
            {
                continue;
            }

            if (changingLevelState[i] != ChangeLevelType.kChanging)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Treats kNone as finished, so a player who never entered the change does not hold it up.
    /// Example: slot 1 in kFinished and slot 2 in kNone give true; slot 2 in kChanging gives false.
    /// </summary>
    public bool IsChangeLevelFinishedForAll(bool excludeHost = false)
    {
        for (int i = 0; i < changingLevelState.Length; i++)
        {
            if (excludeHost && i == 0)
            {
                continue;
            }

            if (knownPlayers.FindIndex(x => x.whoindex == i) < 0)
            {
                continue;
            }

            if (changingLevelState[i] != ChangeLevelType.kFinished &&
                changingLevelState[i] != ChangeLevelType.kNone)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same test as IsChangeLevelFinishedForAll: a new change is allowed only when no known slot is
    /// in kChangeRequested or kChanging.
    /// </summary>
    public bool IsChangeLevelPossible(bool excludeHost = false)
    {
        for (int i = 0; i < changingLevelState.Length; i++)
        {
            if (excludeHost && i == 0)
            {
                continue;
            }

            if (knownPlayers.FindIndex(x => x.whoindex == i) < 0)
            {
                continue;
            }

            if (changingLevelState[i] != ChangeLevelType.kFinished &&
                changingLevelState[i] != ChangeLevelType.kNone)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Drives the local side of a change. While a name is pending and no load runs, each call marks
    /// idle slots as requested and queues either the host's ChangeLevelMessage or a client's
    /// acknowledgement. A client starts loading at once, while the host waits until every client
    /// slot is changing or finished. When the load completes, a client reports done; the host marks
    /// slot 0 finished and checks whether everyone is.
    /// </summary>
    private void OnChangeLevel()
    {
        // Check for changing level state...
        if (levelLoadAsync == null)
        {
            if (levelToLoad.Length > 0)
            {
                int plrCount = knownPlayers.Count;
                for (int i = 0; i < plrCount; i++)
                {
                    if (changingLevelState[i] == ChangeLevelType.kNone)
                    {
                        changingLevelState[i] = ChangeLevelType.kChangeRequested;
                    }
                }

                if (IsHost())
                {
                    ChangeLevelMessage clMsg = MemoryPoolManager.Alloc<ChangeLevelMessage>();
                    clMsg.name = levelToLoad;
                    GetInstance().AddPriorityMessage(clMsg, PacketPriority.Priority.kVeryHigh);
                }
                else if (IsClient())
                {
                    GetInstance().AddPriorityMessage(MemoryPoolManager.Alloc<ChangeLevelRcvdByClientMessage>(), PacketPriority.Priority.kVeryHigh);
                }

                if (IsHost())
                {
                    if (AreAllClientsChangingLevel(true) || IsChangeLevelFinishedForAll(true))
                    {
                        // Emptying levelToLoad here stops the host from queueing further
                        // ChangeLevelMessage copies.
                        levelLoadAsync = SceneManager.LoadSceneAsync(levelToLoad);
                        levelToLoad = string.Empty;
                        changingLevelState[0] = ChangeLevelType.kChanging;
                    }
                }
                else if (IsClient())
                {
                    levelLoadAsync = SceneManager.LoadSceneAsync(levelToLoad);
                    levelToLoad = string.Empty;
                    // A client marks its own slot by connection index and shows the loading
                    // overlay while the scene loads.
                    changingLevelState[(int)GetConnectManagerLocalIndex()] = ChangeLevelType.kChanging;

                    OverlayMenuNetGameInfoMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_LOADING);
                    OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetInfoMessage, PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
                }
            }
        }
        else if (levelLoadAsync.isDone)
        {
            // Cleared first, so the next call goes back to watching for a new pending name.
            levelLoadAsync = null;

            if (IsClient())
            {
                GetInstance().AddPriorityMessage(MemoryPoolManager.Alloc<ChangeLevelDoneMessage>(), PacketPriority.Priority.kVeryHigh);
                ushort index = GetConnectManagerLocalIndex();
                if (index != ushort.MaxValue)
                {
                    changingLevelState[index] = ChangeLevelType.kFinished;
                }
            }
            else if (IsHost())
            {
                changingLevelState[0] = ChangeLevelType.kFinished;
                if (IsChangeLevelFinishedForAll())
                {
                    notifyAllClientsReady = true;
                }
            }
        }
    }

    /// <summary>
    /// For each slot, reliable delivery picks the packets unacknowledged for resendUnackedTicks,
    /// and they are sent again only to players still in matchmaking's current lobby, matched by
    /// name. Resends go straight to SendToPlayer, bypassing the delay buffer, and count in
    /// resentPackets.
    /// </summary>
    private void DoReliableResends()
    {
        if (lobbyOptions.ensureReliableDelivery)
        {
            for (int i = 0; i < lobbyOptions.maxPlayers; i++)
            {
                reliableDelivery.DoResends(i, lobbyOptions.resendUnackedTicks);

                Lobby lobby = Core.GetInstance().GetMatchmaking().GetCurrentLobby();
                if (lobby != null)
                {
                    // Works on a copy of the player list, so the Find below uses a list that does
                    // not change during the loop.
                    List<Player> players = new List<Player>(lobby.GetPlayers());

                    int numResends = reliableDelivery.GetResendCount(i);
                    for (int j = 0; j < numResends; j++)
                    {
                        byte[] data = null;
                        int length = 0;
                        Player player = null;
                        if (reliableDelivery.GetResendData(i, j, ref data, ref length, ref player))
                        {
                            if (player != null &&
                                players != null &&
                                players.Find(x => x.GetName() == player.GetName()) != null)
                            {
                                resentPackets++;
                                SendToPlayer(player, data, (uint)length);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Second half of LeaveGame. While leaving, the queue and level-change state are cleared on
    /// every tick. Once the local connection reaches requesting-join, disconnected, error or
    /// unused, the flag is cleared and the lobby is left through matchmaking. If Leave fails, the
    /// controller is told, and the local lobby reference and connections are reset directly.
    /// </summary>
    private void ProcessLeavingGame()
    {
        if (leavingGame)
        {
            packetPriority.ClearAll();

            for (int iState = 0; iState < changingLevelState.Length; iState++)
            {
                changingLevelState[iState] = ChangeLevelType.kNone;
            }

            NetConnectionManager.ConnectionState state = netConnectionManager.GetLocalState();
            if (state == NetConnectionManager.ConnectionState.kRequestingJoin ||
                state == NetConnectionManager.ConnectionState.kDisconnected ||
                state == NetConnectionManager.ConnectionState.kError ||
                state == NetConnectionManager.ConnectionState.kUnused)
            {
                leavingGame = false;

                if (XNetSetupController.IsInitialized() &&
                currentLobby != null)
                {
                    if (Result.IsSuccessful(Core.GetInstance().GetMatchmaking().Leave(currentLobby)))
                    {
                        AddLog("Called Leave()");
                    }
                    else
                    {
                        AddLog("Leave() Failed");
                        if (netGameController != null)
                        {
                            netGameController.OnLobbyError();
                        }
                        currentLobby = null;
                        netConnectionManager.ResetAll();
                    }
                }
            }
        }
    }
}
