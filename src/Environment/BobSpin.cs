/*
 * Spins the object about one local axis and bobs it along one local axis every frame. Start
 * converts the chosen axes to vector indices once, so changing them during play has no effect, and
 * it can set a random sine phase and a random starting angle. Update adds the frame time to time
 * and then calls Spin and Bob.
 */
using System;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Environment
{
	[MonoDoc("Make an object spin and bob around the x, y, or z axis.\n" +
	         "Warning: Axis values can not be changed during play.")]
	public class BobSpin : HorseBehaviour
	{
		[Header("Axis Rotation")]
		public bool spin = true;
		public bool randomStart = true;
		public Axis spinAxis = Axis.Y;
		public float spinSpeed = 360f;

		[Header("Sine Bobbing")]
		public bool bob = true;
		public bool randomSineSeed = true;
		public Axis bobAxis = Axis.Y;
		public float bobSpeed = 1.0f;
		public float bobAmplitude = 1.0f;
		
		private int spinAxisIndex;
		private int bobAxisIndex;
		private float sineSeed;
		private float time;
        
		private void Start()
		{
			//Get the shorter names for the axis of the bobble
			spinAxisIndex = (int)spinAxis;
			bobAxisIndex = (int)bobAxis; 
			if (randomSineSeed)
			{
				sineSeed = UnityEngine.Random.Range(1f, 99999f);
			}

			if (randomStart)
			{
				// Spinning by a random 1 to 9999 second delta gives a random starting angle; for
				// example 2.5 at 360 degrees per second turns the object 900 degrees.
				Spin(UnityEngine.Random.Range(1f, 9999f));
			}
		} 

		private void Update()
		{
			time += Time.deltaTime;

			if (spin)
			{
				Spin(Time.deltaTime);
			}
			
			if (bob)
			{
				Bob();
			}
		}

		private void Spin(float delta)
		{
			var change = delta * spinSpeed;
			var local = transform.localEulerAngles;
			local[spinAxisIndex] += change;
			transform.localEulerAngles = local;
		}

		private void Bob()
		{
			var change = Mathf.Sin(sineSeed + time * bobSpeed);
			// The sine value is scaled by deltaTime and added to the position, so it acts as a
			// velocity. The object therefore swings by about bobAmplitude divided by bobSpeed on
			// each side, not by bobAmplitude.
			change *= bobAmplitude * Time.deltaTime;
			var local = transform.localPosition;
			local[bobAxisIndex] += change;
			transform.localPosition = local;
		}
	}
}
