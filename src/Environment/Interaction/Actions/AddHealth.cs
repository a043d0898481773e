/*
 * Heals the object passed to Trigger by a set amount, looking up its Character component each time
 * the event runs through InvokeEvent.
 */
using Assets.Scripts.GameCharacter.Vitals;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    public class AddHealth : InteractionEvent
    {
        public int amount;

        public void Trigger(GameObject target)
        {
            InvokeEvent(() =>
            {
                Character character = target.GetComponent<Character>();
                character.Heal(amount);
            });
        }
    }
}
