/*
 * When the loaded player's character is killed, fires onDeath and then drives Time.timeScale along
 * timeSlowCurve in unscaled time, ending with the game frozen at scale 0. Pause and resume events
 * only disable and re-enable this component, so the slowdown halts while paused. Awake registers
 * for these events and caches the curve's last key time as the end of the slowdown.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameTime.Events;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Assets.Scripts.Player.Death
{
    public class DeathEffects : HorseBehaviour, 
        EventListener<PlayerLoaded>,
        EventListener<GamePaused>,
        EventListener<GameResumed>
    {
        [SerializeField] private AnimationCurve timeSlowCurve;
        [SerializeField] private UnityEvent onDeath;

        private float scaleProgress;
        private bool scaling;
        private float maxScaleProgress;

        protected override void Awake()
        {
            EventManager.RegisterListener<PlayerLoaded>(this);
            EventManager.RegisterListener<GamePaused>(this);
            EventManager.RegisterListener<GameResumed>(this);
            maxScaleProgress = timeSlowCurve.MaxTime();
        }

        public void HandleEvent(PlayerLoaded evt)
        {
            // A kill subscription is added for each PlayerLoaded event, so every loaded player's
            // death starts the slowdown.
            evt.Player.GetComponent<Character>().events.killedEvents.AddListener(HandleKilled);
        }

        private void HandleKilled(StrikeInfo strike)
        {
            onDeath.Invoke();
            scaling = true;
            scaleProgress = 0;
        }

        private void Update()
        {
            if (!scaling)
            {
                return;
            }

            var scale = timeSlowCurve.Evaluate(scaleProgress);
            // Unscaled time is needed because the scale being set would otherwise slow this timer
            // too, and at scale 0 it would stop advancing.
            scaleProgress += Time.unscaledDeltaTime;
            Time.timeScale = scale;
            
            if (scaleProgress >= maxScaleProgress)
            {
                Time.timeScale = 0;
                enabled = false;
            }
        }

        public void HandleEvent(GamePaused evt)
        {
            enabled = false;
        }

        public void HandleEvent(GameResumed evt)
        {
            enabled = true;
        }

        private void OnDestroy()
        {
            // Puts time back to normal speed so the frozen scale does not outlast this component.
            Time.timeScale = 1;
        }
    }
}
