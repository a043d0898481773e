/*
 * Lets an IEnableable caller switch this GameObject on or off and read back its own active flag.
 */
using UnityEngine;

namespace Assets.Scripts.Utilities.Enabling.Enableables
{
    public class EnableableGameObject : HorseLibs.HorseBehaviour, IEnableable
    {
        [SerializeField]
        private EnableableOption option;
        public EnableableOption Option => option;

        /// <summary>
        /// activeSelf ignores parents, so this stays true while an inactive parent hides the
        /// object.
        /// </summary>
        public bool IsEnabled => this.gameObject.activeSelf;

        public void SetEnabled(bool active)
        {
            this.gameObject.SetActive(active);
        }

        public override string ToString()
        {
            return $"[Enableable]-{this.gameObject.name}";
        }
    }
}
