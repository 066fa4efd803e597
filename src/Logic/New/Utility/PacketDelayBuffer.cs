/*
 * Delays packets by queueing them first in, first out in a fixed ring of maxTicks slots from
 * CircularPool, with index as the write position and start as the read position. GetData releases
 * nothing until maxTicks - 1 packets have been added since the last ClearAll; after that, each
 * call returns the oldest queued entry if there is one. A slot is free while its buffer is null.
 */
using Rugs.XNet.Matchmaking;

namespace Rugs.XNet.Utility
{
    //===============================================================
    public class PacketDelayBuffer : CircularPool<PacketDelayBuffer.DelayEntry>
    {
        //===============================================================
        public class DelayEntry
        {   
            public NetPacket netPacket;
            public Player p;
            public byte[] buffer;
            public int bufSize;
        }


        //===============================================================
        private int maxTicksAllowed;
        private int numAdded;


        //===============================================================
        public PacketDelayBuffer()
        {
        }


        //===============================================================
        public void Init(int maxTicks)
        {            
            maxTicksAllowed = maxTicks;
            base.Init(maxTicksAllowed);
            for (int i = 0; i < messageList.Length; i++)
            {
                // After base.Init, each slot gets a reusable entry object; Add and GetData only
                // overwrite its fields.
                messageList[i] = new DelayEntry();
            }
        }


        //===============================================================
        public void Add(NetPacket packet, Player player, byte[] data, int size)
        {
            lock (messageList)
            {
                // When the write position reaches an unread entry, the new packet is dropped
                // rather than overwriting it.
                if (messageList[index].buffer != null)
                {
                    Result.LogOutput(Result.eLogType.kError, "Could not Add - circular buffer is full!");
                    return;
                }
                messageList[index].netPacket = packet;
                messageList[index].p = player;
                messageList[index].buffer = data;
                messageList[index].bufSize = size;
                index = (index + 1) % maxTicksAllowed;

                // Only feeds the initial hold-back; GetData never lowers it.
                numAdded++;
            }
        }


        //===============================================================
        public bool GetData(ref NetPacket packet, ref Player player, ref byte[] data, ref int size)
        {
            // Outputs are cleared first, so a false return leaves them null or 0.
            packet = null;
            player = null;
            data = null;
            size = 0;

            // The lock covers the whole if below. With maxTicks 5, four Add calls must happen
            // before anything comes out, and then the oldest entry is returned first.
            lock (messageList)
            if (numAdded >= maxTicksAllowed - 1)
            {
                if (start != index || messageList[start].buffer != null)
                {
                    if (messageList[start].buffer != null)
                    {
                        packet = messageList[start].netPacket;
                        player = messageList[start].p;
                        data = messageList[start].buffer;
                        size = messageList[start].bufSize;

                        messageList[start].netPacket = null;
                        messageList[start].p = null;
                        messageList[start].buffer = null;
                        messageList[start].bufSize = 0;

                        // Advancing start frees that slot for Add.
                        start = (start + 1) % maxTicksAllowed;
                        return true;
                    }
                }
            }

            return false;
        }


        //===============================================================
        public void ClearAll(bool freeMemory = false)
        {
            index = 0;
            start = 0;
            for (int i = 0; i < messageList.Length; i++)
            {
                messageList[i].netPacket = null;
                messageList[i].p = null;
                messageList[i].buffer = null;
                messageList[i].bufSize = 0;
            }

            // Resetting the count makes the hold-back apply again after a clear.
            numAdded = 0;
        }
    }
}
