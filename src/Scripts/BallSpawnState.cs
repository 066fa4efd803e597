/// <summary>
/// The stages of a BallSpawnPoint: waiting for its first delay, a ball waiting at the pre-awake spot,
/// a ball just sent out, and every ball spawned.
/// </summary>
public enum BallSpawnState
{
	Starting,
	PreSpawn,
	Spawning,
	Finished
}
