/// <summary>
/// The stages of a race on a RaceTrack: waiting for the marshall's gun, running, and won.
/// </summary>
public enum RaceState
{
    Starting,
    Running,
    Over
}
