/// <summary>
/// What happened to a ball person, as raised by LevelController.OnBallEvent.
/// </summary>
public enum BallEventType
{
    Spawn,
    Start,
    Pot,
    Respawn,
    Destroy,
    SetLinked
}
