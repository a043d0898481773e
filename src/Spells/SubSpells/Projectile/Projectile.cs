/*
 * Fires pooled projectiles and handles their hits and expiry. SpellStart must run before casting.
 * It sizes both pools by the flight time, range divided by speed, and gives each
 * ProjectileController the spell properties plus callbacks for striking, expiring and spawning
 * child spells. CastBegin takes countPerCast projectiles from the pool at the caster's position
 * and direction. A hit goes to ProjectileStrikeEntity, which plays the explosion, deals damage and
 * shakes the camera; expiry plays only the explosion and its sound. Destroy releases both pools.
 */
using Assets.Scripts.Effects;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Projectile
{
    public class Projectile : SubSpell
    {
        [Header("Prefabs")]
        public GameObject projectilePrefab;
        public GameObject explosionPrefab;

        [Header("Child sub-spell")]
        public float childPushDirection = 0.5f;

        [Space(15)]
        public float cameraShake;

        private Pool<ProjectileController> projectilePool;
        private Pool<ExploderController> explosionPool;

        public override void SpellStart()
        {
            base.SpellStart();

            projectilePool = new Pool<ProjectileController>(properties.poolUpdateTime, true, "Projectile");
            explosionPool = new Pool<ExploderController>(properties.poolUpdateTime, true, "Explosion");

            // Flight time sets the pool size; for example, range 30 at speed 15 gives 2 s in the
            // air.
            int poolSize = EstimatePoolSize(properties.range / properties.speed);

            for (int i = 0; i < poolSize; i++)
            {
                var explosion = explosionPrefab.CreateInstance<ExploderController>(false);
                explosionPool.AddObject(explosion);

                var projectile = projectilePrefab.CreateInstance<ProjectileController>(false);
                projectile.Properties = properties;
                projectile.Expire = Explode;
                projectile.CanStrike = CanStrikeObject;
                projectile.StrikeObject = ProjectileStrikeEntity;
                // The controller has already offset the spawn point; this moves it a further
                // childPushDirection units along the child's direction, which is 0.5 by default.
                projectile.CastChild = (position, direction) => CastChildSpell(position + direction * childPushDirection, direction);

                projectilePool.AddObject(projectile);
            }
        }

        protected override bool CastBegin()
        {
            base.CastBegin();
            Dependencies.Events.Flash();

            for (int i = 0; i < properties.countPerCast; i++)
            {
                projectilePool.LoadActiveObject(Position, Direction);
            }

            return true;
        }

        private void ProjectileStrikeEntity(Collider victim, Vector3 position, Vector3 direction)
        {
            Explode(position, direction);

            // The fraction is always 1 here, so a direct projectile hit has no distance falloff.
            SubSpellStrikeEntity(victim, position, direction, 1f);

            Dependencies.CameraShake.Shake(position, cameraShake);
        }

        private void Explode(Vector3 position, Vector3 direction)
        {
            explosionPool.LoadActiveObject(position, direction);
            properties.strikeAudio.Use3DWithSurrogate(position);
        }

        protected override object GetEditorPropertyFilter()
        {
            return new { properties.poolSizeMultiplier, properties.poolUpdateTime, properties.range, properties.speed, properties.damage,
                properties.damageOverDistance, properties.damageTypes, properties.layerMask, properties.strikeAudio,
                properties.countPerCast, properties.knockback };
        }

        public override void Destroy()
        {
            base.Destroy();

            projectilePool.Destroy();
            explosionPool.Destroy();
        }
    }

}
