// Stand-in for the Input System's controls, bindings and paths: InputControl, InputDevice, ButtonControl, InputBinding, InputControlPath, ReadOnlyArray.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name { get; }
        /// <summary>
        /// In this stub displayName is always the last path segment, whereas the package gives
        /// controls a separate human-readable label.
        /// </summary>
        public string displayName => name;
        public string path { get; }
        public InputDevice device { get; }

        internal InputControl(string path, InputDevice device)
        {
            this.path = path;
            name = path.Substring(path.LastIndexOf('/') + 1);
            this.device = device ?? (InputDevice)this;
        }
    }

    public class InputDevice : InputControl
    {
        internal InputDevice(string layout) : base("/" + layout, null)
        {
        }
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string effectivePath => overridePath ?? path;
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public InputBinding(string path, string action = null, string groups = null, string name = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.name = name;
        }
    }

    public static class InputControlPath
    {
        // "<Layout>/control" or "/Device/control", case-insensitive, '*' matching within one path component.
        public static bool Matches(string expected, InputControl control)
        {
            // Usage ({...}) and display-name (#(...)) path parts are not understood in this stub,
            // only literal names and '*'.
            var pattern = "^" + Regex.Escape(expected.TrimStart('/').Replace("<", "").Replace(">", "")).Replace("\\*", "[^/]*") + "$";
            return Regex.IsMatch(control.path.TrimStart('/'), pattern, RegexOptions.IgnoreCase);
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private readonly InputAction owner;

        /// <summary>
        /// In this stub "pressed" means being this action's active control, whereas the package
        /// compares the control's own value against a press point.
        /// </summary>
        public bool isPressed => owner.activeControl == this;

        internal ButtonControl(string path, InputDevice device, InputAction owner) : base(path, device)
        {
            this.owner = owner;
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] array;

        public ReadOnlyArray(TValue[] array)
        {
            this.array = array;
        }

        public int Count => array?.Length ?? 0;
        public TValue this[int index] => array[index];

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator ReadOnlyArray<TValue>(TValue[] array) => new ReadOnlyArray<TValue>(array);
    }
}
