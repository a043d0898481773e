using UnityEngine;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Sine oscillator amplitude * sin(phase + 2 pi f t) whose frequency can change without a jump.
    /// </summary>
    public class SinePhase
    {
        private float amplitude;
        private float frequency;
        private float phase;

        public SinePhase(float amplitude, float frequency)
        {
            this.amplitude = amplitude;
            this.frequency = frequency;
        }

        public float GetFrequency()
        {
            return frequency;
        }

        /// <summary>
        /// The phase is shifted so the wave keeps its value at the given time.
        /// </summary>
        public void SetNewFrequency(float frequency, float time)
        {
            phase = (phase + 2 * Mathf.PI * (this.frequency - frequency) * time) % (2 * Mathf.PI);
            this.frequency = frequency;
        }

        public float GetAmplitude()
        {
            return amplitude;
        }

        public void SetNewAmplitude(float amplitude)
        {
            this.amplitude = amplitude;
        }

        public float Evaluate(float time)
        {
            return amplitude * Mathf.Sin(phase + 2 * Mathf.PI * frequency * time);
        }
    }
}
