// What a BallAction does when the ball is knocked out of it: carry on, which breaks out of nothing (None),
// or give up and report the failure.
public enum BreakOutTypes
{
	None,
	Continue = None,
	NotifyFail
}
