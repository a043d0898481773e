/*
 * Covers each sub-spell kind in turn. Every test builds a spell asset through Asset, hands it to
 * Caster with a recording Probe as child, casts, steps EngineLoop, and checks health, pooled
 * objects, audio, camera shake, screen flash and the Probe's timed casts. The constructor spawns
 * shared globals, including a tagged main camera with post-processing, so shake can be read back
 * from the CameraShake state and flash from the shared profile. Pooled objects are found by the
 * name of their pool container through Pooled.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Effects;
using Assets.Scripts.Effects.MeshManipulation;
using Assets.Scripts.Effects.Post;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.SubSpells;
using Assets.Scripts.Spells.SubSpells.Cannon;
using Assets.Scripts.Spells.SubSpells.Projectile;
using Assets.Scripts.Spells.SubSpells.Shotgun;
using Assets.Scripts.Spells.Tuples;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

namespace Tests
{
    public class SubSpellTests : EngineTest
    {
        private readonly SpellBinding binding = ScriptableObject.CreateInstance<SpellBinding>();
        /// <summary>
        /// The camera's post-processing profile; flashes are read back from its colour grading
        /// post-exposure.
        /// </summary>
        private readonly PostProcessingProfile profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
        private readonly CameraShake shake;

        // The level's globals: effects parent, a main camera that shakes and flashes, the audio manager.
        public SubSpellTests()
        {
            UnityEngine.Random.InitState(5);
            Spawn<GlobalParent>("Global Parent");
            shake = Spawn<CameraShake>("Main Camera", s =>
            {
                s.tag = "MainCamera";
                s.gameObject.AddComponent<Camera>();
                s.gameObject.AddComponent<PostProcessingBehaviour>().profile = profile;
                s.gameObject.AddComponent<CameraFlash>();
                s.minDistanceToShake = 100;
                // Shake reaches 100 units over a flat curve, so every distance in these tests gets
                // the full shake.
                s.shakeFalloff = AnimationCurve.Linear(0, 1, 100, 1);
                s.startFrequencies = new Vector3(10, 10, 10);
            });
            Spawn<AudioClipManager>("Global", m =>
            {
                m.globalClipSettings = new GlobalClipSettings[0];
                var requirements = m.gameObject.AddComponent<GlobalRequirements>();
                requirements.mainCamera = shake.gameObject;
                requirements.checkForErrors = false;
            });
        }

        // Records each child cast the spell's secondary slot receives.
        private class Probe : SubSpell
        {
            /// <summary>
            /// Each cast also records the time, so tests can measure the spacing between child
            /// casts.
            /// </summary>
            public readonly List<(float time, Vector3 position, Vector3 direction)> Casts = new List<(float, Vector3, Vector3)>();

            protected override bool CastBegin()
            {
                Casts.Add((Time.time, Position, RawDirection));
                return true;
            }

            protected override object GetEditorPropertyFilter() => null;
        }

        /// <summary>
        /// Creates a sub-spell named after its type, presets the default damage type, then applies
        /// setup.
        /// </summary>
        private static T Asset<T>(System.Action<T> setup) where T : SubSpell
        {
            var spell = ScriptableObject.CreateInstance<T>();
            spell.name = typeof(T).Name;
            spell.properties.damageTypes = new[] { DamageType.GetDefaultType() };
            setup(spell);
            return spell;
        }

        // A mage at the origin facing +z, its spell source 1 up and 1 ahead, holding `spell` and `child` (a Probe by default).
        private Magic Caster(SubSpell spell, SubSpell child = null, System.Action<Character> more = null)
        {
            Magic magic = null;
            Fighter("Mage", c =>
            {
                magic = c.gameObject.AddComponent<Magic>();
                Transform source = Child("Source", c.transform);
                // The source sits at (0, 1, 1) relative to the mage at the origin; distances and
                // ray starts in the tests are measured from there.
                source.localPosition = new Vector3(0, 1, 1);
                Set(magic, "spellSourcePosition", source);
                Set(magic, "resource", c.healthResourceId);
                Set(magic, "offensiveFilter", CharacterFilter.Enemies);
                more?.Invoke(c);
            });
            magic.AddSpell(new SpellTuple(Element(spell), Element(child ?? ScriptableObject.CreateInstance<Probe>()), binding));
            return magic;

            // Local function that puts subSpell in the solo, primary and secondary slots of a
            // fresh element, with an AutoSpellCaster for the secondary.
            static Element Element(SubSpell subSpell)
            {
                var element = ScriptableObject.CreateInstance<Element>();
                element.solo = element.primary = new PrimarySlot { subSpell = subSpell };
                element.secondary = new SecondarySlot { subSpell = subSpell, caster = ScriptableObject.CreateInstance<AutoSpellCaster>() };
                return element;
            }
        }

        private static Probe ChildOf(Magic magic) => (Probe)magic.Spells.Single().Secondary.subSpell;

        /// <summary>
        /// layer is applied to the "Hit Box" child.
        /// </summary>
        private static CharacterHitBox Enemy(string name, Vector3 position, int layer = 0) =>
            Fighter(name, c =>
            {
                c.transform.position = position;
                c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                c.transform.Find("Hit Box").gameObject.layer = layer;
            });

        /// <summary>
        /// Reads health through the hit box's entity, which is the Character.
        /// </summary>
        private static float Health(CharacterHitBox box) => ((Character)box.GetEntity()).Health.CurrentAmount;

        /// <summary>
        /// Begins and immediately ends a cast: a single tap.
        /// </summary>
        private void Cast(Magic magic, Vector3 direction)
        {
            magic.CastBeginDirection(binding, () => direction);
            magic.CastEnd(binding);
        }

        /// <summary>
        /// 1000 samples at 1000 Hz: a one-second clip.
        /// </summary>
        private static ClipTuple Sound(string name) =>
            new ClipTuple { clip = AudioClip.Create(name, 1000, 1, 1000, false), settings = new AProps { Volume = 1, PanLevel = 1 } };

        private static GameObject ProjectilePrefab<T>(string name, System.Action<T> more = null) where T : ProjectileController
        {
            GameObject prefab = EngineLoop.CreatePrefab(name);
            T controller = prefab.AddComponent<T>();
            // The "Trail" child keeps 0.2 s of trail.
            Child("Trail", prefab.transform).gameObject.AddComponent<TrailRenderer>().time = 0.2f;
            more?.Invoke(controller);
            return prefab;
        }

        private Projectile Fireball(System.Action<Projectile> more = null) => Asset<Projectile>(p =>
        {
            p.projectilePrefab = ProjectilePrefab<ProjectileController>("Fireball");
            p.explosionPrefab = EngineLoop.CreatePrefab("Boom");
            p.explosionPrefab.AddComponent<ExploderController>();
            ParticleSystem.MainModule sparks = Child("Sparks", p.explosionPrefab.transform).gameObject.AddComponent<ParticleSystem>().main;
            (sparks.loop, sparks.duration) = (false, 1);
            p.cameraShake = 1;
            p.properties.speed = 20;
            p.properties.range = 30;
            p.properties.cooldown = 0.5f;
            p.properties.damage = 10;
            p.properties.strikeAudio = Sound("boom");
            more?.Invoke(p);
        });

        private static void Wall(Vector3 size, Vector3 position) => Spawn<BoxCollider>("Wall", w => w.size = size).transform.position = position;

        /// <summary>
        /// Includes inactive children, so idle pool members are found too.
        /// </summary>
        private static IEnumerable<T> Pooled<T>(string pool) where T : Component => GameObject.Find(pool).GetComponentsInChildren<T>(true);

        // J48: sub-spell base aim and strike, through a projectile that auto-aims at the enemy.
        [Fact]
        public void AutoAimedProjectileStrikesTheEnemyScaledByDistance()
        {
            // The grunt is off the +z aim at (6, 1, 9); auto-aim with a radius of 15 is expected
            // to turn the ball toward it.
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(6, 1, 9), 15);
            Magic magic = Caster(Fireball(p =>
            {
                p.properties.autoAim = true;
                p.properties.autoAimRadius = 15;
                p.properties.maxContinuousTime = 1;
                p.properties.damageOverDistance = AnimationCurve.Linear(0, 1, 20, 0);
            }));
            var strikes = new List<(StrikeInfo info, ICharacter entity)>();
            magic.Spells.Single().Primary.subSpell.OnStrike += (info, entity) => strikes.Add((info, entity));
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            ProjectileController ball = Pooled<ProjectileController>("Projectile").Single(p => p.gameObject.activeSelf);
            // From the source (0, 1, 1) to the grunt at (6, 1, 9) is (6, 0, 8), the direction the
            // ball is expected to face.
            Near(new Vector3(6, 0, 8).normalized, ball.transform.forward);
            EngineLoop.Run(0.6f);

            (StrikeInfo info, ICharacter entity) = Assert.Single(strikes);
            Assert.Same(grunt.GetEntity(), entity);
            // The damage curve runs from 1 at 0 units to 0 at 20. For example, a strike 10 units
            // from the source deals round(10 * 0.5) = 5.
            float distance = (info.Point - new Vector3(0, 1, 1)).magnitude;
            Assert.Equal(Mathf.RoundToInt(10 * (1 - distance / 20)), info.Damage);
            Assert.Equal(100 - info.Damage, Health(grunt));
            grunt.transform.parent.position = new Vector3(0, 1, 40); // out of reach: the next cast locks nothing
            magic.CastBeginDirection(binding, () => Vector3.forward);
            magic.CastContinuous(binding); // held, with no begin audio
            // With the grunt 40 away, beyond the 15 radius, no auto-aim target is held.
            Assert.Null(Get(magic.Spells.Single().Primary.subSpell, "currentAutoAimTarget"));
        }

        // J49: a spell of the null element begins without any effect.
        [Fact]
        public void NullSpellBeginsWithoutCastEventsOrCooldown()
        {
            // A NullSpell with a cooldown and begin audio; the test expects neither to take
            // effect.
            Magic magic = Caster(Asset<NullSpell>(n =>
            {
                n.properties.cooldown = 2;
                n.properties.castBeginAudio = Sound("hum");
            }));
            var casts = new List<Spell>();
            magic.OnSpellCast += (spell, b) => casts.Add(spell);
            EngineLoop.Step(1 / 60f);

            magic.CastBeginDirection(binding, () => Vector3.forward);
            Spell cast = magic.Spells.Single();
            // The spell reports Casting while its sub-spell stays inactive. No OnSpellCast,
            // cooldown or audio follow.
            Assert.True(cast.Casting);
            Assert.False(cast.Primary.subSpell.IsActive());
            Assert.Empty(casts);
            Assert.True(magic.SpellIsReadyToCast(binding, false));
            Assert.DoesNotContain(Pooled<AudioSource>("Audio Clip Surrogates"), a => a.isPlaying);
        }

        // J50: a projectile flies to its target, strikes it and explodes there with its child.
        [Fact]
        public void ProjectileExplodesOnItsTargetAndCastsTheChildOffTheSurface()
        {
            // The grunt is at z 11.5; the explosion is expected at z 11, where the ball meets it.
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(0, 1, 11.5f));
            Magic magic = Caster(Fireball());
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            ProjectileController ball = Pooled<ProjectileController>("Projectile").Single(p => p.gameObject.activeSelf);
            Transform trail = ball.GetComponentInChildren<TrailRenderer>().transform;
            // A controller with no trail child, placed at z 10 with the spell's properties, is
            // expected to strike and deactivate as well.
            var bare = Spawn<ProjectileController>("No Trail", p => (p.Properties, p.transform.position) = (magic.GetSpellProperties(binding), new Vector3(0, 1, 10)));
            // At speed 20, the ball covers the 10 units from the source at z 1 to z 11 in 0.5 s,
            // so 0.55 s is enough.
            EngineLoop.Run(0.55f);
            Assert.False(ball.gameObject.activeSelf);
            Assert.False(bare.gameObject.activeSelf);
            Assert.Equal(90, Health(grunt));
            ExploderController explosion = Pooled<ExploderController>("Explosion").Single(e => e.gameObject.activeSelf);
            Near(new Vector3(0, 1, 11), explosion.transform.position);
            AudioSource boom = magic.GetSpellProperties(binding).strikeAudio.InstanceCache;
            Assert.True(boom.isPlaying);
            Assert.Equal("SHAKING", Get(shake, "shakeState").ToString());
            (float _, Vector3 position, Vector3 direction) = Assert.Single(ChildOf(magic).Casts);
            // The child is expected 0.9 short of the hit point, facing back along -z.
            Near(new Vector3(0, 1, 11 - 0.4f - 0.5f), position);
            Near(Vector3.back, direction);

            // The trail is expected to have been unparented from the ball.
            Assert.Null(trail.parent);
        }

        // J51: a projectile placed in the level takes its speed and range from the spell asset.
        [Fact]
        public void PlacedProjectileFliesWithItsSpellAssetsSpeedAndRange()
        {
            // Speed 10 and range 3: the placed ball should travel its 3 units in 0.3 s.
            Projectile asset = Fireball(p => (p.properties.speed, p.properties.range) = (10, 3));
            var placed = Spawn<ProjectileController>("Placed Fireball", p =>
            {
                p.transform.rotation = Quaternion.LookRotation(Vector3.right);
                p.transform.position = new Vector3(0, 0, 5);
                Child("Trail", p.transform).gameObject.AddComponent<TrailRenderer>();
                Set(p.gameObject.AddComponent<StandaloneSpellPropertySetter>(), "spell", asset);
            });

            EngineLoop.Run(0.2f);
            // After 0.2 s at 10 u/s along +x from (0, 0, 5), it is at (2, 0, 5).
            Near(new Vector3(2, 0, 5), placed.transform.position, 0.01f);
            EngineLoop.Run(0.15f);
            // By 0.35 s it has passed its 3-unit range and deactivated, stopping between x 3 and
            // 3.2.
            Assert.False(placed.gameObject.activeSelf);
            Assert.InRange(placed.transform.position.x, 3, 3.2f);
        }

        // J52: an enemy orb leaves upward and curves down onto the player.
        [Fact]
        public void EnemyOrbCurvesOntoThePlayersAimTarget()
        {
            // The player's AimTarget sits 1 above it, and its box is enlarged to 2 x 4 x 2.
            CharacterHitBox player = Fighter("Player", c => Child("Aim Target", c.transform).gameObject.AddComponent<AimTarget>().transform.localPosition = Vector3.up);
            player.GetComponent<BoxCollider>().size = new Vector3(2, 4, 2);
            // Registers this fighter as the level's player.
            GlobalRequirements.Instance.Player = player.transform.parent.gameObject;
            Magic enemy = Caster(Fireball(p =>
            {
                p.projectilePrefab = ProjectilePrefab<PointArcProjectile>("Orb", arc =>
                {
                    Set(arc, "initialDirection", Vector3.up);
                    Set(arc, "rotateSpeed", 3f);
                    Set(arc, "randomOffset", new Vector2(0.5f, 0.5f));
                    Set(arc, "targetFollowSpeed", 100f);
                    arc.gameObject.AddComponent<PlayerProjectileDeflect>();
                });
                (p.properties.speed, p.properties.range) = (10, 60);
            }), null, c =>
            {
                c.transform.position = new Vector3(0, 0, 20);
                c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                // This caster stands 20 away on the enemy team, and its offensive filter is
                // switched to the player.
                Set(c.GetComponent<Magic>(), "offensiveFilter", CharacterFilter.Player);
            });
            EngineLoop.Step(1 / 60f);

            // The cast is aimed along -z, but the orb is expected to leave along its
            // initialDirection, straight up.
            Cast(enemy, Vector3.back);
            PointArcProjectile orb = Pooled<PointArcProjectile>("Projectile").Single(p => p.gameObject.activeSelf);
            EngineLoop.Step(1 / 60f);
            Near(Vector3.up, orb.transform.forward, 0.1f);

            // Within 4 s the orb arcs onto the player 20 units away and deals its 10 damage.
            EngineLoop.Run(4);
            Assert.False(orb.gameObject.activeSelf);
            Assert.Equal(90, Health(player));

            // A struck orb flies to the deflect point, no longer following the player.
            Cast(enemy, Vector3.back);
            orb = Pooled<PointArcProjectile>("Projectile").Single(p => p.gameObject.activeSelf);
            EngineLoop.Run(0.5f);
            Vector3 point = orb.transform.position;
            // The player strikes the orb with direction +x at its current point.
            orb.GetComponent<PlayerProjectileDeflect>().Strike(new StrikeInfo(player.gameObject, CharacterFilter.Enemies, 1, point, Vector3.right, DamageType.GetDefaultType(), 0, 0));
            // Moving the player aside shows that the orb no longer follows it.
            player.transform.parent.position = point + Vector3.left * 5;
            float closest = float.MaxValue;
            // Steps up to 4 s (240 frames) while the orb is active, tracking its nearest approach
            // to the point 20 units along +x from the strike.
            for (int i = 0; i < 240 && orb.gameObject.activeSelf; i++)
            {
                EngineLoop.Step(1 / 60f);
                closest = Mathf.Min(closest, (orb.transform.position - (point + Vector3.right * 20)).magnitude);
            }

            Assert.InRange(closest, 0, 0.5f);
        }

        // J53: a held cannon launches a charged ball that blasts the enemy it reaches.
        [Fact]
        public void HeldCannonLaunchesAChargedBallThatBlastsTheEnemy()
        {
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(0, 1, 8));
            GameObject ball = EngineLoop.CreatePrefab("Ball");
            ball.AddComponent<CannonballContoller>().maxTime = 3;
            ball.AddComponent<Rigidbody>().useGravity = false;
            ball.AddComponent<RigidbodyTargetPuller>();
            GameObject shot = EngineLoop.CreatePrefab("Shot");
            shot.AddComponent<AnimationEffects>();
            Child("Smoke", shot.transform).gameObject.AddComponent<ParticleSystem>();
            Magic magic = Caster(Asset<Cannon>(c =>
            {
                c.ballPrafab = ball;
                c.explosionPrefab = EngineLoop.CreatePrefab("Blast");
                c.explosionPrefab.AddComponent<AnimationEffects>().duration = 1;
                c.shootEffectPrefab = shot;
                (c.startingForce, c.blastRadius, c.cameraShake, c.screenFlash) = (1, 4, 1, 2);
                c.launchAudio = Sound("thump");
                c.properties.castBeginAudio = Sound("charge");
                c.properties.speed = 5;
                c.properties.cooldown = 1;
                c.properties.maxContinuousTime = 2;
                c.properties.damage = 10;
                c.properties.childCastCount = 2;
            }), null, c => Set(c.gameObject.AddComponent<MotionAnalyzer>(), "samplePeriod", 0.1f));
            EngineLoop.Step(1 / 60f);

            magic.CastBeginDirection(binding, () => Vector3.forward);
            // Holds the cast for 60 frames, one second, within the maxContinuousTime of 2.
            for (int i = 0; i < 60; i++)
            {
                EngineLoop.Step(1 / 60f);
                magic.CastContinuous(binding);
            }

            magic.CastEnd(binding);
            Rigidbody body = Pooled<Rigidbody>("Cannon Balls").Single(b => b.gameObject.activeSelf);
            // Released after one second of holding, the ball is expected to leave at 10 units a
            // second along +z.
            Near(new Vector3(0, 0, 10), body.velocity, 0.01f);
            // Only the launch sound is expected to be playing; the charge sound is not.
            Assert.True(new[] { "thump" }.SequenceEqual(Pooled<AudioSource>("Audio Clip Surrogates").Where(a => a.isPlaying).Select(a => a.clip.name)));

            EngineLoop.Run(0.6f);
            Vector3 blast = body.transform.position;
            // Health between 94 and 96 means about half of the 10 damage reaches the grunt.
            Assert.InRange(Health(grunt), 94, 96);
            Assert.Single(Pooled<AnimationEffects>("Cannon Explosions"), e => e.gameObject.activeSelf && e.transform.position == blast);
            var children = ChildOf(magic).Casts;
            Assert.Equal(2, children.Count);
            // Two children start from the blast point in opposite unit directions.
            Assert.All(children, c => Assert.Equal(blast, c.position));
            Near(-children[0].direction, children[1].direction);
            Assert.All(children, c => Assert.Equal(1, c.direction.magnitude, 3));
            Assert.Equal("SHAKING", Get(shake, "shakeState").ToString());
            // The screenFlash of 2 is expected to show as post-exposure 2.
            Assert.Equal(2, profile.colorGrading.settings.basic.postExposure, 3);
            // Destroying the spells is expected to remove the "Cannon Shooting" object.
            magic.DestroySpells();
            EngineLoop.Step(1 / 60f);
            Assert.Null(GameObject.Find("Cannon Shooting"));
        }

        // Steers toward enemies within 20 u and 60° ahead, at 90° a second.
        private static void AimAtEnemies(TargetPuller puller)
        {
            ((CharacterFilter)Get(puller, "filter")).teams = new[] { CharacterTeam.AI_ENEMY };
            // ~0 sets every bit, so targets on any layer can be found.
            puller.LayerMask = ~0;
            Set(puller, "findRadius", 20f);
            // findDot 0.5 is cos 60°, the cone named in the comment above.
            Set(puller, "findDot", 0.5f);
            Set(puller, "targetPullDegreesPerSecond", 90f);
            Set(puller, "checkFrequency", 0.1f);
        }

        // J54: a steering ball turns toward an enemy ahead at its set rate, keeping its climb.
        [Fact]
        public void PullerBendsABallTowardTheEnemyAheadKeepingItsClimb()
        {
            Enemy("Grunt", new Vector3(4, 0, 10));
            var puller = Spawn<RigidbodyTargetPuller>("Ball", p =>
            {
                var body = p.gameObject.AddComponent<Rigidbody>();
                body.useGravity = false;
                // Climbing at 2 while moving at 10 along +z; the enemy lies ahead and to the right
                // at (4, 0, 10).
                body.velocity = new Vector3(0, 2, 10);
                AimAtEnemies(p);
                // With vertical velocity ignored, y is expected to stay exactly 2.
                Set(p, "ignoreVerticalVelocity", true);
            });
            var ball = puller.GetComponent<Rigidbody>();

            EngineLoop.Run(0.5f);
            Assert.Equal(2, ball.velocity.y, 4);
            Assert.True(ball.velocity.x > 0);
            float turned = Vector3.Angle(Vector3.forward, new Vector3(ball.velocity.x, 0, ball.velocity.z));
            // At 90° a second for 0.5 s, the ball can turn at most 45°; a turn of at least 15°
            // shows it was pulled toward +x.
            Assert.InRange(turned, 15, 45);
        }

        [Fact]
        public void FacingPullerIgnoresAlliesAndTargetsBehind()
        {
            // The ally is not an enemy, and the grunt at (3, 0, -8) is behind, outside the 60°
            // cone, so the orb keeps facing +z.
            Fighter("Ally", c => c.transform.position = new Vector3(-3, 0, 8));
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(3, 0, -8));
            var puller = Spawn<TransformTargetPuller>("Orb", AimAtEnemies);

            EngineLoop.Run(0.5f);
            Near(Vector3.forward, puller.transform.forward);

            // Moved in front, within 20 units and inside the cone, the grunt now pulls the orb to
            // the right.
            grunt.transform.parent.position = new Vector3(3, 0, 8);
            EngineLoop.Run(0.3f);
            Assert.True(puller.transform.forward.x > 0.1f);
        }

        // J55: the shotgun strikes the enemies it sees in its cone and sprays lines and sparks.
        [Fact]
        public void ShotgunStrikesVisibleEnemiesInItsConeWithFalloff()
        {
            CharacterHitBox near = Enemy("Near", new Vector3(0, 1, 6));
            CharacterHitBox far = Enemy("Far", new Vector3(2, 1, 9));
            CharacterHitBox hidden = Enemy("Hidden", new Vector3(-2, 1, 6));
            CharacterHitBox aside = Enemy("Aside", new Vector3(6, 1, 2));
            // The wall at z 3 spans x -4.5 to -0.5, blocking the hidden enemy at x -2. Aside, at
            // (6, 1, 2), is far outside the 30° cone.
            Wall(new Vector3(4, 2, 0.2f), new Vector3(-2.5f, 1, 3));
            GameObject spray = EngineLoop.CreatePrefab("Spray");
            spray.AddComponent<Animator>();
            spray.AddComponent<LineGenerator>();
            Child("Sparks", spray.transform).gameObject.AddComponent<ParticleSystem>();
            Magic magic = Caster(Asset<Shotgun>(s =>
            {
                s.effectsPrefab = spray;
                // Damage falls linearly over the range: near, 5 of 10 from the source, takes 10 *
                // 0.5 = 5; far, about 8.2 away, takes about 1.75, counted as 2.
                s.damageOverDistance = AnimationCurve.Linear(0, 1, 1, 0);
                (s.maxLines, s.particleCount, s.cameraShake, s.screenFlash) = (4, 3, 1, 1.5f);
                s.properties.range = 10;
                s.properties.damage = 10;
                s.properties.accuracyAngle = new Vector2(30, 30);
            }));
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            Assert.Equal((95f, 98f, 100f, 100f), (Health(near), Health(far), Health(hidden), Health(aside)));
            GameObject effects = GameObject.Find("Shotgun Effects").transform.GetChild(0).gameObject;
            Assert.True(effects.GetComponent<Animator>().GetBool("Fire"));
            LineRenderer[] lines = effects.GetComponentsInChildren<LineRenderer>();
            // All maxLines 4 lines are drawn, and the first two are expected to end at the two
            // struck enemies.
            Assert.Equal(4, lines.Length);
            Assert.Equal(new[] { near.transform.position, far.transform.position }.OrderBy(p => p.x), lines.Take(2).Select(l => l.GetPosition(1)).OrderBy(p => p.x));
            // 12 sparks: particleCount 3 times the 4 lines.
            Assert.Equal(12, effects.GetComponentInChildren<ParticleSystem>().particleCount);
            Assert.Equal("SHAKING", Get(shake, "shakeState").ToString());
            Assert.Equal(1.5f, profile.colorGrading.settings.basic.postExposure, 3);
        }

        // J56: the remote cast ray reaches the wall and casts its children there along the wall's normal.
        [Fact]
        public void RemoteCastDrawsToTheWallAndCastsChildrenAlongItsNormal()
        {
            // The wall's near face is at z 9, within the range of 10.
            Wall(new Vector3(10, 10, 1), new Vector3(0, 1, 9.5f));
            Magic magic = Caster(Asset<RemoteCast>(r =>
            {
                r.rayPrefab = EngineLoop.CreatePrefab("Ray");
                r.rayPrefab.AddComponent<Animator>();
                r.rayPrefab.AddComponent<LineRenderer>();
                r.properties.range = 10;
                r.properties.childCastCount = 2;
            }));
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            var ray = GameObject.Find("Remote Cast Rays").GetComponentInChildren<Animator>();
            LineRenderer line = ray.GetComponent<LineRenderer>();
            // The ray runs from the source (0, 1, 1) to the wall face at (0, 1, 9).
            Assert.Equal((new Vector3(0, 1, 1), new Vector3(0, 1, 9)), (line.GetPosition(0), line.GetPosition(1)));
            Assert.True(ray.GetBool("Trigger"));
            Assert.Equal(2, ChildOf(magic).Casts.Count);
            // Both children start at the hit point and point along the wall normal, -z.
            Assert.All(ChildOf(magic).Casts, c => Assert.Equal((new Vector3(0, 1, 9), Vector3.back), (c.position, c.direction)));
        }

        /// <summary>
        /// Three children 0.1 s apart, with a childSpread of 60 in yaw.
        /// </summary>
        private Magic Scatter() => Caster(Asset<ScatterChildren>(s =>
        {
            s.interval = 0.1f;
            s.childSpread = new Vector2(60, 0);
            s.properties.childCastCount = 3;
        }));

        // J57: scattered children leave one after another, evenly spread.
        [Fact]
        public void ScatterCastsChildrenSpreadEvenlyAndSpacedInTime()
        {
            Magic magic = Scatter();
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            EngineLoop.Run(0.35f);

            var casts = ChildOf(magic).Casts;
            Assert.Equal(3, casts.Count);
            Assert.InRange(casts[1].time - casts[0].time, 0.09f, 0.12f);
            Assert.InRange(casts[2].time - casts[1].time, 0.09f, 0.12f);
            float[] yaw = casts.Select(c => Vector3.SignedAngle(Vector3.forward, c.direction, Vector3.up)).ToArray();
            // The yaws are expected at -20, 0 and 20: evenly 20° apart across the 60° spread.
            Assert.Equal(-20, yaw[0], 3);
            Assert.Equal(20, yaw[1] - yaw[0], 3);
            Assert.Equal(20, yaw[2] - yaw[1], 3);
        }

        [Fact]
        public void ScatterStopsWhenItsSpellIsCleanedUp()
        {
            Magic magic = Scatter();
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            EngineLoop.Step(1 / 60f);
            // Cleaning up after the first child has left stops the remaining two.
            magic.Spells.Single().Cleanup();
            EngineLoop.Run(0.35f);

            Assert.Single(ChildOf(magic).Casts);
        }
    }
}
