// the stages of a BallSpawnPoint
public enum BallSpawnState
{
	Starting,
	PreSpawn,
	Spawning,
	Finished
}
