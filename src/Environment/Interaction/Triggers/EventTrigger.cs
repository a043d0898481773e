/*
 * Listens for a game event chosen by name, optionally limited to a context object. It forwards the
 * event's Cause to its GameObject event through InvokeEvent.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.Inspector;
using Assets.Scripts.Inspector.Properties;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    [MonoDoc("Triggered when an event is called")]
    public class EventTrigger : InteractionEvent, EventListener<GameEvent>
    {
        [SerializeField] private EventSelector selection;

        [MonoDoc("Lock event listening to a specific context. If left null, only global (no context) events will be listened for")]
        [SerializeField] private Object context;

        [SerializeField] private EventUnityEvent unityActions;
        public event UnityAction<GameObject> OnTrigger
        {
            add => unityActions.AddListener(value);
            remove => unityActions.RemoveListener(value);
        }

        public void Start()
        {
            // Registration happens in Start, so events raised before this component's first frame
            // are not received.
            EventManager.RegisterListenerReflective(this, selection.eventName, context);
        }

        /// <summary>
        /// evt.Cause becomes the GameObject argument for every listener.
        /// </summary>
        public void HandleEvent(GameEvent evt) => InvokeEvent(() => unityActions.Invoke(evt.Cause));
    }
    
    [System.Serializable]
    public class EventUnityEvent : UnityEvent<GameObject> { }
}
