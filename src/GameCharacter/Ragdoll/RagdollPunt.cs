/*
 * Knocks a ragdoll along a strike. Punt wakes StopRagdollWhenStill if one is present, then sets
 * every body that was non-kinematic at Start to the strike direction times strikeDirectionEffect.
 */
using System.Linq;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Ragdoll
{
	[MonoDoc("Allows ragdolls to be punted around when damaged. Top kek.")]
	public class RagdollPunt : HorseLibs.HorseBehaviour
	{
		public float strikeDirectionEffect = 10;
		private StopRagdollWhenStill sleeper;
		private Rigidbody[] bodies;

		private void Start()
		{
			sleeper = GetComponent<StopRagdollWhenStill>();
			bodies = GetComponentsInChildren<Rigidbody>()
				.Where(r => !r.isKinematic)
				.ToArray();
		}

		public void Punt(StrikeInfo strike)
		{
			if (sleeper)
			{
				sleeper.WakeUp();
			}

			foreach (var body in bodies)
			{
				// Direction is not normalized here, so its length also scales the push.
				body.velocity = strike.Direction * strikeDirectionEffect;
			}
		}
	}
}
