/*
 * Defines the pooled reply to the status request, carrying a 16-bit sequence and a block of
 * acknowledgement bits. Its own fields are written before the inherited NetMessage fields and read
 * back in that same order. The pool hooks reset these fields and tag the instance with its message
 * type each time it is handed out.
 */
namespace Rugs.XNet.Utility
{
    //===============================================================
    public class PktAckStatusResponseMessage : NetMessage
    {
        public ushort sequence;
        public byte[] ackBits;


        //===============================================================
        public PktAckStatusResponseMessage()
        {
        }


        //===============================================================
        public override object MemoryPoolNewItem()
        {
            return new PktAckStatusResponseMessage();
        }


        //===============================================================
        public override int MemoryPoolInitial()
        {
            return 10;
        }


        //===============================================================
        public override int MemoryPoolIncrement()
        {
            return 2;
        }


        //===============================================================
        public override void OnMemoryPoolAlloc()
        {
            // Clears values left over from the previous use of this pooled instance.
            sequence = 0;
            ackBits = null;

            base.OnMemoryPoolAlloc();

            msgType = NetMessageType.kDelivery;
            type = XNet.Utility.NetMessageType.GetMessageIndex(typeof(PktAckStatusResponseMessage));
        }


        //===============================================================
        public override void Serialise(PackedBitWriter bw)
        {
            bw.Write(sequence);
            // A fixed count of 1024 is passed to the writer, and Deserialise reads with the same
            // count, so the two must change together.
            bw.Write(ackBits, 1024);

            base.Serialise(bw);
        }


        //===============================================================
        public override void Deserialise(PackedBitReader br)
        {
            sequence = br.ReadUShort();
            ackBits = br.Read(1024);

            // Base fields follow this class's fields in the stream, which matches the order in
            // Serialise.
            base.Deserialise(br);
        }
    }
}
