/*
 * Defines the pooled message that asks the peer for packet acknowledgement status. It declares no
 * fields of its own, so only the inherited NetMessage data is serialised. Its pool hooks create a
 * new instance of this same type, with 10 up front and 2 per increment.
 */
namespace Rugs.XNet.Utility
{
    //===============================================================
    public class PktAckStatusRequestMessage : NetMessage
    {
        //===============================================================
        public PktAckStatusRequestMessage()
        {
        }

        //===============================================================
        public override object MemoryPoolNewItem()
        {
            return new PktAckStatusRequestMessage();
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
            base.OnMemoryPoolAlloc();

            // Set after the base reset, so these type values are the ones the pooled instance
            // keeps.
            msgType = NetMessageType.kDelivery;
            type = XNet.Utility.NetMessageType.GetMessageIndex(typeof(PktAckStatusRequestMessage));
        }
    }
}
