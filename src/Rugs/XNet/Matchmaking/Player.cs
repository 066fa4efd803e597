using UnityEngine;
using Rugs.XNet;
using Steamworks;

namespace Rugs.XNet.Matchmaking
{
    /// <summary>
    /// This is a container class used to define a 'player'.  this would be used to generate your character on screen.
    /// </summary>
    public sealed class Player : PlayerBase
    {
        private CSteamID m_steamId = default(CSteamID);

        public Player(ulong steamId, string name, bool me, bool host)
        {
            // The raw 64-bit ID is wrapped, so both constructors end with the same CSteamID form.
            m_steamId = new CSteamID(steamId);
            m_name = name;
            m_isMe = me;
            m_isHost = host;
        }

        public Player(CSteamID steamId, string name, bool me, bool host)
        {
            m_steamId = steamId;
            m_name = name;
            m_isMe = me;
            m_isHost = host;
        }

        public CSteamID GetNative()
        {
            return m_steamId;
        }

        /// <summary>
        /// Equality uses the Steam ID alone. The name and the me/host flags are ignored.
        /// </summary>
        public override bool Compare(Player other)
        {
            if (other == null) { return false; }
            return other.m_steamId == m_steamId;
        }
    }
}
