/*
 * Serializable speed-delta threshold with two UnityEvents: Gallop calls Reach when its delta rises
 * above SpeedDelta and End when it falls back below, with Reached latching in between.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Player.Movement
{
	[Serializable]
	public class GallopEvent
	{
		[SerializeField] private float speedDelta;
		[SerializeField] private UnityEvent onReachSpeed;
		[SerializeField] private UnityEvent onEnded;

		public bool Reached { get; private set; }
		public float SpeedDelta
		{
			get { return speedDelta; }
		}

		public void Reach()
		{
			Reached = true;
			onReachSpeed.Invoke();
		}

		public void End()
		{
			Reached = false;
			onEnded.Invoke();
		}
	}
}
