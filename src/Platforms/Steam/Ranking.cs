/*
 * Implements the ranking module over Steam leaderboards. Init starts an asynchronous lookup for
 * every board named in the init settings, and OnLeaderboardFound records each found board's handle
 * in m_handlesDict under the name Steam reports. Register and retrieve calls work only for boards
 * already in that dictionary and return kBadParam otherwise, so they only succeed after the
 * matching lookup has completed. Each upload or download is bound to a CallResult whose handler
 * turns Steam's reply into a base class notification: a rank for uploads, an array of RankData for
 * downloads.
 */
using UnityEngine;
using System.Collections.Generic;
using Steamworks;

namespace Rugs.XNet.Social
{
    /// <summary>
    /// Platform specific implementation of the Ranking module.
    /// </summary>
    public class Ranking : RankingBase
    {
        private CallResult<LeaderboardFindResult_t> m_FindLeaderboardCB;
        private CallResult<LeaderboardScoreUploaded_t> m_UploadedScoreCB;
        /// <summary>
        /// One CallResult follows one call at a time: a second request issued before the first
        /// reply arrives rebinds it to the newer call.
        /// </summary>
        private CallResult<LeaderboardScoresDownloaded_t> m_RetrieveScoreCB;
        private CallResult<LeaderboardScoresDownloaded_t> m_RetrieveFriendScoreCB;

        /// <summary>
        /// Maps board name to Steam handle; it stays null until an Init sees at least one
        /// configured board name.
        /// </summary>
        private Dictionary<string, SteamLeaderboard_t> m_handlesDict = null;
        /// <summary>
        /// Each board lookup gets its own CallResult, kept in this list so every pending lookup
        /// stays bound and alive until its reply arrives.
        /// </summary>
        private List<CallResult<LeaderboardFindResult_t>> m_FindLeaderboardCBs = new List<CallResult<LeaderboardFindResult_t>>();

        public Ranking() { }

        public override Result.eReturnCode Init()
        {
            m_FindLeaderboardCB = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFound);
            m_UploadedScoreCB = CallResult<LeaderboardScoreUploaded_t>.Create(OnScoreUploaded);
            m_RetrieveScoreCB = CallResult<LeaderboardScoresDownloaded_t>.Create(OnScoreRetrieved);
            m_RetrieveFriendScoreCB = CallResult<LeaderboardScoresDownloaded_t>.Create(OnFriendsScoreRetrieved);

            // Returning here leaves m_handlesDict null, so later register and retrieve calls
            // return kBadParam.
            if (!SteamUser.BLoggedOn()) { return Result.eReturnCode.kNotInit; }

