/*
 * Holds a secondary sub-spell, its auto caster and an aim flag. Instantiate clones both assets and
 * copies the flag, so per-user state never touches the shared assets.
 */
using System;
using UnityEngine;

using Object = UnityEngine.Object;

namespace Assets.Scripts.Spells.Tuples
{
	[Serializable]
	public class SecondarySlot
	{
		public SubSpell subSpell;
		public AutoSpellCaster caster;
		[Tooltip("If false, the primary element can control secondary aim. If true, secondary aim will be the user's initial aim")]
		public bool userAimsSecondary;

		public SecondarySlot Instantiate()
		{
			return new SecondarySlot
			{
				subSpell = Object.Instantiate(subSpell),
				caster = Object.Instantiate(caster),
				userAimsSecondary = userAimsSecondary
			};
		}
	}
}
