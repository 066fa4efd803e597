using UnityEngine;

namespace Rugs.XNet.Social
{
    /// <summary>
    /// Base class for the ranking module.
    /// </summary>
    public abstract class RankingBase : NetModule
    {
        protected RankingBase() { }

        /// <summary>
        /// Delegate called when attempting to register a score.
        /// </summary>
        /// <param name="code">The operation result code.</param>
        /// <param name="rank">The reulting rank position of the score.</param>
        public delegate void RankingChanged(Result.eReturnCode code, int rank);
        public event RankingChanged OnRankChanged = null;

        /// <summary>
        /// Delegate called when querying for rank values.
        /// </summary>
        /// <param name="code">The operation result code.</param>
        /// <param name="board">The name of the board the values are stored in.</param>
        /// <param name="rankData">The array of ranking data.</param>
        public delegate void RankingReceived(Result.eReturnCode code, string board, Ranking.RankData[] rankData);
        public event RankingReceived OnRanksReceived = null;

        /// <summary>
        /// Delegate called when querying for friend-based rank values.
        /// </summary>
        /// <param name="code">The operation result code.</param>
        /// <param name="board">The name of the board the values are stored in.</param>
        /// <param name="rankData">The array of ranking data.</param>
        public event RankingReceived OnFriendRanksReceived = null;

        /// <summary>
        /// Attempts to store a score in the specific board.
        /// </summary>
        /// <param name="board">The board to store the data in.</param>
        /// <param name="score">The score value.</param>
        /// <param name="data">The score data. *Currently NOT enabled.</param>
        /// <returns>Anything from failure, kFail, to successfully registered, kOK.</returns>
        public abstract Result.eReturnCode RegisterScore(string board, int score, byte[] data);

        /// <summary>
        /// Attempt to retreive the rankings from the specific board.
        /// </summary>
        /// <param name="board">The name of the board.</param>
        /// <param name="startRank">The position to start at (exclusive).</param>
        /// <param name="endRank">The position to end at (inclusive).</param>
        /// <returns>Anything from failure, kFail, to successfully fired the retrieval event, kOK.</returns>
        public abstract Result.eReturnCode RetrieveScores(string board, int startRank, int endRank);

        /// <summary>
        /// Attempt to retrieve the rankings from the specific board, based on friends ranks.
        /// </summary>
        /// <param name="board">The name of the board.</param>
        /// <returns>Anything from failure, kFail, to successfully fired the retrieval event, kOK.</returns>
        public abstract Result.eReturnCode RetrieveFriendScores(string board);

        /// <summary>
        /// Notifies any listeners that a score has been saved.
        /// </summary>
        /// <param name="code">The operation result code.</param>
        /// <param name="rank">The resulting rank of the registered score.</param>
        /// <returns>The resulting code of the operation.</returns>
        protected virtual Result.eReturnCode NotifyRankChanged(Result.eReturnCode code, int rank)
        {
            if (OnRankChanged != null)
            {
                OnRankChanged(code, rank);
            }
            return Result.eReturnCode.kOK;
        }

        /// <summary>
        /// Notifies any listeners that a score has been received.
        /// </summary>
        /// <param name="code">The operation result code.</param>
        /// <param name="board">The name of the board the values are stored in.</param>
        /// <param name="rankData">The array of ranking data.</param>
        /// <returns>The resulting code of the operation.</returns>
        protected virtual Result.eReturnCode NotifyRanksReceived(Result.eReturnCode code, string board, Ranking.RankData[] rankData)
        {
            if (OnRanksReceived != null)
            {
                OnRanksReceived(code, board, rankData);
            }
            return Result.eReturnCode.kOK;
        }

        /// <summary>
        /// Notifies any listeners that a friends-based score has been received.
        /// </summary>
        /// <param name="code">The operation result code.</param>
        /// <param name="board">The name of the board the values are stored in.</param>
        /// <param name="rankData">The array of ranking data.</param>
        /// <returns>The resulting code of the operation.</returns>
        protected virtual Result.eReturnCode NotifyFriendRanksReceived(Result.eReturnCode code, string board, Ranking.RankData[] rankData)
        {
            if (OnFriendRanksReceived != null)
            {
                OnFriendRanksReceived(code, board, rankData);
            }
            return Result.eReturnCode.kOK;
        }
    }
}
