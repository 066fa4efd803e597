/*
 * Defines the connection-level network messages, which are recycled through MemoryPool rather than
 * built fresh for each send. Each class gives the pool a factory in MemoryPoolNewItem, plus its
 * starting and growth sizes. MemoryPool calls OnMemoryPoolAlloc each time it hands an instance
 * out. That callback resets the payload, runs the NetMessage base, sets msgType to kConnection and
 * sets type to the class's message index. In each class, Serialise and Deserialise must handle the
 * same fields in the same order and bit widths, because each reads back exactly what the other
 * writes.
 */
using UnityEngine;

namespace Rugs.XNet.Utility
{
    /// <summary>
    /// Has no fields and leaves Serialise and Deserialise to NetMessage, so only its type index
    /// tells it apart from other messages.
    /// </summary>
    public class RequestJoinMessage : NetMessage
    {
        public RequestJoinMessage()
        {
        }

        /// <summary>
        /// MemoryPool calls this on the registered prototype to fill its free list. It must return
        /// a new object of this same class, or the pool for this type would hand out objects of the
        /// wrong type.
        /// </summary>
        public override object MemoryPoolNewItem()
        {
            return new RequestJoinMessage();
        }
        /// <summary>
        /// The pool starts with 10 instances and grows by 2 when an Alloc finds the free list
        /// empty. For example, an 11th instance in use at once raises the total to 12.
        /// </summary>
        public override int MemoryPoolInitial() { return 10; }
        public override int MemoryPoolIncrement() { return 2; }
        /// <summary>
        /// Runs on every pooled Alloc, not on construction. Free does not reset anything, so the
        /// message kind and index must be set here.
        /// </summary>
        public override void OnMemoryPoolAlloc()
        {
            base.OnMemoryPoolAlloc();
            msgType = NetMessage.NetMessageType.kConnection;
            // The index is looked up from this class's Type, the same way
            // MemoryPoolManager.Alloc<T> fills in type.
            type = XNet.Utility.NetMessageType.GetMessageIndex(typeof(RequestJoinMessage));
        }
    }

    /// <summary>
    /// Carries a player index and a session number, each packed into 16 bits, for a 32-bit payload.
    /// </summary>
    public class JoinResponseMessage : NetMessage
    {
        public ushort playerIndex;
        public ushort sessionNumber;

        public JoinResponseMessage()
        {
        }

        public override void Serialise(PackedBitWriter bw)
        {
            // The write order here must match the read order in Deserialise: playerIndex first,
            // then sessionNumber.
            bw.Write(playerIndex, 16);
            bw.Write(sessionNumber, 16);
        }

        public override void Deserialise(PackedBitReader br)
        {
            playerIndex = br.ReadUShort(16);
            sessionNumber = br.ReadUShort(16);
        }

        public override object MemoryPoolNewItem()
        {
            return new JoinResponseMessage();
        }
        public override int MemoryPoolInitial() { return 10; }
        public override int MemoryPoolIncrement() { return 2; }
        public override void OnMemoryPoolAlloc()
        {
            // Resets both fields to ushort.MaxValue so a recycled instance does not carry values
            // from its previous use; MaxValue still fits the 16-bit width.
            playerIndex = ushort.MaxValue;
            sessionNumber = ushort.MaxValue;

            base.OnMemoryPoolAlloc();
            msgType = NetMessage.NetMessageType.kConnection;
            type = XNet.Utility.NetMessageType.GetMessageIndex(typeof(JoinResponseMessage));
        }
    }

    /// <summary>
    /// Sends only a 16-bit session number.
    /// </summary>
    public class ClientJoinedMessage : NetMessage
    {
        public ushort sessionNumber;

        public ClientJoinedMessage()
        {
        }

        public override void Serialise(PackedBitWriter bw)
        {
            bw.Write(sessionNumber, 16);
        }

        public override void Deserialise(PackedBitReader br)
        {
            sessionNumber = br.ReadUShort(16);
        }

        public override object MemoryPoolNewItem()
        {
            return new ClientJoinedMessage();
        }
        public override int MemoryPoolInitial() { return 10; }
        public override int MemoryPoolIncrement() { return 2; }
        public override void OnMemoryPoolAlloc()
        {
            sessionNumber = ushort.MaxValue;

            base.OnMemoryPoolAlloc();
            msgType = NetMessage.NetMessageType.kConnection;
            type = XNet.Utility.NetMessageType.GetMessageIndex(typeof(ClientJoinedMessage));
        }
    }

