using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.Spells.Building.Displays
{
    /// <summary>
    /// Handles the element orbs needed to create a spell
    /// </summary>
    public class SpellBuild : HorseBehaviour
    {
        /// <summary>
        /// Primary display for elemental orbs
        /// </summary>
        [SerializeField]
        private Image primary;

        /// <summary>
        /// Secondary display for elemental orbs
        /// </summary>
        [SerializeField]
        private Image secondary;
        
        /// <summary>
        /// Button for removing primary element
        /// </summary>
        [SerializeField]
        private Button removePrimary;
        
        /// <summary>
        /// Button for removing secondary element
        /// </summary>
        [SerializeField]
        private Button removeSecondary;

        /// <summary>
        /// Set the primary image
        /// </summary>
        public Sprite Primary
        {
            // Write-only; the sprite shown cannot be read back through this property.
            set => primary.sprite = value;
        }

        /// <summary>
        /// Set the secondary image
        /// </summary>
        public Sprite Secondary
        {
            set => secondary.sprite = value;
        }

        /// <summary>
        /// Handle button for removing primary element
        /// </summary>
        public event UnityAction OnRemovePrimary
        {
            // The event forwards straight to the button's onClick, so subscribers live on the
            // button and removing needs the same delegate instance.
            add => removePrimary.onClick.AddListener(value);
            remove => removePrimary.onClick.RemoveListener(value);
        }
        
        /// <summary>
        /// Handle button for removing secondary element
        /// </summary>
        public event UnityAction OnRemoveSecondary
        {
            // Same forwarding as OnRemovePrimary, for the secondary button.
            add => removeSecondary.onClick.AddListener(value);
            remove => removeSecondary.onClick.RemoveListener(value);
        }
    }
}
