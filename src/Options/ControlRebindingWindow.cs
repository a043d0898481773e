/*
 * Holds inspector references for one control rebinding row: an input action and its label, plus a
 * set of bind slots, each pairing a button with its display text and background image.
 */
using System;
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameTime.Events;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player.Input;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Assets.Scripts.Options
{
    public class ControlRebindingRow : HorseBehaviour
    {
        public InputAction Action;
        public Text Label;
        public ControlBind[] Binds;
    }

    [Serializable]
    public class ControlBind
    {
        public Button Button;
        public Text Display;
        public Image Background;
    }
}
