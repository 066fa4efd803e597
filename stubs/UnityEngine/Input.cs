// Stand-in for UnityEngine.Input: keys, buttons, axes and the mouse read a script of timed presses that the player
// or a test hands in (InputScript). Control names are matched without case or spaces ("Space", "space", "left shift").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The input script: presses of named controls at frames. Text form, one press a line:
    /// <c>frame control [frames-held [value]]</c>, e.g. <c>30 space</c>, <c>60 Horizontal 20 -1</c>; '#' starts a comment.
    /// Not part of Unity's API: the player and the tests hand it in.
    /// </summary>
    public static class InputScript
    {
        internal struct Press { public int frame, frames; public string control; public float value; }
        internal static readonly List<Press> presses = new List<Press>();

        public static void Add(int frame, string control, int frames = 1, float value = 1f) =>
            presses.Add(new Press { frame = frame, frames = Math.Max(1, frames), control = Input.Normalize(control), value = value });

        public static void Load(string text)
        {
            foreach (var raw in text.Split('\n'))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                int frame = int.Parse(parts[0], CultureInfo.InvariantCulture);
                int frames = parts.Length > 2 ? int.Parse(parts[2], CultureInfo.InvariantCulture) : 1;
                float value = parts.Length > 3 ? float.Parse(parts[3], CultureInfo.InvariantCulture) : 1f;
                Add(frame, parts[1], frames, value);
            }
        }

        public static void LoadFile(string path) => Load(File.ReadAllText(path));

        /// <summary>The value of a control at a frame: 0 when nothing presses it.</summary>
        public static float ValueAt(string control, int frame)
        {
            control = Input.Normalize(control);
            float v = 0f;
            foreach (var p in presses)
                if (p.control == control && frame >= p.frame && frame < p.frame + p.frames) v = p.value;
            return v;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
        JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
        JoystickButton18, JoystickButton19
    }

    public static class Input
    {
        static readonly Dictionary<string, float> now = new Dictionary<string, float>();
        static readonly Dictionary<string, float> before = new Dictionary<string, float>();

        static readonly Dictionary<string, string> aliases = new Dictionary<string, string>
        {
            ["up"] = "uparrow", ["down"] = "downarrow", ["left"] = "leftarrow", ["right"] = "rightarrow",
            ["enter"] = "return", ["esc"] = "escape", ["ctrl"] = "leftcontrol", ["shift"] = "leftshift",
            ["leftctrl"] = "leftcontrol", ["rightctrl"] = "rightcontrol", ["mouse"] = "mouse0",
        };

        internal static string Normalize(string control)
        {
            string n = new string((control ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant();
            if (n.Length == 1 && char.IsDigit(n[0])) n = "alpha" + n;
            if (n.StartsWith("[") && n.EndsWith("]")) n = "keypad" + n.Trim('[', ']');
            return aliases.TryGetValue(n, out var a) ? a : n;
        }

        internal static void BeginFrame(int frame)
        {
            before.Clear();
            foreach (var kv in now) before[kv.Key] = kv.Value;
            now.Clear();
            foreach (var p in InputScript.presses)
                if (frame >= p.frame && frame < p.frame + p.frames) now[p.control] = p.value;
        }

        static float Value(string control) => now.TryGetValue(Normalize(control), out var v) ? v : 0f;
        static bool Held(string control) => Value(control) != 0f;
        static bool HeldBefore(string control) => before.TryGetValue(Normalize(control), out var v) && v != 0f;

        public static bool GetKey(KeyCode key) => Held(key.ToString());
        /// <summary>
        /// An unknown name reads as not held here; Unity throws an ArgumentException for a key name
        /// it does not know, and it takes only its own fixed names such as "left shift" rather than
        /// every spelling that Normalize folds together.
        /// </summary>
        public static bool GetKey(string name) => Held(name);
        public static bool GetKeyDown(KeyCode key) => GetKeyDown(key.ToString());
        public static bool GetKeyDown(string name) => Held(name) && !HeldBefore(name);
        public static bool GetKeyUp(KeyCode key) => GetKeyUp(key.ToString());
        public static bool GetKeyUp(string name) => !Held(name) && HeldBefore(name);

        /// <summary>
        /// Any name gives the scripted value at once, clamped to [-1, 1]; Unity reads axes set up
        /// in its Input Manager, smooths keyboard axes by their sensitivity and gravity, and throws
        /// for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => Mathf.Clamp(Value(axisName), -1f, 1f);

        public static bool GetMouseButton(int button) => Held("mouse" + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown("mouse" + button);

        public static bool anyKeyDown => now.Any(kv => kv.Value != 0f && !(before.TryGetValue(kv.Key, out var b) && b != 0f));
    }
}
