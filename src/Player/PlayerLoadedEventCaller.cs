/*
 * On Start, stores this object as the global player and then triggers PlayerLoaded with it.
 * Because of this order, listeners can already read GlobalRequirements.Instance.Player.
 */
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;

namespace Assets.Scripts.Player
{
    [MonoDoc("Triggers an event when the player is loaded into the scene")]
    public class PlayerLoadedEventCaller : HorseBehaviour
    {
        private void Start()
        {
            GlobalRequirements.Instance.Player = gameObject;

            EventManager.Trigger(new PlayerLoaded(gameObject));
        }
    }
}
