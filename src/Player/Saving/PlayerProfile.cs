/*
 * One player's save data, marked for Newtonsoft JSON: an id, a name, a description, owned element
 * names and indexed spell slots. Initialize builds one with empty lists, whereas the private
 * constructor leaves both lists null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Tuples;
using Newtonsoft.Json;

namespace Assets.Scripts.Player.Saving
{
	[Serializable]
	public class PlayerProfile
	{
		[JsonProperty]
		public int ID { get; set; }

		[JsonProperty]
		public string Name { get; set; }

		[JsonProperty]
		public string Description { get; set; }

		[JsonProperty]
		public List<string> AcquiredElements { get; private set; }

		[JsonProperty]
		public List<SpellNameTuple> Spells { get; private set; }

		public override string ToString()
		{
			return this.ID + " - " + this.Name + " (" + this.Description + ")";
		}

		private PlayerProfile()
		{

		}

		public static PlayerProfile Initialize()
		{
			return new PlayerProfile()
			{
				AcquiredElements = new List<string>(),
				Spells = new List<SpellNameTuple>()
			};
		}

		public void SetSpell(int id, SpellNameTuple spell)
		{
			// Pads with "Null" placeholder tuples up to the index; for example, with Count 1 and
			// id 3, slots 1–3 are added and then slot 3 is overwritten.
			while (id >= Spells.Count)
			{
				Spells.Add(new SpellNameTuple("Null", "Null"));
			}

			Spells[id] = spell;
		}

		public bool HasElement(Element e)
		{
			return AcquiredElements.Contains(e.elementName);
		}

		public bool HasElement(string elementName)
		{
			return AcquiredElements.Contains(elementName);
		}
	}
}
