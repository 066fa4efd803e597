namespace Rugs.XNet.Matchmaking.LobbyVariable
{
    // Who sees a lobby variable: lobby searches, the room inside or outside, or one player.
    public enum eVarVis
    {
        kUnknown,
        kNotApplicable,
        kSearch,
        kRoomInternal,
        kRoomExternal,
        kPlayer,
    }
}
