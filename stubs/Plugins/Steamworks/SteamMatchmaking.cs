// Stand-in for Steamworks.NET's SteamMatchmaking: lobbies held in memory. The local user creates, joins, searches,
// leaves and writes data into them; the answers come as callbacks and call results at the next RunCallbacks, and
// the other members (users of this process) hear of a join by LobbyChatUpdate_t.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        sealed class Lobby
        {
            public ulong id;
            public ELobbyType type;
            public int maxMembers;
            public bool joinable = true;
            public CSteamID owner;
            public readonly List<CSteamID> members = new List<CSteamID>();
            public readonly Dictionary<string, string> data = new Dictionary<string, string>();
            public readonly Dictionary<CSteamID, Dictionary<string, string>> memberData = new Dictionary<CSteamID, Dictionary<string, string>>();
        }

        struct Filter
        {
            public string key, text;
            public int number;
            public bool numeric;
            public ELobbyComparison comparison;
        }

        const ulong FirstLobbyId = 109775240917000001UL;

        static readonly SortedDictionary<ulong, Lobby> lobbies = new SortedDictionary<ulong, Lobby>();
        static readonly List<Filter> filters = new List<Filter>();
        static List<CSteamID> lastList = new List<CSteamID>();
        static ulong nextLobbyId = FirstLobbyId;

        static CSteamID Me => SteamUser.Me;

        static Lobby Find(CSteamID id) => lobbies.TryGetValue(id.m_SteamID, out var lobby) ? lobby : null;
        static bool IsMember(Lobby lobby) => lobby != null && lobby.members.Contains(Me);

        /// <summary>Makes a lobby owned by the local user, who is its only member; answers LobbyCreated_t, then LobbyEnter_t follows.</summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            if (cMaxMembers < 1 || cMaxMembers > 250)
                return Dispatch.Answer(new LobbyCreated_t { m_eResult = EResult.k_EResultFail });

            var lobby = new Lobby { id = nextLobbyId++, type = eLobbyType, maxMembers = cMaxMembers, owner = Me };
            lobby.members.Add(Me);
            lobbies[lobby.id] = lobby;

            SteamAPICall_t call = Dispatch.Answer(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.id });
            Dispatch.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.id, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
            return call;
        }

        public static void AddRequestLobbyListNumericalFilter(string pchKeyToMatch, int nValueToMatch, ELobbyComparison eComparisonType) =>
            filters.Add(new Filter { key = pchKeyToMatch, number = nValueToMatch, numeric = true, comparison = eComparisonType });

        public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType) =>
            filters.Add(new Filter { key = pchKeyToMatch, text = pchValueToMatch ?? "", comparison = eComparisonType });

        /// <summary>Finds the public, joinable, not full lobbies that pass the filters added since the last search (which it uses up).</summary>
        public static SteamAPICall_t RequestLobbyList()
        {
            List<CSteamID> list = lobbies.Values
                .Where(l => l.type == ELobbyType.k_ELobbyTypePublic && l.joinable && l.members.Count < l.maxMembers)
                .Where(l => filters.All(f => Passes(l, f)))
                .Select(l => new CSteamID(l.id))
                .ToList();
            filters.Clear();
            return Dispatch.Answer(new LobbyMatchList_t { m_nLobbiesMatching = (uint)list.Count }, () => lastList = list);
        }

        static bool Passes(Lobby lobby, Filter filter)
        {
            lobby.data.TryGetValue(filter.key ?? "", out string value);
            int order;
            if (filter.numeric)
            {
                if (!int.TryParse(value, out int number)) return false;
                order = number.CompareTo(filter.number);
            }
            else order = string.CompareOrdinal(value ?? "", filter.text);

            switch (filter.comparison)
            {
                case ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan: return order <= 0;
                case ELobbyComparison.k_ELobbyComparisonLessThan: return order < 0;
                case ELobbyComparison.k_ELobbyComparisonGreaterThan: return order > 0;
                case ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan: return order >= 0;
                case ELobbyComparison.k_ELobbyComparisonNotEqual: return order != 0;
                default: return order == 0;
            }
        }

        /// <summary>A lobby of the last search answer handed out, or the nil id.</summary>
        public static CSteamID GetLobbyByIndex(int iLobby) =>
            iLobby >= 0 && iLobby < lastList.Count ? lastList[iLobby] : new CSteamID(0);

        /// <summary>Enters a lobby that exists, is joinable and has room; answers LobbyEnter_t (also posted as a callback).</summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            Lobby lobby = Find(steamIDLobby);
            EChatRoomEnterResponse response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            if (lobby == null) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            else if (!IsMember(lobby))
            {
                if (!lobby.joinable) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
                else if (lobby.members.Count >= lobby.maxMembers) response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
                else
                {
                    foreach (CSteamID member in lobby.members)
                        Dispatch.PostTo(member, new LobbyChatUpdate_t { m_ulSteamIDLobby = lobby.id, m_ulSteamIDUserChanged = Me.m_SteamID, m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered });
                    lobby.members.Add(Me);
                }
            }

            var enter = new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response };
            SteamAPICall_t call = Dispatch.Answer(enter);
            Dispatch.Post(enter);
            return call;
        }

        /// <summary>The local user leaves; an empty lobby is gone, otherwise the next member owns it.</summary>
        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            Lobby lobby = Find(steamIDLobby);
            if (!IsMember(lobby)) return;
            lobby.members.Remove(Me);
            lobby.memberData.Remove(Me);
            if (lobby.members.Count == 0) lobbies.Remove(lobby.id);
            else if (lobby.owner == Me) lobby.owner = lobby.members[0];
        }

        internal static void LeaveAll()
        {
            foreach (ulong id in lobbies.Keys.ToList()) LeaveLobby(new CSteamID(id));
            filters.Clear();
            lastList.Clear();
        }

        /// <summary>Only the owner may open or close the lobby to searches and joins.</summary>
        public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
        {
            Lobby lobby = Find(steamIDLobby);
            if (lobby == null || lobby.owner != Me) return false;
            lobby.joinable = bLobbyJoinable;
            return true;
        }

        /// <summary>Only the owner may write lobby data; the members get LobbyDataUpdate_t.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            Lobby lobby = Find(steamIDLobby);
            if (lobby == null || lobby.owner != Me || pchKey == null) return false;
            lobby.data[pchKey] = pchValue ?? "";
            Dispatch.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.id, m_ulSteamIDMember = lobby.id, m_bSuccess = 1 });
            return true;
        }

        /// <summary>A member writes its own data in a lobby it is in; the members get LobbyDataUpdate_t.</summary>
        public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            Lobby lobby = Find(steamIDLobby);
            if (!IsMember(lobby) || pchKey == null) return;
            if (!lobby.memberData.TryGetValue(Me, out var data)) lobby.memberData[Me] = data = new Dictionary<string, string>();
            data[pchKey] = pchValue ?? "";
            Dispatch.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.id, m_ulSteamIDMember = Me.m_SteamID, m_bSuccess = 1 });
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) => Find(steamIDLobby)?.owner ?? new CSteamID(0);

        /// <summary>As in Steam, the members are only known inside the lobby.</summary>
        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            Lobby lobby = Find(steamIDLobby);
            return IsMember(lobby) ? lobby.members.Count : 0;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            Lobby lobby = Find(steamIDLobby);
            return IsMember(lobby) && iMember >= 0 && iMember < lobby.members.Count ? lobby.members[iMember] : new CSteamID(0);
        }
    }
}
