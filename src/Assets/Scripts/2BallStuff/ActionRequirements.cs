// what a BallAction needs before it starts
public enum ActionRequirements
{
	None
}
