/*
 * Shakes this transform by adding, each LateUpdate, an offset whose x, y and z come from three
 * sine waves. Shake starts all three at startFrequencies; while SHAKING the frequencies fall by
 * frequencyReduce per second until all are below 1, then ENDING eases the amplitudes toward zero
 * until all are under 0.01 and the state returns to DORMANT. Impulse separately pushes the
 * transform forward by a decaying amount, and nothing moves while paused.
 */
using System;
using System.Linq;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.GameTime;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.GameCamera
{
	[MonoDoc("Uses sine functions to shake a transform. The sine frequency and amplitude can change overtime.")]
	public class CameraShake : HorseBehaviour
	{
		[Tooltip("If the distance from a shaker object is greater than this, the Shake() command will be ignored.")]
		public float minDistanceToShake;

		[Tooltip("This controls the magnitude of the sine function over the distance from the shaker object.")]
		public AnimationCurve shakeFalloff;

		[Tooltip("Sine frequency when Start() is called")]
		public Vector3 startFrequencies;
		[Tooltip("Frequency will be reduced over the length of the shake")]
		public Vector3 frequencyReduce;
		[Tooltip("Speed at which to return to normal after shaking completes")]
		public float shakeEndAmplitudeReduce;
		

		private enum ShakeState
		{
			DORMANT,
			SHAKING,
			ENDING
		}

		private ShakeState shakeState;
		/// <summary>
		/// One phase per axis; they stay null until Shake fills them, which is why only SHAKING and
		/// ENDING read them.
		/// </summary>
		private SinePhase[] sinePhases;

		private float impulseAmplitude;
		private float impulseSpeed;

		private void Start()
		{
			sinePhases = new SinePhase[3];
			shakeState = ShakeState.DORMANT;
		}

		public void Shake(Vector3 position, float amplitude)
		{
			float distance = Vector3.Distance(transform.position, position);

			if (distance > minDistanceToShake)
				return;

			// The falloff curve is sampled at the distance in world units and scales the requested
			// amplitude.
			float falloffValue = shakeFalloff.Evaluate(distance) * amplitude;

			Shake(falloffValue);
		}

		public void Impulse(float amplitude, float speed)
		{
			impulseAmplitude = amplitude;
			impulseSpeed = speed;
		}

		public void Shake(float amplitude)
		{
			shakeState = ShakeState.SHAKING;
			// A new shake replaces any running one, restarting at full frequency even mid-ending.
			for (int i = 0; i < sinePhases.Length; i++)
			{
				var freq = startFrequencies[i];
				sinePhases[i] = new SinePhase(amplitude, freq);
			}
		}

		private void UpdateImpulse()
		{
			transform.position += transform.forward * impulseAmplitude;
			// Decay is a lerp with factor speed times deltaTime: amplitude 2, speed 5 and
			// deltaTime 0.02 give 1.8 next frame.
			impulseAmplitude = Mathf.Lerp(impulseAmplitude, 0, impulseSpeed * Time.deltaTime);
		}

		public void LateUpdate()
		{
			if (Pause.IsPaused)
				return;

			// At 0.1 or below the impulse stops being applied, though the leftover value is kept.
			if (Math.Abs(impulseAmplitude) > 0.1)
				UpdateImpulse();

			switch (shakeState)
			{
				case ShakeState.SHAKING:
					ShakeUpdate();
					break;
				case ShakeState.ENDING:
					EndShakeUpdate();
					break;
			}
		}

		private void ShakeUpdate()
		{
			ShakeCamera();

			for (int i = 0; i < sinePhases.Length; i++)
			{
				var curFrequency = sinePhases[i].GetFrequency();
				// An axis with a frequencyReduce of 0 never slows, and the shake only moves to
				// ENDING when every axis is below 1.
				var newFrequency = Mathf.MoveTowards(curFrequency, 0, frequencyReduce[i] * Time.deltaTime);
				sinePhases[i].SetNewFrequency(newFrequency, Time.time);
			}

			if (sinePhases.All(sinePhase => sinePhase.GetFrequency() < 1))
			{
				shakeState = ShakeState.ENDING;
			}
		}

		private void EndShakeUpdate()
		{
			ShakeCamera();

			foreach (SinePhase sinePhase in sinePhases)
			{
				var amplitude = sinePhase.GetAmplitude();
				var newAmplitude = Mathf.SmoothStep(amplitude, 0,
					shakeEndAmplitudeReduce * Time.deltaTime);
				sinePhase.SetNewAmplitude(newAmplitude);
			}

			if (sinePhases.All(sinePhase => sinePhase.GetAmplitude() < 0.01f))
			{
				shakeState = ShakeState.DORMANT;
			}
		}

		private void ShakeCamera()
		{
			var offset = Vector3.zero;
			for (int i = 0; i < sinePhases.Length; i++)
			{
				// The Vector3 indexer maps 0, 1 and 2 to x, y and z.
				offset[i] = sinePhases[i].Evaluate(Time.time);
			}

			transform.position += offset;
		}
	}
}
