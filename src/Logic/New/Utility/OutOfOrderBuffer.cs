/*
 * Holds pending packets, each with its player, raw bytes and size, and hands them back in a
 * randomized order. Init must run first, because it allocates the slot array that every other
 * method indexes and locks on. Add and GetData each start at a random slot and probe forward,
 * wrapping around, to the first free or first filled slot, so retrieval order does not follow
 * insertion order. A slot counts as filled only while its buffer is non-null.
 */
using System;
using Rugs.XNet.Matchmaking;

namespace Rugs.XNet.Utility
{
    //===============================================================
    public class OutOfOrderBuffer
    {
        //===============================================================
        private class OOOEntry
        {
            public NetPacket netPacket;
            public Player p;
            public byte[] buffer;
            public int bufSize;
        }


        //===============================================================
        private OOOEntry[] oooEntries;
        /// <summary>
        /// Only called inside lock (oooEntries), so calls to this shared Random never overlap.
        /// </summary>
        private Random random = new Random();


        //===============================================================
        public OutOfOrderBuffer()
        {
        }


        //===============================================================
        public void Init(int maxPackets)
        {
            // Each slot gets a permanent entry object; later methods reset its fields instead of
            // replacing it, so the entries and the lock target stay the same after Init.
            oooEntries = new OOOEntry[maxPackets];
            for (int i = 0; i < oooEntries.Length; i++)
            {
                oooEntries[i] = new OOOEntry();
            }
            ClearAll();
        }


        //===============================================================
        public int GetCount()
        {
            int count = 0;
            for(int i=0; i < oooEntries.Length; i++)
            {
                if (oooEntries[i].buffer != null)
                {
                    count++;
                }
            }
            return count;
        }


        //===============================================================
        public bool Add(NetPacket packet, Player player, byte[] data, int size)
        {
            lock (oooEntries)
            {
                // Next() is never negative, so the modulo always gives a valid start slot; with 8
                // slots a draw of 21 starts probing at slot 5.
                int pos = random.Next() % oooEntries.Length;
                int posCount = 0;
                // A null buffer is the free marker, so an Add with null data leaves its slot
                // looking free to later calls.
                while (oooEntries[pos].buffer != null)
                {
                    pos = (pos + 1) % oooEntries.Length;
                    // Gives up once the probe count passes the array length, so every slot has
                    // been looked at by then.
                    if (posCount++ >= oooEntries.Length)
                    {
                        Result.LogOutput(Result.eLogType.kError, "Could not Add - buffer is full!");
                        return false;
                    }
                }
                oooEntries[pos].netPacket = packet;
                oooEntries[pos].p = player;
                oooEntries[pos].buffer = data;
                oooEntries[pos].bufSize = size;
                return true;
            }
        }


        //===============================================================
        public bool GetData(ref NetPacket packet, ref Player player, ref byte[] data, ref int size)
        {
            lock (oooEntries)
            {
                int pos = random.Next() % oooEntries.Length;
                int posCount = 0;
                while (oooEntries[pos].buffer == null)
                {
                    pos = (pos + 1) % oooEntries.Length;
                    if (posCount++ >= oooEntries.Length)
                    {
                        Result.LogOutput(Result.eLogType.kError, "Could not Add - buffer is full!");
                        return false;
                    }
                }
                // The entry is copied out and then nulled, which frees the slot for a later Add.
                packet = oooEntries[pos].netPacket;
                player = oooEntries[pos].p;
                data = oooEntries[pos].buffer;
                size = oooEntries[pos].bufSize;

                oooEntries[pos].netPacket = null;
                oooEntries[pos].p = null;
                oooEntries[pos].buffer = null;
                oooEntries[pos].bufSize = 0;

                return true;
            }
        }


        //===============================================================
        public void ClearAll()
        {
            lock (oooEntries)
            {
                for (int i = 0; i < oooEntries.Length; i++)
                {
                    OOOEntry oooe = oooEntries[i];
                    oooe.buffer = null;
                    oooe.bufSize = 0; 
                    oooe.netPacket = null;
                    oooe.p = null;
                }
            }
        }
    }
}
