/*
 * Flow nodes that cast a spell binding in a single call. They begin the cast either at a world
 * position or toward a direction and end it straight away.
 */
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.Spells;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Attacking
{
	[Category("Character/Attacking/Magic")]
	public class CastAtPosition : CallableActionNode<Magic, Vector3, SpellBinding>
	{
		public override void Invoke(Magic magic, Vector3 target, SpellBinding binding)
		{
			magic.CastBeginPosition(binding, target, false);
			magic.CastEnd(binding);
		}
	}
	
	[Category("Character/Attacking/Magic")]
	public class CastInDirection : CallableActionNode<Magic, Vector3, SpellBinding>
	{
		public override void Invoke(Magic magic, Vector3 direction, SpellBinding binding)
		{
			// The direction is passed as a function that returns the captured value, so the cast
			// uses the direction given to this call.
			magic.CastBeginDirection(binding, () => direction, false);
			magic.CastEnd(binding);
		}
	}
}
