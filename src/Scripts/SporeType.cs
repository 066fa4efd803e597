/// <summary>
/// Shape of a puffer mushroom's spores (Spore2), matched by SporeHole.
/// </summary>
public enum SporeType
{
    Triangle,
    Square
}
