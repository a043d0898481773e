/*
 * Runs Unity physics queries along the straight segment between two points, optionally ordered
 * nearest hit first, and finds the colliders overlapping a box or sphere collider's shape. The
 * linecast and spherecast helpers turn the two points into a direction through CreateRay and use
 * the segment length as the maximum distance, then pass the hits through Sort if asked.
 * FindClosest returns a lazily ordered sequence rather than an array. No state is kept between
 * calls.
 */
using System;
using System.Linq;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Utilities
{
	public static class ExtraPhysics
	{
		/// <summary>
		/// Physics.RaycastAll does not promise any order for its hits, so sort must be true when
		/// the caller needs the nearest hit first.
		/// </summary>
		public static RaycastHit[] LinecastAll(Vector3 start, Vector3 end, bool sort)
		{
			Vector3 ray      = CreateRay(start, end);
			var     distance = Vector3.Distance(start, end);

			// The distance cap stops the cast at end, so colliders past the segment are never
			// returned; start (0,0,0) and end (3,4,0) give a 5 unit cast.
			RaycastHit[] hits = Physics.RaycastAll(start, ray, distance);
			if (sort)
				hits = Sort(hits);

			return hits;
		}

		public static RaycastHit[] LinecastAll(Vector3 start, Vector3 end, LayerMask layerMask, bool sort)
		{
			Vector3 ray      = CreateRay(start, end);
			var     distance = Vector3.Distance(start, end);

			RaycastHit[] hits = Physics.RaycastAll(start, ray, distance, layerMask);
			if (sort)
				hits = Sort(hits);

			return hits;
		}

		public static RaycastHit[] SphereCastAll(Vector3 start, Vector3 end, float radius, LayerMask layerMask,
		                                         bool      sort)
		{
			// The Ray constructor normalizes the direction, so the cast length comes only from
			// distance.
			var ray      = new Ray(start, CreateRay(start, end));
			var distance = Vector3.Distance(start, end);

			RaycastHit[] hits = Physics.SphereCastAll(ray, radius, distance, layerMask);
			if (sort)
				hits = Sort(hits);

			return hits;
		}

		public static IOrderedEnumerable<Collider> FindClosest(Vector3 position, float radius, LayerMask layerMask)
		{
			Collider[] nearby = Physics.OverlapSphere(position, radius, layerMask);
			// OrderBy is deferred, so the distances are measured when the result is enumerated.
			// Squared distance keeps the same order without a square root, and a collider whose
			// bounds contain position scores zero and comes first.
			return nearby.OrderBy(c => (c.ClosestPointOnBounds(position) - position).sqrMagnitude);
		}

		private static Vector3 CreateRay(Vector3 start, Vector3 end)
		{
			return end - start;
		}

		private static RaycastHit[] Sort(RaycastHit[] unsorted)
		{
			// Returns a new array ordered by ascending hit distance. OrderBy is stable, so hits at
			// equal distance keep their input order.
			return unsorted.OrderBy(h => h.distance).ToArray();
		}

		/// <summary>
		/// Returns the colliders overlapping the given box or sphere collider, moved by offset and scaled by size.
		/// </summary>
		/// <param name="collider"></param>
		/// <param name="offset"></param>
		/// <param name="mask"></param>
		/// <param name="size"></param>
		/// <returns></returns>
		public static Collider[] OverlapCollider(this Collider collider, Vector3 offset, LayerMask mask, float size)
		{
			var boxCollider = collider as BoxCollider;
			if (boxCollider != null)
			{
				// The box centre is moved into world space and then shifted by offset. OverlapBox
				// takes half extents, so the world size is halved: a size of (2,2,2) at scale 1
				// with size 1 gives half extents (1,1,1), and size 2 doubles them.
				return Physics.OverlapBox(boxCollider.transform.TransformPoint(boxCollider.center) + offset,
				                          Vector3.Scale(boxCollider.size, boxCollider.transform.lossyScale) * size / 2,
				                          boxCollider.transform.rotation, mask);
			}

			var sphereCollider = collider as SphereCollider;
			if (sphereCollider != null)
			{
				// The radius is scaled only by size and not by the transform's scale, unlike the
				// box branch.
				return Physics.OverlapSphere(
					sphereCollider.transform.TransformPoint(sphereCollider.center) + offset,
					sphereCollider.radius * size, mask);
			}

			// Every collider type other than box or sphere ends here, with the type name as the
			// message.
			throw new NotImplementedException(collider.GetType().Name);
		}
	}
}
