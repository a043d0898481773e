using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    /// <summary>Destroys the GameObject this event is attached to</summary>
    public class DestroyAction : InteractionEvent
    {
        public void Trigger()
        {
            InvokeEvent(() => Destroy(gameObject));
        }

        public void Trigger(GameObject target)
        {
            InvokeEvent(() => Destroy(target));
        }
    }
}
