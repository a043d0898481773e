/*
 * Turns one bone toward target each LateUpdate, limiting the look direction to
 * maxDifferenceRadians from forwardTransform's forward. It smooths with a Slerp from the previous
 * frame's result. Start seeds that previous rotation, so the first frame starts from the initial
 * look.
 */
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects.HeadLookControllers
{
    public class SingleBoneHead : BoneHead
    {
        public float speed;
        public Vector3 offsetRotation;
        public float maxDifferenceRadians;

        public Transform forwardTransform;

        Quaternion previousLook;

        // Use this for initialization
        void Start()
        {
            BaseStart();

            previousLook = CalculateLook();
        }

        private void OnDrawGizmos()
        {
            var r = Quaternion.LookRotation(transform.forward);
            r *= Quaternion.Euler(offsetRotation);
            Gizmos.DrawRay(transform.position, r * Vector3.up * 2f);
        }

        void LateUpdate()
        {
            var rot = CalculateLook();

            // Slerping from the stored result rather than the animated pose keeps the smoothing
            // independent of animation; speed 5 at 60 fps moves about 8% of the way per frame.
            transform.rotation = Quaternion.Slerp(previousLook, rot, speed * Time.deltaTime);

            previousLook = transform.rotation;
        }

        Quaternion CalculateLook()
        {
            // Restrict look range by manipulating target
            var direction = (target - transform.position).normalized;
            if (GameMath.Angle(direction, forwardTransform.forward) > maxDifferenceRadians)
            {
                // Clamps to the cone edge: forwardTransform.forward is turned toward the target by
                // at most maxDifferenceRadians, in radians.
                direction = Vector3.RotateTowards(
                    forwardTransform.forward, direction, maxDifferenceRadians, 0);
            }


            return Quaternion.LookRotation(direction) * Quaternion.Euler(offsetRotation);
        }
    }
}
