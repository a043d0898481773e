/*
 * Runs every trigger's action through one shared gate. A subclass wraps its own UnityEvent in a
 * callback and passes it to InvokeEvent. InvokeEvent fires forcedEvent unconditionally, then
 * spends one unit of the trigger budget held in the serialized TriggerSettings. It drops the call
 * if the object is inactive, and otherwise runs the callback at once or after a WaitForSeconds
 * coroutine.
 */
using System;
using Assets.Scripts.Environment.Interaction.Triggers;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction
{
    public abstract class InteractionEvent : HorseBehaviour
    {
        public TriggerSettings eventSettings;

        protected void InvokeEvent(Action action)
        {
            eventSettings.forcedEvent.Invoke();
            
            // Only -1 means unlimited; 0 or any other negative value blocks. With maxTriggers 2
            // the action runs twice and the count then stays at 0.
            if (eventSettings.maxTriggers != -1 && eventSettings.maxTriggers <= 0)
                return;
            
            if (eventSettings.maxTriggers != -1) 
                eventSettings.maxTriggers--;
            
            // This check comes after the decrement, so a call cancelled here still uses up one
            // trigger.
            if (eventSettings.cancelWhenDisabled && !gameObject.activeInHierarchy)
                return;
            
            if (eventSettings.delaySeconds > 0.001)
                StartCoroutine(Delay(action));
            else
                action();
        }

        private System.Collections.IEnumerator Delay(Action action)
        {
            yield return new WaitForSeconds(eventSettings.delaySeconds);
            action();
        }
    }

    /// <summary>
    /// Triggers that determine when an event is invoked
    /// </summary>
    [Serializable]
    public class TriggerSettings
    {
        [Tooltip("Delay in seconds before invoking an action. A delay of < 0.001 will invoke instantly (on the same frame)")]
        public float delaySeconds;

        [Tooltip("This event is invoked instantly, no matter the conditions.")]
        public UnityEvent forcedEvent;
        
        [Tooltip("Cancels a trigger when the GameObject is inactive in the hierarchy. Check is performed before delay.")]
        public bool cancelWhenDisabled = true;
        
        [Tooltip("Max times a trigger can be called. -1 is infinite.")]
        public int maxTriggers = -1;
    }
}
