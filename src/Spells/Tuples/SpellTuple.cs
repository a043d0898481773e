using System;
using UnityEngine;
using Assets.Scripts.Spells;

namespace Assets.Scripts.Spells.Tuples
{
	/// <summary>
	/// A spell made of a primary and a secondary element plus its binding.
	/// </summary>
	[Serializable]
	public class SpellTuple
	{
		public SpellTuple(Element primaryElement, Element secondaryElement, SpellBinding binding)
		{
			PrimaryElement = primaryElement;
			SecondaryElement = secondaryElement;
			Binding = binding;
		}

		public SpellBinding Binding;
		public Element PrimaryElement;
		public Element SecondaryElement;

		/// <summary>
		/// When the secondary is the null element, the primary's solo slot is used; otherwise its
		/// primary slot is used.
		/// </summary>
		public PrimarySlot GetMainPrimary()
		{
			if (SecondaryElement.IsNullElement)
			{
				return PrimaryElement.solo;
			}
			return PrimaryElement.primary;
		}
	}
}
