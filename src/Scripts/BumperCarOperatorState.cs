/// <summary>
/// A bumper car operator ball is either looking for a car (idle) or riding one.
/// </summary>
public enum BumperCarOperatorState
{
	Idle,
	Riding
}
