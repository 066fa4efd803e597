// the kinds of BallAction that BallActions queues
public enum BallActionType
{
	Animation,
	Behaviour,
	Face,
	Function,
	LookAt,
	Wait,
	Freeze,
	UnFreeze,
	Move,
	WalkTo,
	DropToFloor,
	PutOnHat,
	TakeOffHat,
	JumpTo,
	MoveToLayer,
	PinTo,
	UnPin,
	ToggleShadow,
	SFX,
	RollTowards,
	ClearIfTooFar
}
