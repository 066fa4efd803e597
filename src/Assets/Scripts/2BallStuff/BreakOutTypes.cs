// what a BallAction does when its ball is knocked out of it
public enum BreakOutTypes
{
	None,
	Continue,
	NotifyFail
}
