/*
 * Plays a blend-shape curve on the mesh at random intervals. The Timer coroutine, started on each
 * enable, waits a random period from animationInterval and restarts playback when none is running.
 * Update then evaluates the curve at the elapsed time, scales it by curveMultiplier, and writes it
 * to every listed shape key until the curve's last key time.
 */
using System.Collections;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Inspector.Properties;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects
{
    [MonoDoc("Animates a shapeKey/blendShape at a given time interval")]
    [RequireComponent(typeof(SkinnedMeshRenderer))]
    public class ShapeKeyAnimator : HorseBehaviour
    {
        [Tooltip("Shape key weight over time")]
        public AnimationCurve curve;

        public float curveMultiplier = 100;

        public int[] shapeKeys;

        public MinMaxSlider animationInterval = new MinMaxSlider(2, 6, 1e-1f, 100);

        private SkinnedMeshRenderer skin;
        private float maxTime;
        private float currentTime;
        private bool animating;

        private void Start()
        {
            // The last key's time marks the end of playback, so the curve needs at least one key.
            maxTime = curve[curve.length - 1].time;
            skin = GetComponent<SkinnedMeshRenderer>();
        }

        private void OnEnable()
        {
            StartCoroutine(Timer());
        }

        private void Update()
        {
            if (!animating)
                return;

            SetCurves(currentTime);

            currentTime += Time.deltaTime;

            // The weight at maxTime is applied explicitly, so the pose ends on the curve's final
            // value despite frame overshoot.
            if (currentTime >= maxTime)
            {
                SetCurves(maxTime);
                animating = false;
            }
        }

        private void SetCurves(float time)
        {
            float weight = curve.Evaluate(time) * curveMultiplier;
            foreach (int shapeKey in shapeKeys) 
                skin.SetBlendShapeWeight(shapeKey, weight);
        }

        private IEnumerator Timer()
        {
            // The loop ends once the object is inactive; OnEnable starts a fresh timer on
            // re-enable.
            while (gameObject.activeInHierarchy)
            {
                // A trigger that arrives mid-playback is dropped instead of restarting the curve.
                if (!animating)
                {
                    animating = true;
                    currentTime = 0;
                }

                float period = animationInterval.Random();
                yield return new WaitForSeconds(period);
            }
        }
    }
}
