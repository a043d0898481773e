using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.Effects
{
    //Flickers a light component using perlin noise.
    [MonoDoc("Flickers a light component using perlin noise.")]
    [RequireComponent(typeof(Light))]
    public class LightController : HorseBehaviour
    {
        //If true flicker the light using perlin noise and map it with min/max
        public bool shouldFlicker = false;
        //Used for perlin noise instance.
        float perlinOffset;
        //Map minimum brightness
        [Tooltip("Map minimum brightness")]
        public float min = 0.1f;
        //Map maximum brightness
        [Tooltip("Map maximum brightness")]
        public float max = 0.8f;
        //Speed of perlin noise
        public float perlinSpeed = 20f;

        //Lerp speed at switch a light is switched on or off
        [Tooltip("Lerp speed at switch a light is switched on or off")]
        public float switchSpeed = 0.5f;
        private bool lightOn = true;
        private float switchMultiplier;
        private Light pointLight;
        private float steadyIntensity;

        //lens flare
        public float flareMultiplier;
        private LensFlare flare;


        //On scene load.
        void Start()
        {
            pointLight = GetComponent<Light>();
            steadyIntensity = pointLight.intensity;
            flare = GetComponent<LensFlare>();
            // Each light starts at a different point on the noise so lights do not flicker
            // together.
            perlinOffset = Random.Range(100, 10000); // added to prevent all flickering in sync
        }

        void Update()
        {
            float intensity = steadyIntensity; //The light's own intensity by default, flicker replaces it below
            if (shouldFlicker) //There's not really any point TO perlin noise if we won't be using it
            {
                //Map and grab the current perlin noise to use it as the intensity of the light source
                intensity = GameMath.Map(Mathf.PerlinNoise(0, perlinOffset), 0, 1, min, max);
                //Increase the perlin noise.
                perlinOffset += perlinSpeed * Time.deltaTime;
            }

            float target = lightOn ? 1f : 0f; //What is the new switch state we want to be? If light is on, we want it to finish turning on, else we want to turn it off.
            //Change the multiplier that effects light intensity towards the correct state, over time, at switchSpeed rate
            switchMultiplier = Mathf.MoveTowards(switchMultiplier, target, switchSpeed * Time.deltaTime);

            intensity *= switchMultiplier; //Multiple in the on/off switch of this light.
            
            // Deactivation waits for a fade, so SwitchOff leaves the object active until the
            // intensity drops below 0.01.
            if(!lightOn && intensity < .01f) //If our light is off, and the intensity is effectivly zero, let's just cut off the light's abilities and mark it as inactive
            {
                GetComponent<Light>().intensity = 0;
                gameObject.SetActive(false);
                return; //Don't do anything else
            }

            pointLight.intensity = intensity; //Assign the intensity
            if (flare) //If we have a flare on the light
            {
                flare.brightness = intensity * flareMultiplier; //Scale the flare's brightness too
            }
        }

        //Turn the light on
        public void TurnFullOn()
        {
            switchMultiplier = 1; //Instantly put lights into full effect
            lightOn = true;
            gameObject.SetActive(true);
        }

        //Turn the light off
        public void TurnFullOff()
        {
            // Both the multiplier and the state are reset, so a later SwitchOn fades in from zero
            // rather than jumping.
            switchMultiplier = 0;
            lightOn = false;
            //Not Fading, so we want to deactivate instantly
            gameObject.SetActive(false);
        }

        //Turn light on, but allow flicker state
        public void SwitchOn()
        {
            lightOn = true; //Light will now fade back on
            // No change to the multiplier, so the light fades up from its current level at
            // switchSpeed.
            gameObject.SetActive(true);
        }

        //Turn light off allow flicker state
        public void SwitchOff()
        {
            lightOn = false; //Will not turn itself on
            
            //We want to deactivate only when fully off, so update loop handles it
        }
    }
}
