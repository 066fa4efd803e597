namespace EndlessMode
{
    /// <summary>
    /// The kind of table the endless (Panic) mode is on: a normal table of the act,
    /// the bonus table earned by potting the bonus ball, or the intermission between acts.
    /// </summary>
    public enum LevelType
    {
        Normal,
        Bonus,
        Intermission
    }
}
