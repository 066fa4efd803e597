using Rugs.XNet.Utility;

// An object of the net game that the lobby manager registers by id: it is set up, reset and updated with the
// game, handles the messages sent to its id and builds its own packets.
public interface INetMessageHandler
{
    void NetInit();
    void NetReset();
    void NetUpdate();
    void NetHandleMsg(ushort pktSequence, NetMessage msg);
    void NetBuildPkts();
    ushort NetGetId();
}
