/*
 * Empty event that SpellBuilder handles by redisplaying elements and spells.
 */
using Assets.Scripts.Application.Event;

namespace Assets.Scripts.Spells.Building
{
    public class ReloadElements : GameEvent
    {

    }
}
