/// <summary>
/// The two states a giant skull can be in.
/// </summary>
public enum GiantSkullStates
{
	Idle,
	Dead
}
