/*
 * Animates a lever between two poses by rotating it about a pivot. Toggle only flips state, and
 * Update eases the pose toward the new state. Each rotation resets the transform to the pose
 * recorded in Start before turning it, so rotation error does not build up.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    [MonoDoc("Triggers when a usable lever is used")]
    [SelectionBase]
    public class LeverTrigger : HorseBehaviour
    {
        public Transform pivot;
        public Vector3 axis;
        public float toggleAngle;
        public float toggleSpeed;

        public bool state;

        private Quaternion normalRotation;
        private Vector3 normalPosition;
        
        private void Start()
        {
            normalRotation = transform.rotation;
            normalPosition = transform.position;

            // Snaps to the end pose for the current state, and Update starts from there.
            AbsoluteRotate(currentDelta = state ? -1 : 1); // Instantly go to toggled value and off
        }

        /// <summary>
        /// Normalized lever position: -1 when state is true and 1 when false. With toggleAngle 30
        /// these are -30 and +30 degrees.
        /// </summary>
        private float currentDelta;
        private void Update()
        {
            // Smooth full rotation
            float modifier = state ? -1 : 1;
            if (Mathf.Abs(modifier - currentDelta) < 0.001f) return;
            // Each frame closes a toggleSpeed times deltaTime share of the remaining gap, about
            // 16% at speed 10 and 60 fps. Mathf.Lerp clamps that share to 1, so large speeds snap.
            currentDelta = Mathf.Lerp(currentDelta, modifier, toggleSpeed * Time.deltaTime);
            AbsoluteRotate(currentDelta);
        }

        private void AbsoluteRotate(float delta)
        {
            float angle = delta * toggleAngle;
            transform.rotation = normalRotation;
            transform.position = normalPosition;
                
            transform.RotateAround(pivot.position, axis, angle);
        }
        
        public void Toggle() => state = !state;
    }
}
