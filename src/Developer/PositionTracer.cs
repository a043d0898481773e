/*
 * Leaves a trail of the object's movement: each LateUpdate draws a debug line from last frame's
 * position to the current one, kept for duration seconds.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Developer
{
	public class PositionTracer : HorseBehaviour {
		public Color color = Color.red;
		public float duration = 10f;
		public bool depthTest = true;

		private Vector3 previousPosition;
		private void Start() {
			previousPosition = transform.position;
		}

		private void LateUpdate() {
			Debug.DrawLine(previousPosition, transform.position, color, duration, depthTest);
			previousPosition = transform.position;
		}
	}
}
