namespace Rugs.XNet.Matchmaking.LobbyMessages
{
    // Why a lobby operation failed.
    public enum eErrorType
    {
        kUnknown,
    }
}
