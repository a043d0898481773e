/*
 * Rotates the object toward the main camera from a coroutine started in OnEnable, repeating every
 * updatePeriod seconds while the object stays active in the hierarchy. GetLookAt replaces one
 * coordinate of the camera position with the object's own, so the object turns only about the
 * chosen axis, and offset is applied as an extra local rotation after each LookAt.
 */
using System;
using System.Collections;
using Assets.Scripts.Inspector;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Environment
{
	[MonoDoc("Sprite, not a billboard!")]
	public class Billboard : HorseBehaviour
	{
		[Tooltip("Time in seconds to update the sprite. 0 is every frame.")]
		public float updatePeriod = 1f;
		public BillboardMode mode = BillboardMode.Y_AXIS;
		public Vector3 offset;
		
		private Transform target;

		private void OnEnable()
		{
			target = Camera.main?.transform;
			if (target != null)
			{
				StartCoroutine(FaceCamera());
			}
		}

		private IEnumerator FaceCamera()
		{
			// The wait is built once from updatePeriod when the coroutine starts, so later changes
			// to updatePeriod take effect only after the object is enabled again.
			var wait = new WaitForSeconds(updatePeriod);
			
			while (gameObject.activeInHierarchy)
			{
				transform.LookAt(GetLookAt(), transform.parent != null ? transform.parent.up : Vector3.up);
				transform.Rotate(offset);
				yield return wait;
			}
		}

		private Vector3 GetLookAt()
		{
			var position = target.position;
			var myPosition = transform.position;

			switch (mode)
			{
					case BillboardMode.X_AXIS:
						// Example: camera at (5,2,3) and object at (1,0,0) give the look point
						// (1,2,3), so the object never yaws toward the camera's x.
						return new Vector3(myPosition.x, position.y, position.z);
					case BillboardMode.Y_AXIS:
						return new Vector3(position.x, myPosition.y, position.z);
					case BillboardMode.Z_AXIS:
						return new Vector3(position.x, position.y, myPosition.z);
					case BillboardMode.ALL_AXIS:
						return target.position;
					default:
						throw new ArgumentOutOfRangeException();
			}
		}
	}
}
