using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player.Saving;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Spells.Building.Displays
{
    /// <summary>
    /// Handles a single element
    /// </summary>
    public class ElementSlot : HorseBehaviour
    {
        /// <summary>
        /// Primary display for elemental orbs
        /// </summary>
        [SerializeField]
        private Image primary;

        /// <summary>
        /// Underlying element of this slot
        /// </summary>
        public Element Element { get; private set; }

        /// <summary>
        /// Sets the element binding
        /// </summary>
        public void Set(Element element)
        {
            // Stored even when the element is not owned, so the slot still reports it as selected.
            Element = element;

            // Unowned elements stay in the menu but are drawn fully transparent with no icon.
            if(PlayerProfileManager.Instance.CurrentProfile.HasElement(element))
            {
                primary.color = Color.white;
                primary.sprite = element.icon;

                return;
            }

            primary.color = Color.clear;
            primary.sprite = null;
        }
    }
}
