/*
 * Tracks per-connection sequence and acknowledgement state using 16-bit sequence numbers that wrap
 * at 65536. Before a send, SetPacketData stamps a packet with the next send sequence, the newest
 * received sequence and a 32-bit mask of which earlier sequences arrived; OnSendPacket then
 * records the send. OnReceivePacket updates the newest received sequence, records the arrival, and
 * acks every send named by the packet's ack and mask. All state sits in one ConnectionPool with
 * separate send and receive pools.
 */
namespace Rugs.XNet.Utility
{
    //===============================================================
    public class PacketAckManager
    {
        protected ConnectionPool connectionPool;

        //===============================================================
        public PacketAckManager(int bufferSize)
        {
            connectionPool = new ConnectionPool(bufferSize);
        }


        //===============================================================
        public virtual void SetPacketData(ref NetPacket packet)
        {
            // Set the packet Sequence number
            packet.sequence = connectionPool.sequence++;
            
            // Set the packet Ack data
            packet.ack = connectionPool.lastRecvIndex;
            // Bit i of the mask stands for sequence ack - 1 - i, so it covers the 32 sequences
            // just before ack.
            packet.ackBits = connectionPool.GenerateAckBits();
        }


        //===============================================================
        public void OnSendPacket(ushort packetIndex)
        {
            connectionPool.sendPool.InsertPacketData(packetIndex, false);
        }

        //===============================================================
        public void OnReceivePacket(NetPacket packet)
        {
            // Wrap-aware newer-than test: the difference is reduced to a signed 16-bit value. With
            // lastRecvIndex 65535 and sequence 2 the difference is 3, so 2 counts as newer; an
            // older or repeated sequence gives zero or less and leaves lastRecvIndex alone.
            if ((short)(packet.sequence - connectionPool.lastRecvIndex) > 0)
            {
                connectionPool.lastRecvIndex = packet.sequence;
            }
            
            connectionPool.recvPool.InsertPacketData(packet.sequence, true);
            connectionPool.sendPool.AckPacket(packet.ack);

            for (ushort i = 0; i < 32; i++)
            {
                bool acked = (packet.ackBits & ((uint)1 << i)) > 0; 
                if (acked)
                {
                    // C# keeps the sign in %, so negatives are moved back into range: ack 5 with
                    // bit 5 gives -1, which becomes sequence 65535.
                    int actualIndex = (packet.ack - 1 - i) % 65536;
                    if (actualIndex < 0) 
                    {
                        actualIndex += 65536; 
                    }
                    connectionPool.sendPool.AckPacket((ushort)actualIndex);
                }
            }
        }


        //===============================================================
        public bool IsSentPacketAcked(ushort packetIndex)
        {
            return connectionPool.sendPool.GetPacketAckStatus(packetIndex);
        }


        //===============================================================
        public uint GetSendPacketSequenceNum(ushort bufferIndex)
        {
            return connectionPool.sendPool.GetPacketSequenceNum(bufferIndex);
        }


        //===============================================================
        public uint GetRecvPacketSequenceNum(ushort bufferIndex)
        {
            return connectionPool.recvPool.GetPacketSequenceNum(bufferIndex);
        }


        //===============================================================
        public void ClearSendIndex(ushort sequence)
        {
            connectionPool.sendPool.AckPacket(sequence);
        }


        //===============================================================
        public void ClearAll()
        {
            connectionPool.ClearAll();
        }


        //===============================================================
        protected class ConnectionPool
        {
            public ushort sequence = 0;             // The last SENT packet sequence number! increment on send!
            public ushort lastRecvIndex = 0;        // The last RECEIVED packet sequence number
            public PacketAckPool sendPool;
            public PacketAckPool recvPool;


            private byte[] fullAckState;
            private int bufferSize;
            
            public ConnectionPool(int bufferSize)
            {
                this.bufferSize = bufferSize;
                // One bit per buffered sequence, filled by GetFullAckState.
                this.fullAckState = new byte[this.bufferSize / 8];
                sendPool = new PacketAckPool(this.bufferSize);
                recvPool = new PacketAckPool(this.bufferSize);
            }


            public uint GenerateAckBits()
            {
                // Use a bit array to say what packets before lastRecvIndex have been received

                uint ackBits = 0;

                for (ushort i = 0; i < 32; i++)
                {
                    // Same wrap handling as OnReceivePacket: with lastRecvIndex 0, bit 0 refers to
                    // sequence 65535.
                    int actualIndex = ((lastRecvIndex - 1) - i) % 65536;
                    if (actualIndex < 0) 
                    {
                        actualIndex += 65536; 
                    }

                    ackBits |= recvPool.GetPacketAckStatus((ushort)actualIndex) ? ((uint)1 << i) : ((uint)0 << i);
                }

                return ackBits;
            }


            public bool IsFullAckStateRequired(ushort sequence)
            {
                // Full Ack State Required when any receipt was not acked
                int bufferByteSize = this.fullAckState.Length - 32;
                // The count is the byte array's length minus 32, so with bufferSize 256 the array
                // has 32 bytes, the loop does not run and the result is false.
                for (ushort i = 0; i < bufferByteSize; i++)
                {
                    int index = (sequence - 1 - i) % 65535;

                    if (index < 0)
                    {
                        index += this.bufferSize;
                    }

                    // Returns true at the first preceding sequence the receive pool does not
                    // report as received.
                    if (recvPool.GetPacketAckStatus((ushort)index) == false)
                    {
                        return true;
                    }
                }
                return false;
            }


            //=========================================================================
            public byte[] GetFullAckState(ushort sequence)
            {
                // The array is shared and rebuilt on every call, so a reference returned earlier
                // is overwritten by the next call.
                System.Array.Clear(fullAckState, 0, fullAckState.Length);
                int bufferBitSize = this.bufferSize;
                for (ushort i = 0; i < bufferBitSize; i++)
                {
                    int bytePos = i / 8;
                    int bitPos = i % 8;

                    int index = sequence - i - 1;
                    if (index < 0) 
                    { 
                        index += 65536; 
                    }
                    index %= 65536;

                    // Bit i % 8 of byte i / 8 holds sequence - 1 - i; with sequence 10, i = 9 sets
                    // byte 1 bit 1 for sequence 0.
                    fullAckState[bytePos] |= recvPool.GetPacketAckStatus((ushort)index) ? (byte)(1 << bitPos) : (byte)(0 << bitPos);
                }

                return fullAckState;
            }


            //=========================================================================
            public void ClearAll()
            {
                // The send counter is not reset, so outgoing numbering continues after a clear.
                lastRecvIndex = 0;
                
                
                sendPool.ClearAll();
                recvPool.ClearAll();
            }
        }
    }
}
