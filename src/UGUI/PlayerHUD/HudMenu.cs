using System;
using Assets.Scripts.GameTime;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.UGUI.PlayerHUD
{
    /// <summary>
    /// The in-game HUD menu (spell building), toggled with a key while the game is not paused by
    /// something else.
    /// </summary>
    public class HudMenu : HorseBehaviour
    {
        [Tooltip("Key that opens and closes the menu")]
        public KeyCode toggleKey = KeyCode.Tab;
        [Tooltip("Enabled only while open, e.g. the SpellBuilder")]
        public Behaviour[] enableWhileOpen = new Behaviour[0];
        [Tooltip("Active only while open")]
        public GameObject[] showWhileOpen = new GameObject[0];

        /// <summary>
        /// True while the menu is open.
        /// </summary>
        public bool State { get; private set; }

        public event Action OnOpen, OnClose;

        private void Update()
        {
            if (Input.GetKeyDown(toggleKey) && (State || !Pause.IsPaused))
                SetState(!State);
        }

        public void SetState(bool open)
        {
            if (open == State)
                return;
            State = open;
            foreach (var b in enableWhileOpen) b.enabled = open;
            foreach (var g in showWhileOpen) g.SetActive(open);
            (open ? OnOpen : OnClose)?.Invoke();
        }
    }
}
