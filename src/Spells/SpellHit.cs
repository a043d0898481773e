/*
 * Declares an empty internal type with no members.
 */
namespace Assets.Scripts.Spells
{
    internal class SpellHit
    {
    }
}
