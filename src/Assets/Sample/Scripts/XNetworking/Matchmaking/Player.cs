/*
 * Models a Steam lobby and the players in it. Lobby wraps a CSteamID and keeps a list of Player
 * objects that callers replace all at once through UpdatePlayersList. Callers can then ask the
 * lobby for the local player or for the host. PlayerBase holds a player's name and its me and host
 * flags with read accessors, and leaves comparison to subclasses.
 */
using System.Collections.Generic;

using Steamworks;

namespace Rugs.XNet.Matchmaking {
    public abstract class PlayerBase
    {
        /// <summary>
        /// These fields are protected so subclasses can set them. m_name stays null until a
        /// subclass assigns it.
        /// </summary>
        protected string	m_name;
        protected bool		m_isMe		= false;
        protected bool		m_isHost	= false;

        public string GetName()
        {
            return( m_name );
        }
        public bool IsMe()
        {
            return( m_isMe );
        }
        public bool IsHost()
        {
            return( m_isHost );
        }

        public abstract bool Compare(Player other);
    }

    public sealed class Lobby {

        private CSteamID			m_steamId;
        private List<Player>		m_players;

        public Lobby(ulong steamId)
        {
            // The raw 64-bit value is wrapped as a CSteamID, and the same ID type is returned by
            // GetNative.
            m_steamId = new CSteamID(steamId);

            m_players = new List<Player>();
        }

        public Lobby(CSteamID steamId)
        {
            m_steamId = steamId;

            m_players = new List<Player>();
        }

        public void UpdatePlayersList(List<Player> players)
        {
            // Clearing before AddRange replaces the list rather than merging into it. The argument
            // must not be the list returned by GetPlayers, because Clear would empty it before
            // AddRange reads it. A null argument throws only after the old list has been cleared.
            m_players.Clear();
            m_players.AddRange( players);
        }

        public CSteamID GetNative()
        {
            return( m_steamId );
        }
        /// <summary>
        /// Returns the internal list itself, not a copy, so any changes the caller makes alter the
        /// lobby.
        /// </summary>
        public List<Player> GetPlayers()
        {
            return( m_players );
        }

        /// <summary>
        /// Returns the first player whose IsMe is true, or null when the list is empty or none
        /// matches.
        /// </summary>
        public Player GetMe() {
            for( int i = 0; i < m_players.Count; i++ )
            {
                if(m_players[i].IsMe())
                {
                    return( m_players[i] );
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first player whose IsHost is true, or null when no player is flagged as
        /// host.
        /// </summary>
        public Player GetHost() {
            for( int i = 0; i < m_players.Count; i++ )
            {
                if(m_players[i].IsHost())
                {
                    return( m_players[i] );
                }
            }
            return null;
        }
    };
}
