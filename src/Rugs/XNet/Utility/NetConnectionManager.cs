/*
 * Tracks the connection state of a fixed set of player slots for one host-and-clients session, and
 * turns each state into control messages queued in per-connection bit writers. Init must run
 * first, then CreateHost or ConnectToHost puts the local player into a starting state. Update runs
 * once per tick: it ages the silence timers, advances the local clock and RTT estimate, then
 * UpdateHost or UpdateClient serialises the messages the current states call for. WriteMessages
 * copies the queued bits for a sender and receiver pair into an outgoing writer, and HandleMessage
 * feeds received messages back in to move the states on. All of these share the connections array,
 * localConnectionState, the session number and the clock fields.
 */
using System;
using System.Collections.Generic;

using Rugs.XNet.Matchmaking;

namespace Rugs.XNet.Utility
{
    public class NetConnectionManager
    {
        /// <summary>
        /// Host slots usually go kRequestingJoin, then kJoined, kDisconnecting and kDisconnected
        /// before Reset returns them to kUnused. The client's local state passes through
        /// kClientJoined between the join response and kJoined. kKick is set only by KickClient,
        /// and UpdateHost turns it into kDisconnecting.
        /// </summary>
        public enum ConnectionState : int
        {
            kUnused = 0,
            kRequestingJoin,
            kJoined,
            kClientJoined,
            kDisconnecting,
            kDisconnected,
            kError,
            kKick
        };

        /// <summary>
        /// Holds one slot's state. The same type is used for localConnectionState, the local
        /// player's own view. Reset clears everything except index, so a slot keeps its array
        /// position for its whole life.
        /// </summary>
        private class ConnectionData
        {
            public ushort index = 0;
            public ConnectionState state = ConnectionState.kUnused;
            public Player player = null;
            /// <summary>
            /// Countdown of remaining sends for the current state. It is loaded with
            /// MAX_SEND_ATTEMPTS (32), four times that (128), or 1 when resends are off, and each
            /// send in the matching state spends one.
            /// </summary>
            public uint sendAttempts = 0;
            /// <summary>
            /// Ticks since the last message was credited to this player. UpdateLastRecvdTimers
            /// raises it once per Update for every used slot, and ResetLastRecvd sets it back to
            /// zero.
            /// </summary>
            public uint lastReceived = 0;
            /// <summary>
            /// Round trip in ticks. rttMs is the same value in milliseconds, for example rtt 3
            /// gives 3 * (1/15) * 1000 = 200 ms.
            /// </summary>
            public ushort rtt = 0;
            public ushort rttMs = 0;
            /// <summary>
            /// Outgoing messages queued for this connection until WriteMessages copies them out.
            /// UpdateHost clears it again at the start of each host update.
            /// </summary>
            public PackedBitWriter pbw = new PackedBitWriter(1024, true);
            /// <summary>
            /// Local tick at which the host sent its outstanding RTT probe. uint.MaxValue means no
            /// probe is waiting for a reply.
            /// </summary>
            public uint sentClockTime = uint.MaxValue;

            public ConnectionData() { }
            
            public void Reset()
            {
                state = ConnectionState.kUnused;
                sendAttempts = 0;
                lastReceived = 0;

                player = null;

                sentClockTime = uint.MaxValue;
                rtt = 0;
                rttMs = 0;

                pbw.ClearAll();
            }
        }

        /// <summary>
        /// Slot array of length maxConnections, where slot i has index i. GetHostIndex treats slot
        /// 0 as the host.
        /// </summary>
        private ConnectionData[] connections;
        private int maxConnections;
        /// <summary>
        /// Set from Init's useResends. When true, state messages are repeated for their attempt
        /// counts; when false, each counter is loaded with 1 and the message goes out once.
        /// </summary>
        private bool unreliableSends = true;

        /// <summary>
        /// Index is 65535 while the local player holds no slot.
        /// </summary>
        private ConnectionData localConnectionState;
        /// <summary>
        /// Counts serialised messages until GetNumMessagesWritten reads and zeroes it. Keep-alive
        /// and RTT messages are not counted.
        /// </summary>
        private int numMessagesWritten = 0;
        private bool kickDeadClients = false;

        private bool sendKeepAlive = true;
        private bool sendRttReply = false;
        /// <summary>
        /// Seconds of silence after which a joined peer is dropped. This only happens when both
        /// keep-alive and kickDeadClients are on; at 15 ticks per second it equals 450 ticks.
        /// </summary>
        private float deadClientTime = 30.0f;

        private bool syncClock = true;
        /// <summary>
        /// Local clock in seconds, advanced by localClockInc each Update while syncClock is on.
        /// localClockTicks is derived from it, and a client retunes localClockInc from the host's
        /// RTT messages.
        /// </summary>
        private float localClock = 0.0f;
        private ushort localClockTicks = 0;
        private float localClockInc = tickRate;

        /// <summary>
        /// 65535 marks "no session". GenerateSessionNumber never returns that value, and incoming
        /// messages are ignored unless their session matches this field.
        /// </summary>
        private ushort sessionNumber = 65535;
        /// <summary>
        /// Players refused because no slot was free. Each one gets a single ConnectErrorMessage
        /// from WriteMessages and is then removed from the list.
        /// </summary>
        private List<Player> connectErrorPlayers = new List<Player>();

        static uint ticksPerSec = 15;
        /// <summary>
        /// Seconds per tick, 1/15. It is declared after ticksPerSec so that static field is already
        /// set when this initialiser runs.
        /// </summary>
        static float tickRate = 1.0f / (float)ticksPerSec;

        static uint MAX_SEND_ATTEMPTS = 32;

        /// <summary>
        /// Truncates toward zero, so 2.5 s gives 37 ticks (from 37.5), and any negative time gives
        /// 0.
        /// </summary>
        public static uint TimeToTicks(float time)
        {
            if (time < 0.0f)
                return 0;

            return (uint)(time * ticksPerSec);
        }

        /// <summary>
        /// For example, 450 ticks gives 30 s, which is the value HasLastReceivedExceededTime
        /// compares against deadClientTime.
        /// </summary>
        public static float TicksToTime(uint ticks)
        {
            return tickRate * ticks;
        }

