/// <summary>
/// How levelling a car keeps it upright: not at all (free), by easing towards level, or by snapping level.
/// </summary>
public enum AutoLevellingType
{
    Free,
    Soft,
    Hard
}
