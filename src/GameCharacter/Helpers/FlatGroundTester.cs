/*
 * Decides each frame whether a CharacterController stands on walkable or slippery ground, and
 * describes the slope under it. OnControllerColliderHit gathers distinct contacts during movement.
 * Update then turns them into a combined slope normal, a downhill direction and angles through
 * TestSlidable, decides slipperiness through TestTags, and clears the contacts for the next frame.
 * OnWalkable compares the slope angle with the controller's slopeLimit, and OnTouchedGround fires
 * when it goes from false to true. Frames without any contact keep the last state for
 * stayWalkableFrames frames before it resets to flat, non-walkable ground.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Environment;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Helpers {
	[MonoDoc("Tests is a character is on flat ground or a slope")]
	[NearObsolete("This tech will soon be done by defined layers instead of angle")]
	[RequireComponent(typeof(CharacterController))]
	public class FlatGroundTester : HorseLibs.HorseBehaviour {
		public HorseTag slipperyTag;

		/// <summary>
		/// A contact whose normal has a dot product with up above this value, and which is not
		/// slippery, is taken as the whole ground normal; for example, 0.9 admits surfaces tilted
		/// less than about 25.8 degrees.
		/// </summary>
		public float ignoreSlopesWhenFlatDot;
		public int stayWalkableFrames;
		[Tooltip("Use surface normal instead of hit normals. Improves accuracy on edges, but can be expensive. Should only be used on players.")]
		public bool useAccurateNormals;

		public event Action OnTouchedGround;

		private ControllerColliderHit latestHit;
		private List<ControllerColliderHit> hits;
		private CharacterController controller;
		private int walkableFramesRemaining;

		public bool OnWalkable { get; private set; }
		public bool OnSlippery { get; private set; }

		public Vector3 SlopeDirection { get; private set; }
		public Vector3 SlopeNormal { get; private set; }
		public Vector3[] SlopeNormals { get; private set; }
		public float SlopeAngle { get; private set; }
		public Vector3 ForwardSlopeDirection { get; private set; }
		public float ForwardSlopeAngle { get; private set; }

		private void Start() {
			hits = new List<ControllerColliderHit>();
			controller = GetComponent<CharacterController>();
		}

		private void Update() {
			if (hits.Count == 0) {
				// Counts down once per frame without contact; the ground state is reset only when
				// the counter reaches zero, so short gaps in contact do not drop OnWalkable.
				if (walkableFramesRemaining == 0) {
					OnWalkable = false;
					OnSlippery = false;
					SlopeDirection = transform.forward;
					SlopeNormal = Vector3.up;
					SlopeAngle = 0f;
					ForwardSlopeAngle = 0f;
					latestHit = null;
				} else {
					walkableFramesRemaining--;
				}
				return;
			}
			// Any contact refills the grace counter.
			walkableFramesRemaining = stayWalkableFrames;
			TestSlidable();
			TestTags();

			// Contacts are consumed once, so the next Update only sees contacts reported after
			// this point.
			latestHit = null;
			hits.Clear();

			bool wasWalkable = OnWalkable;
			// Requires both a slope below slopeLimit and a collision on the sides or below from
			// the last Move; a collision only from above never counts.
			OnWalkable = SlopeAngle < controller.slopeLimit && (controller.collisionFlags & (CollisionFlags.Sides | CollisionFlags.Below)) > 0;
			if (!wasWalkable && OnWalkable && OnTouchedGround != null) {
				OnTouchedGround();
			}
		}

		private void TestSlidable() {
			Vector3 sum = Vector3.zero;
			SlopeNormals = new Vector3[hits.Count];
			for (int i = 0; i < hits.Count; i++) {
				ControllerColliderHit hit = hits[i];
				Vector3 normal;
				bool slippery = false;
				if(hit.collider != null && hit.collider.gameObject != null && hit.gameObject.HasHorseTag(slipperyTag)) {
                	slippery = true;
					SlipperySurface surface = hit.gameObject.GetComponent<SlipperySurface>();
					normal = surface == null ? GetNormal(hit) : surface.Normal;

				} else {
					normal = GetNormal(hit);
				}

				if (hit.collider is SphereCollider) {
					normal = -normal;
				}

				// The first flat, non-slippery contact replaces everything summed so far and ends
				// the loop, so SlopeNormals is not written for it or for any later contact.
				if (Vector3.Dot(normal, Vector3.up) > ignoreSlopesWhenFlatDot && !slippery) {
					sum = normal;
					break;
				}

				sum += normal;
				SlopeNormals[i] = normal;

			}

			sum.Normalize();
			SlopeNormal = sum;

			// Crossing the normal with down, then crossing the result with the normal, gives the
			// downhill direction along the surface. For a normal of (0.6, 0.8, 0), aside is (0, 0,
			// -0.6) and SlopeDirection is (0.48, -0.36, 0): it points down toward +x, has length
			// 0.6, and SlopeAngle is about 36.9 degrees. On flat ground the direction is zero.
			Vector3 aside = Vector3.Cross(sum, Vector3.down);
			SlopeDirection = Vector3.Cross(aside, sum);
			SlopeAngle = Vector3.Angle(SlopeNormal, Vector3.up);

			ForwardSlopeDirection = Vector3.ProjectOnPlane(transform.forward, SlopeNormal).normalized;
			// Positive when facing uphill. Facing straight down the slope above, the projected
			// forward is (0.8, -0.6, 0), which is 126.9 degrees from up, giving -36.9.
			ForwardSlopeAngle = (Vector3.Angle(ForwardSlopeDirection, Vector3.up) - 90f) * -1f;
		}

		private Vector3 GetNormal(ControllerColliderHit hit) {
			// Casts from the controller center toward the contact point, 5 percent past it and
			// only on the hit object's layer, and takes the surface normal from the same collider;
			// if that ray misses, it falls back to the controller's contact normal.
			if (useAccurateNormals) {
				Vector3 start = transform.position + controller.center;
				Vector3 direction = hit.point - start;
				foreach (RaycastHit inverseCast in Physics.RaycastAll(start, direction, direction.magnitude * 1.05f, 1 <<  hit.gameObject.layer)) {
					if (inverseCast.collider == hit.collider) {
						return inverseCast.normal;
					}
				}
			} 
			return hit.normal;
		}

		private void TestTags() {
			OnSlippery = false;

			// OnSlippery ends true only if every contact carries the slippery tag; the first
			// untagged contact sets it false and stops the loop.
			foreach (ControllerColliderHit hit in hits) {
				if (hit.gameObject.HasHorseTag(slipperyTag)) {
					OnSlippery = true;
				} else {
					OnSlippery = false;
					break;
				}
			}
		}

		private void OnControllerColliderHit(ControllerColliderHit hit) {

			// Drops a contact that repeats one already collected since the last Update.
			for (int i = 0; i < hits.Count; i++) {
				if (Similar(hit, hits[i])) {
					return;
				}
			}

			latestHit = hit;
			hits.Add(hit);
		}

		private bool Similar(ControllerColliderHit a, ControllerColliderHit b) {
			if (a == null || b == null) {
				return false;
			}
			if (a.collider != b.collider) {
				return false;
			}
			// The same collider with normals within about 8.1 degrees counts as one contact.
			return Vector3.Dot(a.normal, b.normal) > 0.99f;
		}
	}
}
