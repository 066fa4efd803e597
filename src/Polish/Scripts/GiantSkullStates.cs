/// <summary>
/// A giant skull lies idle (guarded by the archeologist) until it is smashed and dead.
/// </summary>
public enum GiantSkullStates
{
	Idle,
	Dead
}
