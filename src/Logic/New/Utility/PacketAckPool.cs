/*
 * Tracks whether each sent sequence number has been acknowledged, using a fixed ring of slots. A
 * sequence maps to slot sequence % bufferSize, so a newer sequence overwrites an older one that
 * shares its slot, with a warning if the old one was still unacked. Lookups compare the stored
 * sequence with the requested one, so an overwritten or never-used slot reads as not acked.
 */
namespace Rugs.XNet.Utility
{
    //===============================================================
    public class PacketAckPool
    {
        //===============================================================
        private class PacketDataState
        {
            /// <summary>
            /// uint.MaxValue lies outside the ushort range, so an unused slot never matches a real
            /// sequence, and acked starts true so the first insert into a slot raises no warning.
            /// </summary>
            public uint sequence = uint.MaxValue;
            public bool acked = true;
        }


        //===============================================================
        private int bufferSize;
        private PacketDataState[] packetData;


        //===============================================================
        public PacketAckPool(int bufSize)
        {
            bufferSize = bufSize;
            packetData = new PacketDataState[bufferSize];
            for (int i = 0; i < bufferSize; i++)
            {
                packetData[i] = new PacketDataState();
            }
        }


        //===============================================================
        public void InsertPacketData(ushort sequence, bool acked)
        {
            // With bufferSize 64, sequence 130 lands in slot 2, which is the same slot as
            // sequences 2 and 66.
            int index = sequence % bufferSize;

            if(packetData[index].acked == false)
            {
                Result.LogOutput(Result.eLogType.kWarning, "ReliableDelievry InsertPacketData sequence = " + sequence + " (" + index + ") was not ACKED and now overwritten!");
            }

            packetData[index].sequence = sequence;
            packetData[index].acked = acked;
        }


        //===============================================================
        public bool GetPacketAckStatus(ushort sequence)
        {
            int index = sequence % bufferSize;
            if (packetData[index].sequence == sequence)
            {
                return packetData[index].acked;
            }
            // The slot holds a different sequence, so the requested one is treated as unacked.
            return false;
        }


        //===============================================================
        public uint GetPacketSequenceNum(ushort bufferIndex)
        {
            // Takes a raw slot index rather than a sequence and applies no modulo, so the index
            // must be below bufferSize.
            return packetData[bufferIndex].sequence;
        }


        //===============================================================
        public void AckPacket(ushort sequence)
        {
            int index = sequence % bufferSize;
            // Ignores acks for sequences that no longer occupy their slot, such as ones already
            // overwritten.
            if (packetData[index].sequence == sequence && !packetData[index].acked)
            {
                packetData[index].acked = true;
            }
        }


        //===============================================================
        public void ClearAll()
        {
            for (int i = 0; i < bufferSize; i++)
            {
                // Restores the same empty state the constructor sets up.
                packetData[i].sequence = uint.MaxValue;
                packetData[i].acked = true;
            }
        }
    }
}
