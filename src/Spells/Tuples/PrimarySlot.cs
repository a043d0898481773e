/*
 * Holds a primary sub-spell and clones it, so each user works on its own copy of the asset's
 * state.
 */
using System;

using Object = UnityEngine.Object;
using Assets.Scripts.Spells;

namespace Assets.Scripts.Spells.Tuples
{
	[Serializable]
	public class PrimarySlot
	{
		public SubSpell subSpell;

		public PrimarySlot Instantiate()
		{
			return new PrimarySlot
			{
				subSpell = Object.Instantiate(subSpell),
			};
		}
	}
}
