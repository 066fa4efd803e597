namespace Rugs.XNet.Matchmaking.LobbyVariable
{
    // The kind of value a lobby variable holds.
    public enum eVarDataType
    {
        kInt,
        kBytes,
    }
}
