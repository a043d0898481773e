using Assets.Scripts.GameCharacter.Consumable;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    public class AddConsumableResource : InteractionEvent
    {
        public int amount;
        public ConsumableResource resource = default;

        public void Trigger(GameObject target)
        {
            InvokeEvent(() =>
            {
                // The target needs a ConsumableResourceManager; GetComponent returns null
                // otherwise.
                ConsumableResourceManager control = target.GetComponent<ConsumableResourceManager>();
                control.AddResource(resource, amount, false);
            });
        }
    }
}
