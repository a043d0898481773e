/*
 * Exposes Trigger for other code to call with the spawned object. InvokeEvent applies the delay,
 * active check and trigger limit before the object reaches the event's listeners.
 */
using System;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Environment.Interaction;
using Assets.Scripts.GameTime.Events;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    public class ObjectSpawnedTrigger : InteractionEvent
    {
        [SerializeField] private ObjectSpawnedEvent events;
        public event UnityAction<GameObject> OnSpawn
        {
            add => events.AddListener(value);
            remove => events.RemoveListener(value);
        }

        public void Trigger(GameObject cause) => InvokeEvent(() => events.Invoke(cause));
    }
    
    [Serializable]
    public class ObjectSpawnedEvent : UnityEvent<GameObject> { }
}
