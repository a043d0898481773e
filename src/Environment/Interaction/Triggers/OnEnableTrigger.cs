/*
 * Fires its event each time the component is enabled, the first activation included, subject to
 * InvokeEvent's delay and trigger limit.
 */
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    public class OnEnableTrigger : InteractionEvent
    {
        [SerializeField] private UnityEvent onEnable;
        
        public event UnityAction OnEnableEvent
        {
            add => onEnable.AddListener(value);
            remove => onEnable.RemoveListener(value);
        }

        private void OnEnable() => InvokeEvent(onEnable.Invoke);
    }
}
