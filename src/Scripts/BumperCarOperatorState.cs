public enum BumperCarOperatorState
{
	Idle,
	Riding
}
