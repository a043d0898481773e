/*
 * Exposes the weapon prefab's slash effect transform, which WeaponLoader passes to MeleeEffects.
 */
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Melee {
	[MonoDoc("Used to ease the finding of parts")]
	public class WeaponPartGetter : HorseLibs.HorseBehaviour {
		public Transform slashEffectObject;
	}
}
