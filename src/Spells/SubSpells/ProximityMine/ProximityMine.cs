/*
 * Places pooled proximity mines a fixed distance in front of the caster. SpellStart must run
 * before casting. It sizes the pool by maxContinuousTime and gives each mine the sensor filter as
 * its strike test, child-spell casting as its effect, and its lifetime, use count and cast
 * interval. CastBegin takes one mine from the pool per cast, and Destroy releases the pool.
 */
using Assets.Scripts.Effects;
using Assets.Scripts.Spells;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.ProximityMine
{
    public class ProximityMine : SubSpell
    {
        public GameObject minePrefab;
        public Assets.Scripts.GameCharacter.Vitals.TeamDamage.CharacterFilter sensorFilter;
        public float offset;
        public int maxUses;
        public float castInterval;
        private Pool<ProximityMineController> minePool;

        public override void SpellStart()
        {
            base.SpellStart();
            // The pool is labelled with this GameObject's name.
            minePool = new Pool<ProximityMineController>(properties.poolUpdateTime, true, name);
            // Each mine stays out for up to maxContinuousTime, so that duration sizes the pool.
            int poolSize = EstimatePoolSize(properties.maxContinuousTime);
            for (int i = 0; i < poolSize; i++)
            {
                minePool.AddObject(CreateMine());
            }
        }

        protected override bool CastBegin()
        {
            base.CastBegin();
            Dependencies.Events.Flash();
            // The mine is placed offset units along the cast direction, read once so the position
            // and facing share one random aim; a zero direction leaves it at the caster's position.
            Vector3 direction = Direction;
            Vector3 position = Position + direction.normalized * offset;
            minePool.LoadActiveObject(position, direction);
            return true;
        }

        private ProximityMineController CreateMine()
        {
            ProximityMineController mine = minePrefab.CreateInstance<ProximityMineController>(true);
            // Triggering uses the character filter's Matches rather than the spell's layer mask.
            mine.CanStrike = sensorFilter.Matches;
            mine.CastChild = CastChildSpell;
            mine.MaxLifetime = properties.maxContinuousTime;
            mine.Properties = properties;
            mine.MaxUses = maxUses;
            mine.CastInterval = castInterval;
            return mine;
        }

        protected override object GetEditorPropertyFilter()
        {
            return new { properties.poolSizeMultiplier, properties.poolUpdateTime, properties.range, properties.layerMask, properties.cooldown, properties.maxContinuousTime };
        }

        public override void Destroy()
        {
            base.Destroy();
            minePool.Destroy();
        }
    }
}
