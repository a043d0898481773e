using UnityEngine;

namespace Assets.Scripts.GameCharacter.Transformation.MotionCurves
{
    /// <summary>
    /// Holds data for a movement and also contains functions to assist with the move
    /// </summary>
    [System.Serializable]
    public abstract class MotionType
    {
        public bool enable;
        public float multiplier;

        /// <summary>
        /// Reset to 1 on every BeginExecute, so SetSecondaryMultiplier must be called after the
        /// motion begins.
        /// </summary>
        float secondaryMultiplier;

        public abstract void Constructor(GameObject gameObject);
        /// <summary>
        /// Execute the motion as normal, called every frame
        /// </summary>
        /// <param name="time">From the bigger motion. Usually goes from 0 -> ~1</param>
        public void Execute(float time, float power)
        {
            if (!enable)
                return;
            ExecuteProtected(time, power);
        }
        /// <summary>
        /// Called when the motion is just beginning
        /// </summary>
        public void BeginExecute()
        {
            secondaryMultiplier = 1f;
            BeginExecuteProtected();
        }

        /// <summary>
        /// Usually called by an Action, not by the MotionMachine
        /// </summary>
        public void SetSecondaryMultiplier(float mult)
        {
            secondaryMultiplier = mult;
        }

        /// <summary>
        /// Final scale is multiplier times secondaryMultiplier, e.g. 2 times 0.5 gives 1.
        /// </summary>
        protected float GetMultipliers()
        {
            return multiplier * secondaryMultiplier;
        }

        protected abstract void BeginExecuteProtected();
        protected abstract void ExecuteProtected(float time, float power);
    }
}
