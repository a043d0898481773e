/*
 * Drives a scale curve and an alpha curve over time on a bound transform and a bound set of
 * materials. Constructor binds these targets and has to run before Execute. Execute sets a uniform
 * scale, then rewrites the alpha of each named shader colour as the curve value times that
 * colour's stored normal alpha. GetMin and GetMax give the time span covered by both curves.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Environment.ObjectUsage
{
    [Serializable]
    public class UsageCurves
    {
        public AnimationCurve scaleCurve;
        public AnimationCurve alphaCurve;
        private Transform _transform;
        private Material[] _materials;
        private string[] _shaderColours;
        /// <summary>
        /// Indexed first by material and then by shader colour, in the same order as _materials and
        /// _shaderColours. Each entry is the alpha that colour had originally.
        /// </summary>
        private float[][] _normalAlphas;

        public void Constructor(
            Transform transform,
            Material[] materials,
            string[] shaderColours,
            float[][] normalAlphas
        )
        {
            _transform = transform;
            _materials = materials;
            _shaderColours = shaderColours;
            _normalAlphas = normalAlphas;
        }

        public void Execute(float time)
        {
            float scale = scaleCurve.Evaluate(time);
            // The same curve value is used on all three axes, so the scale stays uniform.
            _transform.localScale = scale * Vector3.one;

            float alpha = alphaCurve.Evaluate(time);
            for(int m = 0; m < _materials.Length; m++)
            {
                Material material = _materials[m];
                float[] normalMaterialAlphas = _normalAlphas[m];
                for(int s = 0; s < _shaderColours.Length; s++)
                {
                    string shaderColour = _shaderColours[s];
                    Color color = material.GetColor(shaderColour);
                    float normalAlpha = normalMaterialAlphas[s];
                    // Example: a curve value of 0.5 on a colour whose normal alpha is 0.8 gives an
                    // alpha of 0.4.
                    color.a = alpha * normalAlpha;
                    material.SetColor(shaderColour, color);
                }
            }
        }

        public float GetMin()
        {
            // Takes the earlier of the two curves' first key times; for example, curves starting
            // at 0 and 0.2 give 0.
            return Mathf.Min(scaleCurve[0].time, alphaCurve[0].time);
        }

        public float GetMax()
        {
            // Curve keys are kept sorted by time, so the last keys mark the ends; this returns the
            // later of the two.
            return Mathf.Max(scaleCurve[scaleCurve.length - 1].time, alphaCurve[alphaCurve.length - 1].time);
        }
    }
}
