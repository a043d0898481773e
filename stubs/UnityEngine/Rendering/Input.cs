// Stand-in for UnityEngine.Input (legacy manager), KeyCode and Cursor: keys and buttons the host sets through Input.SetKey/SetButton, Down/Up for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static Dictionary<object, (bool held, int down, int up)> states = new Dictionary<object, (bool, int, int)>();

        static Input()
        {
            EngineLoop.Resetting += states.Clear;
        }

        public static void SetKey(KeyCode key, bool down) => Set(key, down);

        public static void SetButton(string buttonName, bool down) => Set(buttonName, down);

        // A change shows from the next frame on: Down/Up are true during that one frame.
        private static void Set(object control, bool down)
        {
            var state = Get(control);
            if (state.held != down)
            {
                states[control] = down ? (true, Time.frameCount + 1, state.up) : (false, state.down, Time.frameCount + 1);
            }
        }

        private static (bool held, int down, int up) Get(object control) => states.TryGetValue(control, out var state) ? state : (false, -1, -1);

        public static bool GetKey(KeyCode key) => Get(key).held;

        public static bool GetKeyDown(KeyCode key) => Get(key).down == Time.frameCount;

        public static bool GetKeyUp(KeyCode key) => Get(key).up == Time.frameCount;

        /// <summary>
        /// Any button name is accepted and reads as released until SetButton, while Unity throws
        /// for a name not set up in the input manager.
        /// </summary>
        public static bool GetButton(string buttonName) => Get(buttonName).held;

        public static bool GetButtonDown(string buttonName) => Get(buttonName).down == Time.frameCount;

        public static bool GetButtonUp(string buttonName) => Get(buttonName).up == Time.frameCount;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        static Cursor()
        {
            EngineLoop.Resetting += () =>
            {
                lockState = CursorLockMode.None;
                visible = true;
            };
        }

        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }
}
