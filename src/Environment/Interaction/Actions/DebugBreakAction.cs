/*
 * Pauses the editor through Debug.Break whenever it is triggered, passing the call through
 * InvokeEvent.
 */
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    [MonoDoc("Pauses the game from the editor")]
    public class DebugBreakAction : InteractionEvent
    {
        public void Trigger()
        {
            InvokeEvent(Debug.Break);
        }
    }
}
