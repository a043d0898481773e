/*
 * Aims a turret at a target with two stages of smoothing. A tracked point chases the target at
 * targetMoveSpeed units per second, and the stored rotation turns toward that point at
 * pivotRotateSpeed degrees per second.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.CharacterScripts.Turret
{
	public class TurretAimController : HorseBehaviour {
		public float targetMoveSpeed;
		public float pivotRotateSpeed;

		public Vector3 offset;
		public Vector3 positionOffset;

		private Transform target;
		private Vector3 targetPosition;

		private Quaternion rotation;
		
		private void OnEnable()
		{
			rotation = transform.rotation;
		}

		public void SetTarget(Transform newTarget) {
			target = newTarget;
			if (newTarget != null) {
				targetPosition = target.position + positionOffset;
			}
			// Resyncs the stored rotation with the transform, so turning starts from the current
			// pose.
			OnEnable();
		}

		private void LateUpdate() {
			if (target == null) {
				return;
			}
			targetPosition = Vector3.MoveTowards(targetPosition, target.position+ positionOffset, targetMoveSpeed * Time.deltaTime);
			Quaternion lookRotation = Quaternion.LookRotation(targetPosition - transform.position);
			lookRotation = lookRotation * Quaternion.Euler(offset);
			// At 90 degrees per second and a 0.02 second frame, the turret turns at most 1.8
			// degrees.
			rotation = Quaternion.RotateTowards(rotation, lookRotation, pivotRotateSpeed * Time.deltaTime);
			transform.rotation = rotation;
		}
	}
}
