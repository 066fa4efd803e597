/*
 * Tests XNet networking in two ways: a host and a client, written as coroutines, step frames
 * through joining a lobby, changing level and removing a ball; direct tests cover packet and
 * message serialisation, reliable resends, ack tracking across the 16-bit sequence wrap, and
 * priority packing. The coroutines share the Online and LevelBall helpers and wait through Frame,
 * which runs one engine frame per yield and fails the test once the frame count reaches 1200.
 */
using System.Collections;
using System.Reflection;
using Rugs.XNet;
using Rugs.XNet.Matchmaking;
using Rugs.XNet.Unity;
using Rugs.XNet.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using State = Rugs.XNet.Utility.NetConnectionManager.ConnectionState;

public class NetTests : FrameLoopTest
{
    /// <summary>
    /// Both sides poll the active scene's name against this to know the level change has finished.
    /// </summary>
    const string Level = "level_Multiplayer_TableTime";

    [Fact]
    public void AClientJoinsTheHostsLobbyBothChangeLevelAndABallKilledOnTheHostGoesOnTheClient() => InFreshPlayers(nameof(Host), nameof(Client));

    internal IEnumerator Host()
    {
        NetLobbyManager lobby = Online();
        Assert.True(lobby.CreateGame());
        while (lobby.GetConnectManagerConnectionState(1) != State.kJoined) yield return Frame();
        Assert.Equal(State.kJoined, lobby.GetConnectManagerLocalConnectionState());
        Assert.True(lobby.IsHost());

        lobby.LoadLevelSync(Level);
        while (SceneManager.GetActiveScene().name != Level) yield return Frame();

        // The wait below ends only once Unity's destroyed object compares equal to null.
        BallPerson ball = LevelBall();
        for (int i = 0; i < 200; i++) yield return Frame();   // the client is in the level and holds its copy
        ball.generateDestroyedMessage = true;   // as VSMode marks a ball that is out
        while (ball != null) yield return Frame();
    }

    internal IEnumerator Client()
    {
        NetLobbyManager lobby = Online();
        lobby.Join1stGame();
        while (lobby.GetConnectManagerLocalConnectionState() != State.kJoined) yield return Frame();
        Assert.True(lobby.IsClient());
        // Two players: the host and this client.
        Assert.Equal(2, lobby.GetNumPlayers());

        while (SceneManager.GetActiveScene().name != Level) yield return Frame();

        // The client's copy is placed the same way and counts as gone only once the host's kill
        // has reached this side.
        BallPerson ball = LevelBall();
        while (ball != null) yield return Frame();
    }

    // A red ball as the level holds it, given its net id as the level's mode controller does at its start
    static BallPerson LevelBall()
    {
        BallPerson ball = PlaceBall(BallPerson.BallPersonType.Red, b => b.gameObject.AddComponent<NetworkObjID>());
        NetGameController.GetInstance().UpdatePlayerBallsForLevel(new BallPerson[0]);
        return ball;
    }