    /// <summary>
    /// Like RequestJoinMessage, it has no fields of its own, so its type index is all it carries.
    /// </summary>
    public class ConnectErrorMessage : NetMessage
    {
        public ConnectErrorMessage()
        {
        }

        public override object MemoryPoolNewItem()
        {
            return new ConnectErrorMessage();
        }
        public override int MemoryPoolInitial() { return 10; }
        public override int MemoryPoolIncrement() { return 2; }
        public override void OnMemoryPoolAlloc()
        {
            base.OnMemoryPoolAlloc();
            msgType = NetMessage.NetMessageType.kConnection;
            type = XNet.Utility.NetMessageType.GetMessageIndex(typeof(ConnectErrorMessage));
        }
    }

    /// <summary>
    /// Same layout as JoinResponseMessage: player index, then session number, 16 bits each.
    /// </summary>
    public class DisconnectingMessage : NetMessage
    {
        public ushort playerIndex;
        public ushort sessionNumber;

        public DisconnectingMessage()
        {
        }

        public override void Serialise(PackedBitWriter bw)
        {
            bw.Write(playerIndex, 16);
            bw.Write(sessionNumber, 16);
        }

        public override void Deserialise(PackedBitReader br)
        {
            playerIndex = br.ReadUShort(16);
            sessionNumber = br.ReadUShort(16);
        }

        public override object MemoryPoolNewItem()
        {
            return new DisconnectingMessage();
        }
        public override int MemoryPoolInitial() { return 10; }
        public override int MemoryPoolIncrement() { return 2; }
        public override void OnMemoryPoolAlloc()
        {
            playerIndex = ushort.MaxValue;
            sessionNumber = ushort.MaxValue;

            base.OnMemoryPoolAlloc();
            msgType = NetMessage.NetMessageType.kConnection;
            type = XNet.Utility.NetMessageType.GetMessageIndex(typeof(DisconnectingMessage));
        }
    }

    public class DisconnectRecvdMessage : NetMessage
    {
        public ushort playerIndex;
        public ushort sessionNumber;

        public DisconnectRecvdMessage()
        {
        }

        public override void Serialise(PackedBitWriter bw)
        {
            bw.Write(playerIndex, 16);
            bw.Write(sessionNumber, 16);
        }

        public override void Deserialise(PackedBitReader br)
        {
            playerIndex = br.ReadUShort(16);
            sessionNumber = br.ReadUShort(16);
        }

        public override object MemoryPoolNewItem()
        {
            return new DisconnectRecvdMessage();
        }
        public override int MemoryPoolInitial() { return 10; }
        public override int MemoryPoolIncrement() { return 2; }
        public override void OnMemoryPoolAlloc()
        {
            playerIndex = ushort.MaxValue;
            sessionNumber = ushort.MaxValue;

            base.OnMemoryPoolAlloc();
            msgType = NetMessage.NetMessageType.kConnection;
            type = XNet.Utility.NetMessageType.GetMessageIndex(typeof(DisconnectRecvdMessage));
        }
    }

    /// <summary>
    /// The name is written ahead of the two 16-bit fields and read back first, so moving it would
    /// shift every later field on the wire.
    /// </summary>
    public class NotifyJoinedMessage : NetMessage
    {
        public string playerName;
        public ushort playerIndex;
        public ushort sessionNumber;
        public NotifyJoinedMessage()
        {
        }

        public override void Serialise(PackedBitWriter bw)
        {
            bw.Write(playerName);
            bw.Write(playerIndex, 16);
            bw.Write(sessionNumber, 16);
        }

        public override void Deserialise(PackedBitReader br)
        {
            playerName = br.ReadString();
            playerIndex = br.ReadUShort(16);
            sessionNumber = br.ReadUShort(16);
        }

        public override object MemoryPoolNewItem()
        {
            return new NotifyJoinedMessage();
        }

        public override int MemoryPoolInitial() { return 10; }
        public override int MemoryPoolIncrement() { return 2; }
        public override void OnMemoryPoolAlloc()
        {
            base.OnMemoryPoolAlloc();
            msgType = NetMessage.NetMessageType.kConnection;
            type = XNet.Utility.NetMessageType.GetMessageIndex(typeof(NotifyJoinedMessage));
            // Cleared to an empty string so a recycled instance drops the previous player's name.
            playerName = string.Empty;
            playerIndex = ushort.MaxValue;
            sessionNumber = ushort.MaxValue;
        }
    }

