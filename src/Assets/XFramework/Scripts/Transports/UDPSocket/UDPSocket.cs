/*
 * Implements the transport over Steamworks peer-to-peer networking on channel 0. Send sends a
 * buffer unreliably to the player carried in a UDPSendData. HasWaitingData polls for a pending
 * packet and reports its size, and Recv reads one packet into the caller's buffer and reports the
 * sender and byte count. Callers must pass the UDP subclasses, because Send casts its argument
 * directly. Init and Shutdown do nothing and always report kOK.
 */
using Steamworks;
using Rugs.XNet.Matchmaking;

namespace Rugs.XNet.Transport
{
    public class UDPSocket : Transport
    {
        public sealed class UDPInitData : InitData
        {
            
        }

        public sealed class UDPSendData : SendData
        {
            public Player player;
        }

        public sealed class UDPHasData : HasData
        {
            public uint messageSize;
        }

        public sealed class UDPRecvData : RecvData
        {
            public CSteamID steamClientId;
            public uint messageSize;
        }
        
        // P2P Connection
        private Callback<P2PSessionConnectFail_t> m_P2PSessionConnectFailCB;
        private Callback<P2PSessionRequest_t> m_P2PSessionRequestCB;
        
        public UDPSocket()
        {
            
        }

        public override Result.eReturnCode Init(InitData init = null)
        {
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Shutdown()
        {
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Send(SendData sd, byte[] data, uint size)
        {
            // A SendData of another subclass throws InvalidCastException here, and a null sd fails
            // on the player access below.
            UDPSendData udp = (UDPSendData)sd;
            if (udp.player != null)
            {
                // Unreliable sending gives no delivery or ordering guarantee, so a true result
                // only means Steam accepted the packet.
                if (!SteamNetworking.SendP2PPacket(udp.player.GetNative(), data, size, EP2PSend.k_EP2PSendUnreliable, 0))
                {
                    Result.LogOutput(Result.eLogType.kError, "Failed to SEND Packet Data to " + udp.player.GetNative(), CoreBase.eModule.kTransport);
                    return Result.eReturnCode.kFail;
                }
                return Result.eReturnCode.kOK;
            }

            // A missing player returns kBadParam without touching the network.
            return Result.eReturnCode.kBadParam;
        }

        public override Result.eReturnCode HasWaitingData(ref HasData hd)
        {
            UDPHasData udpHasData = new UDPHasData();
            // The size is written straight into the new object, and hd is replaced only when a
            // packet is waiting, so on kEmpty the caller's value is left unchanged.
            if (SteamNetworking.IsP2PPacketAvailable(out udpHasData.messageSize, 0))
            {		
                hd = udpHasData;
                return Result.eReturnCode.kOK;
            }

            return Result.eReturnCode.kEmpty;
        }

        public override Result.eReturnCode Recv(ref RecvData rd, ref byte[] data)
        {
            // rd is cleared first, so a failed read leaves the caller holding null rather than an
            // earlier result.
            rd = null;
            UDPRecvData udpRecvData = new UDPRecvData();

            // data must already be allocated, and its whole length is the read capacity;
            // messageSize reports how many bytes were actually written.
            if (SteamNetworking.ReadP2PPacket(data, (uint)data.Length, out udpRecvData.messageSize, out udpRecvData.steamClientId, 0))
            {
                rd = udpRecvData;
                return Result.eReturnCode.kOK;
            }
            return Result.eReturnCode.kFail;
        }

        public override TransportType GetTransportType()
        {
            return TransportType.kUDP;
        }
    }
}
