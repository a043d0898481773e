/*
 * Holds the character whose coroutines run secondary casts and the resource slot that spell costs
 * are charged to, both fixed at construction.
 */
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.HorseLibs;

namespace Assets.Scripts.Spells
{
    public class SpellDependencies
    {
        public HorseBehaviour Character { get; private set; }
        public ResourceSlot Resources { get; private set; }
        
        public SpellDependencies(HorseBehaviour character, ResourceSlot resources)
        {
            Character = character;
            Resources = resources;
        }
    }
}
