/*
 * Game event carrying the locked Transform, or null when the lock is released.
 */
using Assets.Scripts.Application.Event;
using UnityEngine;

namespace Assets.Scripts.Developer {
	public class DeveloperLockTargetEvent : GameEvent
	{
		public Transform Target { get; private set; }

		public DeveloperLockTargetEvent(Transform target) {
			Target = target;
		}
	}
}
