using UnityEngine;
using Rugs.XNet.Utility;

// Base class for a behaviour which requires network syncronisation
public class NetSyncBehaviour : MonoBehaviour, INetMessageHandler
{
    private ushort netObjectId = ushort.MaxValue;

    public void Start()
    {
        NetInit();
    }

    private void OnDestroy()
    {
        if (ushort.MaxValue != netObjectId)
        {
            NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
            netObjectId = ushort.MaxValue;
        }
    }

    /// <summary>
    /// Called to prep the NetSyncBehaviour for network synchronisation
    /// </summary>
    public virtual void NetInit()
    {
        if (ushort.MaxValue != netObjectId)
        {
            NetReset();
        }
        netObjectId = NetLobbyManager.GetInstance().RegisterNetObject(this);
    }

    /// <summary>
    /// Called to reset the NetSyncBehaviour, usually due to a disconnect
    /// </summary>
    public virtual void NetReset()
    {
        if (ushort.MaxValue != netObjectId)
        {
            NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
            netObjectId = ushort.MaxValue;
        }
    }

    /// <summary>
    /// Called client side at the beginning of a new frame so that the NetSyncBehaviour can store packets
    /// for handling once the networking state has been fully assembled on the client machine
    /// </summary>
    public virtual void NetUpdate()
    {
    }

    /// <summary>
    /// Called client side to handle a matching network message
    /// </summary>
    /// <param name="pktSequence"></param>
    /// <param name="msg"></param>
    public virtual void NetHandleMsg(ushort pktSequence, NetMessage msg)
    {
    }

    /// <summary>
    /// Called host side once the networking simulation results to build packets for network transmission
    /// </summary>
    public virtual void NetBuildPkts()
    {
    }

    public ushort NetGetId()
    {
        return netObjectId;
    }
}
