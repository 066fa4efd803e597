/*
 * Adds reliable delivery on top of per-player sequence and ack tracking: each player index owns a
 * PlayerPacketContainer, and the outer methods only forward to the container at that index. A sent
 * packet is kept in slot sequence % bufferSize until an ack clears it. DoResends, called
 * repeatedly, ages unacked entries, lists those due for resending and drops any resent 32 times;
 * callers read the list through GetResendCount and GetResendData after each DoResends.
 * OnSendMessage requests or answers full ack bitmaps, and OnReceiveMessage applies them by acking
 * or resetting entries.
 */
using Rugs.XNet.Matchmaking;

namespace Rugs.XNet.Utility
{
    //===============================================================
    public class ReliableDelivery
    {
        private PlayerPacketContainer[] playerPacketContainer;
        public ReliableDelivery(int bufferSize, int numPlayers)
        {
            // Every method below indexes this array directly with playerIndex, so it must be in 0
            // to numPlayers - 1.
            playerPacketContainer = new PlayerPacketContainer[numPlayers];
            for (int i = 0; i < numPlayers; i++)
            {
                playerPacketContainer[i] = new PlayerPacketContainer(bufferSize);
            }
        }

        public void OnSendPacket(int playerIndex, Player player, NetPacket packet, byte[] data, int size)
        {
            playerPacketContainer[playerIndex].OnSendPacket(player, packet, data, size);
        }

        public void DoResends(int playerIndex, int resendTicks)
        {
            playerPacketContainer[playerIndex].DoResends(resendTicks);
        }

        public int GetResendCount(int playerIndex)
        {
            return playerPacketContainer[playerIndex].GetResendCount();
        }

        public bool GetResendData(int playerIndex, int index, ref byte[] data, ref int size, ref Player player)
        {
            return playerPacketContainer[playerIndex].GetResendData(index, ref data, ref size, ref player);
        }

        public void OnReceiveMessage(int playerIndex, NetMessage msg)
        {
            playerPacketContainer[playerIndex].OnReceiveMessage(msg);
        }

        public void OnSendMessage(int playerIndex, ushort sequence, PackedBitWriter pbw)
        {
            playerPacketContainer[playerIndex].OnSendMessage(sequence, pbw);
        }

        public void OnReceivePacket(int playerIndex, NetPacket packet)
        {
            playerPacketContainer[playerIndex].OnReceivePacket(packet);
        }

        public void ClearAll(int playerIndex)
        {
            playerPacketContainer[playerIndex].ClearAll();
        }

        public void SetPacketData(int playerIndex, ref NetPacket packet)
        {
            playerPacketContainer[playerIndex].SetPacketData(ref packet);
        }

        public bool IsSentPacketAcked(int playerIndex, ushort packetIndex)
        {
            return playerPacketContainer[playerIndex].IsSentPacketAcked(packetIndex);
        }

        public uint GetSendPacketSequenceNum(int playerIndex, ushort bufferIndex)
        {
            return playerPacketContainer[playerIndex].GetSendPacketSequenceNum(bufferIndex);
        }

        public uint GetRecvPacketSequenceNum(int playerIndex, ushort bufferIndex)
        {
            return playerPacketContainer[playerIndex].GetRecvPacketSequenceNum(bufferIndex);
        }

        public void ResetResends(int playerIndex, ushort sequence)
        {
            playerPacketContainer[playerIndex].ResetResend(sequence);
        }



        //===============================================================
        private class ReliablePacketState
        {
            /// <summary>
            /// ushort.MaxValue marks an empty slot; ClearPacket restores it.
            /// </summary>
            public ushort packetIndex = ushort.MaxValue;
            public int size;
            public byte[] data;
            /// <summary>
            /// Counts DoResends calls since the entry was stored or last listed for resend.
            /// </summary>
            public int lastSentTime;
            /// <summary>
            /// Times the entry has come due for resend; reaching 32 ends its attempts.
            /// </summary>
            public int resendCount;
            public Player player;
        }


