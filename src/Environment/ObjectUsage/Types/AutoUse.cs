/*
 * Usage type that uses an object as soon as it is selected, reusing Tap's interaction.
 */
using Assets.Scripts.Player.Mechanics;

namespace Assets.Scripts.Environment.ObjectUsage.Types
{
    public class AutoUse : Tap
    {
        public AutoUse(ObjectUser properties) : base(properties) { }

        protected override void Select()
        {
            // Tap.Interact starts the reselect timer, so the object is used again after each delay
            // until DoDeSelect marks it exited or it goes inactive.
            base.Interact();
        }

        #region unimplemented

        /// <summary>
        /// Deselecting and interacting do nothing for this type.
        /// </summary>
        protected override void DeSelect() { }

        protected override void Interact() { }
        #endregion
    }
}
