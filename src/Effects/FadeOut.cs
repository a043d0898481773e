/*
 * Drives an Image's alpha from a curve over time, hiding the object once it has faded. Each Update
 * advances a timer that Start or resetTransparancy zeroes, and sets alpha to the curve's value at
 * that time times intensityMultiplier.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Effects
{
	//Fades a gui object out of view, used on damage indicators.
    [MonoDoc("Fades a gui object out of view, used on damage indicators.")]
    public class FadeOut : HorseBehaviour
    {
        public float intensityMultiplier = 1.0f;
        private float fadeTimer;
        public AnimationCurve curve;

		private Image image;

        public void Start()
        {
            fadeTimer = .0f;
            if (image == null)
            {
                image = GetComponent<Image>();
            }
        }

        public void Update()
        {
            fadeTimer += Time.deltaTime;
            
            Color color = image.color;
            
            // This reads the alpha written on the previous frame, so the object deactivates one
            // frame after the curve reaches zero.
            if (color.a <= .0f)
            {
                gameObject.SetActive(false);
            }
            
            // The curve is sampled in seconds since the last reset.
            color.a = curve.Evaluate(fadeTimer) * intensityMultiplier;
            image.color = color;
        }

        public void resetTransparancy()
        {
            fadeTimer = .0f;
            Color color = image.color;
            color.a = 255f;
            image.color = color;
        }
    }
}
