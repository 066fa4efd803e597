namespace Rugs.XNet.Matchmaking.LobbyVariable
{
    // How a search variable compares with a lobby's value.
    public enum eVarSearchOp
    {
        kInvalid,
        kEqual,
        kNotEqual,
        kGreaterThan,
        kGreaterOrEqual,
        kLessThan,
        kLessOrEqual,
    }
}
