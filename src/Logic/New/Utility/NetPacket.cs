/*
 * Holds the fixed header that a network packet carries, writes it to a packed bit stream and reads
 * it back, and supplies sizing and reset hooks for a memory pool. SerialiseHeader and
 * DeserialiseHeader must visit the fields in the same order and at the same widths, because the
 * reader has no markers to find them by. The layout is header chars with a count of 4, then a
 * 16-bit sequence, a 16-bit ack, a 32-bit ackBits and a 16-bit sessionIndex.
 */
namespace Rugs.XNet.Utility
{
    //=========================================================================
    public class NetPacket : IMemoryPoolType
    {
        //=========================================================================
        // Packet header format
        // 
        // Local Sequence : 16 bits
        // Ack            : 16 bits
        // Ack boolean    : 32 bits (knocks off last previous ack)
        // Session ID     : 16 bits
        //
        public char[] header;

        /// <summary>
        /// Written and read as a full 16 bits, so any ushort value survives the round trip
        /// unchanged.
        /// </summary>
        public ushort sequence;
        public ushort ack;
        public uint ackBits;
        public ushort sessionIndex;
       

        //
        public NetPacket()
        {
        }


        //============================================================
        public void SerialiseHeader(PackedBitWriter bw)
        {
            bw.Write(header, 4);
            bw.Write(sequence, sizeof(ushort) * 8);
            bw.Write(ack, sizeof(ushort) * 8);
            // Uses the writer's default width for a uint, and DeserialiseHeader reads it back as
            // 32 bits, so the two must stay in step.
            bw.Write(ackBits);
            bw.Write(sessionIndex, sizeof(ushort) * 8);
        }


        //============================================================
        public void DeserialiseHeader(PackedBitReader br)
        {
            header = br.ReadChars(4);
            sequence = br.ReadUShort(sizeof(ushort) * 8);
            ack = br.ReadUShort(sizeof(ushort) * 8);
            ackBits = br.ReadUInt(sizeof(uint) * 8);
            sessionIndex = br.ReadUShort(sizeof(ushort) * 8);
        }


        //============================================================
        public virtual object MemoryPoolNewItem()
        {
            return new NetMessage();
        }


        //============================================================
        public virtual int MemoryPoolInitial()
        {
            // Sizing hints for the pool are 100 items up front and 20 per increment.
            return 100;
        }


        //============================================================
        public virtual int MemoryPoolIncrement()
        {
            return 20;
        }


        //============================================================
        public virtual void OnMemoryPoolAlloc()
        {
            // Clears the header so that a reused instance does not carry a previous packet's
            // header.
            header = null;
        }
    }
}
