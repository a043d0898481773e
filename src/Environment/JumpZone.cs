/*
 * Links two trigger transforms so that a character standing in one can compute a jump toward the
 * other. GetJumpTo picks the opposite trigger. GetJumpTargetDelta finds where the character's ray
 * passes closest to a line along that trigger's local x extent, and returns the offset from the
 * character to that point scaled by distanceMultiplier. Gizmos draw the nav and trigger boxes in
 * the zone's local space.
 */
using System;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.Environment
{
	[ExecuteInEditMode]
	public class JumpZone : HorseBehaviour
	{
		[SerializeField] private Transform triggerA;
		[SerializeField] private Transform triggerB;
		[SerializeField] private Transform nav;
		[SerializeField] private float distanceMultiplier = 1.0f;
		[SerializeField] private float directionDot = 0.25f;

		public bool GetJumpTargetDelta(Transform from, Ray character, out Vector3 jumpDelta)
		{
			var jumpTo = GetJumpTo(from);

			// The line starts at the +x edge of the target trigger and runs back across its full
			// width along -right.
			var lookStart = jumpTo.position + jumpTo.right * jumpTo.localScale.x * 0.5f;
			var lookDir = -jumpTo.right * jumpTo.localScale.x;

			jumpDelta = Vector3.zero;
				
			if (!GameMath.ClosestPointsOnTwoLines(out var closestPointTo, out var closestPointFrom, 
				    character.origin, character.direction, lookStart, lookDir))
			{
				return false;
			}
				
			var jumpDirection = (closestPointFrom - character.origin) * distanceMultiplier;
			jumpDelta = jumpDirection;

			// The check uses the unnormalized delta, so the jump is accepted only when the delta
			// is long enough and points enough along the character's direction to exceed
			// directionDot. Targets behind the character or very close fail.
			return Vector3.Dot(jumpDirection, character.direction) > directionDot;
		}

		public Transform GetJumpTo(Transform from)
		{
			if (from == triggerA)
			{
				return triggerB;
			}
			else if (from == triggerB)
			{
				return triggerA;
			}
			else
			{
				throw new Exception($"From did not match any trigger! {from}");
			}
		}
		
		private void OnDrawGizmos()
		{
			Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);

			if (nav != null)
			{
				Gizmos.color = new Color(0, 1, 0, 0.4f);
				Gizmos.DrawCube(nav.localPosition, nav.localScale);
			}
			
			Gizmos.color = new Color(1, 0, 0, 0.4f);
			if (triggerA != null)
			{
				Gizmos.DrawCube(triggerA.localPosition, triggerA.localScale);
			}
			if (triggerB != null)
			{
				Gizmos.DrawCube(triggerB.localPosition, triggerB.localScale);
			}
		}
	}
}
