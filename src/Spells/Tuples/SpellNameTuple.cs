/*
 * A pair of element names, primary and secondary, stored as plain strings set in the constructor.
 */
using System;

namespace Assets.Scripts.Spells.Tuples
{
	[Serializable]
	public class SpellNameTuple
	{
		public SpellNameTuple(string primaryElement, string secondaryElement)
		{
			PrimaryElement = primaryElement;
			SecondaryElement = secondaryElement;
		}

		public string PrimaryElement { get; set; }
		public string SecondaryElement { get; set; }
	}
}
