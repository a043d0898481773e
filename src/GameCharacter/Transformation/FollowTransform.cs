/*
 * Each frame, eases this object's position and rotation toward target's by a fixed fraction, or
 * snaps them to it while infinite follow is on.
 */
using UnityEngine;

using Assets.Scripts.Inspector;

namespace Assets.Scripts.GameCharacter.Transformation
{
    [MonoDoc("Make this GameObject lerp to another's position and rotation")]
    public class FollowTransform : Assets.Scripts.HorseLibs.HorseBehaviour
    {
        public Transform target;
        public bool position = true;
        public bool rotation = true;
        public float positionSpeed;
        public float rotationSpeed;

        bool infiniteFollow;

        void Update()
        {
            if (position)
            {
                // The fraction is speed times frame time; positionSpeed 5 at 60 fps closes about
                // 8% of the remaining gap each frame. Lerp and Slerp clamp the factor to 1, so
                // Infinity lands exactly on the target.
                var posLerp = infiniteFollow ? Mathf.Infinity : positionSpeed * Time.deltaTime;
                transform.position = Vector3.Lerp(transform.position, target.position, posLerp);
            }
            if (rotation)
            {
                var rotLerp = infiniteFollow ? Mathf.Infinity : rotationSpeed * Time.deltaTime;
                transform.rotation = Quaternion.Slerp(transform.rotation, target.rotation, rotLerp);
            }
        }

        public void StartInfiniteFollow()
        {
            infiniteFollow = true;
        }

        public void EndInfiniteFollow()
        {
            infiniteFollow = false;
        }
    }
}
