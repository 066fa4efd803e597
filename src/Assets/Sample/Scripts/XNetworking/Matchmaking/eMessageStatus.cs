namespace Rugs.XNet.Matchmaking.LobbyMessages
{
    // What a lobby message tells the matchmaking's listeners.
    public enum eMessageStatus
    {
        kUnknown,
        kCreated,
        kFound,
        kJoined,
        kUpdated,
        kKicked,
        kDestroyed,
        kLeft,
        kPlayerEntered,
        kPlayerLeft,
        kError,
    }
}
