// what a fun guy (mushroom) ball is doing
public enum FunGuyState
{
    Idle,
    WalkingToPoint,
    Rummaging
}
