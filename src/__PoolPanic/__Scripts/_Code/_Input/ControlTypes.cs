public enum ControlTypes
{
	JOYPAD,
	KEYBOARDMOUSE
}
