public enum AutoLevellingType
{
    Free,
    Soft,
    Hard
}
