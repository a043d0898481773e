/*
 * Input actions are built from an inline JSON asset with one gameplay map, and the constructor
 * looks up each action once. The actions are exposed through the GameplayActions struct. The
 * collection members forward to the asset, so enabling, disabling and lookups act on all of its
 * actions at once. An instance is created, enabled before its actions report input, and disposed
 * to destroy the asset it owns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

namespace Assets.Scripts.Player.Input
{
    /// <summary>
    /// Input wrapper in the form InputSystem generates from MainControls.inputactions.
    /// </summary>
    public class MainControls : IInputActionCollection2, IDisposable
    {
        /// <summary>
        /// Created by and owned by this wrapper; Dispose destroys it, and the cached actions belong
        /// to it.
        /// </summary>
        public InputActionAsset asset { get; }

        /// <summary>
        /// Cached once so the gameplay properties cost no name lookup. Spellcast2 is spelled with a
        /// lower-case c, unlike SpellCast0 and SpellCast1, matching its action name in the JSON, so
        /// any lookup by name must use that spelling.
        /// </summary>
        private readonly InputAction m_gameplay_Move, m_gameplay_Look, m_gameplay_Jump, m_gameplay_Melee, m_gameplay_Gallop,
            m_gameplay_Interact, m_gameplay_Selfie, m_gameplay_SpellCast0, m_gameplay_SpellCast1, m_gameplay_Spellcast2;

        public MainControls()
        {
            // Ten actions, each bound once in the KeyboardAndMouse group and once in the Gamepad
            // group, tying every binding to one of the two control schemes declared at the end.
            // Move and Look are Vector2 values and the rest are buttons. On the keyboard Move is a
            // 2DVector composite whose up, down, left and right parts are W, S, A and D; on the
            // gamepad it is the left stick itself. Look reads mouse delta or the right stick, so
            // the two schemes give values of different scale.
            asset = InputActionAsset.FromJson(@"{
    ""name"": ""MainControls"",
    ""maps"": [{
        ""name"": ""gameplay"",
        ""actions"": [
            {""name"": ""Move"", ""type"": ""Value"", ""expectedControlType"": ""Vector2""},
            {""name"": ""Look"", ""type"": ""Value"", ""expectedControlType"": ""Vector2""},
            {""name"": ""Jump"", ""type"": ""Button""},
            {""name"": ""Melee"", ""type"": ""Button""},
            {""name"": ""Gallop"", ""type"": ""Button""},
            {""name"": ""Interact"", ""type"": ""Button""},
            {""name"": ""Selfie"", ""type"": ""Button""},
            {""name"": ""SpellCast0"", ""type"": ""Button""},
            {""name"": ""SpellCast1"", ""type"": ""Button""},
            {""name"": ""Spellcast2"", ""type"": ""Button""}
        ],
        ""bindings"": [
            {""name"": ""WASD"", ""path"": ""2DVector"", ""action"": ""Move"", ""isComposite"": true},
            {""name"": ""up"", ""path"": ""<Keyboard>/w"", ""groups"": ""KeyboardAndMouse"", ""action"": ""Move"", ""isPartOfComposite"": true},
            {""name"": ""down"", ""path"": ""<Keyboard>/s"", ""groups"": ""KeyboardAndMouse"", ""action"": ""Move"", ""isPartOfComposite"": true},
            {""name"": ""left"", ""path"": ""<Keyboard>/a"", ""groups"": ""KeyboardAndMouse"", ""action"": ""Move"", ""isPartOfComposite"": true},
            {""name"": ""right"", ""path"": ""<Keyboard>/d"", ""groups"": ""KeyboardAndMouse"", ""action"": ""Move"", ""isPartOfComposite"": true},
            {""path"": ""<Gamepad>/leftStick"", ""groups"": ""Gamepad"", ""action"": ""Move""},
            {""path"": ""<Mouse>/delta"", ""groups"": ""KeyboardAndMouse"", ""action"": ""Look""},
            {""path"": ""<Gamepad>/rightStick"", ""groups"": ""Gamepad"", ""action"": ""Look""},
            {""path"": ""<Keyboard>/space"", ""groups"": ""KeyboardAndMouse"", ""action"": ""Jump""},
            {""path"": ""<Gamepad>/buttonSouth"", ""groups"": ""Gamepad"", ""action"": ""Jump""},
            {""path"": ""<Keyboard>/e"", ""groups"": ""KeyboardAndMouse"", ""action"": ""Melee""},
            {""path"": ""<Gamepad>/buttonWest"", ""groups"": ""Gamepad"", ""action"": ""Melee""},
            {""path"": ""<Keyboard>/leftShift"", ""groups"": ""KeyboardAndMouse"", ""action"": ""Gallop""},
            {""path"": ""<Gamepad>/leftStickPress"", ""groups"": ""Gamepad"", ""action"": ""Gallop""},
            {""path"": ""<Keyboard>/f"", ""groups"": ""KeyboardAndMouse"", ""action"": ""Interact""},
            {""path"": ""<Gamepad>/buttonNorth"", ""groups"": ""Gamepad"", ""action"": ""Interact""},
            {""path"": ""<Keyboard>/c"", ""groups"": ""KeyboardAndMouse"", ""action"": ""Selfie""},
            {""path"": ""<Gamepad>/select"", ""groups"": ""Gamepad"", ""action"": ""Selfie""},
            {""path"": ""<Mouse>/leftButton"", ""groups"": ""KeyboardAndMouse"", ""action"": ""SpellCast0""},
            {""path"": ""<Gamepad>/rightTrigger"", ""groups"": ""Gamepad"", ""action"": ""SpellCast0""},
            {""path"": ""<Mouse>/rightButton"", ""groups"": ""KeyboardAndMouse"", ""action"": ""SpellCast1""},
            {""path"": ""<Gamepad>/leftTrigger"", ""groups"": ""Gamepad"", ""action"": ""SpellCast1""},
            {""path"": ""<Keyboard>/q"", ""groups"": ""KeyboardAndMouse"", ""action"": ""Spellcast2""},
            {""path"": ""<Gamepad>/rightShoulder"", ""groups"": ""Gamepad"", ""action"": ""Spellcast2""}
        ]
    }],
    ""controlSchemes"": [
        {""name"": ""KeyboardAndMouse"", ""bindingGroup"": ""KeyboardAndMouse""},
        {""name"": ""Gamepad"", ""bindingGroup"": ""Gamepad""}
    ]
}");
            // throwIfNotFound makes a renamed or missing map or action fail here, in the
            // constructor, rather than leaving a null field.
            var m_gameplay = asset.FindActionMap("gameplay", throwIfNotFound: true);
            m_gameplay_Move = m_gameplay.FindAction("Move", throwIfNotFound: true);
            m_gameplay_Look = m_gameplay.FindAction("Look", throwIfNotFound: true);
            m_gameplay_Jump = m_gameplay.FindAction("Jump", throwIfNotFound: true);
            m_gameplay_Melee = m_gameplay.FindAction("Melee", throwIfNotFound: true);
            m_gameplay_Gallop = m_gameplay.FindAction("Gallop", throwIfNotFound: true);
            m_gameplay_Interact = m_gameplay.FindAction("Interact", throwIfNotFound: true);
            m_gameplay_Selfie = m_gameplay.FindAction("Selfie", throwIfNotFound: true);
            m_gameplay_SpellCast0 = m_gameplay.FindAction("SpellCast0", throwIfNotFound: true);
            m_gameplay_SpellCast1 = m_gameplay.FindAction("SpellCast1", throwIfNotFound: true);
            m_gameplay_Spellcast2 = m_gameplay.FindAction("Spellcast2", throwIfNotFound: true);
        }

        /// <summary>
        /// Destroys the asset through Unity, which takes effect at the end of the frame; the cached
        /// actions belong to that asset.
        /// </summary>
        public void Dispose() => UnityEngine.Object.Destroy(asset);

        /// <summary>
        /// These members forward straight to the asset, so the wrapper can stand wherever an
        /// IInputActionCollection2 is expected.
        /// </summary>
        public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;
        public IEnumerable<InputBinding> bindings => asset.bindings;
        public bool Contains(InputAction action) => asset.Contains(action);
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) => asset.FindAction(actionNameOrId, throwIfNotFound);
        public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Enables every action of every map in the asset; actions give no input until enabled.
        /// </summary>
        public void Enable() => asset.Enable();
        public void Disable() => asset.Disable();

        /// <summary>
        /// Builds a new struct on each access, which is cheap because it only holds this wrapper.
        /// </summary>
        public GameplayActions gameplay => new GameplayActions(this);

        /// <summary>
        /// Holds only the wrapper, so every copy reads the same cached actions; a default
        /// GameplayActions has a null wrapper, and its properties then throw.
        /// </summary>
        public struct GameplayActions
        {
            private readonly MainControls m_Wrapper;
            public GameplayActions(MainControls wrapper) { m_Wrapper = wrapper; }
            public InputAction Move => m_Wrapper.m_gameplay_Move;
            public InputAction Look => m_Wrapper.m_gameplay_Look;
            public InputAction Jump => m_Wrapper.m_gameplay_Jump;
            public InputAction Melee => m_Wrapper.m_gameplay_Melee;
            public InputAction Gallop => m_Wrapper.m_gameplay_Gallop;
            public InputAction Interact => m_Wrapper.m_gameplay_Interact;
            public InputAction Selfie => m_Wrapper.m_gameplay_Selfie;
            public InputAction SpellCast0 => m_Wrapper.m_gameplay_SpellCast0;
            public InputAction SpellCast1 => m_Wrapper.m_gameplay_SpellCast1;
            public InputAction Spellcast2 => m_Wrapper.m_gameplay_Spellcast2;
        }
    }
}
