// Stand-in for Steamworks.NET's handle types and enums: the ids, call handles and values that the game names.
using System;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }

    public enum ELobbyType { k_ELobbyTypePrivate = 0, k_ELobbyTypeFriendsOnly = 1, k_ELobbyTypePublic = 2 }

    public enum ELobbyComparison
    {
        k_ELobbyComparisonEqualToOrLessThan = -2,
        k_ELobbyComparisonLessThan = -1,
        k_ELobbyComparisonEqual = 0,
        k_ELobbyComparisonGreaterThan = 1,
        k_ELobbyComparisonEqualToOrGreaterThan = 2,
        k_ELobbyComparisonNotEqual = 3,
    }

    public enum EChatMemberStateChange
    {
        k_EChatMemberStateChangeEntered = 1,
        k_EChatMemberStateChangeLeft = 2,
        k_EChatMemberStateChangeDisconnected = 4,
        k_EChatMemberStateChangeKicked = 8,
        k_EChatMemberStateChangeBanned = 16,
    }

    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist = 2,
        k_EChatRoomEnterResponseNotAllowed = 3,
        k_EChatRoomEnterResponseFull = 4,
    }

    public enum EP2PSend { k_EP2PSendUnreliable = 0 }

    public enum EP2PSessionError { k_EP2PSessionErrorNone = 0, k_EP2PSessionErrorTimeout = 4 }

    public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal = 0, k_ELeaderboardDataRequestFriends = 2 }

    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodKeepBest = 1,
        k_ELeaderboardUploadScoreMethodForceUpdate = 2,
    }

    /// <summary>A Steam id: a user or a lobby.</summary>
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }

        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID other && Equals(other);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
    }

    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0);
        public uint m_AppId;

        public AppId_t(uint id) { m_AppId = id; }
        public override string ToString() => m_AppId.ToString();
    }

    /// <summary>The handle of an asynchronous call, answered through CallResult at a later RunCallbacks.</summary>
    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong call) { m_SteamAPICall = call; }
        public override string ToString() => m_SteamAPICall.ToString();
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;

        public SteamLeaderboard_t(ulong board) { m_SteamLeaderboard = board; }
        public override string ToString() => m_SteamLeaderboard.ToString();
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;

        public SteamLeaderboardEntries_t(ulong entries) { m_SteamLeaderboardEntries = entries; }
        public override string ToString() => m_SteamLeaderboardEntries.ToString();
    }

    public struct UGCFileWriteStreamHandle_t : IEquatable<UGCFileWriteStreamHandle_t>
    {
        public static readonly UGCFileWriteStreamHandle_t Invalid = new UGCFileWriteStreamHandle_t(ulong.MaxValue);
        public ulong m_UGCFileWriteStreamHandle;

        public UGCFileWriteStreamHandle_t(ulong handle) { m_UGCFileWriteStreamHandle = handle; }

        public bool Equals(UGCFileWriteStreamHandle_t other) => m_UGCFileWriteStreamHandle == other.m_UGCFileWriteStreamHandle;
        public override bool Equals(object obj) => obj is UGCFileWriteStreamHandle_t other && Equals(other);
        public override int GetHashCode() => m_UGCFileWriteStreamHandle.GetHashCode();
        public override string ToString() => m_UGCFileWriteStreamHandle.ToString();
        public static bool operator ==(UGCFileWriteStreamHandle_t a, UGCFileWriteStreamHandle_t b) => a.Equals(b);
        public static bool operator !=(UGCFileWriteStreamHandle_t a, UGCFileWriteStreamHandle_t b) => !a.Equals(b);
    }

    /// <summary>Receives the client's warning messages (the stand-in has none to send).</summary>
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, System.Text.StringBuilder pchDebugText);
}
