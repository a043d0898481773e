/*
 * Empty event that SpellBuilder triggers after saving a changed spell, so spells get loaded again.
 */
using Assets.Scripts.Application.Event;

namespace Assets.Scripts.Spells.Building
{
    public class ReloadSpells : GameEvent
    {
        
    }
}
