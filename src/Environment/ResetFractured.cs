/*
 * Resets each Fracture under this object, including inactive ones, and can optionally refill the
 * health of the Character on each fractured object.
 */
using System;
using Assets.Scripts.Environment.Fracture;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Environment
{
	public class ResetFractured : HorseBehaviour
	{
		[SerializeField] private bool restoreCharacters = false;

		public void Trigger()
		{
			var fractures = GetComponentsInChildren<Fracture.Fracture>(true);

			foreach (var fracture in fractures)
			{
				// Each reset is wrapped so that a failure, such as a missing Character when
				// restoreCharacters is set, is logged against that object and the loop goes on
				// with the rest.
				try
				{
					fracture.ResetFracture();
					if (restoreCharacters)
					{
						fracture.GetComponent<Character>().SetToMaxHealth();
					}
				}
				catch (Exception e)
				{
					Debug.LogError($"Failed resetting {fracture}: {e}", fracture.gameObject);
				}
			}
		}
	}
}
