/*
 * Latent flow node that turns a transform about its y axis toward a target position at speed
 * degrees per second, one step per frame, and finishes once it is within closeAngle degrees.
 */
using System.Collections;
using Assets.Scripts.Utilities;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Locomotion
{
	[Category("Character/Locomotion")]
	public class RotateTowards : LatentActionNode<Transform, Vector3, float, float>
	{
		public override IEnumerator Invoke(Transform self, Vector3 target, float speed, float closeAngle)
		{
			// The target angle is computed once, so neither self nor target is tracked if they
			// move during the turn.
			var targetRotation = GameMath.FlatAngleToPosition(self.position, target);

			// DeltaAngle gives the shortest signed difference, so the loop ends correctly across
			// the 0/360 wrap.
			while (Mathf.Abs(Mathf.DeltaAngle(self.eulerAngles.y, targetRotation)) > closeAngle)
			{
				var currentRotation = self.eulerAngles;
				var y = currentRotation.y;
				y = Mathf.MoveTowardsAngle(y, targetRotation, speed * Time.deltaTime);
				self.eulerAngles = new Vector3(currentRotation.x, y, currentRotation.z);
				yield return 0;
			}
		}
	}
}
