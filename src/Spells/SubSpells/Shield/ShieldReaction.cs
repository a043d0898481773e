/*
 * Fades a pooled object's material alpha along a curve after activation, then hides the object
 * once the curve's last key has passed. Awake caches the curve end time, the shader property ID
 * and the renderer's material. Activate shows the object and starts the coroutine that rewrites
 * the alpha each frame.
 */
using System.Collections;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Shield
{
    public class ShieldReaction : HorseBehaviour, Poolable
    {
        public AnimationCurve alphaOverTime;
        public string shaderKey = "_Color";

        private float maxTime;
        private int shaderID;

        private Color color;
        private Material material;

        #region UNITY

        protected override void Awake()
        {
            // The fade ends at the time of the curve's last key, so the curve needs at least one
            // key; for example, keys at 0 and 0.5 end the fade after 0.5 seconds.
            maxTime = alphaOverTime[alphaOverTime.length - 1].time;
            shaderID = Shader.PropertyToID(shaderKey);
            material = GetComponent<Renderer>().material;

            // The RGB values come from the material's starting color and stay fixed; only alpha is
            // rewritten each frame.
            color = material.GetColor(shaderID);
        }

        private IEnumerator Animate()
        {
            float time = 0;
            while (gameObject.activeInHierarchy)
            {
                time += Time.deltaTime;
                color.a = alphaOverTime.Evaluate(time);
                material.SetColor(shaderID, color);

                // Deactivating clears activeInHierarchy, so the loop ends on its next check.
                if (time > maxTime)
                    Deactivate();

                yield return 0;
            }
        }

        #endregion UNITY

        #region POOLABLE

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        public void Activate()
        {
            gameObject.SetActive(true);
            StartCoroutine(Animate());
        }

        public bool IsActive()
        {
            return gameObject.activeInHierarchy;
        }

        public Transform GetTransform()
        {
            return transform;
        }

        #endregion POOLABLE
    }
}
