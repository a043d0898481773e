/*
 * Flow nodes that drive a spear-wielding character through components on its object. The draw
 * nodes draw the spear toward a target through SpearHandler and enable either the stabber or the
 * thrower. SpearStab and SpearThrow then attack through those components. SpearRetract puts the
 * spear away and disables the stabber, the thrower and any child SphereCastStriker.
 */
using Assets.Scripts.CharacterScripts.Spear;
using Assets.Scripts.GameCharacter.Attacking;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Attacking
{
	[Category("Character/Attacking/Spear")]
	public class SpearDrawStab : CallableActionNode<GameObject, GameObject>
	{
		public override void Invoke(GameObject self, GameObject target)
		{
			var model = self.GetComponent<SpearHandler>();
			var stabber = self.GetComponent<SpearStabber>();
			
			model.Draw(target);
			stabber.enabled = true;
			// The stabber is enabled before a new stab starts, so each draw begins a fresh stab.
			stabber.StartNewStab();
		}
	}
	
	[Category("Character/Attacking/Spear")]
	public class SpearDrawThrow : CallableActionNode<GameObject, GameObject>
	{
		public override void Invoke(GameObject self, GameObject target)
		{
			var model = self.GetComponent<SpearHandler>();
			var thrower = self.GetComponent<SpearThrower>();
			
			model.Draw(target);
			thrower.enabled = true;
		}
	}
	
	[Category("Character/Attacking/Spear")]
	public class SpearRetract : CallableActionNode<GameObject>
	{
		public override void Invoke(GameObject self)
		{
			var model = self.GetComponent<SpearHandler>();
			var thrower = self.GetComponent<SpearThrower>();
			var stabber = self.GetComponent<SpearStabber>();
			var strikerCast = self.GetComponentInChildren<SphereCastStriker>();
			
			model.Retract();

			// Retract checks each attack component for null, so it works on characters that carry
			// only one of them, whereas the draw nodes use their components without checks.
			if (stabber != null)
			{
				stabber.enabled = false;
			}

			if (thrower != null)
			{
				thrower.enabled = false;
			}

			if (strikerCast != null)
			{
				strikerCast.enabled = false;
			}
		}
	}
	
	[Category("Character/Attacking/Spear")]
	public class SpearThrow : CallableActionNode<GameObject>
	{
		public override void Invoke(GameObject self)
		{
			self.GetComponent<SpearThrower>().Throw();
		}
	}
	
	[Category("Character/Attacking/Spear")]
	public class SpearStab : CallableActionNode<GameObject>
	{
		public override void Invoke(GameObject self)
		{
			self.GetComponent<SpearStabber>().Stab();
		}
	}
}
