using Rugs.XNet.Utility;

// a net game object that the lobby manager registers by id and sends its messages to
public interface INetMessageHandler
{
    void NetInit();
    void NetReset();
    void NetUpdate();
    void NetHandleMsg(ushort pktSequence, NetMessage msg);
    void NetBuildPkts();
    ushort NetGetId();
}
