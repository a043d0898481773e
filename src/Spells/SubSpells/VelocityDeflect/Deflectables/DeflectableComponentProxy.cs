/*
 * Forwards a deflect to every Deflectable component on another object, passing the same force to
 * each.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.VelocityDeflect.Deflectables
{
	public class DeflectableComponentProxy : HorseBehaviour, Deflectable
	{
		[SerializeField]
		private GameObject target;

		public void Deflect(Vector3 force)
		{
			Deflectable[] deflectables = target.GetComponents<Deflectable>();
			foreach (var deflectable in deflectables)
			{
				deflectable.Deflect(force);
			}
		}
	}
}
