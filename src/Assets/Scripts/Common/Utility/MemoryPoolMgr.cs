/*
 * Recycles objects through per-type pools so network messages are reused instead of reallocated.
 * MemoryPoolManager keeps one MemoryPool per registered runtime type, and Init must run for a type
 * before Alloc, which otherwise returns null. Each MemoryPool keeps a stack of free items, grows
 * it by the type's increment when it is empty, and calls OnMemoryPoolAlloc on every item it hands
 * out. Free only pushes the item back, so resetting is left to that callback.
 */
using System;
using System.Collections.Generic;

namespace Rugs.XNet.Utility
{
    public static class MemoryPoolManager
    {
        static Dictionary<Type, MemoryPool> poolList = new Dictionary<Type, MemoryPool>();

        public static void Init(IMemoryPoolType ipool)
        {
            Type t = ipool.GetType();
            // Only the first registration of a type builds a pool; later Init calls for the same
            // type are ignored.
            if (!poolList.ContainsKey(t))
            {
                MemoryPool mp = new MemoryPool();
                mp.Init(ipool);
                poolList.Add(t, mp);
            }
        }

        public static object Alloc(Type t)
        {
            MemoryPool pool = null;
            if (poolList.TryGetValue(t, out pool))
            {
                return pool.Alloc();
            }

            return null;
        }

        // Returns a NetMessage after setting the header data which can be set by value.
        public static T Alloc<T>(ushort who = ushort.MaxValue)
        {
            Type t = typeof(T);
            NetMessage netMsg = (NetMessage)Alloc(t);
            if (netMsg == null)
            {
                return default(T);
            }
            netMsg.type = NetMessageType.GetMessageIndex(t);
            // ushort.MaxValue is the default meaning no sender was given, so the connect manager's
            // local index is used instead.
            netMsg.who = who==ushort.MaxValue? NetLobbyManager.GetInstance().GetConnectManagerLocalIndex() : who;

            // The object already has type T, so this hands back the same pooled instance typed as
            // T.
            return (T)Convert.ChangeType(netMsg, t);
        }

        public static T Alloc<T>(INetMessageHandler netObj, ushort who = ushort.MaxValue)
        {
            Type t = typeof(T);
            NetMessage netMsg = (NetMessage)Alloc(t);
            if (netMsg == null)
            {
                return default(T);
            }
            netMsg.type = NetMessageType.GetMessageIndex(t);
            netMsg.objId = netObj.NetGetId();
            netMsg.who = who == ushort.MaxValue ? NetLobbyManager.GetInstance().GetConnectManagerLocalIndex() : who;
            return (T)Convert.ChangeType(netMsg, t);
        }

        public static void Free(object item)
        {
            MemoryPool pool = null;
            // An item whose runtime type has no pool is dropped without error.
            if (poolList.TryGetValue(item.GetType(), out pool))
            {
                pool.Free(item);
            }
        }
    }

    public class MemoryPool
    {
        int totalCount = 0;
        IMemoryPoolType pool;
        int incSize;
        System.Collections.Stack freeList;

        object sync = new object();

        public MemoryPool()
        {
        }

        public void Init(object defaultObj)
        {
            totalCount = 0;
            pool = (IMemoryPoolType)defaultObj;
            freeList = new System.Collections.Stack();
            AddNewItems(pool.MemoryPoolInitial());
            incSize = pool.MemoryPoolIncrement();
        }

        public object Alloc()
        {
            lock (sync)
            {
                // Growth example: with an initial size of 10 and an increment of 2, once all 10
                // are out, the next Alloc adds 2 items and logs a total of 12.
                if (freeList.Count == 0)
                {
                    AddNewItems(incSize);
                    Result.LogOutput(Result.eLogType.kWarning, "MemoryPool. Increasing MemoryPoolType " + (pool.GetType().ToString()) + " by " + incSize + " to " + totalCount, CoreBase.eModule.kAll);
                }

                IMemoryPoolType item = (IMemoryPoolType)freeList.Pop();
                item.OnMemoryPoolAlloc();
                return item;
            }
        }

        public void Free(object item)
        {
            lock (sync)
            {
                freeList.Push(item);
            }
        }

        void AddNewItems(int size)
        {
            for (int i = 0; i < size; i++)
            {
                freeList.Push(pool.MemoryPoolNewItem());
            }
            // totalCount counts every item ever created, free or in use, not the number currently
            // free.
            totalCount += size;
        }
    }

}
