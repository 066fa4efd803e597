using UnityEngine;
using Steamworks;

namespace Rugs.XNet.Social
{
    /// <summary>
    /// Container class defining information needed to determine if an invite has been made or not.
    /// </summary>
    public sealed class InviteData
    {
        public CSteamID steamLobbyID;

        public InviteData() { }
    }

    /// <summary>
    /// Base class for the Invite module.
    /// </summary>
    public abstract class InviteBase : NetModule
    {
        protected InviteBase() { }

        /// <summary>
        /// Delegate called when an  invite is received.
        /// </summary>
        /// <param name="id">The invite data container class defining any specific invite information.</param>
        public delegate void InviteEvent(InviteData id);
        public event InviteEvent OnInviteReceived = null;

        /// <summary>
        /// Attempts to invite friends to the current match.
        /// </summary>
        /// <param name="message">The message to be included in the notification.</param>
        /// <param name="maxPeople">The maximum number of friends to invite.</param>
        /// <returns>Anything from failure, kFail, to successfully notified, kOK.</returns>
        public abstract Result.eReturnCode InviteFriends(string message, int maxPeople);

        /// <summary>
        /// Attempts to accept an invite.
        /// </summary>
        /// <param name="id">The invite data defining the invite to accept.</param>
        /// <param name="password">The password, if required to accept the invite.</param>
        /// <returns>Anything from failure, kFail, to successfully accepted, kOK.</returns>
        public abstract Result.eReturnCode AcceptInvite(InviteData id, string password = "");

        /// <summary>
        /// Notifies any listeners that an invitation has been received.
        /// </summary>
        /// <param name="id">The invite data for this invitation.</param>
        /// <returns>The resulting code of the operation.</returns>
        public virtual Result.eReturnCode NotifyInviteReceived(InviteData id)
        {
            if (OnInviteReceived != null)
            {
                OnInviteReceived(id);
            }
            return Result.eReturnCode.kOK;
        }
    }
}
