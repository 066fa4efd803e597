// Stand-in for InControl's input controls (one-axis buttons/axes and two-axis sticks). A control's value at a frame
// comes from the input script (UnityEngine.InputScript) under the control's name; the previous frame gives LastValue,
// and IsPressed/WasPressed/WasReleased follow from the two. Nothing is stored, so the values always match Time.frameCount.
using System;
using UnityEngine;

namespace InControl
{
    public class InputControl
    {
        readonly Func<int, float> read;

        /// <summary>A control read from the input script under <paramref name="controlName"/>, clamped to [-1, 1].</summary>
        internal InputControl(string controlName) : this(frame => Mathf.Clamp(InputScript.ValueAt(controlName, frame), -1f, 1f)) { }

        /// <summary>A control whose value at a frame is worked out from others.</summary>
        internal InputControl(Func<int, float> read) { this.read = read; }

        internal float ValueAtFrame(int frame) => read(frame);

        public float Value => read(Time.frameCount);
        public float LastValue => read(Time.frameCount - 1);
        public bool IsPressed => Value != 0f;
        public bool WasPressed => IsPressed && LastValue == 0f;
        public bool WasReleased => !IsPressed && LastValue != 0f;

        public static implicit operator bool(InputControl control) => !(control is null) && control.IsPressed;
        public static implicit operator float(InputControl control) => control is null ? 0f : control.Value;
    }

    public class TwoAxisInputControl
    {
        readonly InputControl x, y;

        internal TwoAxisInputControl(InputControl x, InputControl y) { this.x = x; this.y = y; }

        public float X => x.Value;
        public float Y => y.Value;
        public Vector2 Value => new Vector2(x.Value, y.Value);
        public Vector2 LastValue => new Vector2(x.LastValue, y.LastValue);

        public static implicit operator Vector2(TwoAxisInputControl control) => control is null ? Vector2.zero : control.Value;
    }
}
