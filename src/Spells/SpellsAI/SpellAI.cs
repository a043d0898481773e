/*
 * Registers each spell listed in the inspector with the Magic component on the same object when
 * the object wakes; RequireComponent ensures that component is there.
 */
#pragma warning disable 0067 // Event is never used.

using Assets.Scripts.Spells.Tuples;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.HorseLibs;
using UnityEngine;
using Assets.Scripts.Utilities.Extensions;

namespace Assets.Scripts.Spells.SpellsAI
{
	[RequireComponent(typeof(Magic))]
	public class SpellAI : HorseBehaviour
	{
		public SpellTuple[] spells;

		private Magic magic;
		protected override void Awake()
		{
			magic = GetComponent<Magic>();

			spells.ForEach(spell => magic.AddSpell(spell));
		}
	}
}
