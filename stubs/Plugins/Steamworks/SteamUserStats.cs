// Stand-in for Steamworks.NET's SteamUserStats: the local user's stats, achievements and leaderboards in memory.
// Every name is a valid stat, achievement and leaderboard (boards start empty, scored higher-is-better).
// RequestCurrentStats queues UserStatsReceived_t; StoreStats queues UserStatsStored_t and a UserAchievementStored_t
// for each achievement unlocked since the last store; leaderboard calls answer through CallResult.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamUserStats
    {
        sealed class Board
        {
            public string name;
            public readonly Dictionary<CSteamID, int> scores = new Dictionary<CSteamID, int>();

            public List<LeaderboardEntry_t> Ranked() =>
                scores.OrderByDescending(s => s.Value).ThenBy(s => s.Key.m_SteamID)
                      .Select((s, i) => new LeaderboardEntry_t { m_steamIDUser = s.Key, m_nScore = s.Value, m_nGlobalRank = i + 1 })
                      .ToList();
        }

        static readonly Dictionary<string, int> intStats = new Dictionary<string, int>();
        static readonly Dictionary<string, float> floatStats = new Dictionary<string, float>();
        static readonly List<string> achievementNames = new List<string>();
        static readonly HashSet<string> achieved = new HashSet<string>();
        static readonly List<string> unlockedSinceStore = new List<string>();
        static readonly List<Board> boards = new List<Board>();                       // handle = index + 1
        static readonly List<LeaderboardEntry_t[]> downloads = new List<LeaderboardEntry_t[]>(); // handle = index + 1

        public static bool RequestCurrentStats()
        {
            Dispatch.Post(new UserStatsReceived_t { m_nGameID = SteamUtils.AppId, m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamUser.Me });
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (pchName == null) return false;
            intStats[pchName] = nData;
            return true;
        }

        public static bool SetStat(string pchName, float fData)
        {
            if (pchName == null) return false;
            floatStats[pchName] = fData;
            return true;
        }

        /// <summary>Any name answers: the value last set, or 0.</summary>
        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            if (pchName == null) return false;
            // An undefined name answers true and 0 here; Steam answers false for a stat the app
            // does not define.
            intStats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0;
            if (pchName == null) return false;
            floatStats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (pchName == null) return false;
            Know(pchName);
            if (achieved.Add(pchName)) unlockedSinceStore.Add(pchName);
            return true;
        }

        /// <summary>Any name answers: unlocked or not yet.</summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = pchName != null && achieved.Contains(pchName);
            return pchName != null;
        }

        static void Know(string name)
        {
            if (!achievementNames.Contains(name)) achievementNames.Add(name);
        }

        /// <summary>The achievements that have been set so far, in the order they were first set.</summary>
        public static uint GetNumAchievements() => (uint)achievementNames.Count;

        /// <summary>
        /// Indexes cover only achievements set so far, not every achievement the app defines as in
        /// Steam.
        /// </summary>
        public static string GetAchievementName(uint iAchievement) =>
            iAchievement < achievementNames.Count ? achievementNames[(int)iAchievement] : "";

        public static bool StoreStats()
        {
            Dispatch.Post(new UserStatsStored_t { m_nGameID = SteamUtils.AppId, m_eResult = EResult.k_EResultOK });
            foreach (string name in unlockedSinceStore)
                Dispatch.Post(new UserAchievementStored_t { m_nGameID = SteamUtils.AppId, m_rgchAchievementName = name });
            unlockedSinceStore.Clear();
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            intStats.Clear();
            floatStats.Clear();
            if (bAchievementsToo)
            {
                achieved.Clear();
                unlockedSinceStore.Clear();
            }
            return true;
        }

        // ---- leaderboards

        static Board BoardOf(SteamLeaderboard_t handle) =>
            handle.m_SteamLeaderboard >= 1 && handle.m_SteamLeaderboard <= (ulong)boards.Count ? boards[(int)handle.m_SteamLeaderboard - 1] : null;

        /// <summary>Every named board exists: a board not met before starts empty. Answers LeaderboardFindResult_t.</summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            if (string.IsNullOrEmpty(pchLeaderboardName))
                return Dispatch.Answer(new LeaderboardFindResult_t { m_bLeaderboardFound = 0 });

            // Steam's FindLeaderboard never creates a board (only FindOrCreateLeaderboard does)
            // and answers found = 0 for an unknown name.
            int index = boards.FindIndex(b => b.name == pchLeaderboardName);
            if (index < 0)
            {
                boards.Add(new Board { name = pchLeaderboardName });
                index = boards.Count - 1;
            }
            return Dispatch.Answer(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)index + 1), m_bLeaderboardFound = 1 });
        }

        public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard) => BoardOf(hSteamLeaderboard)?.name ?? "";

        /// <summary>Puts the local user's score on the board (KeepBest keeps the higher); answers LeaderboardScoreUploaded_t.</summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            // Score details are ignored here; Steam stores them with the entry and returns them on
            // download.
            Board board = BoardOf(hSteamLeaderboard);
            if (board == null) return SteamAPICall_t.Invalid;

            CSteamID me = SteamUser.Me;
            int previousRank = RankOf(board, me);
            bool had = board.scores.TryGetValue(me, out int old);
            bool change = !had || eLeaderboardUploadScoreMethod != ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest || nScore > old;
            if (change) board.scores[me] = nScore;

            return Dispatch.Answer(new LeaderboardScoreUploaded_t
            {
                m_bSuccess = 1,
                m_hSteamLeaderboard = hSteamLeaderboard,
                m_nScore = nScore,
                m_bScoreChanged = (byte)(change && (!had || old != nScore) ? 1 : 0),
                m_nGlobalRankNew = RankOf(board, me),
                m_nGlobalRankPrevious = previousRank,
            });
        }

        static int RankOf(Board board, CSteamID user) =>
            board.Ranked().FirstOrDefault(e => e.m_steamIDUser == user).m_nGlobalRank;

        /// <summary>Global: the entries ranked nRangeStart..nRangeEnd (from 1). Friends: the local user's entry. Answers LeaderboardScoresDownloaded_t.</summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            Board board = BoardOf(hSteamLeaderboard);
            if (board == null) return SteamAPICall_t.Invalid;

            IEnumerable<LeaderboardEntry_t> ranked = board.Ranked();
            // Steam's friends request lists every friend on the board, and its around-user request
            // counts the range from the user's rank; here the first is only the local user, and
            // the second is taken as absolute ranks.
            LeaderboardEntry_t[] entries = eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends
                ? ranked.Where(e => e.m_steamIDUser == SteamUser.Me).ToArray()
                : ranked.Where(e => e.m_nGlobalRank >= System.Math.Max(1, nRangeStart) && e.m_nGlobalRank <= nRangeEnd).ToArray();
            downloads.Add(entries);

            return Dispatch.Answer(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboard = hSteamLeaderboard,
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t((ulong)downloads.Count),
                m_cEntryCount = entries.Length,
            });
        }

        /// <summary>An entry of a download; the stand-in keeps no score details.</summary>
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default(LeaderboardEntry_t);
            ulong handle = hSteamLeaderboardEntries.m_SteamLeaderboardEntries;
            if (handle < 1 || handle > (ulong)downloads.Count) return false;
            LeaderboardEntry_t[] entries = downloads[(int)handle - 1];
            if (index < 0 || index >= entries.Length) return false;
            pLeaderboardEntry = entries[index];
            return true;
        }
    }
}
