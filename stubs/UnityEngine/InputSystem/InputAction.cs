// Stand-in for UnityEngine.InputSystem.InputAction (Input System package): callbacks, values and controls, driven by the host's Press/Release/SetValue.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    [Serializable]
    public class InputAction
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public InputControl control { get; internal set; }
            public InputActionPhase phase { get; internal set; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() => action.ReadValue<TValue>();
        }

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputControl activeControl { get; private set; }
        public ReadOnlyArray<InputBinding> bindings => bindingList.ToArray();
        public ReadOnlyArray<InputControl> controls => Controls;

        public event Action<CallbackContext> started, performed, canceled;

        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        [NonSerialized]
        private InputControl[] controlArray;
        [NonSerialized]
        private object value;

        private InputControl[] Controls => controlArray ??= BuildControls();

        public InputAction()
        {
        }

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null)
                AddBinding(new InputBinding(binding, name));
        }

        internal void AddBinding(InputBinding binding)
        {
            bindingList.Add(binding);
            ResetControls();
        }

        internal void ResetControls() => controlArray = null;

        // One control per bound (non-composite) path; buttons and composite parts are ButtonControls.
        private InputControl[] BuildControls()
        {
            var list = new List<InputControl>();
            foreach (var b in bindingList)
            {
                var path = b.effectivePath;
                if (b.isComposite || string.IsNullOrEmpty(path) || list.Exists(c => InputControlPath.Matches(path, c)))
                    continue;
                path = "/" + path.TrimStart('/').Replace("<", "").Replace(">", "");
                // A device is made from the path's first segment, so every bound path gets a
                // control in this stub even with no such device connected, unlike the package,
                // which resolves only against existing devices.
                var device = new InputDevice(path.Split('/')[1]);
                list.Add(type == InputActionType.Button || b.isPartOfComposite ? new ButtonControl(path, device, this) : new InputControl(path, device));
            }
            return list.ToArray();
        }

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            Cancel();
            enabled = false;
        }

        /// <summary>
        /// A value of another type is converted through IConvertible or read as default in this
        /// stub, whereas the package throws when the requested type does not match.
        /// </summary>
        public TValue ReadValue<TValue>()
        {
            if (value is TValue v)
                return v;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue)))
                return (TValue)Convert.ChangeType(value, typeof(TValue), CultureInfo.InvariantCulture);
            return default;
        }

        // Host side: a press drives the action to 1 through the given bound control (default: the active or first one).
        public void Press(string controlPath = null)
        {
            SetValue(1f, controlPath);
        }

        public void Release()
        {
            SetValue(0f);
        }

        // Host side: a non-zero value starts (if idle) and performs; a zero value cancels. Ignored while disabled.
        public void SetValue<T>(T newValue, string controlPath = null)
        {
            if (!enabled)
                return;
            if (EqualityComparer<T>.Default.Equals(newValue, default))
            {
                Cancel();
                return;
            }
            var control = controlPath == null
                ? activeControl ?? (Controls.Length > 0 ? Controls[0] : null)
                : Array.Find(Controls, c => InputControlPath.Matches(controlPath, c));
            if (controlPath != null && control == null)
                return;
            var idle = value == null;
            var changed = !Equals(value, newValue) || control != activeControl;
            value = newValue;
            activeControl = control;
            // Started is raised for every action type in this stub, PassThrough included, though
            // the package sends pass-through actions straight to Performed.
            if (idle)
                Raise(started, InputActionPhase.Started, control);
            // Any non-zero value performs a Button action in this stub, with no press-point
            // threshold like the one the package applies.
            if (idle || type != InputActionType.Button && changed)
                Raise(performed, InputActionPhase.Performed, control);
        }

        private void Cancel()
        {
            if (value == null)
                return;
            var control = activeControl;
            value = null;
            activeControl = null;
            Raise(canceled, InputActionPhase.Canceled, control);
        }

        private void Raise(Action<CallbackContext> callback, InputActionPhase phase, InputControl control)
        {
            callback?.Invoke(new CallbackContext { action = this, control = control, phase = phase });
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            var binding = action.bindingList[bindingIndex];
            binding.overridePath = path;
            action.bindingList[bindingIndex] = binding;
            action.ResetControls();
        }
    }
}
