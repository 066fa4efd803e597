/// <summary>
/// A jawa ball is covered by its robe while it stands, and naked (glowing, leaving a trail) while it rolls.
/// </summary>
public enum JawaState
{
    Covered,
    Naked
}
