using UnityEngine;

namespace Assets.Scripts.Utilities.HorseTags
{
    /// <summary>
    /// Gives its object the listed tags while it is enabled.
    /// </summary>
    public class CustomTag : MonoBehaviour
    {
        public HorseTag[] tags = new HorseTag[0];

        private HorseTag[] registered;

        private void OnEnable()
        {
            registered = (HorseTag[])(tags ?? new HorseTag[0]).Clone();
            HorseTagManager.Instance.Register(gameObject, registered);
        }

        private void OnDisable()
        {
            if (registered == null) return;
            HorseTagManager.Instance.Unregister(gameObject, registered);
            registered = null;
        }

        /// <summary>
        /// Registers the current tags again, after they were changed while enabled.
        /// </summary>
        public void ReRegister()
        {
            if (registered == null) return;
            OnDisable();
            OnEnable();
        }
    }
}