            //do any hi score boards need to be funded at startup?
            Core.InitSettings config = Core.GetInstance().GetInitSettings();
            string[] nameBoards = config.hiscoreBoardNames;
            if (nameBoards != null && nameBoards.Length > 0)
            {
                // A fresh dictionary is made on every Init that has board names, dropping handles
                // found before.
                m_handlesDict = new Dictionary<string, SteamLeaderboard_t>();
                for( int i = 0; i < nameBoards.Length; ++i)
                {
                    Result.LogOutput(Result.eLogType.kInfo, "Searching for leaderboard " + nameBoards[i], Core.eModule.kSocial_Ranking);
                    SteamAPICall_t call = SteamUserStats.FindLeaderboard(nameBoards[i]);
                    CallResult<LeaderboardFindResult_t> findCB = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFound);
                    findCB.Set(call);
                    m_FindLeaderboardCBs.Add(findCB);
                }
            }

            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Shutdown()
        {
            m_FindLeaderboardCB = null;
            m_UploadedScoreCB = null;
            m_RetrieveScoreCB = null;
            m_RetrieveFriendScoreCB = null;
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Update()
        {
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode RegisterScore(string board, int score, byte[] data)
        {
            if (Core.GetInstance().IsInitialised() != Result.eReturnCode.kOK) { return Result.eReturnCode.kNotInit; }

            if (!SteamUser.BLoggedOn()) { return Result.eReturnCode.kNotInit; }

            SteamLeaderboard_t outLeaderboard;
            // Unknown boards, including ones whose lookup failed or has not finished, return
            // kBadParam.
            if(m_handlesDict == null || !m_handlesDict.TryGetValue(board, out outLeaderboard))
            {
                return Result.eReturnCode.kBadParam;
            }

            // KeepBest has Steam keep the player's better score under the board's sort order; no
            // detail data is attached (null, 0).
            SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(outLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0);
            // The reply, including the new global rank, arrives in OnScoreUploaded.
            m_UploadedScoreCB.Set(handle);

            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode RetrieveScores(string board, int startRank, int endRank)
        {
            if (Core.GetInstance().IsInitialised() != Result.eReturnCode.kOK) { return Result.eReturnCode.kNotInit; }

            if (!SteamUser.BLoggedOn()) { return Result.eReturnCode.kNotInit; }

            // Both bounds must be non-negative with end not below start: (1, 10) passes, while
            // (10, 1) or (-1, 5) return kBadParam.
            if (startRank < 0)
                return Result.eReturnCode.kBadParam;
            if (endRank < 0)
                return Result.eReturnCode.kBadParam;
            if (endRank < startRank)
                return Result.eReturnCode.kBadParam;

            SteamLeaderboard_t outLeaderboard;
            if(m_handlesDict == null || !m_handlesDict.TryGetValue(board, out outLeaderboard))
            {
                return Result.eReturnCode.kBadParam;
            }

            SteamAPICall_t apiCall = SteamUserStats.DownloadLeaderboardEntries(outLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, startRank, endRank);
            m_RetrieveScoreCB.Set(apiCall);  

            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode RetrieveFriendScores(string board)
        {
            if (Core.GetInstance().IsInitialised() != Result.eReturnCode.kOK) { return Result.eReturnCode.kNotInit; }

            if (!SteamUser.BLoggedOn()) { return Result.eReturnCode.kNotInit; }

            SteamLeaderboard_t outLeaderboard;
            if(m_handlesDict == null || !m_handlesDict.TryGetValue(board, out outLeaderboard))
            {
                return Result.eReturnCode.kBadParam;
            }

            // A friends request ignores the range arguments, hence 0, 0; Steam returns the entries
            // of the user and their friends.
            SteamAPICall_t apiCall = SteamUserStats.DownloadLeaderboardEntries(outLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 0, 0);
            m_RetrieveFriendScoreCB.Set(apiCall);  

            return Result.eReturnCode.kOK;
        }

        private void OnLeaderboardFound(LeaderboardFindResult_t result, bool bIOFailure)
        {
            // A missing board is logged at info level only; no event is raised and the name never
            // enters m_handlesDict.
            if (result.m_bLeaderboardFound == 0 || bIOFailure)
            {
                Result.LogOutput(Result.eLogType.kInfo, "There was an error in OnLeaderboardFound:" + result.m_bLeaderboardFound.ToString() + " IO Fail: " + bIOFailure.ToString()
                    , Core.eModule.kSocial_Ranking);
            }
            else
            {
                // The key is the name Steam returns for the handle, so register and retrieve calls
                // must use that exact name.
                string boardName = SteamUserStats.GetLeaderboardName(result.m_hSteamLeaderboard);

                m_handlesDict[boardName] = result.m_hSteamLeaderboard;

                Result.LogOutput(Result.eLogType.kInfo, "OnLeaderboardFound success!: " + boardName, Core.eModule.kSocial_Ranking);
            }
        }

        private void OnScoreUploaded(LeaderboardScoreUploaded_t result, bool bIOFailure)
        {
            // Any failure reaches listeners as kFail with rank -1.
            if (result.m_bSuccess != 1 || bIOFailure)
            {
                Result.LogOutput(Result.eLogType.kError, "There was an error in OnScoreUploaded:" + result.m_bSuccess.ToString() + " IO Fail: " + bIOFailure.ToString()
                    , Core.eModule.kSocial_Ranking);
                NotifyRankChanged(Result.eReturnCode.kFail, -1);
            }
            else
            {
                if( result.m_bSuccess == 1 )
                {
                    Result.LogOutput(Result.eLogType.kInfo, "OnScoreUploaded success!: " + result.m_hSteamLeaderboard, Core.eModule.kSocial_Ranking);
                    // m_bScoreChanged is 1 when the new score replaced the stored one; otherwise,
                    // as when a lower score is sent under KeepBest, listeners get kAlreadyInit
                    // with the current global rank.
                    if (result.m_bScoreChanged == 1)
                    {
                        NotifyRankChanged(Result.eReturnCode.kOK, result.m_nGlobalRankNew);
                    }
                    else
                    {
                        NotifyRankChanged(Result.eReturnCode.kAlreadyInit, result.m_nGlobalRankNew);
                    }
                }
             }
        }

        /// <summary>
        /// Container class used to define a specific rank entry.
        /// </summary>
        public class RankData
        {
            /// <summary>
            /// The users Steam ID.  Can be used to target the player in LAN or P2P.
            /// </summary>
            public CSteamID steamID;

            /// <summary>
            /// The users Display Name.  Can be used to lookup their avatar too.
            /// </summary>
            public string   name;

            /// <summary>
            /// The resulting rank in the destination board.
            /// </summary>
            public int      rank;

            /// <summary>
            /// The resulting score in the destination board.
            /// </summary>
            public int      score;
        }

        private void OnScoreRetrieved(LeaderboardScoresDownloaded_t result, bool bIOFailure)
        {
            // Only the IO flag is checked; on failure listeners get kFail, an empty board name and
            // a null array, so they must test the code before using the data.
            if (bIOFailure)
            {
                Result.LogOutput(Result.eLogType.kError, "There was an error in OnScoreRetrieved. IO Fail: " + bIOFailure.ToString()
                    , Core.eModule.kSocial_Ranking);
                NotifyRanksReceived(Result.eReturnCode.kFail, string.Empty, null);
            }
            else
            {
                string boardName = SteamUserStats.GetLeaderboardName(result.m_hSteamLeaderboard);
                Result.LogOutput(Result.eLogType.kInfo, "OnScoreRetrieved success!: " + boardName
                    , Core.eModule.kSocial_Ranking);

                // The array is sized to the entry count, so an empty board gives a zero-length
                // array rather than null.
                RankData[] rankArray = new RankData[result.m_cEntryCount];
                for (int i = 0;i < result.m_cEntryCount;++i)
                {
                    LeaderboardEntry_t entry = new LeaderboardEntry_t();
                    SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries, i, out entry, null, 0);
                    string name = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
                    // Each entry stores Steam's global rank and score, plus the persona name Steam
                    // returns for that user.
                    rankArray[i] = new RankData() { steamID = entry.m_steamIDUser, name = name, rank = entry.m_nGlobalRank, score = entry.m_nScore };
                }

                NotifyRanksReceived(Result.eReturnCode.kOK, boardName, rankArray);
            }
        }

        private void OnFriendsScoreRetrieved(LeaderboardScoresDownloaded_t result, bool bIOFailure)
        {
            if (bIOFailure)
            {
                Result.LogOutput(Result.eLogType.kError, "There was an error in OnFriendsScoreRetrieved. IO Fail: " + bIOFailure.ToString()
                    , Core.eModule.kSocial_Ranking);
                // On failure friend listeners get kFail, an empty board name and a null array,
                // just as in OnScoreRetrieved.
                NotifyFriendRanksReceived(Result.eReturnCode.kFail, string.Empty, null);
            }
            else
            {
                string boardName = SteamUserStats.GetLeaderboardName(result.m_hSteamLeaderboard);
                Result.LogOutput(Result.eLogType.kInfo, "OnFriendsScoreRetrieved success!: " + boardName
                    , Core.eModule.kSocial_Ranking);

                // Builds the array as OnScoreRetrieved does, but the result goes to the friend
                // listeners.
                RankData[] rankArray = new RankData[result.m_cEntryCount];
                for (int i = 0;i < result.m_cEntryCount;++i)
                {
                    LeaderboardEntry_t entry = new LeaderboardEntry_t();
                    SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries, i, out entry, null, 0);

                    string name = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
                    // rank holds each entry's global rank, not its position among friends.
                    rankArray[i] = new RankData() { steamID = entry.m_steamIDUser, name = name, rank = entry.m_nGlobalRank, score = entry.m_nScore };
                }

                NotifyFriendRanksReceived(Result.eReturnCode.kOK, boardName, rankArray);
            }
        }
    }
}
