/// <summary>
/// Conditions a BallAction needs before it may start.
/// </summary>
public enum ActionRequirements
{
	None
}