    /// <summary>
    /// Same two-field layout as the join and disconnect messages. Its pool starts at 20 and grows
    /// by 5, larger than the 10 and 2 used by most other messages here.
    /// </summary>
    public class KeepAliveMessage : NetMessage
    {
        public ushort playerIndex;
        public ushort sessionNumber;

        public KeepAliveMessage()
        {
        }

        public override void Serialise(PackedBitWriter bw)
        {
            bw.Write(playerIndex, 16);
            bw.Write(sessionNumber, 16);
        }

        public override void Deserialise(PackedBitReader br)
        {
            playerIndex = br.ReadUShort(16);
            sessionNumber = br.ReadUShort(16);
        }

        public override object MemoryPoolNewItem()
        {
            return new KeepAliveMessage();
        }
        public override int MemoryPoolInitial() { return 20; }
        public override int MemoryPoolIncrement() { return 5; }
        public override void OnMemoryPoolAlloc()
        {
            base.OnMemoryPoolAlloc();
            msgType = NetMessage.NetMessageType.kConnection;
            type = XNet.Utility.NetMessageType.GetMessageIndex(typeof(KeepAliveMessage));
            sessionNumber = ushort.MaxValue;
            playerIndex = ushort.MaxValue;
        }
    }


    /// <summary>
    /// Adds a 16-bit clockTicks after the two shared fields, for 48 bits of payload. As a ushort,
    /// clockTicks holds 0 to 65535 and fits that width exactly.
    /// </summary>
    public class RoundTripTimeMessage : NetMessage
    {
        public ushort playerIndex;
        public ushort sessionNumber;
        public ushort clockTicks;

        public RoundTripTimeMessage()
        {
        }

        public override void Serialise(PackedBitWriter bw)
        {
            bw.Write(playerIndex, 16);
            bw.Write(sessionNumber, 16);
            bw.Write(clockTicks, 16);
        }

        public override void Deserialise(PackedBitReader br)
        {
            playerIndex = br.ReadUShort(16);
            sessionNumber = br.ReadUShort(16);
            clockTicks = br.ReadUShort(16);
        }

        public override object MemoryPoolNewItem()
        {
            return new RoundTripTimeMessage();
        }
        public override int MemoryPoolInitial() { return 20; }
        public override int MemoryPoolIncrement() { return 5; }
        public override void OnMemoryPoolAlloc()
        {
            base.OnMemoryPoolAlloc();
            msgType = NetMessage.NetMessageType.kConnection;
            type = XNet.Utility.NetMessageType.GetMessageIndex(typeof(RoundTripTimeMessage));
            sessionNumber = ushort.MaxValue;
            playerIndex = ushort.MaxValue;
        }
    }



    /// <summary>
    /// Sends a fixed 8-character payload after the NetMessage base data, which it writes and reads
    /// through the base calls.
    /// </summary>
    public class DebugTrafficMessage : NetMessage
    {
        /// <summary>
        /// Set only by Deserialise on the receiving side; Serialise always sends the static data
        /// array instead.
        /// </summary>
        public char[] trafficData;
        static char[] data = { 't', 'r', 'a', 'f', 'f', 'i', 'c', '-' };
        public DebugTrafficMessage()
        {
        }

        static public int GetApproxSizeInBytes()
        {
            // With the 8-character data array, this returns 8 + 11 = 19.
            return data.Length + 11;

        }

        public override void Serialise(PackedBitWriter bw)
        {
            base.Serialise(bw);
            // The length goes out as a full 32 bits before the characters so Deserialise knows how
            // many to read.
            bw.Write(data.Length, 32);
            bw.Write(data, data.Length);
        }

        public override void Deserialise(PackedBitReader br)
        {
            base.Deserialise(br);
            // Reads the base data, the length and then the characters, in the order Serialise
            // wrote them; trafficData gets a new array of len characters on each read.
            int len = br.ReadInt(32);
            trafficData = br.ReadChars(len);
        }

        public override object MemoryPoolNewItem()
        {
            return new DebugTrafficMessage();
        }

        public override int MemoryPoolInitial() { return 100; }
        public override int MemoryPoolIncrement() { return 20; }
        public override void OnMemoryPoolAlloc()
        {
            // Drops the reference from the previous use so a recycled instance does not expose old
            // received characters.
            trafficData = null;
            base.OnMemoryPoolAlloc();
        }
    }


}
