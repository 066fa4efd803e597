// what a wrestler ball is doing
public enum BallWrestlerState
{
	Idle,
	Chasing,
	Grabbed,
	CatchingBreath
}
