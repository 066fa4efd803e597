// the stages of a race on a RaceTrack
public enum RaceState
{
    /// <summary>
    /// Starting is the first value, so default(RaceState) is Starting.
    /// </summary>
    Starting,
    Running,
    Over
}
