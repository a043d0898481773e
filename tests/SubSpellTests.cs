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
        private readonly PostProcessingProfile profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
        private readonly CameraShake shake;

        // The level's globals: a stray parent, a main camera that shakes and flashes, requirements and audio.
        public SubSpellTests()
        {
            UnityEngine.Random.InitState(5);
            Spawn<GlobalParent>("Global Parent");
            shake = Spawn<CameraShake>("Main Camera", s =>
            {
                s.tag = "MainCamera";
                s.transform.position = new Vector3(0, 2, -5);
                s.gameObject.AddComponent<Camera>();
                s.gameObject.AddComponent<PostProcessingBehaviour>().profile = profile;
                s.gameObject.AddComponent<CameraFlash>();
                s.minDistanceToShake = 100;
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
            public readonly List<(float time, Vector3 position, Vector3 direction)> Casts = new List<(float, Vector3, Vector3)>();

            protected override bool CastBegin()
            {
                Casts.Add((Time.time, Position, RawDirection));
                return true;
            }

            protected override object GetEditorPropertyFilter() => null;
        }

        private static T Asset<T>(System.Action<T> setup) where T : SubSpell
        {
            var spell = ScriptableObject.CreateInstance<T>();
            spell.name = typeof(T).Name;
            spell.properties.damageTypes = new[] { DamageType.GetDefaultType() };
            setup(spell);
            return spell;
        }

        // A character at the origin facing +z with Magic (spell source 1 up, 1 ahead) holding one spell and its child.
        private Magic Caster(SubSpell spell, SubSpell child = null, System.Action<Character> more = null)
        {
            Magic magic = null;
            Fighter("Mage", c =>
            {
                magic = c.gameObject.AddComponent<Magic>();
                Transform source = Child("Source", c.transform);
                source.localPosition = new Vector3(0, 1, 1);
                Set(magic, "spellSourcePosition", source);
                Set(magic, "resource", c.healthResourceId);
                Set(magic, "offensiveFilter", CharacterFilter.Enemies);
                more?.Invoke(c);
            });
            magic.AddSpell(new SpellTuple(Element(spell), Element(child ?? ScriptableObject.CreateInstance<NullSpell>()), binding));
            return magic;

            static Element Element(SubSpell subSpell)
            {
                var element = ScriptableObject.CreateInstance<Element>();
                element.solo = element.primary = new PrimarySlot { subSpell = subSpell };
                element.secondary = new SecondarySlot { subSpell = subSpell, caster = ScriptableObject.CreateInstance<AutoSpellCaster>() };
                return element;
            }
        }

        private static Probe ChildOf(Magic magic) => (Probe)magic.Spells.Single().Secondary.subSpell;

        private static CharacterHitBox Enemy(string name, Vector3 position, int layer = 0) =>
            Fighter(name, c =>
            {
                c.transform.position = position;
                c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                c.transform.Find("Hit Box").gameObject.layer = layer;
            });

        private static float Health(CharacterHitBox box) => ((Character)box.GetEntity()).Health.CurrentAmount;

        private void Cast(Magic magic, Vector3 direction)
        {
            magic.CastBeginDirection(binding, () => direction);
            magic.CastEnd(binding);
        }

        private static ClipTuple Sound(string name) =>
            new ClipTuple { clip = AudioClip.Create(name, 1000, 1, 1000, false), settings = new AProps { Volume = 1, PanLevel = 1 } };

        private static GameObject ProjectilePrefab<T>(string name, System.Action<T> more = null) where T : ProjectileController
        {
            GameObject prefab = EngineLoop.CreatePrefab(name);
            T controller = prefab.AddComponent<T>();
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

        private static IEnumerable<T> Pooled<T>(string pool) where T : Component => GameObject.Find(pool).GetComponentsInChildren<T>(true);

        // J48: sub-spell base aim and strike, through a projectile that auto-aims at the enemy.
        [Fact]
        public void AutoAimedProjectileStrikesTheEnemyScaledByDistance()
        {
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(6, 1, 9), 15);
            Magic magic = Caster(Fireball(p =>
            {
                p.properties.autoAim = true;
                p.properties.autoAimRadius = 15;
                p.properties.damageOverDistance = AnimationCurve.Linear(0, 1, 20, 0);
            }));
            var strikes = new List<(StrikeInfo info, ICharacter entity)>();
            magic.Spells.Single().Primary.subSpell.OnStrike += (info, entity) => strikes.Add((info, entity));
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            ProjectileController ball = Pooled<ProjectileController>("Projectile").Single(p => p.gameObject.activeSelf);
            Near(new Vector3(6, 0, 8).normalized, ball.transform.forward);
            EngineLoop.Run(0.6f);

            (StrikeInfo info, ICharacter entity) = Assert.Single(strikes);
            Assert.Same(grunt.GetEntity(), entity);
            float distance = (info.Point - new Vector3(0, 1, 1)).magnitude;
            Assert.InRange(distance, 9, 11);
            Assert.Equal(Mathf.RoundToInt(10 * (1 - distance / 20)), info.Damage);
            Assert.Equal(100 - info.Damage, Health(grunt));
        }

        [Fact]
        public void AimStaysInsideTheAccuracyConeAndAutoAimSkipsAllies()
        {
            var wall = Spawn<BoxCollider>("Wall", w => w.size = new Vector3(40, 10, 1));
            wall.transform.position = new Vector3(0, 1, 12);
            Fighter("Ally", c => c.transform.position = new Vector3(-2, 1, 4)).gameObject.layer = 15;
            Enemy("Grunt", new Vector3(3, 1, 5), 15);
            Magic magic = Caster(Asset<RemoteCast>(r =>
            {
                r.rayPrefab = EngineLoop.CreatePrefab("Ray");
                r.rayPrefab.AddComponent<Animator>();
                r.rayPrefab.AddComponent<LineRenderer>();
                r.properties.range = 20;
                r.properties.accuracyAngle = new Vector2(5, 0);
            }));
            LineRenderer line = GameObject.Find("Remote Cast Rays").GetComponentInChildren<LineRenderer>();
            EngineLoop.Step(1 / 60f);

            var angles = new List<float>();
            for (int i = 0; i < 8; i++)
            {
                Cast(magic, Vector3.forward);
                angles.Add(Vector3.SignedAngle(Vector3.forward, line.GetPosition(1) - line.GetPosition(0), Vector3.up));
                EngineLoop.Step(1 / 60f);
            }

            Assert.All(angles, a => Assert.InRange(a, -5.01f, 5.01f));
            Assert.True(angles.Distinct().Count() > 4);

            GenericSpellProperties properties = magic.GetSpellProperties(binding);
            properties.accuracyAngle = Vector2.zero;
            properties.autoAim = true;
            properties.autoAimRadius = 10;
            Cast(magic, Vector3.forward);
            Near(new Vector3(3, 0, 4).normalized, (line.GetPosition(1) - line.GetPosition(0)).normalized);
        }

        [Fact]
        public void PoolHoldsLifetimeOverCooldownAndATinyCooldownIsWarned()
        {
            Caster(Fireball(p => (p.properties.range, p.properties.speed, p.properties.cooldown) = (20, 10, 0.5f)));
            Assert.Equal(4, Pooled<ProjectileController>("Projectile").Count());
            Assert.Equal(4, Pooled<ExploderController>("Explosion").Count());
            Assert.DoesNotContain(Log, l => l.Contains("extremely low"));

            EngineLoop.Step(1 / 60f);
            EngineLoop.Reset();
            Spawn<GlobalRequirements>("Global", g => g.checkForErrors = false);
            Caster(Fireball(p => (p.properties.range, p.properties.speed, p.properties.cooldown) = (1, 50, 0.005f)));
            Assert.Equal(4, Pooled<ProjectileController>("Projectile").Count());
            Assert.Equal(new[] { "Projectile(Clone) Has an extremely low cooldown. This may result in a very large pool." },
                Log.Where(l => l.Contains("extremely low")));
        }

        // J49: a spell of the null element begins without any effect.
        [Fact]
        public void NullSpellBeginsWithoutCastEventsOrCooldown()
        {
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
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(0, 1, 11.5f));
            Magic magic = Caster(Fireball(), Asset<Probe>(_ => { }));
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            ProjectileController ball = Pooled<ProjectileController>("Projectile").Single(p => p.gameObject.activeSelf);
            Transform trail = ball.GetComponentInChildren<TrailRenderer>().transform;
            EngineLoop.Run(0.4f);
            Assert.True(ball.gameObject.activeSelf);
            EngineLoop.Run(0.15f);

            Assert.False(ball.gameObject.activeSelf);
            Assert.Equal(90, Health(grunt));
            ExploderController explosion = Pooled<ExploderController>("Explosion").Single(e => e.gameObject.activeSelf);
            Near(new Vector3(0, 1, 11), explosion.transform.position);
            AudioSource boom = magic.GetSpellProperties(binding).strikeAudio.InstanceCache;
            Assert.True(boom.isPlaying);
            Near(new Vector3(0, 1, 11), boom.transform.position);
            Assert.Equal("SHAKING", Get(shake, "shakeState").ToString());
            (float _, Vector3 position, Vector3 direction) = Assert.Single(ChildOf(magic).Casts);
            Near(new Vector3(0, 1, 11 - 0.4f - 0.5f), position);
            Near(Vector3.back, direction);

            Assert.Null(trail.parent);
            EngineLoop.Run(0.3f);
            Assert.Same(ball.transform, trail.parent);
        }

        [Fact]
        public void ProjectileTimerExpiresItWithAnExplosionAndAChildBehind()
        {
            Magic magic = Caster(Fireball(p => Set(p.projectilePrefab.AddComponent<ProjectileTimer>(), "time", 0.2f)), Asset<Probe>(_ => { }));
            EngineLoop.Step(1 / 60f);
            Cast(magic, Vector3.right);
            ProjectileController ball = Pooled<ProjectileController>("Projectile").Single(p => p.gameObject.activeSelf);
            EngineLoop.Run(0.25f);

            Assert.False(ball.gameObject.activeSelf);
            ExploderController explosion = Pooled<ExploderController>("Explosion").Single(e => e.gameObject.activeSelf);
            Assert.InRange(explosion.transform.position.x, 3.5f, 4.5f);
            (float _, Vector3 position, Vector3 direction) = Assert.Single(ChildOf(magic).Casts);
            Near(explosion.transform.position + Vector3.right * (0.5f - 2.5f), position);
            Near(Vector3.right, direction);
        }

        // J51: a projectile placed in the level takes its speed and range from the spell asset.
        [Fact]
        public void PlacedProjectileFliesWithItsSpellAssetsSpeedAndRange()
        {
            Projectile asset = Fireball(p => (p.properties.speed, p.properties.range) = (10, 3));
            var placed = Spawn<ProjectileController>("Placed Fireball", p =>
            {
                p.transform.rotation = Quaternion.LookRotation(Vector3.right);
                Child("Trail", p.transform).gameObject.AddComponent<TrailRenderer>();
                Set(p.gameObject.AddComponent<StandaloneSpellPropertySetter>(), "spell", asset);
            });

            EngineLoop.Run(0.2f);
            Near(new Vector3(2, 0, 0), placed.transform.position, 0.01f);
            EngineLoop.Run(0.15f);
            Assert.False(placed.gameObject.activeSelf);
            Assert.InRange(placed.transform.position.x, 3, 3.2f);
        }

        // Orbs of an enemy that aims at the player's aim target; each orb is also a hit box that deflects when struck.
        private (Magic enemy, CharacterHitBox player) OrbLevel()
        {
            CharacterHitBox player = Fighter("Player", c => Child("Aim Target", c.transform).gameObject.AddComponent<AimTarget>().transform.localPosition = Vector3.up);
            player.GetComponent<BoxCollider>().size = new Vector3(2, 4, 2);
            GlobalRequirements.Instance.Player = player.transform.parent.gameObject;
            Magic enemy = Caster(Fireball(p =>
            {
                p.projectilePrefab = ProjectilePrefab<PointArcProjectile>("Orb", arc =>
                {
                    GameObject orb = arc.gameObject;
                    Set(arc, "initialDirection", Vector3.up);
                    Set(arc, "rotateSpeed", 3f);
                    Set(arc, "randomOffset", new Vector2(0.5f, 0.5f));
                    Set(arc, "targetFollowSpeed", 100f);
                    orb.AddComponent<PlayerProjectileDeflect>();
                    orb.AddComponent<SimpleStatelessCharacter>().deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                    Child("Hit Box", orb.transform).gameObject.AddComponent<SphereCollider>().gameObject.AddComponent<CharacterHitBox>();
                });
                (p.properties.speed, p.properties.range, p.properties.cooldown) = (10, 60, 1);
            }), null, c =>
            {
                c.transform.position = new Vector3(0, 0, 20);
                c.transform.rotation = Quaternion.LookRotation(Vector3.back);
                c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                Set(c.GetComponent<Magic>(), "offensiveFilter", CharacterFilter.Player);
            });
            foreach (SimpleStatelessCharacter orb in Pooled<SimpleStatelessCharacter>("Projectile"))
            {
                orb.damagedEvent.AddListener(orb.GetComponent<PlayerProjectileDeflect>().Strike);
            }

            EngineLoop.Step(1 / 60f);
            return (enemy, player);
        }

        // J52: an enemy orb leaves upward and curves down onto the player.
        [Fact]
        public void EnemyOrbCurvesOntoThePlayersAimTarget()
        {
            (Magic enemy, CharacterHitBox player) = OrbLevel();
            Cast(enemy, Vector3.back);
            PointArcProjectile orb = Pooled<PointArcProjectile>("Projectile").Single(p => p.gameObject.activeSelf);
            EngineLoop.Step(1 / 60f);
            Near(Vector3.up, orb.transform.forward, 0.1f);

            EngineLoop.Run(4);
            Assert.False(orb.gameObject.activeSelf);
            Assert.Equal(90, Health(player));
        }

        [Fact]
        public void StruckOrbFliesToTheDeflectPointAndNoLongerTracksThePlayer()
        {
            (Magic enemy, CharacterHitBox player) = OrbLevel();
            Cast(enemy, Vector3.back);
            PointArcProjectile orb = Pooled<PointArcProjectile>("Projectile").Single(p => p.gameObject.activeSelf);
            EngineLoop.Run(0.5f);

            Vector3 point = orb.transform.position;
            var bat = new StrikeInfo(player.gameObject, CharacterFilter.Enemies, 1, point, Vector3.right, DamageType.GetDefaultType(), 0, 0);
            Assert.True(orb.GetComponentInChildren<CharacterHitBox>().Strike(bat));
            player.transform.parent.position = point + Vector3.left * 5;
            float closest = float.MaxValue;
            for (int i = 0; i < 240 && orb.gameObject.activeSelf; i++)
            {
                EngineLoop.Step(1 / 60f);
                closest = Mathf.Min(closest, (orb.transform.position - (point + Vector3.right * 20)).magnitude);
            }

            Assert.InRange(closest, 0, 0.5f);
            Assert.Equal(100, Health(player));
        }

        // J53: a held cannon launches a charged ball that blasts the enemy it reaches.
        [Fact]
        public void HeldCannonLaunchesAChargedBallThatBlastsTheEnemy()
        {
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(0, 1, 8));
            GameObject ball = EngineLoop.CreatePrefab("Ball");
            ball.AddComponent<CannonballContoller>().maxTime = 3;
            ball.AddComponent<Rigidbody>();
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
                (c.startingForce, c.particleSpeedMin, c.particleSpeedMax) = (1, 4, 8);
                (c.blastRadius, c.cameraShake, c.screenFlash) = (4, 1, 2);
                c.launchAudio = Sound("thump");
                c.properties.castBeginAudio = Sound("charge");
                c.properties.speed = 5;
                c.properties.cooldown = 1;
                c.properties.maxContinuousTime = 2;
                c.properties.damage = 10;
                c.properties.childCastCount = 2;
            }), Asset<Probe>(_ => { }), c => Set(c.gameObject.AddComponent<MotionAnalyzer>(), "samplePeriod", 0.1f));
            EngineLoop.Step(1 / 60f);

            magic.CastBeginDirection(binding, () => Vector3.forward);
            for (int i = 0; i < 60; i++)
            {
                EngineLoop.Step(1 / 60f);
                magic.CastContinuous(binding);
            }

            magic.CastEnd(binding);
            Rigidbody body = Pooled<Rigidbody>("Cannon Balls").Single(b => b.gameObject.activeSelf);
            Near(new Vector3(0, 0, 10), body.velocity, 0.01f);
            Assert.True(new[] { "thump" }.SequenceEqual(Pooled<AudioSource>("Audio Clip Surrogates").Where(a => a.isPlaying).Select(a => a.clip.name)));
            ParticleSystem smoke = Pooled<ParticleSystem>("Cannon Shooting").Single(p => p.gameObject.activeInHierarchy);
            Assert.Equal(2, smoke.main.startSpeed.constantMin, 3);
            Assert.Equal(4, smoke.main.startSpeed.constantMax, 3);

            EngineLoop.Run(0.6f);
            Assert.False(body.gameObject.activeSelf);
            Vector3 blast = body.transform.position;
            Assert.Equal(Mathf.RoundToInt(10 * (1 - (grunt.GetComponent<Collider>().ClosestPointOnBounds(blast) - blast).magnitude / 4)), 100 - Health(grunt));
            Assert.InRange(Health(grunt), 94, 96);
            Assert.Single(Pooled<AnimationEffects>("Cannon Explosions"), e => e.gameObject.activeSelf && e.transform.position == blast);
            List<(float time, Vector3 position, Vector3 direction)> children = ChildOf(magic).Casts;
            Assert.Equal(2, children.Count);
            Assert.All(children, c => Assert.Equal(blast, c.position));
            Assert.All(children, c => Assert.Equal(0, Vector3.Dot(c.direction, body.velocity.normalized), 3));
            Near(-children[0].direction, children[1].direction);
            Assert.Equal("SHAKING", Get(shake, "shakeState").ToString());
            Assert.Equal(2, profile.colorGrading.settings.basic.postExposure, 3);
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
                body.velocity = new Vector3(0, 2, 10);
                ((CharacterFilter)Get(p, "filter")).teams = new[] { CharacterTeam.AI_ENEMY };
                p.LayerMask = ~0;
                Set(p, "findRadius", 20f);
                Set(p, "findDot", 0.5f);
                Set(p, "targetPullDegreesPerSecond", 90f);
                Set(p, "checkFrequency", 0.1f);
                Set(p, "ignoreVerticalVelocity", true);
            });
            var ball = puller.GetComponent<Rigidbody>();

            EngineLoop.Run(0.5f);
            Assert.Equal(2, ball.velocity.y, 4);
            Assert.True(ball.velocity.x > 0);
            float turned = Vector3.Angle(Vector3.forward, new Vector3(ball.velocity.x, 0, ball.velocity.z));
            Assert.InRange(turned, 15, 45);
        }

        [Fact]
        public void FacingPullerIgnoresAlliesAndTargetsBehind()
        {
            Fighter("Ally", c => c.transform.position = new Vector3(-3, 0, 8));
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(3, 0, -8));
            var puller = Spawn<TransformTargetPuller>("Orb", p =>
            {
                ((CharacterFilter)Get(p, "filter")).teams = new[] { CharacterTeam.AI_ENEMY };
                p.LayerMask = ~0;
                Set(p, "findRadius", 20f);
                Set(p, "findDot", 0.5f);
                Set(p, "targetPullDegreesPerSecond", 90f);
                Set(p, "checkFrequency", 0.1f);
            });

            EngineLoop.Run(0.5f);
            Near(Vector3.forward, puller.transform.forward);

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
            Spawn<BoxCollider>("Wall", w => w.size = new Vector3(4, 2, 0.2f)).transform.position = new Vector3(-2.5f, 1, 3);
            GameObject spray = EngineLoop.CreatePrefab("Spray");
            spray.AddComponent<Animator>();
            spray.AddComponent<LineGenerator>();
            Child("Sparks", spray.transform).gameObject.AddComponent<ParticleSystem>();
            Magic magic = Caster(Asset<Shotgun>(s =>
            {
                s.effectsPrefab = spray;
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
            Assert.Equal(4, lines.Length);
            Assert.All(lines, l => Assert.Equal(new Vector3(0, 1, 1), l.GetPosition(0)));
            Assert.Equal(new[] { near.transform.position, far.transform.position }.OrderBy(p => p.x), lines.Take(2).Select(l => l.GetPosition(1)).OrderBy(p => p.x));
            Assert.All(lines.Skip(2), l => Assert.InRange((l.GetPosition(1) - l.GetPosition(0)).magnitude, 3, 10));
            Assert.Equal(12, effects.GetComponentInChildren<ParticleSystem>().particleCount);
            Assert.Equal("SHAKING", Get(shake, "shakeState").ToString());
            Assert.Equal(1.5f, profile.colorGrading.settings.basic.postExposure, 3);
        }

        private Magic Remote(float range, Probe child) => Caster(Asset<RemoteCast>(r =>
        {
            r.rayPrefab = EngineLoop.CreatePrefab("Ray");
            r.rayPrefab.AddComponent<Animator>();
            r.rayPrefab.AddComponent<LineRenderer>();
            r.properties.range = range;
            r.properties.childCastCount = 2;
        }), child);

        // J56: the remote cast ray reaches the wall and casts its children there along the wall's normal.
        [Fact]
        public void RemoteCastDrawsToTheWallAndCastsChildrenAlongItsNormal()
        {
            Spawn<BoxCollider>("Wall", w => w.size = new Vector3(10, 10, 1)).transform.position = new Vector3(0, 1, 9.5f);
            Magic magic = Remote(10, Asset<Probe>(_ => { }));
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            var ray = GameObject.Find("Remote Cast Rays").GetComponentInChildren<Animator>();
            LineRenderer line = ray.GetComponent<LineRenderer>();
            Assert.Equal((new Vector3(0, 1, 1), new Vector3(0, 1, 9)), (line.GetPosition(0), line.GetPosition(1)));
            Assert.True(ray.GetBool("Trigger"));
            Assert.Equal(2, ChildOf(magic).Casts.Count);
            Assert.All(ChildOf(magic).Casts, c => Assert.Equal((new Vector3(0, 1, 9), Vector3.back), (c.position, c.direction)));
        }

        [Fact]
        public void RemoteCastClampsToItsRangeAndFacesUpOnAMiss()
        {
            Spawn<BoxCollider>("Wall", w => w.size = new Vector3(10, 10, 1)).transform.position = new Vector3(0, 1, 16.5f);
            Magic magic = Remote(10, Asset<Probe>(_ => { }));
            LineRenderer line = GameObject.Find("Remote Cast Rays").GetComponentInChildren<LineRenderer>();
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            Assert.Equal(new Vector3(0, 1, 11), line.GetPosition(1));
            Assert.Equal((new Vector3(0, 1, 11), Vector3.back), (ChildOf(magic).Casts[0].position, ChildOf(magic).Casts[0].direction));

            EngineLoop.Step(1 / 60f);
            Cast(magic, Vector3.right);
            Assert.Equal(new Vector3(10, 1, 1), line.GetPosition(1));
            Assert.Equal((new Vector3(10, 1, 1), Vector3.up), (ChildOf(magic).Casts[2].position, ChildOf(magic).Casts[2].direction));
        }

        private Magic Scatter(Probe child) => Caster(Asset<ScatterChildren>(s =>
        {
            s.interval = 0.1f;
            s.childSpread = new Vector2(60, 0);
            s.properties.childCastCount = 3;
        }), child);

        // J57: scattered children leave one after another, evenly spread.
        [Fact]
        public void ScatterCastsChildrenSpreadEvenlyAndSpacedInTime()
        {
            Magic magic = Scatter(Asset<Probe>(_ => { }));
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            EngineLoop.Run(0.35f);

            List<(float time, Vector3 position, Vector3 direction)> casts = ChildOf(magic).Casts;
            Assert.Equal(3, casts.Count);
            Assert.All(casts, c => Assert.Equal(new Vector3(0, 1, 1), c.position));
            Assert.InRange(casts[1].time - casts[0].time, 0.09f, 0.12f);
            Assert.InRange(casts[2].time - casts[1].time, 0.09f, 0.12f);
            float[] yaw = casts.Select(c => Vector3.SignedAngle(Vector3.forward, c.direction, Vector3.up)).ToArray();
            Assert.Equal(20, yaw[1] - yaw[0], 3);
            Assert.Equal(20, yaw[2] - yaw[1], 3);
        }

        [Fact]
        public void ScatterStopsWhenItsSpellIsCleanedUp()
        {
            Magic magic = Scatter(Asset<Probe>(_ => { }));
            EngineLoop.Step(1 / 60f);

            Cast(magic, Vector3.forward);
            EngineLoop.Step(1 / 60f);
            magic.Spells.Single().Cleanup();
            EngineLoop.Run(0.35f);

            Assert.Single(ChildOf(magic).Casts);
        }
    }
}
