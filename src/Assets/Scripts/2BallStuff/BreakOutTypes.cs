// what a BallAction does when its ball is knocked out of it: carry on (breaks out of nothing) or give up
public enum BreakOutTypes
{
	None,
	Continue = None,
	NotifyFail
}
