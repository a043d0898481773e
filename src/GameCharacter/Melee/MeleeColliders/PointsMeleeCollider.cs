/*
 * Detects melee hits by sweeping spheres along the path each marker point travelled since the
 * previous check. Each child of raycasterParent, read once in Start, becomes a Raycaster holding
 * its last position. StartAttack resets those positions, and each GetCollisions call sphere-casts
 * from them along the movement and then resets them again, so consecutive calls cover adjacent
 * stretches of the swing without overlap.
 */
using System.Collections.Generic;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Melee.MeleeColliders {
	[MonoDoc("Allows fast-moving melee weapons to collide by using multiple raycasts along the weapon's arc")]
	public class PointsMeleeCollider : MeleeCollider {
		[Tooltip("Parent of several nodes that will be raycasted from")]
		public Transform raycasterParent;
		public float castRadius;
		public LayerMask layerMask;

		private List<Raycaster> raycasters;

		private void Start () {
			raycasters = new List<Raycaster>();
			foreach (Transform transform in raycasterParent) {
				raycasters.Add(new Raycaster(transform));
			}
		}

		public override void StartAttack(MeleeAttackProperties attack) {
			UpdatePositions();
		}

		public override List<MeleeCollision> GetCollisions() {
			List<MeleeCollision> collisions = new List<MeleeCollision>();
			List<Collider> hit = new List<Collider>();

			// A collider is reported at most once per call, by the first marker whose cast reaches
			// it; later calls can report it again, and MeleeWeapon filters repeats within an
			// attack.
			foreach (Raycaster raycaster in raycasters) {
				Vector3 change = raycaster.GetChange();
				Ray ray = new Ray(raycaster.PreviousPosition, change);
				Debug.DrawRay(ray.origin, ray.direction.normalized * change.magnitude, Color.blue, 1f);
				RaycastHit hitInfo;
				if (Physics.SphereCast(ray, castRadius, out hitInfo, change.magnitude, layerMask) && !hit.Contains(hitInfo.collider)) {
					hit.Add(hitInfo.collider);
					collisions.Add(new MeleeCollision(hitInfo, change));
				}
			}

			UpdatePositions();
			return collisions;
		}

		private void UpdatePositions() {
			foreach (Raycaster raycaster in raycasters) {
				raycaster.UpdatePosition();
			}
		}

		private class Raycaster {

			private Transform Transform { get; set; }
			public Vector3 PreviousPosition { get; private set; }

			public Raycaster(Transform transform) {
				PreviousPosition = transform.position;
				Transform = transform;
			}

			public void UpdatePosition() {
				PreviousPosition = Transform.position;
			}

			public Vector3 GetChange() {
				return Transform.position - PreviousPosition;
			}
		}
	}
}
