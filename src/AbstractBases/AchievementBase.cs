using UnityEngine;

namespace Rugs.XNet.Social
{
    /// <summary>
    /// Base class for the achievement module.
    /// </summary>
    public abstract class AchievementBase : NetModule
    {
        protected AchievementBase() { }

        /// <summary>
        /// Delegate called when attempting to unlock a trophy.
        /// </summary>
        public delegate void TrophyUnlock(Result.eReturnCode code, string name);
        public event TrophyUnlock OnTrophyUnlocked = null;

        /// <summary>
        /// Delegate called when attempting to store an updated stat.
        /// </summary>
        /// <param name="code">The result code for the operation.</param>
        public delegate void StatStored(Result.eReturnCode code);
        public event StatStored OnStatStored = null;

        /// <summary>
        /// Attempt to unlock a trophy by name.
        /// </summary>
        /// <param name="name">The name of the trophy.</param>
        public abstract Result.eReturnCode UnlockTrophy(string name);

        /// <summary>
        /// Determine if a trophy has been unlocked.
        /// </summary>
        /// <param name="name">The name of the trophy.</param>
        public abstract Result.eReturnCode IsTrophyUnlocked(string name);

        /// <summary>
        /// Attempts to increment a stat value.
        /// </summary>
        /// <param name="name">The name of the stat.</param>
        /// <param name="value">The value of the stat.</param>
        public abstract Result.eReturnCode IncrementStat(string name, int value);

        /// <summary>
        /// Attempts to increment a stat value.
        /// </summary>
        /// <param name="name">The name of the stat.</param>
        /// <param name="value">The value of the stat.</param>
        public abstract Result.eReturnCode IncrementStat(string name, float value);

        /// <summary>
        /// Notifies any listeners that a trophy has been unlocked.
        /// </summary>
        /// <param name="code">The return code for the operation.</param>
        /// <param name="name">The name of the trophy.</param>
        /// <returns>The resulting code of the operation.</returns>
        protected virtual Result.eReturnCode NotifyTrophyUnlocked(Result.eReturnCode code, string name)
        {
            if (OnTrophyUnlocked != null)
            {
                OnTrophyUnlocked(code, name);
            }
            return Result.eReturnCode.kOK;
        }

        /// <summary>
        /// Notifies any listeners that a stat has been stored.
        /// </summary>
        /// <param name="code">The return code for the operation.</param>
        /// <returns>The resulting code of the operation.</returns>
        protected virtual Result.eReturnCode NotifyStatStored(Result.eReturnCode code)
        {
            if (OnStatStored != null)
            {
                OnStatStored(code);
            }
            return Result.eReturnCode.kOK;
        }
    }
}
