/*
 * Places sphere markers in the scene and thins a collider array, such as overlap results, so that
 * each character keeps at most one collider. CullRedundantColliders identifies the owning
 * character through the CharacterHitBox component. When a sort comparison is given, it asks
 * CullColidersNotFromCharacter for all of that character's colliders and picks one.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Utilities
{
	public static class GameObjectUtilities
	{
		public static GameObject CreateMarker(Vector3 position, string name = "Marker")
		{
			var marker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			// The marker's collider is turned off so it does not block physics queries or
			// collisions.
			marker.GetComponent<Collider>().enabled = false;
			marker.transform.position               = position;
			marker.name                             = name;
			return marker;
		}

		/// <summary>
		/// Returns a cull rule...should return true if you want it to be included in the array.
		/// </summary>
		/// <param name="colliders"></param>
		/// <returns></returns>
		public delegate bool ColliderCullRules(Collider colliders);

		/// <summary>
		/// Output follows the order in which colliders first appear in the input. Colliders without
		/// a CharacterHitBox that has an entity are always kept once they pass extraCullRules. The
		/// sort branch gathers the character's colliders from the whole input, including any that
		/// extraCullRules would reject.
		/// </summary>
		public static Collider[] CullRedundantColliders(Collider[]        colliders,
		                                                ColliderCullRules extraCullRules = null, Comparison<Collider> extraSortRules = null)
		{
			List<ICharacter> ids        = new List<ICharacter>();
			List<Collider>    cols       = new List<Collider>();
			foreach (var c in colliders)
			{
				if (extraCullRules == null || extraCullRules.Invoke(c))
				{
					//If its part of a monster or character
					if (c.GetComponent<CharacterHitBox>() != null && c.GetComponent<CharacterHitBox>().GetEntity() != null)
					{
						ICharacter character = c.GetComponent<CharacterHitBox>().GetEntity();
						//If we haven't added it to the list yet
						if (!ids.Contains(character))
						{
							//If there are extra rules to sort between multiple entities, use those. Otherwise, just add it to the list (culling any other from the same monster or character).
							if (extraSortRules != null)
							{
								var list = CullColidersNotFromCharacter(colliders, character);
								list.Sort(extraSortRules);
								// Takes the collider that sorts last under the comparison. The
								// list is never empty, because it contains c itself.
								cols.Add(list[list.Count - 1]);
								ids.Add(character);
							}
							else
							{
								cols.Add(c);
								ids.Add(character);
							}
						}
						else //If we have added it to the list yet, continue
						{
							continue;
						}
					}
					else //Object is not from monster or character, add it to the list always.
					{
						cols.Add(c);
					}
				}
			}
			return cols.ToArray();
		}

		public static List<Collider> CullColidersNotFromCharacter(Collider[] colliders,    ICharacter character)
		{
			List<Collider> newCols = new List<Collider>();

			foreach (var c in colliders)
			{
				// The entity is compared by reference, so only colliders whose hit box returns
				// this exact character are kept.
				if (c.GetComponent<CharacterHitBox>() != null && c.GetComponent<CharacterHitBox>().GetEntity() == character)
				{
					newCols.Add(c);
				}
			}
			return newCols;
		}
	}
}
