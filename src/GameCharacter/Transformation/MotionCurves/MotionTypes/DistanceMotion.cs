/*
 * Moves the character forward along a curve by queuing a displacement on its CharacterMover each
 * frame.
 */
using Assets.Scripts.Application.Logging;
using UnityEngine;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.GameCharacter.Transformation.MotionCurves.MotionTypes
{
    [System.Serializable]
    public class DistanceMotion : MotionType
    {
        [Tooltip("Even if the rotation changes, the move direction will stay straight")]
        public bool maintainMoveDirection;
        public AnimationCurve curve;
        Transform transform;
        CharacterMover characterMover;
        Vector3 initialForeward;

        public override void Constructor(GameObject gameObject)
        {
            transform = gameObject.transform;
            characterMover = gameObject.GetComponent<CharacterMover>();
            if (characterMover == null)
                Logger.Error("No CharacterMover found on object " + gameObject.name);
        }

        protected override void BeginExecuteProtected()
        {
            // Captures the facing at the start; it is used instead of the live forward when
            // maintainMoveDirection is set.
            initialForeward = transform.forward;
        }

        protected override void ExecuteProtected(float time, float power)
        {
            // The curve gives speed in units per second. A value of 4, with multipliers and power
            // of 1, at 0.02 seconds per frame queues 0.08 units that frame.
            var amount = curve.Evaluate(time) * Time.deltaTime * GetMultipliers();
            var direction = (maintainMoveDirection ? initialForeward : transform.forward) * amount * power;
            characterMover.AddMove(direction);
        }
    }
}
