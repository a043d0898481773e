/*
 * Fires a pooled cannonball whose launch force grows with how long the cast is held; when a ball
 * explodes, the blast damages colliders in a sphere, plays effects and casts child spells in a
 * ring around the ball's direction. SpellStart must run first. It builds the ball and explosion
 * pools, and the muzzle-effect pool only when ExpensiveEffects is set, and it gives each ball its
 * strike test, explode callback, bounce count and detection radius. CastBegin stores the charge
 * start time, and CastEnd reads it back through Launch. Each ball calls Explode through OnExplode.
 * Every use of the muzzle-effect pool, Destroy included, checks ExpensiveEffects first, because
 * the pool does not exist otherwise.
 */
using Assets.Scripts.Effects;
using Assets.Scripts.Effects.Post;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Cannon
{
    public class Cannon : SubSpell
    {
        [Header("Prefabs")]
        public GameObject ballPrafab;
        public GameObject explosionPrefab;
        public GameObject shootEffectPrefab;

        [Header("Launch Control")]
        public float aimOffsetY;
        public float startingForce;

        [Header("Fire Effects")]
        public float particleSpeedMin;
        public float particleSpeedMax;

        [Header("Explosion")]
        public float blastRadius;
        /// <summary>
        /// Copied onto every ball as its DetectionRadius when the pool is filled.
        /// </summary>
        public float detectionRadius = 2;

        /// <summary>
        /// Takes distance divided by blastRadius, so 0 is the centre and 1 the edge, and returns
        /// the damage fraction; by default this is full damage at the centre, falling linearly to
        /// none at the edge.
        /// </summary>
        public AnimationCurve damageOverDistance = AnimationCurve.Linear(0, 1, 1, 0);

        public ClipTuple launchAudio;

        public float cameraShake;
        public float screenFlash;

        private Pool<CannonballContoller> ballPool;
        private Pool<AnimationEffects> explosionPool;
        private Pool<AnimationEffects> shootEffectPool;

        private MotionAnalyzer characterMotion;
        /// <summary>
        /// Written by CastBegin and read by Launch to measure how long the cast was held.
        /// </summary>
        private float startChargeTime;

        public override void SpellStart()
        {
            base.SpellStart();

            characterMotion = Dependencies.Character.GetComponent<MotionAnalyzer>();

            ballPool = new Pool<CannonballContoller>(properties.poolUpdateTime, true, "Cannon Balls");
            explosionPool = new Pool<AnimationEffects>(properties.poolUpdateTime, true, "Cannon Explosions");
            if (ExpensiveEffects)
            {
                shootEffectPool = new Pool<AnimationEffects>(properties.poolUpdateTime, true, "Cannon Shooting");
            }

            // The pool is sized from the ball prefab's maxTime, the longest a ball can stay in
            // flight, so enough balls exist for overlapping shots.
            int poolSize = EstimatePoolSize(ballPrafab.GetComponent<CannonballContoller>().maxTime);

            for (int i = 0; i < poolSize; i++)
            {
                var ball = ballPrafab.CreateInstance<CannonballContoller>(true);
                ball.CanStrike = CanStrikeObject;
                ball.OnExplode = Explode;
                ball.MaxBounces = properties.ricochets;
                ball.DetectionRadius = detectionRadius;
                ball.transform.localScale = Vector3.one * properties.scale;

                ballPool.AddObject(ball);
                // Homing on each ball only searches the spell's layers.
                ball.GetComponent<TargetPuller>().LayerMask = properties.LayerMask;

                var effect = explosionPrefab.CreateInstance<AnimationEffects>(false);
                effect.transform.localScale = Vector3.one * properties.scale;
                explosionPool.AddObject(effect);

                
                if (ExpensiveEffects)
                {
                    var shootEffect = shootEffectPrefab.CreateInstance<AnimationEffects>(false);
                    shootEffect.transform.localScale = Vector3.one * properties.scale;
                    shootEffectPool.AddObject(shootEffect);
                }
                
            }
        }

        protected override bool CastBegin()
        {
            base.CastBegin();
            Dependencies.Events.Ignite();

            startChargeTime = Time.time;

            return true;
        }

        public override void CastEnd()
        {
            base.CastEnd();
            Dependencies.Events.Flash();

            Launch();
        }

        private void Launch()
        {
            // Force grows by one unit per second held; for example, startingForce 10 held for 1.5
            // s gives 11.5, which is then scaled by properties.speed.
            float chargeTime = Time.time - startChargeTime;
            float finalForce = startingForce + chargeTime;
            
            ResetAiming();

            Vector3 launchDirection = Direction;
            // The vertical offset is added before normalizing, which tilts the shot upward; for
            // example, a direction of (0,0,1) with offset 0.2 becomes (0,0.2,1) normalized.
            launchDirection.y += aimOffsetY;
            // The caster's average world movement is added, so the ball inherits the caster's
            // momentum.
            Vector3 force = launchDirection.normalized * properties.speed * finalForce + characterMotion.World.AverageMovePerSecond ;

            ballPool.LoadActiveObject(Position, launchDirection).Launch(force);

            if (beginAudio)
            {
                beginAudio.Stop();
            }

            launchAudio.Use3DWithSurrogate(Position);

            if(ExpensiveEffects)
            {
                AnimationEffects flash = shootEffectPool.LoadActiveObject(Position, launchDirection);

                // The charge fraction is floored at 0.2, so a quick tap still gives visible
                // particles; it has no upper clamp. For example, 0.5 s out of a 2 s maximum gives
                // 0.25.
                float percent = chargeTime / properties.maxContinuousTime;
                percent = Mathf.Max(.2f, percent);

                foreach (ParticleSystem sytem in flash.GetComponentsInChildren<ParticleSystem>())
                {
                    // startSpeed is a MinMaxCurve struct, so it is copied, edited and assigned
                    // back below; otherwise the change would be lost.
                    var main = sytem.main;

                    var start = main.startSpeed;
                    start.constantMin = particleSpeedMin * percent;
                    start.constantMax = particleSpeedMax * percent;

                    main.startSpeed = start;
                }
            }
        }

        /// <summary>
        /// Adapts CanStrikeObject to the filter parameter of CullRedundantColliders.
        /// </summary>
        private bool CannonShouldHitCollider(Collider collider)
        {
            return CanStrikeObject(collider);
        }

        private void Explode(Vector3 position, Vector3 direction)
        {
            var cols = Physics.OverlapSphere(position, blastRadius, properties.layerMask);

            var culled = GameObjectUtilities.CullRedundantColliders(cols, CannonShouldHitCollider);
            foreach (var col in culled)
            {
                // The nearest point on the bounds is used, so large targets are measured by their
                // closest surface, and a collider containing the blast centre takes full damage.
                // For example, with blastRadius 4 and a nearest point 1 unit away, the default
                // curve is evaluated at 0.25 and gives 0.75.
                Vector3 toCollider = col.ClosestPointOnBounds(position) - position;
                float fraction = damageOverDistance.Evaluate(toCollider.magnitude / blastRadius);

                SubSpellStrikeEntity(col, position, toCollider, fraction);
            }

            explosionPool.LoadActiveObject(position, Vector3.forward);
            properties.strikeAudio.Use3DWithSurrogate(position);
            CastChildren(position, direction);
            Dependencies.CameraShake.Shake(position, cameraShake);

            // Camera.main can be null, for example when no camera is tagged main, so the flash is
            // skipped rather than throwing.
            if (Camera.main != null) Camera.main.GetComponent<CameraFlash>().FlashAtPosition(position, screenFlash);
        }

        private void CastChildren(Vector3 position, Vector3 direction)
        {
            // Spreads the children evenly over a full circle; for example, 4 children are 90°
            // apart. With a count of 0 the loop below never runs.
            float angleStep = 360f / properties.childCastCount;

            // A direction near forward is crossed with up instead, so the cross product is never zero.
            Vector3 initialDirection = Vector3.Cross(direction, Mathf.Abs(direction.z) > .9f ? Vector3.up : Vector3.forward);

            Debug.DrawRay(position, direction, Color.red, 5);
            Debug.DrawRay(position, initialDirection, Color.green, 5);

            for (int i = 0; i < properties.childCastCount; i++)
            {
                // Each child direction is the perpendicular start vector rotated about the
                // explosion direction, which places the children in a ring at right angles to the
                // ball's travel.
                Quaternion rotation = Quaternion.AngleAxis(angleStep * i, direction);
                Vector3 directionToCast = rotation * initialDirection;

                Debug.DrawRay(position, directionToCast, Color.blue, 5);

                CastChildSpell(position, directionToCast);
            }
        }

        protected override object GetEditorPropertyFilter()
        {
            return new { properties.poolSizeMultiplier, properties.poolUpdateTime, properties.speed, properties.damage,
                properties.damageTypes, properties.layerMask, properties.strikeAudio, properties.knockback, properties.scale, properties.ricochets, properties.childCastCount };
        }

        protected override object GetPrimaryEditorPropertyFilter()
        {
            // maxContinuousTime is the value Launch divides by when scaling the muzzle particles.
            return new { properties.maxContinuousTime };
        }

        public override void Destroy()
        {
            base.Destroy();

            ballPool.Destroy();
            explosionPool.Destroy();
            // The shoot-effect pool was only created when ExpensiveEffects was true.
            if (ExpensiveEffects) shootEffectPool.Destroy();
        }
    }
}
