/*
 * Each LateUpdate aims the eye at the world point in target, applying a fixed Euler offset. It
 * then limits the eye's local rotation to at most max degrees from the pose captured in Start. A
 * target within 0.01 of the origin counts as unset, and the eye keeps roughly its current facing.
 */
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects.EyeLookControllers
{
    [MonoDoc("Manages the look direction of a single eye")]
    public class BoneEye : EyeController
    {
        public Vector3 offset;
        public Transform mountPoint;

        [MonoDoc("Maximum angle from start location")]
        public float max;

        Quaternion startRotation;
        Quaternion previousLocalRotation;

        // Use this for initialization
        void Start()
        {
            startRotation = transform.localRotation;
        }


        // Update is called once per frame
        void LateUpdate()
        {
            Vector3 forward;
            if(target.magnitude < 0.01f)
            {
                // Undoing the offset recovers the direction the eye now faces, so the LookRotation
                // below keeps that facing.
                forward = transform.rotation * Quaternion.Inverse(Quaternion.Euler(offset)) * Vector3.forward;
            } else
            {
                forward = (target - mountPoint.position).normalized;
            }


            var rot = Quaternion.LookRotation(forward);
            rot *= Quaternion.Euler(offset);

            // Update rotation
            transform.rotation = rot;

            // Find local rotation
            var local = WorldToLocal(rot);

            // Compare local rotation to start
            if (Quaternion.Angle(startRotation, local) > max)
            {
                // E.g. with max 30 and a look 50 degrees from the start pose, the eye turns 30
                // degrees along the same path.
                var approved = Quaternion.RotateTowards(startRotation, local, max);
                // If not valid, use shifted value
                transform.localRotation = approved;
            }

        }

        Quaternion WorldToLocal(Quaternion world)
        {
            // The world rotation is written briefly and localRotation read back, giving the value
            // relative to the current parent; the prior rotation is then restored.
            var bef = transform.rotation;
            transform.rotation = world;
            var lr = transform.localRotation;
            transform.rotation = bef;
            return lr;
        }
    }
}
