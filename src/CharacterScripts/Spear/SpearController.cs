/*
 * Drives a thrown, pooled spear: Throw sets the rigidbody's velocity, Update keeps the spear
 * pointing along it and counts flight time, and the first collision that passes a time gate and a
 * forward check stops it. That collision pins the spear in place on sticky layers and strikes any
 * CharacterHitBox it touched.
 */
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.CharacterScripts.Spear
{
	public class SpearController : HorseBehaviour, Poolable {
		[Tooltip("Any colliders on layers in this mask will cause the spear to stick in to them permanently.")]
		public LayerMask stickySurfaces;

		[Tooltip("The spear must be flying for at least this much time before it will collide.")]
		public float minimumTime;

		[Tooltip("The spear will only hit objects within this cone, relative to it's forward vector.")]
		public float minimumStrikeDot;

		public int damage;
		public GameCharacter.Vitals.TeamDamage.CharacterFilter filter;
		public DamageType damageType;
		public float knockback;
		public float stun = 1f;

		private Rigidbody body;
		private bool velocityAlign;

		/// <summary>
		/// Seconds since the last Activate; compared with minimumTime so that early contacts are
		/// ignored.
		/// </summary>
		private float flightTime;

		protected override void Awake() {
			body = GetComponent<Rigidbody>();
		}

		private void Update() {
			if (velocityAlign) {
				transform.forward = body.velocity;
			}
			flightTime += Time.deltaTime;
		}

		/// <summary>
		/// Call after Activate, which clears any isKinematic left by a sticky hit; a kinematic body
		/// is not moved by its velocity.
		/// </summary>
		public void Throw(Vector3 trajectory) {
			body.velocity = trajectory;
		}
		
		private void OnCollisionEnter(Collision collision) {
			if (flightTime < minimumTime) {
				return;
			}
			var point = collision.contacts[0].point;
			// This offset is not normalized, so the dot below is how far the contact lies ahead of
			// the spear's origin along its forward axis: a contact 0.5 ahead and 0.2 to the side
			// gives 0.5.
			var normal = point - transform.position;
			if (Vector3.Dot(normal, transform.forward) < minimumStrikeDot) {
				return;
			}
			velocityAlign = false;
			body.velocity = Vector3.zero;
			if (stickySurfaces.Contains(collision.collider.gameObject.layer)) {
				body.isKinematic = true;
			}
			var hitbox = collision.collider.GetComponent<CharacterHitBox>();
			if (hitbox != null) {
				var strikeInfo = new StrikeInfo(gameObject, filter, damage, point, normal, damageType, knockback, stun);
				hitbox.Strike(strikeInfo);
			}
		}

		public void Deactivate() {
			gameObject.SetActive(false);
			velocityAlign = false;
		}

		public void Activate() {
			gameObject.SetActive(true);
			velocityAlign = true;
			body.isKinematic = false;
			flightTime = 0;
		}

		public bool IsActive() {
			return gameObject.activeInHierarchy;
		}

		public Transform GetTransform() {
			return transform;
		}
	}
}
