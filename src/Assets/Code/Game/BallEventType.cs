// what happened to a ball person (LevelController.OnBallEvent)
public enum BallEventType
{
    Spawn,
    Start,
    Pot,
    Respawn,
    Destroy,
    SetLinked
}
