/*
 * Turns a transform by adding curve-driven Euler angles each frame, with one curve per axis.
 */
using System;
using UnityEngine;

using Assets.Scripts.GameCharacter.Transformation;

namespace Assets.Scripts.GameCharacter.Transformation.MotionCurves.MotionTypes
{
    [Serializable]
	public class RotationMotion : MotionType
	{
        public AnimationCurve x;
        public AnimationCurve y;
        public AnimationCurve z;


        Transform transform;

        public override void Constructor(GameObject gameObject)
        {
            transform = gameObject.transform;
        }

        protected override void BeginExecuteProtected()
        {
            
        }
        protected override void ExecuteProtected(float time, float power)
        {
            // Curve values are degrees per second; a y curve holding 90, with all multipliers 1,
            // turns about 90 degrees over one second. The angles are added to the world-space
            // eulerAngles, not the local ones.
            var rotation = Evaluate(time) * Time.deltaTime * GetMultipliers();
            transform.eulerAngles += rotation * power;
        }

        private Vector3 Evaluate(float time)
        {
            var xx = x.Evaluate(time);
            var yy = y.Evaluate(time);
            var zz = z.Evaluate(time);

            return new Vector3(xx, yy, zz);
        }
    }
}
