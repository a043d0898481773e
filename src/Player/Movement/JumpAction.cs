using System;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Player.Movement
{
	[Serializable]
	public class JumpAction
	{
		public string jumpMecanimName;
		public string landMecanimName;
		public float minimumTime;
		/// <summary>
		/// Zero or less disables the float phase entirely.
		/// </summary>
		public float maxFloatTime;
		public Vector2 velocity;
		public Vector2 velocityMultiply;
		public AnimationCurve poweredForce;
		public UnityEvent onActivate;
		public UnityEvent onLand;

		/// <summary>
		/// Decay of jump velocity, based on how many jumps have been recently performed without landing in between.
		/// </summary>
		public AnimationCurve jumpVelocityDecay = AnimationCurve.Linear(0, 1, 1, 1);

		/// <summary>
		/// What percentage to penalize the player jump velocity per jump.
		/// </summary>
		public float decayPerJump = 0.2f;

		public void Start()
		{
			onActivate.Invoke();
		}

		public void End()
		{
			onLand.Invoke();
		}
	}
}
