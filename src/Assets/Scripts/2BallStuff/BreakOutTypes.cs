/// <summary>
/// What a BallAction does when the ball is knocked out of it: nothing is set (None), carry on,
/// or give up and report the failure.
/// </summary>
public enum BreakOutTypes
{
	None,
	Continue,
	NotifyFail
}
