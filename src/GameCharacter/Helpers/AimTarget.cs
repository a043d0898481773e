/*
 * Marks a point on a character; MeleeWeapon uses one found under its attacker as the origin of its
 * obstacle check.
 */
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Helpers {
	public class AimTarget : HorseLibs.HorseBehaviour {
		[Tooltip("If several aim targets are visible, the one with the highest number priority will be chosen")]
		public int Priority;
	}
}
