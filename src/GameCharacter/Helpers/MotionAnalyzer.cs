/*
 * Measures how a transform moves so other scripts can read its recent velocity and rotation rate.
 * OnEnable starts two sampling coroutines, one on world position and rotation and one on local.
 * Each records the pose, waits samplePeriod, and publishes a MotionFrame built from the
 * difference. World and Local start as a zero frame, and PredictionsReady turns true after the
 * first published sample.
 */
using System;
using System.Collections;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Helpers
{
    [MonoDoc("Allows AI to predict the future position of this object")]
    public class MotionAnalyzer : HorseBehaviour
    {
        [Tooltip("Time interval to poll position and rotation. Smaller values will result in more accurate but jerky movement.")]
        [SerializeField]
        private float samplePeriod;

        [Tooltip("The transform that will be monitored. If left null, the gameObject transform will be used")]
        [SerializeField]
        private Transform targetTransform;

        public bool PredictionsReady { get; private set; }
        public MotionFrame World { get;private set; }
        public MotionFrame Local { get; private set; }

        public MotionFrame Get(bool world)
        {
            return world ? World : Local;
        }

        private void OnEnable()
        {
            // Unity's null check, so an unassigned field falls back to this object's transform.
            if (targetTransform == null)
                targetTransform = transform;

            MotionFrame frame = new MotionFrame(Vector3.zero, Vector2.zero, Vector3.up, 0);

            Local = frame;
            World = frame;

            StartCoroutine(Sample(
                () => targetTransform.position,
                () => targetTransform.rotation, f => World = f));

            StartCoroutine(Sample(
                () => targetTransform.localPosition,
                () => targetTransform.localRotation, f => Local = f));
        }

        private IEnumerator Sample(
            Func<Vector3> position,
            Func<Quaternion> rotation,
            Action<MotionFrame> onFrame)
        {
            while (true)
            {
                Vector3 startPosition = position();
                Quaternion startRotation = rotation();
                float start = Time.time;

                yield return new WaitForSeconds(samplePeriod);

                float interval = Time.time - start;

                // A zero samplePeriod with a paused clock gives a zero interval; such a sample is
                // skipped.
                if (interval <= 0f)
                    continue;

                // Velocity in units per second; e.g. 0.5 units moved over 0.25 s gives 2.
                Vector3 velocity = (position() - startPosition) / interval;
                // Flat velocity keeps X and Z, dropping vertical Y.
                Vector2 flatVelocity = new Vector2(velocity.x, velocity.z);

                Quaternion diff = rotation() * Quaternion.Inverse(startRotation);
                diff.ToAngleAxis(out float angle, out Vector3 axis);

                // ToAngleAxis yields 0 to 360; angles over 180 become the equivalent negative
                // turn, e.g. 350 becomes -10.
                if (angle > 180f)
                    angle -= 360f;

                // Degrees per second; e.g. -10 degrees over 0.25 s gives -40.
                float rotatePerSecond = angle / interval % 360f;
                onFrame.Invoke(new MotionFrame(velocity, flatVelocity, axis, rotatePerSecond));
                // Set after either coroutine's first sample, so the other frame may still be the
                // zero seed.
                PredictionsReady = true;
            }
        }

        private void CalculateAngularVelocity(Quaternion start, Quaternion end, float time)
        {
        }
    }
}