        //===============================================================
        private class PlayerPacketContainer : PacketAckManager
        {
            private ReliablePacketState[] reliablePacketState;
            private ReliablePacketState[] resendList;
            private int resendCount;
            /// <summary>
            /// Set when the peer requests the full ack state; the next OnSendMessage answers and
            /// clears it.
            /// </summary>
            private bool sendReliableFullAckStatus;
            /// <summary>
            /// Counts down once per OnSendMessage; it starts at 0, so the first call already checks
            /// whether to request the peer's full state.
            /// </summary>
            private int resendFullAckDelayTicks;


            //===============================================================
            public PlayerPacketContainer(int bufferSize)
                : base(bufferSize)
            {
                reliablePacketState = new ReliablePacketState[bufferSize];
                for (int i = 0; i < bufferSize; i++)
                {
                    reliablePacketState[i] = new ReliablePacketState();
                }

                // Holds references into reliablePacketState and is rebuilt on every DoResends
                // call.
                resendList = new ReliablePacketState[bufferSize];
            }


            //===============================================================
            public void OnSendPacket(Player player, NetPacket packet, byte[] data, int size)
            {
                // A later send that lands in the same slot replaces this entry; with bufferSize
                // 64, sequences 3 and 67 share slot 3.
                int index = packet.sequence % reliablePacketState.Length;
                ReliablePacketState rps = reliablePacketState[index];
                rps.packetIndex = packet.sequence;
                rps.lastSentTime = 0;
                rps.data = data;
                rps.size = size;
                rps.resendCount = 0;
                rps.player = player;

                // Uses the sequence SetPacketData stamped, so SetPacketData must run first.
                OnSendPacket(packet.sequence);
            }


            //===============================================================
            // Handle ticks, increment resend count and remove if above X
            public void DoResends(int resendTicks)
            {
                // The previous list is discarded, so GetResendData only reflects this call.
                resendCount = 0;
                for (int i = 0; i < resendList.Length; i++)
                {
                    resendList[i] = null;
                }

                for (int i = 0; i < reliablePacketState.Length; i++)
                {
                    if (resendCount >= resendList.Length)
                    {
                        break;
                    }

                    ReliablePacketState rps = reliablePacketState[i];
                    if (rps.data != null)
                    {
                        if (IsSentPacketAcked(rps.packetIndex))
                        {
                            ClearPacket(i);
                        }
                        else
                        {
                            rps.lastSentTime++;
                            // With resendTicks 3, an unacked entry comes due every third call; on
                            // the 32nd time it is dropped instead of listed, after 96 calls, so it
                            // is listed at most 31 times.
                            if (rps.lastSentTime >= resendTicks)
                            {
                                rps.lastSentTime = 0;
                                rps.resendCount++;
                                if (rps.resendCount >= 32)
                                {
                                    Result.LogOutput(Result.eLogType.kWarning, "Giving up sending packet " + rps.packetIndex);
                                    ClearPacket(i);
                                }
                                else
                                {
                                    resendList[resendCount++] = rps;
                                }
                            }
                        }
                    }
                }
            }

            public int GetResendCount()
            {
                return resendCount;
            }

            public bool GetResendData(int index, ref byte[] data, ref int size, ref Player player)
            {
                // Indexes past the current list return false and leave the outputs untouched.
                if (index < resendCount)
                {
                    ReliablePacketState rps = resendList[index];
                    data = rps.data;
                    size = rps.size;
                    player = rps.player;
                    return true;
                }
                return false;
            }

            public void ResetResend(ushort sequence)
            {
                int index = sequence % reliablePacketState.Length;
                ReliablePacketState rps = reliablePacketState[index];
                // Zeroing the counter gives the entry a fresh 32 attempts; it acts on whichever
                // entry currently occupies the slot for that sequence.
                rps.resendCount = 0;
            }


