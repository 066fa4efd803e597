/*
 * Provides a pooled network message base whose wire form is a 48-bit header (type, who, objId)
 * followed by a body that subclasses extend through the virtual Serialise and Deserialise pair;
 * the base body is only the 8-bit msgType. The static NetMessageType registry, once Init has run,
 * maps each NetMessage subclass found in the executing assembly to a ushort id and back, and sets
 * up a memory pool for each. Ids are 1 for NetMessage and 2 upward in the order the assembly
 * reports its types, so two processes get the same ids only when they see the same types in the
 * same order. CopyTo moves a message's values into another instance by writing to a buffer and
 * reading them back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Net.Sockets;

namespace Rugs.XNet.Utility
{
    public class NetMessage : IMemoryPoolType
    {
        public enum NetMessageType
        {
            kConnection,
            kDelivery,
            kGlobal,
            kGame
        }
        public ushort type;
        public ushort who;
        public ushort objId;
        public NetMessageType msgType = NetMessageType.kGame;

        public NetMessage()
        {
        }

        /// <summary>
        /// Writes 16 bits per field, 48 bits in all; DeserialiseHeader must read the same fields in
        /// this same order.
        /// </summary>
        public void SerialiseHeader(PackedBitWriter bw)
        {
            bw.Write(type, 16);
            bw.Write(who, 16);
            bw.Write(objId, 16);
        }

        /// <summary>
        /// Overrides must write their fields in exactly the order their Deserialise reads them, or
        /// every later field is misread.
        /// </summary>
        public virtual void Serialise(PackedBitWriter bw)
        {
            bw.Write((byte)msgType, 8);
        }

        public void DeserialiseHeader(PackedBitReader br)
        {
            type = br.ReadUShort(16);
            who = br.ReadUShort(16);
            objId = br.ReadUShort(16);
        }

        public virtual void Deserialise(PackedBitReader br)
        {
            msgType = (NetMessageType)br.ReadByte(8);
        }

        public virtual object MemoryPoolNewItem()
        {
            // Creating the runtime type means a pool registered with a subclass instance hands out
            // that subclass; the type needs a public parameterless constructor.
            return Activator.CreateInstance(GetType());
        }
        public virtual int MemoryPoolInitial() { return 100; }
        public virtual int MemoryPoolIncrement() { return 20; }

        /// <summary>
        /// Resets a reused instance; objId goes to ushort.MaxValue rather than 0, so a fresh
        /// message does not match object 0.
        /// </summary>
        public virtual void OnMemoryPoolAlloc()
        {
            type = 0;
            who = 0;
            objId = ushort.MaxValue;
            msgType = NetMessageType.kGame;
        }

        //Needed to transfer data so we don't pass references between threads.
        public virtual bool CopyTo(NetMessage msg)
        {
            // Serialises twice: first with Peek(true) to check that header and body fit the
            // 1024-byte buffer, returning false with msg untouched if the position reaches the
            // end, then with Peek(false) for real; msg then gets copies of the values, not shared
            // references.
            int dataLength = 1024;
            PackedBitWriter bw = new PackedBitWriter((uint)dataLength, true);

            //Try to see if we can fit
            bw.Peek(true);
            SerialiseHeader(bw);
            Serialise(bw);
            if (bw.GetPositionInBytes() >= bw.GetLengthInBytes(false))
            {
                return false;
            }

            //If we don't exit now we can write the actual data.
            bw.Peek(false);
            SerialiseHeader(bw);
            Serialise(bw);

            // The reader runs over the writer's buffer, so msg must be the same message type or
            // its Deserialise reads a different layout.
            PackedBitReader br = new PackedBitReader(bw.GetBuffer(), true);
            msg.DeserialiseHeader(br);
            msg.Deserialise(br);

            return true;
        }

    }

    public static class NetMessageType
    {
        static Dictionary<ushort, Type> packetTypeLookup = null;
        static Dictionary<Type, ushort> packetIndexLookup;
        /// <summary>
        /// Must run before GetMessageIndex or GetMessageType, which use the dictionaries built
        /// here; a second call replaces them.
        /// </summary>
        public static void Init()
        {
            Type baseType = typeof(NetMessage);
            packetTypeLookup = new Dictionary<ushort, Type>();
            packetIndexLookup = new Dictionary<Type, ushort>();
            packetTypeLookup.Add(1, baseType);
            packetIndexLookup.Add(baseType, 1);
            MemoryPoolManager.Init(new NetMessage());

            List<Type> derivedList = GetDerivedTypes(baseType, Assembly.GetExecutingAssembly());
            for (int i = 0; i < derivedList.Count; ++i)
            {
                packetTypeLookup.Add((ushort)(i + 2), derivedList[i]);
                packetIndexLookup.Add(derivedList[i], (ushort)(i + 2));
                MemoryPoolManager.Init((IMemoryPoolType)Activator.CreateInstance(derivedList[i]));
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered type, whereas GetMessageType logs and
        /// returns null for an unknown id.
        /// </summary>
        public static ushort GetMessageIndex(Type t)
        {
            return packetIndexLookup[t];
        }

        public static Type GetMessageType(ushort i)
        {
            Type t = null;
            if (!packetTypeLookup.TryGetValue(i, out t))
            {
                Result.LogOutput(Result.eLogType.kError, "ERROR! Packet type (" + i + ") not found! ", CoreBase.eModule.kTransport);
                return null;
            }

            return t;
        }

        static List<Type> GetDerivedTypes(Type baseType, Assembly assembly)
        {
            Type[] types = assembly.GetTypes();
            List<Type> derivedTypes = new List<Type>();
            for (int i = 0, n = types.Length; i < n; ++i)
            {
                Type type = types[i];
                if (IsSubclassOf(type, baseType))
                {
                    derivedTypes.Add(type);
                }
            }

            return derivedTypes;
        }

        /// <summary>
        /// Returns false for the base type itself, so NetMessage is not listed twice. When neither
        /// type is generic this defers to Type.IsSubclassOf; otherwise it walks the base chain
        /// comparing generic definitions, so Bar deriving from Foo&lt;int&gt; counts as a subclass
        /// of Foo&lt;&gt;.
        /// </summary>
        static bool IsSubclassOf(Type type, Type baseType)
        {
            if (type == null || baseType == null || type == baseType)
            {
                return false;
            }

            if (!baseType.IsGenericType)
            {
                if (!type.IsGenericType)
                {
                    return type.IsSubclassOf(baseType);
                }
            }
            else
            {
                baseType = baseType.GetGenericTypeDefinition();
            }

            type = type.BaseType;
            Type objectType = typeof(object);
            while (type != objectType && type != null)
            {
                Type current = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
                if (current == baseType)
                {
                    return true;
                }
                type = type.BaseType;
            }

            return false;
        }
    }
}
