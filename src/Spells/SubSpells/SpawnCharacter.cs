/*
 * Spawns a character through a scene spawner at the spell's aimed position and direction on each
 * cast. SpellStart looks up the spawner from the scene reference once, so it must run before any
 * cast.
 */
using Assets.Scripts.Utilities.SceneReferences;
using UnityEngine;
using Assets.Scripts.Environment.Spawning;

namespace Assets.Scripts.Spells.SubSpells
{
	[CreateAssetMenu(menuName = "Data/Subspells/Spawn Character")]
	public class SpawnCharacter : SubSpell
	{
		public SceneReference spawnerRef;
		private Spawner spawner;

		public override void SpellStart()
		{
			base.SpellStart();

			spawner = SceneReferenceManager.Get(spawnerRef).GetComponent<Spawner>();
		}

		protected override bool CastBegin()
		{
			base.CastBegin();
			// Direction has accuracy spread and auto-aim applied, while Position is the cached
			// caster position.
			spawner.Spawn(Position, Direction);
			return true;
		}

        #region Editor

        protected override object GetEditorPropertyFilter()
        {
            return new
            {
                
            };
        }

        #endregion
    }
}
