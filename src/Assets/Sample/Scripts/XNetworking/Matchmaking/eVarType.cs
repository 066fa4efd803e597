namespace Rugs.XNet.Matchmaking.LobbyVariable
{
    // What a lobby variable is for: registering a value, changing one, or searching by one.
    public enum eVarType
    {
        kRegister,
        kModify,
        kSearch,
    }
}
