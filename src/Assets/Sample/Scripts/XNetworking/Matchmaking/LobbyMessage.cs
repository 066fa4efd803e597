/*
 * Defines the messages matchmaking uses to report lobby events. Each sealed subclass of MsgBase
 * reports its kind through GetMessageType and carries only that kind's data, so a receiver can
 * switch on the status and then cast to the matching class. Created, joined and updated messages
 * carry one Lobby, and found carries a list of lobbies. Kicked, destroyed and left messages carry
 * nothing, and the player messages expose a Player field. MsgError pairs the operation that failed
 * with an error type.
 */
using System.Collections.Generic;

namespace Rugs.XNet.Matchmaking.LobbyMessages
{
    public abstract class MsgBase
    {
        /// <summary>
        /// Each subclass returns one fixed constant, so the status identifies the class. MsgError
        /// returns kError whatever its op field holds.
        /// </summary>
        public abstract eMessageStatus GetMessageType();
    }

    public sealed class MsgCreated : MsgBase 
    {
        public Lobby lobby;

        public MsgCreated(Lobby lobbyCreated)
        {
            lobby = lobbyCreated;
        }

        public override eMessageStatus GetMessageType()
        {
            return( eMessageStatus.kCreated );
        }
    }

    public sealed class MsgFound : MsgBase 
    {
        public List<Lobby> lobbyList;

        public MsgFound(List<Lobby> lobbiesFound)
        {
            // The list is stored by reference, not copied, so later changes made by the caller
            // show through this message.
            lobbyList = lobbiesFound;
        }

        public override eMessageStatus GetMessageType()
        {
            return( eMessageStatus.kFound );
        }
    }
    public sealed class MsgJoined : MsgBase 
    {
        public Lobby lobby;

        public MsgJoined(Lobby lobbyJoined)
        {
            lobby = lobbyJoined;
        }

        public override eMessageStatus GetMessageType()
        {
            return( eMessageStatus.kJoined );
        }
    }

    public sealed class MsgUpdated : MsgBase 
    {
        public Lobby lobby;

        public MsgUpdated(Lobby lobbyUpdated)
        {
            lobby = lobbyUpdated;
        }
        public override eMessageStatus GetMessageType()
        {
            return( eMessageStatus.kUpdated );
        }
    }

    public sealed class MsgKicked : MsgBase 
    {
        public MsgKicked()
        {
        }

        public override eMessageStatus GetMessageType()
        {
            return( eMessageStatus.kKicked );
        }
    }

    public sealed class MsgDestroyed : MsgBase {

        public MsgDestroyed() {
        }

        public override eMessageStatus GetMessageType() {
            return (eMessageStatus.kDestroyed);
        }
    }

    public sealed class MsgLeft : MsgBase {

        public MsgLeft() {
        }

        public override eMessageStatus GetMessageType() {
            return (eMessageStatus.kLeft);
        }
    }

    public sealed class MsgPlayerEntered : MsgBase {
        /// <summary>
        /// The constructor does not set this field, so the sender must assign it after construction
        /// or it stays null.
        /// </summary>
        public Player player;

        public MsgPlayerEntered() {
        }

        public override eMessageStatus GetMessageType() {
            return (eMessageStatus.kPlayerEntered);
        }
    }

    public sealed class MsgPlayerLeft : MsgBase {
        public Player player;

        public MsgPlayerLeft() {
        }

        public override eMessageStatus GetMessageType() {
            return (eMessageStatus.kPlayerLeft);
        }
    }

    public sealed class MsgError : MsgBase 
    {
        /// <summary>
        /// The field initializers are always overwritten by the only constructor. op records which
        /// operation failed, and error records why.
        /// </summary>
        public eMessageStatus	op		= eMessageStatus.kError;
        public eErrorType		error	= eErrorType.kUnknown;

        public MsgError(eMessageStatus operation, eErrorType err)
        {
            op		= operation;
            error	= err;
        }

        public override eMessageStatus GetMessageType()
        {
            // Receivers must read op to learn which request failed, because this method always
            // reports kError.
            return( eMessageStatus.kError );
        }
    }
}