        /// <summary>
        /// Must be called before any other member, because the arrays and localConnectionState are
        /// created here. Each slot's index is set to its position, and FindSlotByIndex relies on
        /// that. A second call throws away all existing state. Always returns kOK.
        /// </summary>
        public Result.eReturnCode Init(int maxConnects, bool useResends)
        {
            unreliableSends = useResends;

            maxConnections = maxConnects;
            localConnectionState = new ConnectionData();
            connections = new ConnectionData[maxConnections];

            for (int i = 0; i < maxConnections; ++i)
            {
                connections[i] = new ConnectionData();
                connections[i].index = (ushort)i;
            }

            return Result.eReturnCode.kOK;
        }

        /// <summary>
        /// Accepted only for the local host player and only when the local state is idle (unused,
        /// disconnected or error). Otherwise it returns kBadParam. The local player must be
        /// recorded before AllocateSlot, because AllocateSlot only hands out slots when the local
        /// player is the host. Returns kFail when no slot is unused.
        /// </summary>
        public Result.eReturnCode CreateHost(Player from)
        {
            if (from.IsMe() && from.IsHost())
            {
                if (localConnectionState.state == ConnectionState.kUnused ||
                    localConnectionState.state == ConnectionState.kDisconnected ||
                    localConnectionState.state == ConnectionState.kError)
                {
                    // Clears the session and clock, and resets any slot the previous session left
                    // at the local index.
                    ResetLocal();

                    sessionNumber = GenerateSessionNumber();
                    localConnectionState.state = ConnectionState.kJoined;
                    localConnectionState.player = from;
                    localConnectionState.index = GetHostIndex();

                    ConnectionData owner = AllocateSlot(from);
                    if (owner != null)
                    {
                        owner.state = ConnectionState.kJoined;

                        return Result.eReturnCode.kOK;
                    }

                    return Result.eReturnCode.kFail;
                }
            }

            return Result.eReturnCode.kBadParam;
        }

        /// <summary>
        /// Accepted only for a local non-host player in an idle state. From then on UpdateClient
        /// sends a RequestJoinMessage on every Update until a JoinResponseMessage moves the state
        /// on. The requesting branch does not spend the attempt counter set here.
        /// </summary>
        public Result.eReturnCode ConnectToHost(Player from)
        {
            if (from.IsMe() && !from.IsHost())
            {
                if (localConnectionState.state == ConnectionState.kUnused ||
                    localConnectionState.state == ConnectionState.kDisconnected ||
                    localConnectionState.state == ConnectionState.kError)
                {
                    ResetLocal();

                    localConnectionState.state = ConnectionState.kRequestingJoin;
                    localConnectionState.player = from;
                    localConnectionState.sendAttempts = (unreliableSends ? MAX_SEND_ATTEMPTS : 1);

                    return Result.eReturnCode.kOK;
                }
            }

            return Result.eReturnCode.kBadParam;
        }

        /// <summary>
        /// From kJoined, this starts a counted disconnect: the local state and its slot go to
        /// kDisconnecting, and the next updates send DisconnectingMessage until the counter runs
        /// out. From kError or kRequestingJoin it resets at once. Any other state returns kFail.
        /// </summary>
        public Result.eReturnCode Disconnect()
        {
            if (localConnectionState.state == ConnectionState.kJoined)
            {
                localConnectionState.state = ConnectionState.kDisconnecting;
                localConnectionState.sendAttempts = (unreliableSends ? MAX_SEND_ATTEMPTS : 1);

                ConnectionData c = FindSlotByIndex(localConnectionState.index);
                if (c != null)
                {
                    c.state = ConnectionState.kDisconnecting;
                }

                return Result.eReturnCode.kOK;
            }
            else if (localConnectionState.state == ConnectionState.kError ||
                     localConnectionState.state == ConnectionState.kRequestingJoin)
            {
                return ResetLocal();
            }

            return Result.eReturnCode.kFail;
        }

