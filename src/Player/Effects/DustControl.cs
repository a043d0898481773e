/*
 * Each frame estimates the object's speed from the distance moved since the last frame, and sets
 * the particle emission rate to that speed, scaled and clamped.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Player.Effects
{
    [MonoDoc("Adjusts the output of a particle system based on velocity.")]
    [RequireComponent(typeof(ParticleSystem))]
    public class DustControl : HorseBehaviour
    {
        public float emissionMax = 35f;
        public float emissionMin = 10f;
        public float velocityMultiplier = 4f;
        
        private ParticleSystem particles;
        private Vector3 previousPosition;

        private void Start()
        {
            particles = GetComponent<ParticleSystem>();
        }

        private void Update()
        {
            var position = transform.position;
            var velocity = Vector3.Distance(position, previousPosition) * velocityMultiplier / Time.deltaTime;
            previousPosition = position;
            // The clamp bounds the emission rate directly. For example, moving 0.1 units in 0.02 s
            // with multiplier 4 gives 20, which falls within the default 10 to 35.
            velocity = Mathf.Clamp(velocity, emissionMin, emissionMax);
            var emission = particles.emission;
            emission.rateOverTimeMultiplier = velocity;
        }
    }
}
