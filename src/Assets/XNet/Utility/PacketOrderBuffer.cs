/*
 * Puts incoming packets back in order for each player. Each player has a ring of maxPackets slots,
 * indexed by sequence modulo that size, and a count of the next expected sequence. ReceivedData
 * stores a packet in its slot. GetData returns only the packet in the expected slot, so a caller
 * polls it until it returns null. Init must run first, because the buffers are null until then.
 */
using UnityEngine;

using Rugs.XNet.Matchmaking;


namespace Rugs.XNet.Utility
{
    public class PacketOrderBuffer
    {
        private class PacketBuffer
        {
            public ushort expected;
            public byte[][] data;

            public PacketBuffer()
            { }

            public void Reset()
            {
                expected = 0;
                // Only the slot contents are cleared; the slot count stays what Init gave.
                for (int i = 0, count = data.GetLength( 0 ); i < count; i++)
                {
                    data[i] = null;
                }
            }
        }

        private int maxPacketCount;
        private PacketBuffer[] packetBufferArray;

        public PacketOrderBuffer()
        {}


        public void Init( int maxPlayers, int maxPackets )
        {
            this.maxPacketCount = maxPackets;

            packetBufferArray = new PacketBuffer[maxPlayers];
            for (int i = 0; i < maxPlayers; i++)
            {
                packetBufferArray[ i ] = new PacketBuffer();
                packetBufferArray[ i ].expected = 0;
                packetBufferArray[ i ].data = new byte[ maxPackets ][];
            }
        }


        public void ResetAll()
        {
            for (int i = 0; i < packetBufferArray.Length; i++)
            {
                Reset( i );
            }
        }


        public void Reset( int playerIndex )
        {
            packetBufferArray[ playerIndex ].Reset();
        }


        public void ReceivedData( int playerIndex, ushort packetSequence, byte[] data )
        {
            // A player index at or past the count from Init is ignored.
            if (playerIndex >= packetBufferArray.Length) return;

            // Check for overwrite...
            if (packetBufferArray[ playerIndex ].data[ packetSequence % maxPacketCount ] != null)
            {
                Result.LogOutput( Result.eLogType.kWarning, "Overwriting PacketOrderBuffer for playerIndex " + playerIndex + " sequence " + packetSequence, CoreBase.eModule.kAll );
            }

            // With maxPackets 8, sequences 3 and 11 both map to slot 3, so a later packet replaces
            // an unread earlier one.
            packetBufferArray[ playerIndex ].data[ packetSequence % maxPacketCount ] = data;
        }


        public byte[] GetData( int playerIndex )
        {
            if (playerIndex >= packetBufferArray.Length) return null;

            // No sequence is kept with the stored bytes, so whatever sits in this slot is taken as
            // the expected packet.
            int index = packetBufferArray[ playerIndex ].expected % maxPacketCount;

            byte[] data = packetBufferArray[ playerIndex ].data[ index ];
            packetBufferArray[ playerIndex ].data[ index ] = null;

            // The count advances only when a packet is found, so a missing sequence holds back
            // delivery until it arrives.
            if (data != null)
            {
                packetBufferArray[ playerIndex ].expected++;
            }

            return data;
        }
    }
}
