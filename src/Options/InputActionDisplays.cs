using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Assets.Scripts.Options
{
    /// <summary>
    /// Maps bound input controls to the prompt shown for them (label and glyph).
    /// </summary>
    [CreateAssetMenu(menuName = "Options/Input Action Displays")]
    public class InputActionDisplays : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            [Tooltip("Control path, e.g. <Keyboard>/space or <Gamepad>/buttonSouth")]
            public string controlPath;
            public string text;
            public Sprite sprite;
        }

        [SerializeField] private Entry[] entries = new Entry[0];

        /// <summary>
        /// The first entry whose path matches the control; otherwise its own name and no sprite.
        /// </summary>
        public (string text, Sprite sprite) GetDisplay(InputControl control)
        {
            foreach (var e in entries)
                if (!string.IsNullOrEmpty(e.controlPath) && InputControlPath.Matches(e.controlPath, control))
                    return (e.text, e.sprite);
            return (control.displayName ?? control.name, null);
        }
    }
}
