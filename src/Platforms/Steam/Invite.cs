/*
 * Turns Steam lobby join requests into invite events and lets the player send or accept invites.
 * Init registers the callback that wraps each requested lobby's Steam ID in InviteData and raises
 * the invite-received event, and Shutdown clears that callback reference. InviteFriends opens the
 * Steam overlay invite dialog for the current matchmaking lobby, and AcceptInvite joins the lobby
 * named in an invite through the matchmaking module.
 */
using UnityEngine;
using Steamworks;

namespace Rugs.XNet.Social
{
    /// <summary>
    /// Platform specific implementation of the Invite module.
    /// </summary>
    public sealed class Invite : InviteBase
    {
        private Callback<GameLobbyJoinRequested_t> lobbyJoinRequest;

        public Invite() { }

        public override Result.eReturnCode Init()
        {
            lobbyJoinRequest = Callback<GameLobbyJoinRequested_t>.Create(OnLobbyJoinRequest);
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Shutdown()
        {
            lobbyJoinRequest = null;
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Update()
        {
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode InviteFriends(string message, int maxPeople)
        {
            Matchmaking.Matchmaking match = Core.GetInstance().GetMatchmaking();
            // Sending invites needs both a matchmaking module and a current lobby; otherwise
            // kNotInit is returned before any Steam call.
            if (match == null) { return Result.eReturnCode.kNotInit; }

            Matchmaking.Lobby lobby = match.GetCurrentLobby();
            if (lobby == null) { return Result.eReturnCode.kNotInit; }

            // If Core reports it is not initialised, no dialog opens and kFail is returned.
            if (Core.GetInstance().IsInitialised() == Result.eReturnCode.kOK && lobby != null)
            {
                CSteamID id = lobby.GetNative();
                SteamFriends.ActivateGameOverlayInviteDialog(id);
                return Result.eReturnCode.kOK;
            }

            return Result.eReturnCode.kFail;
        }

        public override Result.eReturnCode AcceptInvite(InviteData id, string password = "")
        {
            Matchmaking.Matchmaking match = Core.GetInstance().GetMatchmaking();
            if (match == null) { return Result.eReturnCode.kNotInit; }

            // Joins with an empty password, whatever is passed as password.
            return match.Join(new Matchmaking.Lobby(id.steamLobbyID), string.Empty);
        }

        public override Result.eReturnCode NotifyInviteReceived(InviteData id)
        {
            return base.NotifyInviteReceived(id);
        }

        private void OnLobbyJoinRequest(GameLobbyJoinRequested_t request)
        {
            // Runs on Steam's join-request callback, which only fires after Init has registered
            // it.
            NotifyInviteReceived(new InviteData() { steamLobbyID = request.m_steamIDLobby });
        }
    }
}
