/*
 * Flow nodes that yaw a transform toward a target position. DirectSteeringRotation steps the yaw
 * at a fixed rate. SteeringRotation keeps an angular velocity that grows with the remaining angle
 * and is damped on each call, so the turn can overshoot and then settle.
 */
using Assets.Scripts.Utilities;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Locomotion
{
	[Category("Character/Locomotion")]
	public class DirectSteeringRotation : CallableActionNode<Transform, Vector3, float>
	{
		public override void Invoke(Transform self, Vector3 target, float rotationSpeed)
		{
			var targetRotation = GameMath.FlatAngleToPosition(self.position, target);
			
			var eulerAngles = self.eulerAngles;
			var y = eulerAngles.y;
			y = Mathf.MoveTowardsAngle(y, targetRotation, rotationSpeed * Time.deltaTime);
			self.eulerAngles = new Vector3(eulerAngles.x, y, eulerAngles.z);
		}
	}
	
	
	[Category("Character/Locomotion")]
	public class SteeringRotation : CallableActionNode<Transform, Vector3, float, float, float>
	{
		private float angularVelocity;
		
		protected override void OnRegisterPorts(FlowNode node)
		{
			base.OnRegisterPorts(node);
			// Extra flow input that sets the stored angular velocity back to zero.
			node.AddFlowInput("Reset Velocity", f => angularVelocity = 0);
		}

		public override void Invoke(Transform self, Vector3 target, float rotationSpeed, float reactionSpeed, float reactionDamp)
		{
			var currentRotation = self.eulerAngles.y;
			var targetRotation = GameMath.FlatAngleToPosition(self.position, target);
			var rotateTowards = Mathf.DeltaAngle(currentRotation, targetRotation);

			var eulerAngles = self.eulerAngles;
			var y = eulerAngles.y;

			// Example: with the target 90 degrees away, a reactionSpeed of 2 and a deltaTime of
			// 0.1, the velocity gains 18. A reactionDamp of 5 then lerps it halfway back toward
			// zero.
			angularVelocity += rotateTowards * reactionSpeed * Time.deltaTime;
			angularVelocity = Mathf.Lerp(angularVelocity, 0, Time.deltaTime * reactionDamp);

			// The velocity persists in the node between calls, so each instance of the node keeps
			// one turning state for whatever transform it steers.
			y += angularVelocity * rotationSpeed * Time.deltaTime;
			
			self.eulerAngles = new Vector3(eulerAngles.x, y, eulerAngles.z);
		}
	}
}
