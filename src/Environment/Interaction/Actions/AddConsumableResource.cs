/*
 * Adds a set amount of one consumable resource to the object passed to Trigger. It looks up that
 * object's ConsumableResourceManager each time, inside InvokeEvent, so any object carrying a
 * manager can be given.
 */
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
                ConsumableResourceManager resourceManager = target.GetComponent<ConsumableResourceManager>();
                resourceManager.AddResource(resource, amount, false);
            });
        }
    }
}
