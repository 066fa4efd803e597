// Stand-in for InControl's InputDevice: the one virtual gamepad. Each control reads the input script under its own
// name (Action1..Action4, DPadUp/DPadDown/DPadLeft/DPadRight, LeftStickX/LeftStickY, RightStickX/RightStickY,
// LeftBumper, RightBumper, LeftTrigger, RightTrigger, Command). Vibration holds the motor values it is given.
using System.Linq;

namespace InControl
{
    public enum InputDeviceStyle { Unknown, XboxOne }

    public class InputDevice
    {
        float leftMotor, rightMotor;

        internal InputDevice()
        {
            LeftStick = new TwoAxisInputControl(LeftStickX, LeftStickY);
            RightStick = new TwoAxisInputControl(RightStickX, RightStickY);
            var buttons = new[] { Action1, Action2, Action3, Action4, DPadUp, DPadDown, DPadLeft, DPadRight,
                LeftBumper, RightBumper, LeftTrigger, RightTrigger, Command };
            AnyButton = new InputControl(frame => buttons.Any(b => b.ValueAtFrame(frame) != 0f) ? 1f : 0f);
        }

        public InputControl Action1 { get; } = new InputControl("Action1");
        public InputControl Action2 { get; } = new InputControl("Action2");
        public InputControl Action3 { get; } = new InputControl("Action3");
        public InputControl Action4 { get; } = new InputControl("Action4");
        public InputControl DPadUp { get; } = new InputControl("DPadUp");
        public InputControl DPadDown { get; } = new InputControl("DPadDown");
        public InputControl DPadLeft { get; } = new InputControl("DPadLeft");
        public InputControl DPadRight { get; } = new InputControl("DPadRight");
        public InputControl LeftStickX { get; } = new InputControl("LeftStickX");
        public InputControl LeftStickY { get; } = new InputControl("LeftStickY");
        public InputControl RightStickX { get; } = new InputControl("RightStickX");
        public InputControl RightStickY { get; } = new InputControl("RightStickY");
        public InputControl LeftBumper { get; } = new InputControl("LeftBumper");
        public InputControl RightBumper { get; } = new InputControl("RightBumper");
        public InputControl LeftTrigger { get; } = new InputControl("LeftTrigger");
        public InputControl RightTrigger { get; } = new InputControl("RightTrigger");
        public InputControl Command { get; } = new InputControl("Command");
        public TwoAxisInputControl LeftStick { get; }
        public TwoAxisInputControl RightStick { get; }

        /// <summary>Pressed while any button, trigger or d-pad direction is held.</summary>
        public InputControl AnyButton { get; }
        public bool AnyButtonWasReleased => AnyButton.WasReleased;
        public bool MenuWasPressed => Command.WasPressed;

        public bool IsAttached => true;
        public InputDeviceStyle DeviceStyle => InputDeviceStyle.XboxOne;

        public void Vibrate(float leftMotor, float rightMotor)
        {
            this.leftMotor = leftMotor;
            this.rightMotor = rightMotor;
        }
    }
}
