/*
 * Keeps a fixed ring of slots in which Add writes at index and moves forward, refusing when the
 * slot there is still occupied. Slots are cleared either from start up to, but not including,
 * used, after which start moves to used, or all at once; used is public and is not advanced here.
 * Init must run before Add or the clear methods, since they lock and index messageList.
 */
namespace Rugs.XNet.Utility
{
    public class CircularPool<T>
    {
        public int start;
        public int index;
        public int used;
        public T[] messageList; // All sent messages within the window from the server (either processed or not) are stored here

        public CircularPool()
        {
        }

        /// <summary>
        /// Allocates a new empty array of poolSize slots; entries in any earlier array are dropped
        /// without being returned to MemoryPoolManager.
        /// </summary>
        public void Init(int poolSize = 1024)
        {
            if (messageList != null)
            {
                messageList = null;
            }

            messageList = new T[poolSize];
        }

        public void Add(T value)
        {
            lock (messageList)
            {
                if (messageList[index] != null)
                {
                    Result.LogOutput(Result.eLogType.kError, "Could not Add - circular buffer is full!", CoreBase.eModule.kAll);
                    return;
                }

                messageList[index] = value;
                // Wraps to the front: with 1024 slots, index 1023 becomes 0.
                index = (index + 1) % messageList.Length;
            }
        }

        /// <summary>
        /// When start equals used nothing is cleared; otherwise the loop wraps, so start 1022 and
        /// used 2 with 1024 slots clears 1022, 1023, 0 and 1.
        /// </summary>
        public void ClearUsed(bool freeMemory)
        {
            int poolSize = messageList.Length;
            lock (messageList)
            {
                if (freeMemory)
                {
                    for (int i = start; i != used; i = (i + 1) % poolSize)
                    {
                        if (messageList[i] != null)
                        {
                            MemoryPoolManager.Free(messageList[i]);
                        }
                        messageList[i] = default(T);
                    }
                }
                else
                {
                    for (int i = start; i != used; i = (i + 1) % poolSize)
                    {
                        messageList[i] = default(T);
                    }
                }
            }
            start = used;
        }

        /// <summary>
        /// Empties every slot and resets start, index and used to 0.
        /// </summary>
        public void ClearAll(bool freeMemory)
        {
            lock (messageList)
            {
                if (freeMemory)
                {
                    for (int i = 0; i < messageList.Length; ++i)
                    {
                        if (messageList[i] != null)
                        {
                            MemoryPoolManager.Free(messageList[i]);
                        }
                        messageList[i] = default(T);
                    }
                }
                else
                {
                    for (int i = 0; i < messageList.Length; ++i)
                    {
                        messageList[i] = default(T);
                    }
                }
            }
            start = 0;
            index = 0;
            used = 0;
        }

    }
}
