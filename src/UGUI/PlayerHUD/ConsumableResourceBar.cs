using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.HorseLibs;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UGUI.PlayerHUD
{
    /// <summary>
    /// HUD bar showing one consumable resource of a character as a fill fraction.
    /// </summary>
    public class ConsumableResourceBar : HorseBehaviour
    {
        [SerializeField] private ConsumableResource resource;
        [SerializeField] private Image fill;

        private ResourceSlot slot;

        /// <summary>
        /// Tracks the given character's slot for the resource, dropping the previous one.
        /// </summary>
        public void UseCharacter(GameObject character)
        {
            Release();
            slot = character.GetComponentInChildren<ConsumableResourceManager>().GetSlot(resource);
            slot.OnChange += Show;
            Show(slot.CurrentAmount);
        }

        // OnChange passes the new amount before the slot stores it.
        private void Show(float amount)
        {
            fill.fillAmount = slot.MaxAmount == null ? 0 : amount / slot.MaxAmount;
        }

        private void Release()
        {
            if (slot != null)
                slot.OnChange -= Show;
            slot = null;
        }

        private void OnDestroy() => Release();
    }
}
