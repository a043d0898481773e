/*
 * When Set is called, replaces the current profile's acquired element names with the inspector
 * list, unless the component is disabled or the names already match. It then resets any spell
 * whose primary element, or non-"Null" secondary element, is no longer owned to "Null"/"Null", and
 * raises reload events for elements and then spells.
 */
using System;
using System.Linq;
using Assets.Scripts.Application.Event;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Building;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Player.Saving
{
	public class SetProfile : HorseBehaviour
	{
		[SerializeField] private Element[] acquired;

		private void Start()
		{

		}

		public void Set()
		{
			if (enabled == false)
			{
				return;
			}

			PlayerProfile playerProfile = PlayerProfileManager.Instance.CurrentProfile;

			// The match test checks that the counts are equal and that every owned name appears in
			// the list; for example, owned [Fire, Fire] against [Fire, Water] counts as a match
			// and returns.
			if (playerProfile.AcquiredElements.Count == acquired.Length)
			{
				if (playerProfile.AcquiredElements.All(el => acquired.Select(e => e.elementName).Contains(el)))
				{
					return;
				}
			}

			playerProfile.AcquiredElements.Clear();
			foreach (Element element in acquired)
			{
				playerProfile.AcquiredElements.Add(element.elementName);
			}

			foreach (Assets.Scripts.Spells.Tuples.SpellNameTuple spell in playerProfile.Spells)
			{
				if (!playerProfile.HasElement(spell.PrimaryElement))
				{
					spell.PrimaryElement = "Null";
					spell.SecondaryElement = "Null";
				}

				if ((spell.SecondaryElement != "Null") && !playerProfile.HasElement(spell.SecondaryElement))
				{
					spell.PrimaryElement = "Null";
					spell.SecondaryElement = "Null";
				}
			}

			// Raised only after both the element list and the spell slots are updated, so
			// listeners see a consistent profile.
			EventManager.Trigger(new ReloadElements());
			EventManager.Trigger(new ReloadSpells());
		}
	}
}
