/*
 * Raises or lowers the character along world Y by queuing a curve-driven displacement on its
 * CharacterMover each frame.
 */
using Assets.Scripts.Application.Logging;
using UnityEngine;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.GameCharacter.Transformation.MotionCurves.MotionTypes
{
    [System.Serializable]
    public class HeightMotion : MotionType
    {
        public AnimationCurve curve;
        CharacterMover characterMover;

        public override void Constructor(GameObject gameObject)
        {
            characterMover = gameObject.GetComponent<CharacterMover>();
            if (characterMover == null)
                Logger.Error("No CharacterMover found on object " + gameObject.name);
        }

        /// <summary>
        /// Keeps no per-start state, since the vertical direction never changes.
        /// </summary>
        protected override void BeginExecuteProtected()
        {
            
        }

        protected override void ExecuteProtected(float time, float power)
        {
            // The curve value is treated as units per second, scaled by both multipliers and by
            // power.
            var amount = curve.Evaluate(time) * Time.deltaTime * GetMultipliers();
            var direction = new Vector3(0, amount * power, 0);
            characterMover.AddMove(direction);
        }
    }
    
}
