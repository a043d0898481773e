/*
 * Registers with the EventManager for GamePaused and GameResumed in Start. Each event type reaches
 * its own HandleEvent overload, which invokes the matching UnityEvent. Both go through
 * InvokeEvent, so they share one delay setting and one trigger count.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameTime.Events;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    public class PauseResumeTrigger : InteractionEvent, EventListener<GamePaused>, EventListener<GameResumed>
    {
        [SerializeField] private UnityEvent pausedEvents;
        public event UnityAction OnPause
        {
            add => pausedEvents.AddListener(value);
            remove => pausedEvents.RemoveListener(value);
        }

        [SerializeField] private UnityEvent resumedEvents;
        public event UnityAction OnResume
        {
            add => resumedEvents.AddListener(value);
            remove => resumedEvents.RemoveListener(value);
        }

        private void Start()
        {
            // Pauses or resumes raised before this component's Start are not received.
            EventManager.RegisterListener<GamePaused>(this);
            EventManager.RegisterListener<GameResumed>(this);
        }

        public void HandleEvent(GamePaused evt) => InvokeEvent(pausedEvents.Invoke);

        public void HandleEvent(GameResumed evt) => InvokeEvent(resumedEvents.Invoke);
    }
}
