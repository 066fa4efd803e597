namespace EndlessMode
{
    public enum LevelType
    {
        Normal,
        Bonus,
        Intermission
    }
}
