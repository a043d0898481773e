/*
 * Turns the object's forward vector gradually toward the direction it moved since the previous
 * frame, at a rate set by speed.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Environment
{
	public class FaceMovementDirection : HorseBehaviour
	{
		[SerializeField] private float speed;
		private Vector3 previousPosition;		
		
		protected override void Awake()
		{
			previousPosition = transform.position;
		}

		private void Update()
		{
			var direction = (transform.position - previousPosition).normalized;
			transform.forward = Vector3.Lerp(transform.forward, direction, Time.deltaTime * speed);
			// Storing the position after the turn means each frame compares against the last frame
			// only.
			previousPosition = transform.position;
		}
	}
}
