/*
 * Wraps Steam user stats so the game can unlock achievements, check them and add to numeric stats,
 * reporting results through the base class events. Init registers three Steam callbacks and asks
 * Steam for the current user's stats; those callbacks run later, when Steam dispatches callbacks,
 * and act only on results for the running app id. Unlock and increment calls change Steam's local
 * copy, then call StoreStats, whose asynchronous completion arrives in OnStatsStored or
 * OnAchievementStored and is forwarded to listeners. Each public query first requires the XNet
 * core to be initialised and the Steam user to be logged on, returning kNotInit otherwise.
 */
using UnityEngine;
using Steamworks;

namespace Rugs.XNet.Social
{
    /// <summary>
    /// Platform specific implementation of the Achievmeent module.
    /// </summary>
    public class Achievement : AchievementBase
    {
        /// <summary>
        /// The callback handles are held in fields so the registrations stay alive while the module
        /// runs; Shutdown clears all three.
        /// </summary>
        private Callback<UserStatsReceived_t> m_UserStatsReceivedCB;
        private Callback<UserStatsStored_t> m_UserStatsStoredCB;
        private Callback<UserAchievementStored_t> m_AchievementStoredCB;

        public Achievement() { }

        public override Result.eReturnCode Init()
        {
            // The callbacks are created before the logged-on check, so they exist even when Init
            // returns kNotInit.
            m_UserStatsReceivedCB  = Callback<UserStatsReceived_t>.Create(OnStatsReceived);
            m_UserStatsStoredCB    = Callback<UserStatsStored_t>.Create(OnStatsStored);
            m_AchievementStoredCB  = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

            if (!SteamUser.BLoggedOn()) { return Result.eReturnCode.kNotInit; }
            // RequestCurrentStats only starts the request; the stats themselves arrive in
            // OnStatsReceived.
            if (!SteamUserStats.RequestCurrentStats()) { return Result.eReturnCode.kFail; }

            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Shutdown()
        {
            m_UserStatsReceivedCB  = null;
            m_UserStatsStoredCB    = null;
            m_AchievementStoredCB  = null;
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Update()
        {
            return Result.eReturnCode.kOK;
        }

        /// <summary>
        /// kOK means only that Steam accepted the local change and the store request; listeners
        /// learn the result from OnAchievementStored.
        /// </summary>
        public override Result.eReturnCode UnlockTrophy(string name)
        {
            if (Core.GetInstance().IsInitialised() != Result.eReturnCode.kOK) { return Result.eReturnCode.kNotInit; }

            if (!SteamUser.BLoggedOn()) { return Result.eReturnCode.kNotInit; }
            if (!SteamUserStats.SetAchievement(name)) { return Result.eReturnCode.kFail; }
            if (!SteamUserStats.StoreStats()) { return Result.eReturnCode.kFail; }
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode IsTrophyUnlocked(string name)
        {
            if (Core.GetInstance().IsInitialised() != Result.eReturnCode.kOK) { return Result.eReturnCode.kNotInit; }

            if (!SteamUser.BLoggedOn()) { return Result.eReturnCode.kNotInit; }
            bool trigger = false;
            // Returns kOK when the achievement is unlocked, kNotInit when Steam reads it but it is
            // still locked, and kFail when Steam cannot read it at all.
            if (SteamUserStats.GetAchievement(name, out trigger))
            {
                if (trigger)
                {
                    return Result.eReturnCode.kOK;
                }
                else
                {
                    return Result.eReturnCode.kNotInit;
                }
            }
            return Result.eReturnCode.kFail;
        }

        /// <summary>
        /// Read, add, write, then store: a stat of 7 with value 3 becomes 10. A failure at any step
        /// returns kFail, and the later steps are skipped.
        /// </summary>
        public override Result.eReturnCode IncrementStat(string name, int value)
        {
            if (Core.GetInstance().IsInitialised() != Result.eReturnCode.kOK) { return Result.eReturnCode.kNotInit; }

            if (!SteamUser.BLoggedOn()) { return Result.eReturnCode.kNotInit; }
            int current;
            if (!SteamUserStats.GetStat(name, out current)) { return Result.eReturnCode.kFail; }
            if (!SteamUserStats.SetStat(name, current + value)) { return Result.eReturnCode.kFail; }
            if (!SteamUserStats.StoreStats()) { return Result.eReturnCode.kFail; }
            return Result.eReturnCode.kOK;
        }

        /// <summary>
        /// Same sequence as the int overload, using Steam's float stat calls.
        /// </summary>
        public override Result.eReturnCode IncrementStat(string name, float value)
        {
            if (Core.GetInstance().IsInitialised() != Result.eReturnCode.kOK) { return Result.eReturnCode.kNotInit; }

            if (!SteamUser.BLoggedOn()) { return Result.eReturnCode.kNotInit; }
            float current;
            if (!SteamUserStats.GetStat(name, out current)) { return Result.eReturnCode.kFail; }
            if (!SteamUserStats.SetStat(name, current + value)) { return Result.eReturnCode.kFail; }
            if (!SteamUserStats.StoreStats()) { return Result.eReturnCode.kFail; }
            return Result.eReturnCode.kOK;
        }

        //-----------------------------------------------------------------------------
        // Purpose: We have stats data from Steam. It is authoritative, so update
        //			our data with those results now.
        //-----------------------------------------------------------------------------
        private void OnStatsReceived(UserStatsReceived_t result)
        {
            // Callbacks can report other app ids, so results for any other game are ignored.
            if (SteamUtils.GetAppID().m_AppId == result.m_nGameID)
            {
                if (result.m_eResult != EResult.k_EResultOK)
                {
                    Result.LogOutput(Result.eLogType.kError, "There was an error in OnStatsReceived. " + result.m_eResult.ToString(), Core.eModule.kSocial_Achievements);
                }
                else
                {
                    Result.LogOutput(Result.eLogType.kInfo, "Achievements received:", Core.eModule.kSocial_Achievements);
                    uint numAchievements = SteamUserStats.GetNumAchievements();
                    for (uint i = 0; i < numAchievements; ++i)
                    {
                        bool test = false;
                        string achievementName = SteamUserStats.GetAchievementName(i);
                        // Achievements Steam cannot read are left out of the log.
                        if (SteamUserStats.GetAchievement(achievementName, out test))
                        {
                            Result.LogOutput(Result.eLogType.kInfo, "\t" + achievementName + " unlocked: " + test, Core.eModule.kSocial_Achievements);
                        }
                    }
                }

                // if resetTrophiesAndStats is enabled, user stats and achievements will be cleared after OnStatsReceived
                if (Core.GetInstance().GetInitSettings().resetTrophiesAndStats)
                {
                    // Runs after logging, on every stats reply while resetTrophiesAndStats is set;
                    // passing true clears achievements as well as stats.
                    bool bResult = SteamUserStats.ResetAllStats(true); //True for Achievements
                    if (bResult)
                    {
                        Result.LogOutput(Result.eLogType.kInfo, "RESETTING ALL STEAM ACHIEVEMENTS AND STATS! (resetTrophiesAndStats enabled)", Core.eModule.kSocial_Achievements);
                    }
                    else
                    {
                        Result.LogOutput(Result.eLogType.kError, "FAILED TO RESET ALL STEAM ACHIEVEMENTS AND STATS! (resetTrophiesAndStats enabled)", Core.eModule.kSocial_Achievements);
                    }
                }
            }
        }

        private void OnStatsStored(UserStatsStored_t result)
        {
            if (SteamUtils.GetAppID().m_AppId == result.m_nGameID)
            {
                // Failed stores reach OnStatStored listeners as kFail, successful ones as kOK.
                if (result.m_eResult != EResult.k_EResultOK)
                {
                    Result.LogOutput(Result.eLogType.kError, "There was an error in OnStatsStored. " + result.m_eResult.ToString(), Core.eModule.kSocial_Achievements);
                    NotifyStatStored(Result.eReturnCode.kFail);
                }
                else
                {
                    Result.LogOutput(Result.eLogType.kInfo, "OnStatsStored success!", Core.eModule.kSocial_Achievements);
                    NotifyStatStored(Result.eReturnCode.kOK);
                }
            }
        }

        private void OnAchievementStored(UserAchievementStored_t result)
        {
            if (SteamUtils.GetAppID().m_AppId == result.m_nGameID)
            {
                Result.LogOutput(Result.eLogType.kInfo, "OnAchievementStored success!", Core.eModule.kSocial_Achievements);
                // Always reports kOK, together with the achievement name Steam returned.
                NotifyTrophyUnlocked(Result.eReturnCode.kOK, result.m_rgchAchievementName);
            }
        }
    }
}
