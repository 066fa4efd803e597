/// <summary>
/// What a fun guy (mushroom) ball is doing: standing about, walking to an interesting bush,
/// or rummaging in it before spores come out.
/// </summary>
public enum FunGuyState
{
    Idle,
    WalkingToPoint,
    Rummaging
}
