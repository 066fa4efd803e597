public enum JawaState
{
    Covered,
    Naked
}
