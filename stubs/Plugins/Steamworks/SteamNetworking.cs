// Stand-in for Steamworks.NET's SteamNetworking (P2P packets): the peers are the users of this process, so a packet
// sent to one of their ids is queued on its channel for that user and read back by it; a packet to anyone else never
// arrives and the session to that id fails with P2PSessionConnectFail_t at the next RunCallbacks.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamNetworking
    {
        struct Packet { public CSteamID from; public byte[] data; }

        static readonly Dictionary<(CSteamID, int), Queue<Packet>> channels = new Dictionary<(CSteamID, int), Queue<Packet>>();
        static readonly HashSet<CSteamID> sessions = new HashSet<CSteamID>();
        static readonly HashSet<CSteamID> failed = new HashSet<CSteamID>();

        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel)
        {
            if (pubData == null || cubData > (uint)pubData.Length) return false;

            if (!SteamUser.Users.Contains(steamIDRemote))
            {
                if (failed.Add(steamIDRemote))
                    Dispatch.Post(new P2PSessionConnectFail_t { m_steamIDRemote = steamIDRemote, m_eP2PSessionError = (byte)EP2PSessionError.k_EP2PSessionErrorTimeout });
                return true;
            }

            sessions.Add(steamIDRemote);
            var data = new byte[cubData];
            Array.Copy(pubData, data, (int)cubData);
            if (!channels.TryGetValue((steamIDRemote, nChannel), out var queue)) channels[(steamIDRemote, nChannel)] = queue = new Queue<Packet>();
            queue.Enqueue(new Packet { from = SteamUser.Me, data = data });
            return true;
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel)
        {
            pcubMsgSize = 0;
            if (!channels.TryGetValue((SteamUser.Me, nChannel), out var queue) || queue.Count == 0) return false;
            pcubMsgSize = (uint)queue.Peek().data.Length;
            return true;
        }

        /// <summary>Takes the next packet of the channel; a packet longer than the buffer is cut to fit.</summary>
        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel)
        {
            pcubMsgSize = 0;
            psteamIDRemote = new CSteamID(0);
            if (pubDest == null || !channels.TryGetValue((SteamUser.Me, nChannel), out var queue) || queue.Count == 0) return false;

            Packet packet = queue.Dequeue();
            int length = (int)Math.Min(Math.Min(cubDest, (uint)pubDest.Length), (uint)packet.data.Length);
            Array.Copy(packet.data, pubDest, length);
            pcubMsgSize = (uint)length;
            psteamIDRemote = packet.from;
            return true;
        }

        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            sessions.Add(steamIDRemote);
            return true;
        }

        /// <summary>False when there was no session with that id, as in Steam.</summary>
        public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
        {
            failed.Remove(steamIDRemote);
            return sessions.Remove(steamIDRemote);
        }

        internal static void CloseAll()
        {
            channels.Clear();
            sessions.Clear();
            failed.Clear();
        }
    }
}
