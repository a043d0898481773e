// Stand-in for UnityEngine.Input (legacy manager), KeyCode and Cursor: keys and buttons the host sets through Input.SetKey/SetButton, Down/Up for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static Dictionary<object, (bool down, int frame)> states = new Dictionary<object, (bool, int)>();

        static Input()
        {
            EngineLoop.Resetting += states.Clear;
        }

        public static void SetKey(KeyCode key, bool down) => Set(key, down);

        public static void SetButton(string buttonName, bool down) => Set(buttonName, down);

        private static void Set(object control, bool down)
        {
            if (Get(control).down != down)
            {
                states[control] = (down, Time.frameCount + 1);
            }
        }

        private static (bool down, int frame) Get(object control) => states.TryGetValue(control, out var state) ? state : default;

        private static bool Went(object control, bool down) => Get(control) == (down, Time.frameCount);

        public static bool GetKey(KeyCode key) => Get(key).down;

        public static bool GetKeyDown(KeyCode key) => Went(key, true);

        public static bool GetKeyUp(KeyCode key) => Went(key, false);

        public static bool GetButton(string buttonName) => Get(buttonName).down;

        public static bool GetButtonDown(string buttonName) => Went(buttonName, true);

        public static bool GetButtonUp(string buttonName) => Went(buttonName, false);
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
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }
}
