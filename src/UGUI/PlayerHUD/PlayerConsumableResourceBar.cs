/*
 * Registers for the PlayerLoaded event in Awake and then points its ConsumableResourceBar at the
 * loaded player.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player;

namespace Assets.Scripts.UGUI.PlayerHUD
{
    public class PlayerConsumableResourceBar : HorseBehaviour, EventListener<PlayerLoaded>
    {
        [CompRef]
        private ConsumableResourceBar bar;

        protected override void Awake()
        {
            base.Awake();
            EventManager.RegisterListener(this);
        }

        public void HandleEvent(PlayerLoaded evt)
        {
            bar.UseCharacter(evt.Player);
        }
    }
}
