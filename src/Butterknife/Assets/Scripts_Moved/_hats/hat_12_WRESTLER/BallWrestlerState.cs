/// <summary>
/// What a wrestler ball is doing: waiting for a victim, chasing the white ball,
/// holding a ball for a throw, or resting after one.
/// </summary>
public enum BallWrestlerState
{
	Idle,
	Chasing,
	Grabbed,
	CatchingBreath
}
