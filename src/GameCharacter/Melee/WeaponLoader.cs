/*
 * Builds a character's melee weapon in Awake. It instantiates the prefab, hands its slash effect
 * and transform to the sibling MeleeEffects and MeleeSystem, makes it follow mountPoint under
 * parent, and names this object as the weapon's cause.
 */
using Assets.Scripts.Application.Logging;
using Assets.Scripts.GameCharacter.Melee.MeleeActions;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.GameCharacter.Melee {
	[MonoDoc("Instantiates and loads a melee weapon for a character.")]
	[RequireComponent(typeof(MeleeEffects))]
	[RequireComponent(typeof(MeleeSystem))]
	public class WeaponLoader : HorseLibs.HorseBehaviour {
		public GameObject weaponPrefab;
		public Transform mountPoint;
		public Transform parent;

		protected override void Awake() {
			GameObject weapon = Instantiate(weaponPrefab);
			if (weapon == null) {
				Logger.Info("Unable to instantiate " + weaponPrefab + " as GameObject");
				return;
			}
			WeaponPartGetter getter = weapon.GetComponent<WeaponPartGetter>();
			GetComponent<MeleeEffects>().slashEffectObject = getter.slashEffectObject;
			GetComponent<MeleeSystem>().weaponObject = weapon.transform;
			weapon.GetComponent<FollowTransform>().target = mountPoint;
			weapon.transform.parent = parent;

			MeleeWeapon mw = weapon.GetComponent<MeleeWeapon>();
			CharacterFilter filter = mw.offensiveFilter;
			// Running in Awake sets causeGameObject before MeleeWeapon.Start reads it to find the
			// aim target.
			mw.causeGameObject = gameObject;
			// Appends this object's Character to SpecificCharactersNot on the filter read from the
			// weapon.
			filter.SpecificCharactersNot = filter.SpecificCharactersNot.Append(GetComponent<Character>());
		}
	}
}
