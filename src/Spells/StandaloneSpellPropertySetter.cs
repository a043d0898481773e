/*
 * On wake, passes the referenced sub-spell's properties to a ProjectileController on the same
 * object; if there is none, nothing is set.
 */
using UnityEngine;

using Assets.Scripts.HorseLibs;
using Assets.Scripts.Spells.SubSpells.Projectile;

namespace Assets.Scripts.Spells
{
	public class StandaloneSpellPropertySetter : HorseBehaviour
	{
		[SerializeField]
		private SubSpell spell;

		protected override void Awake()
		{
			base.Awake();

			var properties = spell.properties;
			var projectile = GetComponent<ProjectileController>();
			if (projectile != null) projectile.Properties = properties;
		}
	}
}
