using System;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Environment
{
	/// <summary>
	/// A surface which can be slipped on based on gravity and normal direction.
	/// </summary>
	public class SlipperySurface : HorseBehaviour
	{
		[SerializeField] private Vector3 relativeNormal = Vector3.up;

		/// <summary>
		/// The world-space normal follows the object's rotation.
		/// </summary>
		public Vector3 Normal => transform.rotation * relativeNormal;

		private void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(transform.position, 0.25f);
			Gizmos.DrawLine(transform.position, transform.position + Normal * 5);
		}

		protected override void OnValidate()
		{
			base.OnValidate();
			// Kept at unit length so Normal can be used as a direction.
			relativeNormal = relativeNormal.normalized;
		}
	}
}
