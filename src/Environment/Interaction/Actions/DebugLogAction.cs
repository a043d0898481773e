/*
 * Logs either the configured message or a value passed to Trigger. This GameObject is given as the
 * log context, so selecting the console entry highlights it.
 */
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    /// <summary>Logs a message to the console</summary>
    public class DebugLogAction : InteractionEvent
    {
        public string message;
        
        public void Trigger(string messageOverride)
        {
            InvokeEvent(() => Debug.Log(messageOverride, gameObject));
        }
        
        public void Trigger(Object messageOverride)
        {
            InvokeEvent(() => Debug.Log(messageOverride, gameObject));
        }
        
        public void Trigger()
        {
            InvokeEvent(() => Debug.Log(message, gameObject));
        }
    }
}