            //===============================================================
            public void OnSendMessage(ushort sequence, PackedBitWriter pbw)
            {
                // Answers a pending request by appending the full ack bitmap to the same writer;
                // the pooled message is freed only after it has been serialised.
                if (sendReliableFullAckStatus)
                {
                    sendReliableFullAckStatus = false;
                    PktAckStatusResponseMessage npm = MemoryPoolManager.Alloc<PktAckStatusResponseMessage>();
                    npm.sequence = sequence;
                    npm.ackBits = GetFullAckState(sequence);
                    npm.SerialiseHeader(pbw);
                    npm.Serialise(pbw);
                    MemoryPoolManager.Free(npm);
                }
                
                resendFullAckDelayTicks--;
                if (resendFullAckDelayTicks <= 0)
                {
                    if (IsFullAckStateRequired(sequence))
                    {
                        PktAckStatusRequestMessage npm = MemoryPoolManager.Alloc<PktAckStatusRequestMessage>();
                        npm.SerialiseHeader(pbw);
                        npm.Serialise(pbw);
                        MemoryPoolManager.Free(npm);
                    }
                    // At most one request every 15 calls, whether or not one was written this
                    // time.
                    resendFullAckDelayTicks = 15;
                }
            }


            //===============================================================
            public void OnReceiveMessage(NetMessage msg)
            {
                if (msg is PktAckStatusRequestMessage)
                {
                    sendReliableFullAckStatus = true;
                }
                else if (msg is PktAckStatusResponseMessage)
                {
                    PktAckStatusResponseMessage a = (PktAckStatusResponseMessage)msg;

                    // Bit i of byte i / 8 stands for sequence a.sequence - 1 - i, the layout
                    // GetFullAckState builds; the loop stops at the local slot count or the end of
                    // the bitmap, whichever comes first.
                    for (int i = 0; i < reliablePacketState.Length; i++)
                    {
                        int bytePos = i / 8;
                        int bitPos = i % 8;

                        if (bytePos >= a.ackBits.Length)
                        {
                            break;
                        }

                        int actualIndex = a.sequence - 1 - i;
                        if (actualIndex < 0)
                        {
                            actualIndex += 65536;
                        }

                        // A set bit acks the send; a clear bit restarts that entry's resend
                        // attempts instead.
                        if ((a.ackBits[bytePos] & (1 << bitPos)) > 0)
                        {
                            connectionPool.sendPool.AckPacket((ushort)actualIndex);
                        }
                        else
                        {
                            ResetResend((ushort)actualIndex);
                        }
                    }
                }
            }

            //===============================================================
            public new void OnReceivePacket(NetPacket packet)
            {
                // Hides the base method with new, so this version runs only through this type, as
                // ReliableDelivery calls it.
                int index = packet.sequence % reliablePacketState.Length;
                // The base update runs first so the checks below see the acks this packet carries.
                // The slot for the incoming sequence is cleared if its stored entry is now acked.
                base.OnReceivePacket(packet);
                if (IsSentPacketAcked(reliablePacketState[index].packetIndex))
                {
                    ClearPacket(index);
                }

                // Then clears the slots of packet.ack and of each of the 32 sequences before it
                // that the send pool now reports as acked.
                if (IsSentPacketAcked(packet.ack))
                {
                    ClearPacket(packet.ack % reliablePacketState.Length);
                }

                for (ushort i = 0; i < 32; i++)
                {
                    int actualIndex = (packet.ack - 1 - i) % 65536;
                    if (actualIndex < 0)
                    {
                        actualIndex += 65536;
                    }

                    if (IsSentPacketAcked((ushort)actualIndex))
                    {
                        ClearPacket(actualIndex % reliablePacketState.Length);
                    }
                }
            }


            //===============================================================
            public new void ClearAll()
            {
                for (int i = 0; i < reliablePacketState.Length; i++)
                {
                    ClearPacket(i);
                }

                // Slots are emptied before the base resets the ack pools.
                base.ClearAll();
            }


            //===============================================================
            public bool IsFullAckStateRequired(ushort sequence)
            {
                return connectionPool.IsFullAckStateRequired(sequence);
            }


            //===============================================================
            public byte[] GetFullAckState(ushort sequence)
            {
                return connectionPool.GetFullAckState(sequence);
            }


            //===============================================================
            private void ClearPacket(int index)
            {
                ReliablePacketState rps = reliablePacketState[index];
                // A null data field is what DoResends treats as an empty slot.
                rps.data = null;
                rps.size = 0;
                rps.player = null;
                rps.packetIndex = ushort.MaxValue;
                rps.resendCount = 0;
                rps.lastSentTime = 0;
            }
        }
    }
}
