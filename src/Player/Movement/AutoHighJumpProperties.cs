/*
 * Inspector-serialized settings for a sphere cast (origin transform, layer mask, distance, radius)
 * plus an angle threshold for jumping towards an object.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Player.Movement
{
	[Serializable]
	public class AutoHighJumpProperties
	{
		public Transform sphereCastMountPoint;
		public LayerMask sphereCastLayerMask;
		public float sphereCastDistance = 5;
		public float sphereCastRadius = 0.5f;
		[Tooltip("Angle to be considered jumping towards an object")]
		public float angle = 80;
	}
}
