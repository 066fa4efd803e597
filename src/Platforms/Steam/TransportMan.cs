/*
 * Handles Steam peer-to-peer session events for the transport module. Init registers two
 * callbacks: connection failures are logged as warnings with the remote Steam ID and error name,
 * and incoming session requests are accepted only when the requester is a member of the current
 * matchmaking lobby. Requests that arrive with no matchmaking module or lobby, before Core is
 * initialised, or from a non-member get no reply. Shutdown disconnects all P2P clients through
 * matchmaking when it exists, then clears both callback references.
 */
using UnityEngine;
using Steamworks;
using Rugs.XNet.Matchmaking;

namespace Rugs.XNet.Transport
{
    /// <summary>
    /// This class is a platform specific implementation service towards the 
    /// Transport module.
    /// </summary>
    public class TransportMan : NetModule
    {
        private Callback<P2PSessionConnectFail_t> m_P2PSessionConnectFailCB;
        private Callback<P2PSessionRequest_t> m_P2PSessionRequestCB;

        public TransportMan() { }

        public override Result.eReturnCode Init()
        {
            m_P2PSessionConnectFailCB = Callback<P2PSessionConnectFail_t>.Create(OnP2PSessionConnectFail);
            m_P2PSessionRequestCB = Callback<P2PSessionRequest_t>.Create(OnP2PSessionRequest);
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Shutdown()
        {
            Matchmaking.Matchmaking match = Core.GetInstance().GetMatchmaking();
            // Matchmaking may be absent at shutdown, in which case the disconnect is skipped and
            // the callbacks are still cleared.
            if (match != null) { match.DisconnectAllP2PClients(); }

            m_P2PSessionConnectFailCB = null;
            m_P2PSessionRequestCB = null;
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Update()
        {
            return Result.eReturnCode.kOK;
        }

        private void OnP2PSessionConnectFail(P2PSessionConnectFail_t result)
        {
            // Casting the raw error field to the enum makes ToString log the error's name rather
            // than its number.
            EP2PSessionError sessionError = (EP2PSessionError)result.m_eP2PSessionError;
            Result.LogOutput(Result.eLogType.kWarning, "OnP2PSessionConnectFail SteamID " + result.m_steamIDRemote + " Err: " + sessionError.ToString(), Core.eModule.kTransport);
        }

        private void OnP2PSessionRequest(P2PSessionRequest_t result)
        {
            Matchmaking.Matchmaking match = Core.GetInstance().GetMatchmaking();
            if (match != null)
            {
                Lobby lobby = match.GetCurrentLobby();

                if (Core.GetInstance().IsInitialised() == Result.eReturnCode.kOK && lobby != null)
                {
                    CSteamID lobbyID = lobby.GetNative();
                    // This is the lobby's current member count, not its capacity; with 3 members
                    // the loop checks indices 0, 1 and 2.
                    int maxPlayers = SteamMatchmaking.GetNumLobbyMembers(lobbyID);
                    for (int i = 0; i < maxPlayers; ++i)
                    {
                        CSteamID member = SteamMatchmaking.GetLobbyMemberByIndex(lobbyID, i);
                        if (member == result.m_steamIDRemote)
                        {
                            // The session is accepted at the first matching member, and the method
                            // returns at once.
                            SteamNetworking.AcceptP2PSessionWithUser(result.m_steamIDRemote);
                            return;
                        }
                    }
                }
            }
        }
    }
}
