/*
 * Returns the world position of the first AimTarget found on the given object or its children.
 */
using Assets.Scripts.GameCharacter.Helpers;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Attacking
{
	[Category("Character/Attacking")]
	public class GetAimTarget : FlowCanvas.Nodes.PureFunctionNode<Vector3, GameObject>
	{
		public override Vector3 Invoke(GameObject target)
		{
			return target.GetComponentInChildren<AimTarget>().transform.position;
		}
	}
}
