using System;
using Assets.Scripts.Environment.ObjectUsage;
using Assets.Scripts.Inspector;
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Building;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Player.Pickups
{
	/// <summary>
	/// Allows the player to acquire new elements that are added to their spell crafting element list
	/// </summary>
	[MonoDoc("Allows the player to acquire new elements that are added to their spell crafting element list")]
	[RequireComponent(typeof(UseableObject))]
	public class ElementPickup : HorseLibs.HorseBehaviour
	{
		public Element element;

		/// <summary>
		/// Whether the player can keep the element (false) or if it's temporary (true).
		/// </summary>
		public bool temporaryElement = false;

		private PlayerProfile profile;

		private void OnEnable()
		{
			profile = PlayerProfileManager.Instance.CurrentProfile;
			// Hides the pickup if the element is already owned.
			if (profile.AcquiredElements.Contains(element.elementName))
			{
				this.gameObject.SetActive(false);
			}
		}

		private void Start()
		{
			Image img = this.GetComponentInChildren<Image>();
			if (img != null)
			{
				img.sprite = element.icon;
			}
			GetComponent<UseableObject>().useVerb = "to grab the " + element.elementName + " Element";
		}
		
		public void Trigger()
		{
			if (temporaryElement)
			{
				throw new NotImplementedException("How the fuck to I make a temporary element? Somebody please program me.");
			}

			// No duplicate check here; OnEnable hiding the pickup is what keeps the same element
			// from being added twice.
			profile.AcquiredElements.Add(element.elementName);
			Application.Event.EventManager.Trigger(new ReloadElements());
			// Saved immediately so the grant survives a quit before any other save.
			PlayerProfileManager.Instance.SaveProfilesToDisk();
		}
	}
}