        /// <summary>
        /// When false, no keep-alives are written and HasLastReceivedExceededTime always reports
        /// false, so dead peers are never detected.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return sendKeepAlive;
            }
            set
            {
                sendKeepAlive = value;
            }
        }

        /// <summary>
        /// Only has an effect together with KeepAlive. The host then kicks silent clients, and a
        /// client disconnects from a silent host.
        /// </summary>
        public bool KickDeadClients
        {
            get
            {
                return kickDeadClients;
            }
            set
            {
                kickDeadClients = value;
            }
        }

        /// <summary>
        /// When false, the local clock stops advancing and no RTT probes or replies are sent.
        /// </summary>
        public bool ClockSync
        {
            get
            {
                return syncClock;
            }
            set
            {
                syncClock = value;
            }
        }

        public float GetLocalClock()
        {
            return localClock;
        }

        public ushort GetLocalClockTicks()
        {
            return localClockTicks;
        }

        /// <summary>
        /// Seconds added to the clock per Update. It is tickRate until a client receives a host
        /// RoundTripTimeMessage.
        /// </summary>
        public float GetLocalClockIncrement()
        {
            return localClockInc;
        }

        /// <summary>
        /// Returns 65535 when no session is active.
        /// </summary>
        public ushort GetSessionIndex()
        {
            return sessionNumber;
        }

        /// <summary>
        /// Clears the local state first, then every slot, including any slot the local player held.
        /// </summary>
        public Result.eReturnCode ResetAll()
        {
            ResetLocal();

            for (int i = 0; i < maxConnections; ++i)
            {
                connections[i].Reset();
            }

            return Result.eReturnCode.kOK;
        }

        /// <summary>
        /// The clock and session number are reset whatever the state. The local slot and player are
        /// cleared only from the listed states, so kUnused and kKick return kFail with those fields
        /// left as they were.
        /// </summary>
        public Result.eReturnCode ResetLocal()
        {
            localClock = 0.0f;
            localClockTicks = 0;
            localClockInc = tickRate;

            sessionNumber = 65535;

            if (localConnectionState.state == ConnectionState.kJoined ||
                localConnectionState.state == ConnectionState.kClientJoined ||
                localConnectionState.state == ConnectionState.kRequestingJoin ||
                localConnectionState.state == ConnectionState.kDisconnecting ||
                localConnectionState.state == ConnectionState.kDisconnected ||
                localConnectionState.state == ConnectionState.kError)
            {
                if (localConnectionState.index != 65535)
                {
                    ConnectionData c = FindSlotByIndex(localConnectionState.index);
                    if (c != null)
                    {
                        c.Reset();
                    }
                }

                localConnectionState.state = ConnectionState.kUnused;
                localConnectionState.sendAttempts = 0;

                localConnectionState.player = null;
                localConnectionState.index = 65535;

                return Result.eReturnCode.kOK;
            }

            return Result.eReturnCode.kFail;
        }

        /// <summary>
        /// Resets the first slot whose player compares equal to the argument. Does nothing if there
        /// is no match.
        /// </summary>
        public void RemoveConnectionForPlayer(Player player)
        {
            ConnectionData c = FindSlotByPlayer(player);
            if (c != null)
            {
                c.Reset();
            }
        }

        /// <summary>
        /// Host players are always mapped to slot 0. Other players are matched by reference, unlike
        /// most lookups here, which use Compare. Returns kError when no slot holds the player.
        /// </summary>
        public ConnectionState GetState(Player player)
        {
            if (player.IsHost())
            {
                return connections[GetHostIndex()].state;
            }

            for (int i = 0; i < maxConnections; ++i)
            {
                if (connections[i].player == player)
                    return connections[i].state;
            }

            return ConnectionState.kError;
        }

        /// <summary>
        /// Returns kError for an index outside 0 to maxConnections - 1.
        /// </summary>
        public ConnectionState GetState(int i)
        {
            if (i >= 0 && i < maxConnections)
            {
                return connections[i].state;
            }

            return ConnectionState.kError;
        }

        /// <summary>
        /// Returns 65535 as a marker when i is maxConnections or larger.
        /// </summary>
        public ushort GetRTT(int i)
        {
            if (i < maxConnections)
            {
                return connections[i].rtt;
            }

            return 65535;
        }

        /// <summary>
        /// The loop only finds i when 0 &lt;= i &lt; maxConnections, so any other value returns the
        /// 65535 marker.
        /// </summary>
        public ushort GetRTTMs(int i)
        {
            for (int c = 0; c < maxConnections; ++c)
            {
                if (c == i)
                {
                    return connections[c].rttMs;
                }
            }

            return 65535;
        }

        /// <summary>
        /// Checks the local player first, by reference, and then the slots using Compare. Only
        /// kJoined entries count, and 65535 means the player is not joined.
        /// </summary>
        public ushort GetIndex(Player player)
        {
            if (localConnectionState.player == player &&
                localConnectionState.state == ConnectionState.kJoined)
            {
                return localConnectionState.index;
            }

            for (int i = 0; i < maxConnections; ++i)
            {
                if (connections[i].player == null)
                    continue;

                if (connections[i].player.Compare(player) &&
                    connections[i].state == ConnectionState.kJoined)
                    return connections[i].index;
            }

            return 65535;
        }

        /// <summary>
        /// Inverse of GetIndex. Returns null unless the matching entry is kJoined.
        /// </summary>
        public Player GetPlayer(ushort index)
        {
            if (localConnectionState.index == index &&
                localConnectionState.state == ConnectionState.kJoined)
            {
                return localConnectionState.player;
            }

            for (int i = 0; i < maxConnections; ++i)
            {
                if (connections[i].index == index &&
                    connections[i].state == ConnectionState.kJoined)
                    return connections[i].player;
            }

            return null;
        }

        public ConnectionState GetLocalState()
        {
            return localConnectionState.state;
        }

        public ushort GetLocalRTT()
        {
            return localConnectionState.rtt;
        }

        public ushort GetLocalRTTMs()
        {
            return localConnectionState.rttMs;
        }

        /// <summary>
        /// True for the states in which control messages are still exchanged. kUnused,
        /// kDisconnected, kError and kKick return false.
        /// </summary>
        public static bool IsCommunicating(ConnectionState state)
        {
            return (state == ConnectionState.kRequestingJoin ||
                    state == ConnectionState.kClientJoined ||
                    state == ConnectionState.kJoined ||
                    state == ConnectionState.kDisconnecting);
        }

        public ushort GetLocalIndex()
        {
            return localConnectionState.index;
        }

        /// <summary>
        /// The host always occupies slot 0. A DisconnectingMessage that carries this index is read
        /// by clients as the host leaving.
        /// </summary>
        public ushort GetHostIndex()
        {
            return 0;
        }

        /// <summary>
        /// Returns the count and zeroes it in one call, so each message is reported once.
        /// </summary>
        public int GetNumMessagesWritten()
        {
            int retVal = numMessagesWritten;
            numMessagesWritten = 0;

            return retVal;
        }

        /// <summary>
        /// The order matters. Timers age before any state is checked, the clock moves before RTT
        /// estimates and probes use it, and the local writer is emptied before UpdateClient refills
        /// it. UpdateHost and UpdateClient each return early unless the local role fits, so only
        /// one of them writes.
        /// </summary>
        public void Update()
        {
            UpdateLastRecvdTimers();

            // The client iterates the clock to stay in sync with host.
            if (syncClock)
            {
                localClock += localClockInc;
                localClockTicks = (ushort)(localClock / tickRate);
            }

            // Improve our measure of RTT while the client is working to measure RTT.
            for (int i = 0; i < maxConnections; ++i)
            {
                if (connections[i].state == ConnectionState.kJoined &&
                    connections[i].sentClockTime != uint.MaxValue)
                {
                    // While a probe is outstanding, rtt grows with the elapsed ticks. For example,
                    // sentClockTime 100 and localClockTicks 104 give (uint) 100 - 104, which wraps
                    // and casts back to int as -4, so rtt is 4. This rising value drives the probe
                    // resend check in UpdateHost.
                    connections[i].rtt = (ushort)Math.Abs((int)(connections[i].sentClockTime - localClockTicks));
                    connections[i].rttMs = (ushort)(tickRate * connections[i].rtt * 1000.0f);
                }
            }
            
            // Any client messages that WriteMessages did not take since the last Update are
            // dropped here.
            localConnectionState.pbw.ClearAll();

            UpdateHost();
            UpdateClient();
        }

        /// <summary>
        /// Ages every used slot by one tick. Without matching ResetLastRecvd calls, peers would be
        /// judged dead after deadClientTime.
        /// </summary>
        private void UpdateLastRecvdTimers()
        {
            for (int i = 0; i < connections.Length; ++i)
            {
                if (connections[i].state == ConnectionState.kUnused)
                {
                    continue;
                }

                connections[i].lastReceived++;
            }
        }

        /// <summary>
        /// Always false when keep-alive is off. The index is not range-checked, so callers must
        /// pass a valid slot.
        /// </summary>
        public bool HasLastReceivedExceededTime(float time, int index)
        {
            if (!sendKeepAlive)
                return false;

            return TicksToTime(connections[index].lastReceived) >= time;
        }

        /// <summary>
        /// Runs only on the host. It kicks silent clients, counts down the host's own disconnect,
        /// then walks every slot, clears its writer and queues the messages its state needs.
        /// Anything not copied out by WriteMessages before the next Update is lost.
        /// </summary>
        private void UpdateHost()
        {
            if (localConnectionState.player != null &&
                localConnectionState.player.IsHost())
            {
                // Dead client code
                if (sendKeepAlive && kickDeadClients)
                {
                    uint hostIndex = GetHostIndex();
                    for (int c = 0; c < maxConnections; ++c)
                    {
                        if (c == hostIndex)
                            continue;

                        if (GetState(c) == ConnectionState.kJoined &&
                            kickDeadClients &&
                            HasLastReceivedExceededTime(deadClientTime, c))
                        {
                            KickClient(c);
                        }
                    }
                }

                // With resends, this takes 32 updates (about 2.1 s) before the host marks itself
                // disconnected, frees its slot and drops the P2P clients.
                if (localConnectionState.state == ConnectionState.kDisconnecting &&
                    localConnectionState.sendAttempts > 0)
                {
                    localConnectionState.sendAttempts--;

                    if (localConnectionState.sendAttempts == 0)
                    {
                        localConnectionState.state = ConnectionState.kDisconnected;

                        ConnectionData c = FindSlotByIndex(localConnectionState.index);
                        if (c != null)
                        {
                            c.Reset();
                        }

                        Core.GetInstance().GetMatchmaking().DisconnectAllP2PClients();
                    }
                }

                for (int c = 0; c < maxConnections; ++c)
                {
                    if (connections[c].state != ConnectionState.kUnused)
                        connections[c].pbw.ClearAll();

                    // While the host is leaving, each joined slot gets a DisconnectingMessage
                    // carrying the host's index and moves to kDisconnecting. Because the state is
                    // now kDisconnecting, the else-if chain below also queues a
                    // DisconnectRecvdMessage for it in this same pass.
                    if (localConnectionState.state == ConnectionState.kDisconnecting &&
                        connections[c].state == ConnectionState.kJoined)
                    {
                        DisconnectingMessage dm = MemoryPoolManager.Alloc<DisconnectingMessage>(ushort.MaxValue);

                        dm.sessionNumber = GetSessionIndex();
                        dm.playerIndex = localConnectionState.index;
                        dm.SerialiseHeader(connections[c].pbw);
                        dm.Serialise(connections[c].pbw);

                        MemoryPoolManager.Free(dm);
                        dm = null;

                        numMessagesWritten++;

                        if (connections[c].state != ConnectionState.kDisconnecting)
                        {
                            connections[c].state = ConnectionState.kDisconnecting;
                            connections[c].sendAttempts = (unreliableSends ? MAX_SEND_ATTEMPTS : 1);
                        }
                    }

                    // A kicked client is sent the host's own index as playerIndex.
                    // HandleClientMessages reads that as the host leaving, so the client runs its
                    // own disconnect. The slot then answers with DisconnectRecvdMessage from the
                    // next Update.
                    if (connections[c].state == ConnectionState.kKick)
                    {
                        DisconnectingMessage dm = MemoryPoolManager.Alloc<DisconnectingMessage>(ushort.MaxValue);

                        dm.sessionNumber = GetSessionIndex();
                        dm.playerIndex = localConnectionState.index;
                        dm.SerialiseHeader(connections[c].pbw);
                        dm.Serialise(connections[c].pbw);

                        MemoryPoolManager.Free(dm);
                        dm = null;

                        numMessagesWritten++;

                        if (connections[c].state != ConnectionState.kDisconnecting)
                        {
                            connections[c].state = ConnectionState.kDisconnecting;
                            connections[c].sendAttempts = (unreliableSends ? MAX_SEND_ATTEMPTS : 1);
                        }
                    }
                    else if (connections[c].state == ConnectionState.kRequestingJoin)
                    {
                        if (connections[c].sendAttempts > 0)
                        {
                            connections[c].sendAttempts--;

                            JoinResponseMessage jrm = MemoryPoolManager.Alloc<JoinResponseMessage>(ushort.MaxValue);

                            jrm.sessionNumber = GetSessionIndex();
                            jrm.playerIndex = connections[c].index;
                            jrm.SerialiseHeader(connections[c].pbw);
                            jrm.Serialise(connections[c].pbw);

                            MemoryPoolManager.Free(jrm);
                            jrm = null;

                            numMessagesWritten++;
                        }
                    }
                    else if (connections[c].state == ConnectionState.kJoined)
                    {
                        // The 128 attempts loaded by ClientJoinedMessage are spent here. For each
                        // one, the client is sent a NotifyJoinedMessage for every other joined
                        // slot, the host's own slot included.
                        if (connections[c].sendAttempts > 0)
                        {
                            connections[c].sendAttempts--;

                            // Tell the joined client about the other already joined players
                            ConnectionData player = connections[c];
                            for (int i = 0; i < maxConnections; ++i)
                            {
                                if (connections[i].state == ConnectionState.kJoined)
                                {
                                    if (!connections[i].player.Compare(player.player))
                                    {
                                        NotifyJoinedMessage njm = MemoryPoolManager.Alloc<NotifyJoinedMessage>(ushort.MaxValue);

                                        njm.sessionNumber = GetSessionIndex();
                                        njm.playerIndex = connections[i].index;
                                        njm.playerName = connections[i].player.GetName();

                                        njm.SerialiseHeader(player.pbw);
                                        njm.Serialise(player.pbw);

                                        MemoryPoolManager.Free(njm);
                                        njm = null;

                                        numMessagesWritten++;
                                    }
                                }
                            }
                        }

                        if (sendKeepAlive)
                        {
                            KeepAliveMessage kam = MemoryPoolManager.Alloc<KeepAliveMessage>(ushort.MaxValue);

                            kam.playerIndex = connections[c].index;
                            kam.sessionNumber = GetSessionIndex();

                            kam.SerialiseHeader(connections[c].pbw);
                            kam.Serialise(connections[c].pbw);

                            MemoryPoolManager.Free(kam);
                        }

                        if (syncClock)
                        {
                            // A new probe goes out when none is outstanding, or when the
                            // outstanding one is older than ticksPerSec / 3 = 5 ticks (a third of
                            // a second), so a lost probe or reply is retried.
                            if (connections[c].sentClockTime == uint.MaxValue ||
                                     (connections[c].sentClockTime != uint.MaxValue &&
                                          GetRTT(c) > (ticksPerSec / 3)))
                            {
                                // Record the time we sent the message so we can verify roundtrip time later
                                connections[c].sentClockTime = localClockTicks;

                                RoundTripTimeMessage rttm = MemoryPoolManager.Alloc<RoundTripTimeMessage>(ushort.MaxValue);

                                rttm.clockTicks = localClockTicks;
                                rttm.playerIndex = connections[c].index;
                                rttm.sessionNumber = GetSessionIndex();

                                rttm.SerialiseHeader(connections[c].pbw);
                                rttm.Serialise(connections[c].pbw);

                                MemoryPoolManager.Free(rttm);
                            }
                        }
                    }
                    else if (connections[c].state == ConnectionState.kDisconnecting)
                    {
                        DisconnectRecvdMessage drm = MemoryPoolManager.Alloc<DisconnectRecvdMessage>(ushort.MaxValue);

                        drm.sessionNumber = GetSessionIndex();
                        drm.playerIndex = connections[c].index;
                        drm.SerialiseHeader(connections[c].pbw);
                        drm.Serialise(connections[c].pbw);

                        MemoryPoolManager.Free(drm);
                        drm = null;

                        numMessagesWritten++;

                        if (connections[c].sendAttempts > 0)
                        {
                            connections[c].sendAttempts--;

                            if (connections[c].sendAttempts == 0)
                            {
                                connections[c].state = ConnectionState.kDisconnected;
                            }
                        }
                    }
                    else if (connections[c].state == ConnectionState.kDisconnected)
                    {
                        // Frees the slot so AllocateSlot can hand it out again.
                        connections[c].Reset();
                    }
                    else if (connections[c].state == ConnectionState.kError)
                    {
                        // Repeats a connect error until the counter reaches zero, then frees the
                        // slot. A counter that is already zero leaves the slot in kError, and the
                        // message keeps being sent.
                        ConnectErrorMessage cm = MemoryPoolManager.Alloc<ConnectErrorMessage>(ushort.MaxValue);

                        cm.SerialiseHeader(connections[c].pbw);
                        cm.Serialise(connections[c].pbw);

                        MemoryPoolManager.Free(cm);
                        cm = null;

                        numMessagesWritten++;

                        if (connections[c].sendAttempts > 0)
                        {
                            connections[c].sendAttempts--;

                            if (connections[c].sendAttempts == 0)
                            {
                                connections[c].Reset();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only on a client. It queues at most one state message per update into
        /// localConnectionState.pbw, which Update has just cleared.
        /// </summary>
        private void UpdateClient()
        {
            if (localConnectionState.player != null &&
                !localConnectionState.player.IsHost())
            {
                if (localConnectionState.state == ConnectionState.kRequestingJoin)
                {
                    // Carries no session number because the client learns it only from the join
                    // response. It is sent on every update with no limit.
                    RequestJoinMessage rjm = MemoryPoolManager.Alloc<RequestJoinMessage>(ushort.MaxValue);

                    rjm.SerialiseHeader(this.localConnectionState.pbw);
                    rjm.Serialise(this.localConnectionState.pbw);

                    MemoryPoolManager.Free(rjm);
                    rjm = null;

                    numMessagesWritten++;
                }
                else if (localConnectionState.state == ConnectionState.kClientJoined)
                {
                    // Confirms the join to the host with the learned session number. With resends,
                    // the local state stays kClientJoined for 32 updates (about 2.1 s) before it
                    // becomes kJoined, and without resends it moves after one.
                    if (localConnectionState.sendAttempts > 0)
                    {
                        localConnectionState.sendAttempts--;

                        ClientJoinedMessage cjm = MemoryPoolManager.Alloc<ClientJoinedMessage>(ushort.MaxValue);

                        cjm.sessionNumber = GetSessionIndex();

                        cjm.SerialiseHeader(this.localConnectionState.pbw);
                        cjm.Serialise(this.localConnectionState.pbw);

                        MemoryPoolManager.Free(cjm);
                        cjm = null;

                        numMessagesWritten++;

                        if (localConnectionState.sendAttempts == 0)
                        {
                            localConnectionState.state = ConnectionState.kJoined;
                        }
                    }
                }
                else if (localConnectionState.state == ConnectionState.kDisconnecting)
                {
                    if (localConnectionState.sendAttempts > 0)
                    {
                        // After the last DisconnectingMessage, ResetAll wipes every slot and the
                        // local state. ResetLocal accepts kDisconnected, so the local state ends
                        // as kUnused with index 65535.
                        localConnectionState.sendAttempts--;

                        DisconnectingMessage dm = MemoryPoolManager.Alloc<DisconnectingMessage>(ushort.MaxValue);

                        dm.sessionNumber = GetSessionIndex();
                        dm.playerIndex = localConnectionState.index;
                        dm.SerialiseHeader(localConnectionState.pbw);
                        dm.Serialise(localConnectionState.pbw);

                        MemoryPoolManager.Free(dm);
                        dm = null;

                        numMessagesWritten++;

                        if (localConnectionState.sendAttempts == 0)
                        {
                            localConnectionState.state = ConnectionState.kDisconnected;

                            ResetAll();

                            Core.GetInstance().GetMatchmaking().DisconnectAllP2PClients();
                        }
                    }
                }
                else if (localConnectionState.state == ConnectionState.kJoined)
                {
                    if (sendKeepAlive)
                    {
                        KeepAliveMessage kam = MemoryPoolManager.Alloc<KeepAliveMessage>(ushort.MaxValue);

                        kam.playerIndex = localConnectionState.index;
                        kam.sessionNumber = GetSessionIndex();

                        kam.SerialiseHeader(localConnectionState.pbw);
                        kam.Serialise(localConnectionState.pbw);

                        MemoryPoolManager.Free(kam);
                        kam = null;

                        // Uses the host slot's silence timer. Disconnect moves the client into the
                        // counted kDisconnecting branch above.
                        if (kickDeadClients &&
                            HasLastReceivedExceededTime(deadClientTime, GetHostIndex()))
                        {
                            Disconnect();
                        }
                    }

                    // A reply is sent only once per host probe received. It carries the client's
                    // current tick, which the host compares with the tick at which it sent its
                    // probe.
                    if (syncClock && sendRttReply)
                    {
                        sendRttReply = false;

                        RoundTripTimeMessage rttm = MemoryPoolManager.Alloc<RoundTripTimeMessage>(ushort.MaxValue);

                        rttm.clockTicks = localClockTicks;
                        rttm.playerIndex = localConnectionState.index;
                        rttm.sessionNumber = GetSessionIndex();

                        rttm.SerialiseHeader(localConnectionState.pbw);
                        rttm.Serialise(localConnectionState.pbw);

                        MemoryPoolManager.Free(rttm);
                        rttm = null;
                    }
                }
            }
        }

        /// <summary>
        /// Null sender or receiver empties every queued writer and writes nothing. A client writes
        /// only to the host, from its local writer. The host writes the receiver's slot writer,
        /// plus a one-off connect error if the receiver was refused. A client-to-client pair writes
        /// nothing.
        /// </summary>
        public void WriteMessages(PackedBitWriter pbw, Player from, Player to)
        {
            if (from == null || to == null)
            {
                localConnectionState.pbw.ClearAll();
                for (int i = 0; i < maxConnections; ++i)
                {
                    connections[i].pbw.ClearAll();
                }

                return;
            }

            if (!from.IsHost()) // where the message is coming from
            {
                if (to.IsHost()) // where the message is going to
                {
                    // From a client
                    // - Local specific messages

                    pbw.Peek(true);
                    // First copies with Peek(true). Only if the writer's bit position is still
                    // below its length is the data copied again with Peek(false) and the source
                    // cleared. Otherwise the source stays queued until the next Update clears it.
                    pbw.Copy(localConnectionState.pbw);
                    if (pbw.GetPositionInBits() < pbw.GetLengthInBits())
                    {
                        pbw.Peek(false);
                        pbw.Copy(localConnectionState.pbw);
                        localConnectionState.pbw.ClearAll();
                    }
                    else
                    {
                        pbw.Peek(false);
                    }
                }
            }
            else if (from.IsHost())
            {
                // From host
                // - Broadcast for every player
                // - Specific to a player
                for (int i = 0; i < maxConnections; ++i)
                {
                    // Matching uses Compare and the loop does not stop at the first hit, so every
                    // slot that compares equal to the receiver is copied.
                    if (connections[i].player != null && connections[i].player.Compare(to))
                    {
                        pbw.Peek(true);
                        pbw.Copy(connections[i].pbw);

                        if (pbw.GetPositionInBits() < pbw.GetLengthInBits())
                        {
                            pbw.Peek(false);
                            pbw.Copy(connections[i].pbw);
                            connections[i].pbw.ClearAll();
                        }
                        else
                        {
                            pbw.Peek(false);
                        }
                    }
                }

                // A refused player has no slot, so the error is written straight into the outgoing
                // writer and removed from the list, which makes it one-shot.
                int errorIndex = connectErrorPlayers.FindIndex(x => x.Compare(to));
                if (errorIndex >= 0)
                {
                    connectErrorPlayers.RemoveAt(errorIndex);

                    ConnectErrorMessage cm = MemoryPoolManager.Alloc<ConnectErrorMessage>(ushort.MaxValue);

                    cm.SerialiseHeader(pbw);
                    cm.Serialise(pbw);

                    MemoryPoolManager.Free(cm);
                }
            }
        }

        /// <summary>
        /// Both handlers see every message. Each returns at once unless the roles fit: the client
        /// handler needs a host sender and a non-host local player, and the host handler needs a
        /// non-host sender and a joined local host.
        /// </summary>
        public void HandleMessage(NetMessage msg, Player from)
        {
            HandleClientMessages(msg, from);
            HandleHostMessages(msg, from);
        }

        public void HandleClientMessages(NetMessage msg, Player from)
        {
            if (from == null ||
                localConnectionState.player == null)
            {
                return;
            }

            if (from.IsHost() && !localConnectionState.player.IsHost())
            {
                // Adopts the host's session number and the assigned index. The local state moves
                // to kClientJoined so UpdateClient starts confirming. The slot at that index is
                // filled with the local player as kJoined.
                if (msg is JoinResponseMessage &&
                    localConnectionState.state == ConnectionState.kRequestingJoin)
                {
                    JoinResponseMessage jrm = (JoinResponseMessage)msg;

                    sessionNumber = jrm.sessionNumber;
                    localConnectionState.index = jrm.playerIndex;

                    localConnectionState.state = ConnectionState.kClientJoined;
                    localConnectionState.sendAttempts = (unreliableSends ? MAX_SEND_ATTEMPTS : 1);

                    ConnectionData c = FindSlotByIndex(jrm.playerIndex);
                    if (c != null)
                    {
                        c.player = localConnectionState.player;
                        c.state = ConnectionState.kJoined;
                        c.sendAttempts = (unreliableSends ? (MAX_SEND_ATTEMPTS * 4) : 1); //--> must be last!
                    }

                    ResetLastRecvd(from);
                }
                else if (msg is NotifyJoinedMessage &&
                         localConnectionState.state == ConnectionState.kJoined)
                {
                    NotifyJoinedMessage njm = (NotifyJoinedMessage)msg;

                    // Messages from another session are ignored. A name with no matching lobby
                    // player leaves the slot kJoined with a null player.
                    if (njm.sessionNumber == GetSessionIndex())
                    {
                        ConnectionData c = FindSlotByIndex(njm.playerIndex);
                        if (c != null)
                        {
                            c.state = ConnectionState.kJoined;
                            c.player = GetPlayerFromLobbyPlayerName(njm.playerName);
                        }

                        ResetLastRecvd(from);
                    }
                }
                else if (msg is KeepAliveMessage &&
                         localConnectionState.state == ConnectionState.kJoined)
                {
                    KeepAliveMessage kam = (KeepAliveMessage)msg;
                    if (kam.sessionNumber == GetSessionIndex())
                    {
                        ResetLastRecvd(from);
                    }
                }
                else if (msg is ConnectErrorMessage &&
                         localConnectionState.state != ConnectionState.kError)
                {
                    // The host refused the join. The local player is cleared as well as the state,
                    // so UpdateClient and both handlers do nothing until ConnectToHost sets a
                    // player again, which kError allows.
                    ResetLastRecvd(from);

                    ConnectionData c = FindSlotByIndex(localConnectionState.index);
                    if (c != null)
                    {
                        c.state = ConnectionState.kError;
                        c.player = null;

                        c.sendAttempts = 0;
                    }

                    localConnectionState.player = null;
                    localConnectionState.index = 65535;
                    localConnectionState.state = ConnectionState.kError;
                    localConnectionState.sendAttempts = 0;
                }
                else if (msg is DisconnectingMessage)
                {
                    ResetLastRecvd(from);

                    DisconnectingMessage dm = (DisconnectingMessage)msg;

                    // Unlike the other client cases, this has no local state condition, only the
                    // session check.
                    if (dm.sessionNumber == GetSessionIndex())
                    {
                        if (dm.playerIndex == GetHostIndex())
                        {
                            // The host is disconnecting
                            if (localConnectionState.state != ConnectionState.kDisconnecting)
                            {
                                localConnectionState.state = ConnectionState.kDisconnecting;
                                localConnectionState.sendAttempts = (unreliableSends ? MAX_SEND_ATTEMPTS : 1);
                            }
                        }
                        else
                        {
                            // Find the player who disconnected and kill the connection counter
                            ConnectionData c = connections[dm.playerIndex];
                            if (c != null &&
                                    c.state != ConnectionState.kUnused)
                            {
                                c.Reset();
                            }
                        }
                    }
                }
                else if (msg is DisconnectRecvdMessage &&
                            localConnectionState.state == ConnectionState.kDisconnecting)
                {
                    // The host's confirmation ends the client's disconnect countdown early. The
                    // host sends it with this client's own slot index, which frees that slot here.
                    DisconnectRecvdMessage drm = (DisconnectRecvdMessage)msg;
                
                    if (drm.sessionNumber == GetSessionIndex())
                    {
                        ResetLastRecvd(from);

                        ConnectionData c = FindSlotByIndex(drm.playerIndex);
                        if (c != null)
                        {
                            c.Reset();
                        }

                        localConnectionState.player = null;
                        localConnectionState.index = 65535;
                        localConnectionState.state = ConnectionState.kDisconnected;
                        localConnectionState.sendAttempts = 0;

                        Core.GetInstance().GetMatchmaking().DisconnectAllP2PClients();
                    }
                }
                else if (msg is RoundTripTimeMessage && syncClock)
                {
                    RoundTripTimeMessage rttm = (RoundTripTimeMessage)msg;

                    // Setting our local ping to host
                    ushort index = GetLocalIndex();
                    if (index != 65535)
                    {
                        // The gap between the host's tick and the local tick is stored as the
                        // ping, both locally and in the local slot.
                        localConnectionState.rtt = (ushort)Math.Abs(localClockTicks - rttm.clockTicks);
                        connections[index].rtt = localConnectionState.rtt;
                        localConnectionState.rttMs = (ushort)(NetConnectionManager.tickRate * localConnectionState.rtt * 1000.0f);
                        connections[index].rttMs = (ushort)(NetConnectionManager.tickRate * connections[index].rtt * 1000.0f);
                    }

                    // rttm.clockTicks is the host's clock
                    int timeDiff = rttm.clockTicks - localClockTicks;
                    // Caps the correction at 450 ticks (30 s) either way.
                    if (Math.Abs(timeDiff) > (ticksPerSec * 30))
                    {
                        timeDiff = (Math.Sign(timeDiff) * (int)ticksPerSec * 30);
                    }

                    // Spreads half the gap over the coming updates. For example, if the host is 4
                    // ticks ahead, the increment becomes 1/15 + 2/15 = 3/15 s, so each Update
                    // advances 3 ticks. If the client is 2 ticks ahead, the increment is 0 and the
                    // clock pauses. The value holds until the next RoundTripTimeMessage.
                    localClockInc = tickRate + (timeDiff / 2.0f) * tickRate;

                    // Makes the next joined UpdateClient send exactly one RTT reply.
                    sendRttReply = true;
                }
            }
        }

        public void HandleHostMessages(NetMessage msg, Player from)
        {
            if (localConnectionState.player == null ||
                    from == null)
            {
                return;
            }

            if (!from.IsHost() && localConnectionState.player.IsHost() &&
                localConnectionState.state == ConnectionState.kJoined)
            {
                // A new player gets the first free slot, in kRequestingJoin with 128 attempts, or
                // is listed once for a connect error if none is free. A player who already has a
                // slot but is not joined is put back to kRequestingJoin with a reloaded counter.
                // Requests from joined players change nothing.
                if (msg is RequestJoinMessage)
                {
                    ResetLastRecvd(from);

                    if (!IsPlayerAssignedSlot(from))
                    {
                        ConnectionData c = AllocateSlot(from);
                        if (c != null)
                        {
                            c.state = ConnectionState.kRequestingJoin;
                            c.sendAttempts = (unreliableSends ? (MAX_SEND_ATTEMPTS * 4) : 1);
                            c.player = from;
                        }
                        else
                        {
                            if (!connectErrorPlayers.Exists(x => x.Compare(from)))
                                connectErrorPlayers.Add(from);
                        }
                    }
                    else
                    {
                        ConnectionData c = FindSlotByPlayer(from);
                        if (c != null &&
                            c.state != ConnectionState.kJoined)
                        {
                            c.state = ConnectionState.kRequestingJoin;
                            c.sendAttempts = (unreliableSends ? (MAX_SEND_ATTEMPTS * 4) : 1);
                        }
                    }
                }
                else if (msg is ClientJoinedMessage)
                {
                    // Client has recieved all join details and is ready to joined.

                    ClientJoinedMessage cjm = (ClientJoinedMessage)msg;

                    if (cjm.sessionNumber == GetSessionIndex())
                    {
                        // Moving to kJoined with 128 attempts is what makes UpdateHost send this
                        // client the NotifyJoinedMessage list.
                        ConnectionData c = FindSlotByPlayer(from);
                        if (c != null)
                        {
                            c.state = ConnectionState.kJoined;
                            c.sendAttempts = (unreliableSends ? (MAX_SEND_ATTEMPTS * 4) : 1);
                        }

                        ResetLastRecvd(from);
                    }
                }
                else if (msg is KeepAliveMessage)
                {
                    KeepAliveMessage kam = (KeepAliveMessage)msg;
                    if (kam.sessionNumber == GetSessionIndex())
                    {
                        ResetLastRecvd(from);
                    }
                }
                else if (msg is DisconnectingMessage)
                {
                    DisconnectingMessage dm = (DisconnectingMessage)msg;

                    if (dm.sessionNumber == GetSessionIndex())
                    {
                        ResetLastRecvd(from);

                        // Honoured only when the slot at the given index holds the sending player.
                        // The slot then answers with DisconnectRecvdMessage through UpdateHost
                        // until its counter runs out.
                        ConnectionData c = FindSlotByIndex(dm.playerIndex);
                        if (c != null && from.Compare(c.player) &&
                            c.state != ConnectionState.kDisconnecting)
                        {
                            c.state = ConnectionState.kDisconnecting;
                            c.sendAttempts = (unreliableSends ? MAX_SEND_ATTEMPTS : 1);
                        }
                    }
                }
                else if (msg is RoundTripTimeMessage)
                {
                    RoundTripTimeMessage rttm = (RoundTripTimeMessage)msg;
                    ConnectionData c = FindSlotByPlayer(from);

                    if (c != null)
                    {
                        // Record RTT as time we sent message until now
                        localConnectionState.rtt = (ushort)Math.Abs((int)(c.sentClockTime - rttm.clockTicks));
                        c.rtt = localConnectionState.rtt;
                        localConnectionState.rttMs = (ushort)(NetConnectionManager.tickRate * localConnectionState.rtt * 1000.0f);
                        c.rttMs = (ushort)(NetConnectionManager.tickRate * c.rtt * 1000.0f);

                        // Clearing the mark stops Update from growing the estimate and lets
                        // UpdateHost send the next probe on the following update.
                        c.sentClockTime = uint.MaxValue;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if the player holds no slot.
        /// </summary>
        private void ResetLastRecvd(Player from)
        {
            ConnectionData c = FindSlotByPlayer(from);

            if (c != null)
            {
                c.lastReceived = 0; //--> reset timer
            }
        }

        /// <summary>
        /// Counts a slot whatever its state, as long as its player compares equal.
        /// </summary>
        private bool IsPlayerAssignedSlot(Player player)
        {
            for (int i = 0; i < maxConnections; ++i)
            {
                if (player.Compare(connections[i].player))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only the host hands out slots. It takes the first kUnused slot in index order and
        /// records the player, but leaves the state kUnused, so callers must set the state or the
        /// slot can be handed out again.
        /// </summary>
        private ConnectionData AllocateSlot(Player player)
        {
            if (localConnectionState.player != null &&
                localConnectionState.player.IsHost() == true)
            {
                for (int i = 0; i < maxConnections; ++i)
                {
                    if (connections[i].state == ConnectionState.kUnused)
                    {
                        connections[i].player = player;
                        return connections[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first match in index order, or null.
        /// </summary>
        private ConnectionData FindSlotByPlayer(Player player)
        {
            for (int i = 0; i < maxConnections; ++i)
            {
                if (player.Compare(connections[i].player))
                {
                    return connections[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Slot indexes equal their array positions and Reset never changes them. This therefore
        /// returns connections[whoIndex] for 0 to maxConnections - 1, and null for 65535 or any
        /// other out-of-range value.
        /// </summary>
        private ConnectionData FindSlotByIndex(ushort whoIndex)
        {
            for (int i = 0; i < maxConnections; ++i)
            {
                if (connections[i].index == whoIndex)
                {
                    return connections[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Random.Next with an exclusive upper bound of 65534 gives 0 to 65533, so the result never
        /// equals the 65535 "no session" marker.
        /// </summary>
        private ushort GenerateSessionNumber()
        {
            Random rand = new Random();
            return (ushort)rand.Next(65534);
        }

        /// <summary>
        /// Only marks the slot. The next UpdateHost sends the disconnect, and out-of-range indexes
        /// are ignored.
        /// </summary>
        public void KickClient(int index)
        {
            if (index >= 0 && index < maxConnections)
            {
                connections[index].state = ConnectionState.kKick;
            }
        }

        /// <summary>
        /// Returns the first lobby player whose name matches exactly. Returns null when there is no
        /// core, matchmaking or current lobby, or when no player matches.
        /// </summary>
        private Player GetPlayerFromLobbyPlayerName(string name)
        {
            Core core = Core.GetInstance();
            if (core != null)
            {
                Rugs.XNet.Matchmaking.Matchmaking matchmaking = core.GetMatchmaking();
                if (matchmaking != null)
                {
                    Lobby lobby = matchmaking.GetCurrentLobby();
                    if (lobby != null)
                    {
                        return lobby.GetPlayers().Find(x => x.GetName() == name);
                    }
                }
            }

            return null;
        }
    }
}
