/*
 * Keeps five message pools, one per priority level, and packs them into a writer in priority
 * order. Init must run before any other call, since it creates the pools array that every method
 * indexes and locks on. Adding, clearing and packing all lock that array, and the freeToMemory
 * flag chosen at Init is passed to each pool's clear and pack calls.
 */
using UnityEngine;

using Rugs.XNet.Matchmaking;

namespace Rugs.XNet.Utility
{
    public class PacketPriority
    {
        /// <summary>
        /// Each value is also an index into pools, so kVeryHigh (0) is packed first and kVeryLow
        /// (4) last; a value past kVeryLow would need a larger pools array.
        /// </summary>
        public enum Priority
        {
            kVeryHigh = 0,
            kHigh,
            kAverage,
            kLow,
            kVeryLow
        }

        private MessagePool[] pools;

        private bool freeToMemoryPool;
         

        public PacketPriority()
        { }

        public void Init(bool freeToMemory, int poolSize = 1024)
        {
            freeToMemoryPool = freeToMemory;

            pools = new MessagePool[ 5 ];

            for (int i = 0; i < pools.Length; i++)
            {
                pools[ i ] = new MessagePool();
            }

            pools[ 0 ].Init( poolSize );
            pools[ 1 ].Init( poolSize );
            pools[ 2 ].Init( poolSize );
            pools[ 3 ].Init( poolSize );
            pools[ 4 ].Init( poolSize );
        }


        public void AddMessage( NetMessage message, Priority priority )
        {
            lock ( pools )
            {
                MessagePool pool = pools[ (int)priority ];
                pool.Add( message );
            }
        }


        public void ClearUsed()
        {
            lock ( pools )
            {
                for (int i = 0; i < pools.Length; i++)
                {
                    pools[ i ].ClearUsed( freeToMemoryPool );
                }
            }
        }


        public void ClearAll()
        {
            lock ( pools )
            {
                for (int i = 0; i < pools.Length; i++)
                {
                    pools[ i ].ClearAll( freeToMemoryPool );
                }
            }
        }


        public int GetNumMessagesWritten()
        {
            int total = 0;
            for (int i = 0; i < pools.Length; i++)
            {
                total += pools[ i ].GetNumMessagesWritten();
            }
            return total;
        }


        /// <summary>
        /// Packs levels from 0 upward and stops after the first level whose pool reports failure,
        /// so lower priorities are left unpacked and false is returned. PackPriorityData locks the
        /// same object again, which C# allows on the thread that already holds it.
        /// </summary>
        public bool PackAll( PackedBitWriter pbw, bool keepPackets = false )
        {
            bool status = true;
            lock ( pools )
            {
                for (int i = 0; i < pools.Length && status; i++)
                {
                    if (!PackPriorityData( (Priority)i, pbw, keepPackets ))
                    {
                        status = false;
                    }
                }
            }
            return status;
        }


        public bool PackPriorityData( Priority priority, PackedBitWriter pbw, bool keepPackets )
        {
            bool status = false;
            lock ( pools )
            {
                MessagePool pool = pools[ (int)priority ];
                status = pool.PackData( pbw, keepPackets, freeToMemoryPool );
            }
            return status;
        }


        public MessagePool GetPool( Priority priority )
        {
            return pools[ (int)priority ];
        }
    }
}
