/*
 * Plays a timed motion made of rotation, height and distance curves on a target object, or on this
 * object when no target is set. BeginMotion starts it after startDelay. Update then feeds a scaled
 * clock to each part every frame until maxTime passes or EndMotionEarly stops it. The parts move
 * the character through its CharacterMover or turn its transform directly.
 */
using Assets.Scripts.GameCharacter.Transformation.MotionCurves.MotionTypes;
using Assets.Scripts.Inspector;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Assets.Scripts.GameCharacter.Transformation.MotionCurves
{
    [MonoDoc("Affects the transform over time when called by another script")]
    public class Motion : Assets.Scripts.HorseLibs.HorseBehaviour
    {
        public string description;
        public GameObject target;

        public float startDelay;
        [Tooltip("The motion will be ended after this much time has passed since its start")]
        public float maxTime;

        public DistanceMotion distance;
        public HeightMotion height;
        public RotationMotion rotation;
        
        public float timeMultiplier = 1f;
        public float powerMultiplier = 1f;

        List<MotionType> motions;
        float curvePositions;
        bool animating;
        Vector3 initialMoveDirection;

        void Start()
        {
            // Order matters: rotation runs before distance each frame, so a distance part reading
            // transform.forward sees this frame's turn.
            motions = new List<MotionType>() { rotation, height, distance };
            foreach (var motion in motions)
            {
                motion.Constructor(target ? target : gameObject);
            }
        }

        void Update()
        {
            if (animating)
            {
                // The clock runs in curve time scaled by timeMultiplier; with maxTime 1 and
                // timeMultiplier 2, the motion ends after about half a second of real time.
                if (curvePositions > maxTime)
                {
                    animating = false;
                    return;
                }
                // Parts are sampled before the clock advances, so the first frame after a start
                // samples time 0.
                ContinueMotion(curvePositions);
                curvePositions += Time.deltaTime * timeMultiplier;
            }
        }

        public void BeginMotion()
        {
            StartCoroutine(DelayStart());
        }

        IEnumerator DelayStart()
        {
            // Delays under 0.01 seconds start within the same call, without waiting a frame.
            if (startDelay < 0.01)
            {
                BeginMotionNow();
                yield break;
            }
            yield return new WaitForSeconds(startDelay);
            BeginMotionNow();
        }

        void BeginMotionNow()
        {
            animating = true;
            // Restarting resets the clock, and BeginExecute resets each part's secondary
            // multiplier.
            curvePositions = 0;
            foreach (var motion in motions)
            {
                motion.BeginExecute();
            }
        }

        public void EndMotionEarly()
        {
            // Only stops the clock; a delayed start still pending from BeginMotion will begin the
            // motion later.
            animating = false;
        }

        void ContinueMotion(float time)
        {
            foreach (var motion in motions)
            {
                motion.Execute(time, powerMultiplier);
            }
        }

        public bool IsAnimating()
        {
            return animating;
        }
    }
}
