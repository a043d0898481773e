/*
 * Adds a move along the mover's forward vector, scaled by the frame time, so speed is in units per
 * second when the node runs every frame.
 */
using Assets.Scripts.GameCharacter.Transformation;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Locomotion
{
	[Category("Character/Locomotion")]
	[Description("Moves a Character along their forward vector")]
	public class CharacterMoverMovement : CallableActionNode<CharacterMover, float>
	{
		public override void Invoke(CharacterMover mover, float speed)
		{
			// Example: a speed of 4 at a deltaTime of 0.02 adds a move of 0.08 units along forward
			// for that frame.
			mover.AddMove(mover.transform.forward * speed * Time.deltaTime);
		}
	}
}
