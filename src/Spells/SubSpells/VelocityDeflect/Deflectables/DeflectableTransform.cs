/*
 * Turns the object to face the force, keeping only the new heading.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using NodeCanvas.Framework;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.VelocityDeflect.Deflectables
{
	public class DeflectableTransform : HorseBehaviour, Deflectable
	{
		public void Deflect(Vector3 force)
		{
			Vector3 eulerAngles = transform.eulerAngles;
			transform.forward = force;

			// Writes the saved angles back with only y taken from the new facing, so pitch and
			// roll stay as before.
			transform.eulerAngles = eulerAngles.SetY(transform.eulerAngles.y);
		}
	}
}