    // Behind the licence check, the test itself makes XNet's matchmaking on the in-memory Steam
    static NetLobbyManager Online()
    {
        Core core = Core.GetInstance();
        // Reflection must match the private InitModule and initialized names; if either is
        // renamed, GetMethod or GetField returns null and the call throws. The module is
        // initialised before Boot, and the flag is forced true after it.
        typeof(CoreBase).GetMethod("InitModule", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(core, new object[] { CoreBase.eModule.kMatchmaking });
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        typeof(Core).GetField("initialized", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(core, true);
        EngineLoop.Run(1);
        GameController.Instance.GameMode = GameController.GameModes.Multiplayer;   // as MultiplayerMenuStartController does
        return NetLobbyManager.GetInstance();
    }

    static object Frame()
    {
        EngineLoop.Run(1);
        // At 60 frames a second, 1200 frames is the 20 seconds the message names; the assertion
        // fails the whole coroutine test.
        Assert.True(Time.frameCount < 1200, "no connection, level change or kill within 20 seconds");
        // Frame already ran the engine frame, so the coroutine yields null and waits for nothing
        // more.
        return null;
    }
    [Fact]
    public void APacketAndItsMessageReadBackAsWritten()
    {
        // The values go past narrow widths: 513 needs more than 8 bits, 40000 exceeds the signed
        // 16-bit range, and ackBits sets both the top and bottom bits, so a truncated field would
        // read back wrong.
        var packet = new NetPacket { header = new[] { 'X', 'N', 'E', 'T' }, sequence = 513, ack = 40000, ackBits = 0x80000001, sessionIndex = 7 };
        var sent = new BallPersonStateNetMessage { type = 12, who = 3, objId = 500, force = true, x = -12.5f, y = 0.25f, z = 1e6f, velocMag = 3.75f, s = BallPersonStateNetMessage.State.kRoll };
        var writer = new PackedBitWriter();
        // Writes go packet header, message header, then body, and the reads below must follow the
        // same order.
        packet.SerialiseHeader(writer);
        sent.SerialiseHeader(writer);
        sent.Serialise(writer);

        var reader = new PackedBitReader(writer.GetBuffer());
        var readPacket = new NetPacket();
        readPacket.DeserialiseHeader(reader);
        var read = new BallPersonStateNetMessage();
        read.DeserialiseHeader(reader);
        read.Deserialise(reader);

        Assert.Equal("XNET", new string(readPacket.header));
        Assert.Equal((513, 40000, 0x80000001u, 7), (readPacket.sequence, readPacket.ack, readPacket.ackBits, readPacket.sessionIndex));
        Assert.Equal((12, 3, 500), (read.type, read.who, read.objId));
        // msgType is never set on the sent message, yet it reads back as kGame.
        Assert.Equal(NetMessage.NetMessageType.kGame, read.msgType);
        Assert.True(read.force);
        Assert.Equal((-12.5f, 0.25f, 1e6f, 3.75f), (read.x, read.y, read.z, read.velocMag));
        Assert.Equal(BallPersonStateNetMessage.State.kRoll, read.s);
    }

    [Fact]
    public void ReliableDeliveryResendsAnUnackedPacketUntilItIsAcked()
    {
        var delivery = new ReliableDelivery(64, 1);
        var packet = new NetPacket { sequence = 5 };
        byte[] data = { 1, 2, 3 };
        delivery.OnSendPacket(0, null, packet, data, data.Length);

        // With the argument 2, the first call leaves the packet pending and the second queues it
        // for resend.
        delivery.DoResends(0, 2);
        Assert.Equal(0, delivery.GetResendCount(0));   // not yet due
        delivery.DoResends(0, 2);
        Assert.Equal(1, delivery.GetResendCount(0));
        byte[] resent = null; int size = 0; Player to = null;
        Assert.True(delivery.GetResendData(0, 0, ref resent, ref size, ref to));
        // The resend hands back the caller's own array, so changing data after sending would
        // change the bytes resent.
        Assert.Same(data, resent);
        Assert.Equal(3, size);

        // 69 is 5 + 64, the same slot in a 64-entry window; it must not count as an ack of 5, so
        // the packet stays queued.
        delivery.OnReceivePacket(0, new NetPacket { sequence = 69 });   // a received sequence on the unacked packet's slot
        delivery.DoResends(0, 2);
        delivery.DoResends(0, 2);
        Assert.Equal(1, delivery.GetResendCount(0));

        // An ack of 5 in an incoming packet empties the resend queue.
        delivery.OnReceivePacket(0, new NetPacket { sequence = 1, ack = 5 });
        delivery.DoResends(0, 2);
        delivery.DoResends(0, 2);
        Assert.Equal(0, delivery.GetResendCount(0));
        Assert.True(delivery.IsSentPacketAcked(0, 5));
    }

    [Fact]
    public void AFullAckStatusAcknowledgesOnlyThePacketsTheOtherSideReceived() => InFreshPlayer(nameof(FullAckStatus));

    void FullAckStatus()
    {
        Program.Boot("XNetSetupController.steamBypassChecks=true");
        EngineLoop.Run(1);
        NetLobbyManager.GetInstance();   // the lobby readies the message pools that the ack status is sent in
        var sender = new ReliableDelivery(1024, 1);
        var receiver = new ReliableDelivery(1024, 1);
        byte[] data = { 1 };
        // The ushort counter runs 65533, 65534, 65535, 0, 1, 2 and wraps to 3, where the loop
        // stops.
        for (ushort seq = 65533; seq != 3; seq++)   // across the 16-bit wrap
        {
            sender.OnSendPacket(0, null, new NetPacket { sequence = seq }, data, data.Length);
            if (seq != 65535) receiver.OnReceivePacket(0, new NetPacket { sequence = seq });   // 65535 is lost
            // Status exchanges happen only after the wrap, for 0, 1 and 2.
            if (seq > 2) continue;
            receiver.OnReceiveMessage(0, new PktAckStatusRequestMessage());
            var writer = new PackedBitWriter();
            receiver.OnSendMessage(0, (ushort)(seq + 1), writer);
            var reader = new PackedBitReader(writer.GetBuffer());
            var response = new PktAckStatusResponseMessage();
            response.DeserialiseHeader(reader);
            response.Deserialise(reader);
            sender.OnReceiveMessage(0, response);
        }
        Assert.True(sender.IsSentPacketAcked(0, 2));
        Assert.True(sender.IsSentPacketAcked(0, 0));
        // Received packets from before the wrap are acknowledged by the later exchanges, while the
        // lost 65535 is not.
        Assert.True(sender.IsSentPacketAcked(0, 65534));
        Assert.False(sender.IsSentPacketAcked(0, 65535));
    }

    [Fact]
    public void AckBitsAcknowledgeTheEarlierPacketsTheyName()
    {
        var acks = new PacketAckManager(64);
        for (ushort seq = 10; seq <= 13; seq++) acks.OnSendPacket(seq);

        // the other side received 13 (ack), 12 (bit 0) and 10 (bit 2), not 11
        acks.OnReceivePacket(new NetPacket { sequence = 3, ack = 13, ackBits = 0b101 });

        Assert.True(acks.IsSentPacketAcked(13));
        Assert.True(acks.IsSentPacketAcked(12));
        Assert.False(acks.IsSentPacketAcked(11));
        Assert.True(acks.IsSentPacketAcked(10));

        // across the 16-bit wrap: 0 acknowledged, and 65535 (bit 0) before it
        for (ushort seq = 65534; seq != 1; seq++) acks.OnSendPacket(seq);
        // Bit 0 names ack minus one, which wraps from 0 to 65535; bit 1, for 65534, is clear.
        acks.OnReceivePacket(new NetPacket { sequence = 4, ack = 0, ackBits = 0b1 });
        Assert.True(acks.IsSentPacketAcked(65535));
        Assert.False(acks.IsSentPacketAcked(65534));
    }

    [Fact]
    public void PriorityMessagesPackFirstAndWhatDoesNotFitWaitsForTheNextPacket()
    {
        var priority = new PacketPriority();
        priority.Init(false, 16);
        // The low-priority message is added first but must pack after both very-high ones, which
        // keep the order they were added in.
        priority.AddMessage(new BallPersonFiredNetMessage { angle = 3f }, PacketPriority.Priority.kLow);
        priority.AddMessage(new BallPersonFiredNetMessage { angle = 1f }, PacketPriority.Priority.kVeryHigh);
        priority.AddMessage(new BallPersonFiredNetMessage { angle = 2f }, PacketPriority.Priority.kVeryHigh);

        var writer = new PackedBitWriter(40);   // room for two of these messages
        // PackAll returns false while a message is still left unpacked and true once all have fit.
        Assert.False(priority.PackAll(writer));
        Assert.Equal(new[] { 1f, 2f }, Angles(writer, 2));

        priority.ClearUsed();   // as the lobby manager does once a packet is sent
        // The writer is emptied so it can hold the next packet.
        writer.ClearAll();
        Assert.True(priority.PackAll(writer));
        Assert.Equal(new[] { 3f }, Angles(writer, 1));
    }

    /// <summary>
    /// Reads count messages, each a header then a body, in the order written, and returns their
    /// angles.
    /// </summary>
    static float[] Angles(PackedBitWriter writer, int count)
    {
        var reader = new PackedBitReader(writer.GetBuffer());
        var angles = new float[count];
        for (int i = 0; i < count; i++)
        {
            var msg = new BallPersonFiredNetMessage();
            msg.DeserialiseHeader(reader);
            msg.Deserialise(reader);
            angles[i] = msg.angle;
        }
        return angles;
    }
}
