/*
 * Drives single spells end to end. Each test assembles a caster through Caster, which puts the
 * spell under test in the primary slot and a recording Probe in the secondary slot. It then places
 * enemies or props, casts with the shared binding, steps EngineLoop, and checks positions, health,
 * animator flags, audio and the Probe's recorded child casts. The constructor seeds Random and
 * spawns the globals every spell relies on, and it keeps the camera transform so that shake can be
 * seen as movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Effects;
using Assets.Scripts.Effects.Atomizer;
using Assets.Scripts.Effects.Atomizer.ParticleEffects;
using Assets.Scripts.Environment.Spawning;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.GameCharacter.Melee;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.GameTime;
using Assets.Scripts.Mechanics;
using Assets.Scripts.Pools.Types;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.SubSpells;
using Assets.Scripts.Spells.SubSpells.Shield;
using Assets.Scripts.Spells.SubSpells.TimeBubble;
using Assets.Scripts.Spells.SubSpells.VelocityDeflect.Deflectables;
using Assets.Scripts.Spells.Tuples;
using Assets.Scripts.StatLoading;
using Assets.Scripts.Utilities.HorseTags;
using Assets.Scripts.Utilities.MessageProxies;
using Assets.Scripts.Utilities.Pool;
using Assets.Scripts.Utilities.SceneReferences;
using NodeCanvas.Framework;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using BubbleSpell = Assets.Scripts.Spells.SubSpells.TimeBubble.TimeBubble;
using DeflectSpell = Assets.Scripts.Spells.SubSpells.VelocityDeflect.VelocityDeflect;
using MineSpell = Assets.Scripts.Spells.SubSpells.ProximityMine.ProximityMine;
using MineController = Assets.Scripts.Spells.SubSpells.ProximityMine.ProximityMineController;
using Motion = Assets.Scripts.GameCharacter.Transformation.MotionCurves.Motion;
using Object = UnityEngine.Object;
using ShieldSpell = Assets.Scripts.Spells.SubSpells.Shield.Shield;
using TeleportSpell = Assets.Scripts.Spells.SubSpells.Teleport.Teleport;

namespace Tests
{
    public class SpellEffectTests : EngineTest
    {
        /// <summary>
        /// The same instance goes to AddSpell and to every cast call, which ties each cast to the
        /// spell that Caster added.
        /// </summary>
        private readonly SpellBinding binding = ScriptableObject.CreateInstance<SpellBinding>();
        /// <summary>
        /// The main camera's transform; tests compare its position before and after a cast to
        /// detect shake.
        /// </summary>
        private readonly Transform camera;

        // The level's globals: effects parent, a shaking main camera, the audio manager.
        public SpellEffectTests()
        {
            // A fixed seed makes random offsets in shake and spell effects repeat from run to run.
            UnityEngine.Random.InitState(5);
            Spawn<GlobalParent>("Global Parent");
            var shake = Spawn<CameraShake>("Main Camera", s =>
            {
                s.minDistanceToShake = 40;
                // The curve is a flat 1 all the way out to 40 units, so shake strength does not
                // fall off at the distances these tests use.
                s.shakeFalloff = AnimationCurve.Linear(0, 1, 40, 1);
                s.startFrequencies = new Vector3(8, 10, 12);
            });
            camera = shake.transform;
            Spawn<AudioClipManager>("Global", m =>
            {
                m.globalClipSettings = new GlobalClipSettings[0];
                var global = m.gameObject.AddComponent<GlobalRequirements>();
                global.mainCamera = shake.gameObject;
                global.checkForErrors = false;
            });
            // One frame passes after the globals are spawned, before any test casts.
            EngineLoop.Step(1 / 60f);
        }

        // A child sub-spell that records each cast it is given.
        private class Probe : SubSpell
        {
            /// <summary>
            /// Holds, in call order, the position, direction and target overrides that the parent
            /// spell passed to this child.
            /// </summary>
            public readonly List<(Vector3 position, Vector3 direction, GameObject[] targets)> Casts = new List<(Vector3, Vector3, GameObject[])>();

            protected override bool CastBegin()
            {
                Casts.Add((Position, Direction, TargetOverrides));
                return true;
            }

            protected override object GetEditorPropertyFilter() => null;
        }

        /// <summary>
        /// A 2000-sample mono clip at 1000 Hz lasts two seconds, so it is still playing when a test
        /// checks isPlaying shortly after a cast.
        /// </summary>
        private static ClipTuple Sound(string name) =>
            new ClipTuple { clip = AudioClip.Create(name, 2000, 1, 1000, false), settings = new AProps { Volume = 1, PanLevel = 0 } };

        // The player at (0, 1, 0) with Magic holding `spell` and its secondary `child` (a Probe by default).
        private Magic Caster(SubSpell spell, SubSpell child = null, Action<Character> more = null)
        {
            var primary = ScriptableObject.CreateInstance<Element>();
            primary.primary = new PrimarySlot { subSpell = spell };
            var secondary = ScriptableObject.CreateInstance<Element>();
            // A fresh Probe fills the secondary element's solo slot. The secondary slot reuses
            // that same Probe unless a child is given, and ChildCasts later casts it back to
            // Probe.
            secondary.solo = new PrimarySlot { subSpell = ScriptableObject.CreateInstance<Probe>() };
            secondary.secondary = new SecondarySlot { subSpell = child ?? secondary.solo.subSpell, caster = ScriptableObject.CreateInstance<AutoSpellCaster>() };
            Magic magic = null;
            Fighter("Player", c =>
            {
                magic = c.gameObject.AddComponent<Magic>();
                Set(magic, "spellSourcePosition", Child("Hand", c.transform));
                c.transform.position = Vector3.up;
                // Casts are paid from the character's health resource.
                Set(magic, "resource", c.healthResourceId);
                Set(magic, "offensiveFilter", CharacterFilter.Enemies);
                // Runs after the defaults, so a test can move the character or add components to
                // it.
                more?.Invoke(c);
            });
            magic.AddSpell(new SpellTuple(primary, secondary, binding));
            return magic;
        }

        /// <summary>
        /// Valid only while the secondary sub-spell is a Probe, which holds whenever Caster was
        /// called without a child.
        /// </summary>
        private static List<(Vector3 position, Vector3 direction, GameObject[] targets)> ChildCasts(Magic magic) =>
            ((Probe)magic.Spells.Single().Secondary.subSpell).Casts;

        private static T Primary<T>(Magic magic) where T : SubSpell => (T)magic.Spells.Single().Primary.subSpell;

        /// <summary>
        /// Returns the hit box that Fighter creates, not the character; tests reach the character
        /// through transform.parent or GetComponentInParent.
        /// </summary>
        private static CharacterHitBox Enemy(string name, Vector3 position, Action<Character> more = null) => Fighter(name, c =>
        {
            c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
            c.transform.position = position;
            more?.Invoke(c);
        });

        // The animator controller's part: the state starts, then the next one follows.
        private static void PlayState(Animator animator, string state)
        {
            // One frame in the state and one after it; the shield and mine tests expect their
            // object to be inactive after this.
            animator.SetState(0, state);
            EngineLoop.Step(1 / 60f);
            animator.SetState(0, "Idle");
            EngineLoop.Step(1 / 60f);
        }

        // The walking player on flat ground: mover, idle melee system, and a body mesh tagged as atomizable.
        private Magic Teleporter(Vector3 start, out Renderer body)
        {
            var tag = ScriptableObject.CreateInstance<HorseTag>();
            var teleport = ScriptableObject.CreateInstance<TeleportSpell>();
            teleport.effectBasePrefab = EngineLoop.CreatePrefab("Warp");
            teleport.effectBasePrefab.AddComponent<AtomizerEffect>();
            teleport.animationEffectsPrefab = EngineLoop.CreatePrefab("Arrival");
            teleport.animationEffectsPrefab.AddComponent<AnimationEffects>();
            teleport.vacuumWarpData = ScriptableObject.CreateInstance<VacuumWarp>();
            teleport.particleOffset = Vector3.up;
            teleport.damageRadius = 4;
            // ~0 sets every bit, so every layer can be damaged.
            teleport.damageMask = ~0;
            teleport.heightRangeMultiplier = 1;
            teleport.cameraShake = 1;
            teleport.atomizableTag = tag;
            teleport.arriveAudio = Sound("arrive");
            // Speed 10 and range 20, with 4 child casts expected around the arrival point.
            teleport.properties.speed = 10;
            teleport.properties.range = 20;
            teleport.properties.damage = 20;
            teleport.properties.childCastCount = 4;
            teleport.properties.castBeginAudio = Sound("whoosh");
            // A 100 x 1 x 100 box centred at y -0.5, so its top surface is the plane y = 0 that
            // the teleport aims at.
            Spawn<BoxCollider>("Ground", g => g.size = new Vector3(100, 1, 100)).transform.position = new Vector3(0, -0.5f, 0);
            Magic magic = Caster(teleport, null, c =>
            {
                c.transform.position = start;
                c.gameObject.AddComponent<CharacterMover>();
                c.gameObject.AddComponent<PhysicalEffects>();
                // The melee system and its effects are switched off, leaving only the mover and
                // the teleport acting on the player.
                c.gameObject.AddComponent<MeleeSystem>().enabled = false;
                c.GetComponent<MeleeEffects>().enabled = false;
                // Only this renderer carries the tag that the teleport's atomizableTag names; the
                // caller gets it back as body to watch it hide and reappear.
                Child("Body", c.transform).gameObject.AddComponent<MeshRenderer>().gameObject.AddComponent<CustomTag>().tags = new[] { tag };
            });
            body = magic.GetComponentInChildren<MeshRenderer>();
            return magic;
        }

        // J58: teleport
        [Fact]
        public void TeleportAtomizesThePlayerToTheAimedGroundAndStrikesAroundTheArrival()
        {
            // Starts 0.2 above the ground; the 0.3 s run gives the mover time to bring it down
            // before the camera's rest position is taken.
            Magic magic = Teleporter(new Vector3(0, 1.2f, 0), out Renderer body);
            Transform player = magic.transform;
            CharacterHitBox enemy = Enemy("Enemy", new Vector3(2, 1, 10));
            EngineLoop.Run(0.3f);
            Vector3 rest = camera.position;

            // The aim is recomputed from the player's current position toward the ground point (0,
            // 0, 10).
            magic.CastBeginDirection(binding, () => new Vector3(0, 0, 10) - player.position);
            EngineLoop.Step(1 / 60f);
            // One frame in, the body renderer is expected to be hidden while the player is
            // atomized.
            Assert.False(body.enabled);

            EngineLoop.Run(1.2f);
            // After 1.2 s the player is expected to stand at (0, 1, 10). The enemy there sits 2
            // along x, inside the 4-unit damage radius, and is expected to keep 85 to 95 of its
            // health after part of the 20 damage.
            Near(new Vector3(0, 1, 10), player.position, 0.2f);
            Assert.True(body.enabled);
            Assert.True(player.GetComponent<CharacterMover>().enabled);
            Assert.True(Primary<TeleportSpell>(magic).arriveAudio.InstanceCache.isPlaying);
            Assert.InRange(enemy.GetComponentInParent<Character>().Health.CurrentAmount, 85, 95);
            Assert.NotEqual(rest, camera.position);
            var casts = ChildCasts(magic);
            Assert.Equal(4, casts.Count);
            // The first child is expected one particleOffset above the arrival, and the second to
            // point along +x.
            Near(new Vector3(0, 2, 10), casts[0].position, 0.2f);
            Near(Vector3.right, casts[1].direction);
        }

        [Fact]
        public void TeleportWaitsForGroundAndRefusesWhileUnderway()
        {
            // Starting 3 up leaves the player airborne, and a cast made before it lands is
            // expected to be refused.
            Magic magic = Teleporter(new Vector3(0, 3, 0), out _);
            int casts = 0;
            magic.OnSpellCast += (spell, b) => casts++;
            // Recomputed on each call, so every aim points at ground point (0, 0, 10) wherever the
            // player is.
            Func<Vector3> ahead = () => new Vector3(0, 0, 10) - magic.transform.position;
            EngineLoop.Step(1 / 60f);

            magic.CastBeginDirection(binding, ahead);
            Assert.Equal(0, casts);
            EngineLoop.Run(1);
            // After landing, the first cast counts. The one a frame later is refused because the
            // teleport is still underway, so only one OnSpellCast is seen.
            magic.CastBeginDirection(binding, ahead);
            EngineLoop.Step(1 / 60f);
            magic.CastBeginDirection(binding, ahead);
            Assert.Equal(1, casts);
        }

        /// <summary>
        /// Builds a strike credited to cause, sent against the player filter, landing at point with
        /// the given damage and type.
        /// </summary>
        private static StrikeInfo Hit(GameObject cause, Vector3 point, int damage, DamageType type) =>
            new StrikeInfo(cause, CharacterFilter.Player, damage, point, Vector3.zero, type, 1, 0);

        // J59: shield barrier
        [Fact]
        public void ShieldAnswersHitsTowardTheAttackerAndFallsWhenBroken()
        {
            var melee = ScriptableObject.CreateInstance<DamageType>();
            var spell = ScriptableObject.CreateInstance<ShieldSpell>();
            spell.shieldPrefab = EngineLoop.CreatePrefab("Shield");
            Fighter("Shield", c =>
            {
                c.gameObject.AddComponent<Animator>();
                // Parenting the shield character under the prefab makes it part of what the spell
                // places; the test then finds it among the caster's children.
                c.transform.SetParent(spell.shieldPrefab.transform);
            });
            spell.lifetime = 10;
            // Only the melee type counts as close range; every other type counts as ranged,
            // including the fresh type used for the first hit.
            spell.closeRangeTypes = new DamageTypeFilter { defaultTypeMatches = false, mode = FilterMode.ONLY_ALLOW_SELECTED, selectedTypes = new[] { melee } };
            Magic magic = Caster(spell);
            Character shield = magic.GetComponentsInChildren<Character>(true).Single(c => c.gameObject != magic.gameObject);
            var animator = shield.GetComponent<Animator>();
            // The archer's character object, not its hit box, is used as the cause of the strikes.
            GameObject archer = Enemy("Archer", new Vector3(4, 1, 0)).transform.parent.gameObject;

            magic.CastBeginDirection(binding, () => Vector3.forward);
            Assert.True(shield.gameObject.activeSelf);
            Assert.True(animator.GetBool("Enable"));
            EngineLoop.Run(0.3f);

            // A ranged 30-damage hit from the side is expected to make one child cast at the hit
            // point, aimed toward the archer and with no target overrides.
            Vector3 side = shield.transform.position + Vector3.right;
            shield.Damage(Hit(archer, side, 30, ScriptableObject.CreateInstance<DamageType>()));
            var casts = ChildCasts(magic);
            Near(side, casts.Single().position);
            Near(new Vector3(4, 0.5f, 0).normalized, casts[0].direction);
            Assert.Null(casts[0].targets);

            // A 150-damage melee hit counts as close range, so the child is given the archer as
            // its target. The hit also breaks the shield and sets its Disable flag.
            shield.Damage(Hit(archer, side, 150, melee));
            Assert.Equal(new[] { archer }, casts[1].targets);
            Assert.True(animator.GetBool("Disable"));
            PlayState(animator, "Disable");
            Assert.False(shield.gameObject.activeSelf);
        }

        // J60: shield hit flash
        [Fact]
        public void HitOnTheShieldFlashesAPooledReactionThatFadesOut()
        {
            var flash = EngineLoop.CreatePrefab("Flash");
            flash.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Shield"));
            // The reaction's alpha falls linearly from 1 to 0 over 0.5 s.
            flash.AddComponent<ShieldReaction>().alphaOverTime = AnimationCurve.Linear(0, 1, 0.5f, 0);
            ShieldReactor reactor = null;
            Fighter("Shield", c =>
            {
                c.transform.position = Vector3.up;
                reactor = c.gameObject.AddComponent<ShieldReactor>();
                // A pool of two reactions. React is wired only to the character's damaged events,
                // so damage is the only trigger.
                reactor.poolSize = 2;
                reactor.reactionPrefab = flash;
                c.events.damagedEvents.AddListener(reactor.React);
            });
            EngineLoop.Run(0.3f);

            // A hit at (-1, 1, 0) on a shield at (0, 1, 0) is expected to put the reaction at the
            // shield centre, facing the hit along -x.
            reactor.GetComponent<Character>().Damage(Hit(null, new Vector3(-1, 1, 0), 5, DamageType.GetDefaultType()));
            ShieldReaction reaction = reactor.GetComponentsInChildren<ShieldReaction>().Single();
            Near(Vector3.up, reaction.transform.position);
            Near(Vector3.left, reaction.transform.forward);
            Material material = reaction.GetComponent<Renderer>().material;
            EngineLoop.Run(0.25f);
            // At 0.25 s into the 0.5 s curve, alpha should be near 0.5. After 0.55 s in total it
            // has reached 0, and the reaction is inactive again.
            Assert.InRange(material.GetColor("_Color").a, 0.4f, 0.6f);
            EngineLoop.Run(0.3f);
            Assert.Equal(0, material.GetColor("_Color").a);
            Assert.False(reaction.gameObject.activeSelf);
        }

        /// <summary>
        /// The tag that BubbleCaster's controller treats as freezable, and that the bubble tests
        /// put on their targets.
        /// </summary>
        private readonly HorseTag freezable = ScriptableObject.CreateInstance<HorseTag>();

        // A bubble flying at 1 u/s along the aim, 3 ahead of the hand, radius 1 and 2 s of life.
        private Magic BubbleCaster()
        {
            var prefab = EngineLoop.CreatePrefab("Bubble");
            prefab.AddComponent<SphereCollider>().isTrigger = true;
            prefab.AddComponent<Rigidbody>().useGravity = false;
            var controller = prefab.AddComponent<TimeBubbleController>();
            controller.freezable = new[] { freezable };
            controller.freezeLerpSpeed = 40;
            controller.freezeLerpDampening = 10;
            controller.physicsProxy = prefab.AddComponent<PhysicsProxy>();
            var bubbleSpell = ScriptableObject.CreateInstance<BubbleSpell>();
            bubbleSpell.bubblePrefab = prefab;
            bubbleSpell.bubbleLifetime = 2;
            bubbleSpell.properties.range = 3;
            bubbleSpell.properties.speed = 1;
            bubbleSpell.properties.scale = 2;
            bubbleSpell.properties.cooldown = 1;
            return Caster(bubbleSpell);
        }

        // J61: time bubble
        [Fact]
        public void TimeBubbleFreezesATaggedEnemyForItsRemainingLifeAndHoldsItAtTheCentre()
        {
            Magic magic = BubbleCaster();
            // The enemy at z 4.2 is 1.2 beyond the bubble's start at z 3. Moving at 1 u/s, the
            // bubble reaches it well inside its 2 s life.
            TimeFreezer freezer = Enemy("Enemy", new Vector3(0, 1, 4.2f), c =>
            {
                c.gameObject.AddComponent<SphereCollider>();
                c.gameObject.AddComponent<CustomTag>().tags = new[] { freezable };
                c.gameObject.AddComponent<TimeFreezer>();
            }).GetComponentInParent<TimeFreezer>();

            magic.CastBeginDirection(binding, () => Vector3.forward);
            var bubble = Object.FindObjectOfType<TimeBubbleController>();
            var animator = bubble.GetComponent<Animator>();
            // The bubble is expected to spawn 3 ahead at (0, 1, 3), moving at 1 u/s along +z, with
            // its Spawn flag set.
            Near(new Vector3(0, 1, 3), bubble.transform.position);
            Near(Vector3.forward, bubble.GetComponent<Rigidbody>().velocity);
            Assert.True(animator.GetBool("Spawn"));

            // At 1.9 s, still inside the 2 s lifetime, the enemy is expected to be frozen and held
            // within 0.3 of the bubble centre. By 2.1 s the bubble has exploded and released it.
            EngineLoop.Run(1.9f);
            Assert.True((bool)Get(freezer, "frozen"));
            Near(bubble.transform.position, freezer.transform.position, 0.3f);
            EngineLoop.Run(0.2f);
            Assert.True(animator.GetBool("Explode"));
            Assert.False((bool)Get(freezer, "frozen"));
        }

        // J61: scanners let the bubble freeze a tagged object without a collider, and only one.
        [Fact]
        public void ScannersLetTheBubbleFreezeOneTaggedObjectOnly()
        {
            Magic magic = BubbleCaster();
            // Local helper that places a scanner at (x, 1, 4) in the bubble's path, with a 0.1
            // radius and every layer in its mask; only tagged ones get the freezable tag.
            TimeFreezer Dart(string name, float x, bool tagged) => Spawn<TimeBubbleScanner>(name, s =>
            {
                s.transform.position = new Vector3(x, 1, 4);
                Set(s, "radius", 0.1f);
                Set(s, "layerMask", (LayerMask)~0);
                if (tagged)
                {
                    s.gameObject.AddComponent<CustomTag>().tags = new[] { freezable };
                }
            }).GetComponent<TimeFreezer>();
            TimeFreezer pebble = Dart("Pebble", 0.3f, false), first = Dart("Dart", 0, true), second = Dart("Dart 2", -0.3f, true);

            magic.CastBeginDirection(binding, () => Vector3.forward);
            EngineLoop.Run(0.2f);
            Assert.False((bool)Get(pebble, "frozen"));
            // Exclusive or: exactly one of the two tagged darts is frozen.
            Assert.True((bool)Get(first, "frozen") ^ (bool)Get(second, "frozen"));
        }

        /// <summary>
        /// Makes a poolable prefab with a LineRenderer, adds the requested component and returns
        /// it.
        /// </summary>
        private static T Zap<T>(string name) where T : Component
        {
            var prefab = EngineLoop.CreatePrefab(name);
            prefab.AddComponent<PoolableGameObject>();
            prefab.AddComponent<LineRenderer>();
            return prefab.AddComponent<T>();
        }

        /// <summary>
        /// Adds a DeflectableEvent to the character behind target and returns the list that each
        /// deflect force is appended to.
        /// </summary>
        private static List<Vector3> Pushes(CharacterHitBox target)
        {
            var pushes = new List<Vector3>();
            target.transform.parent.gameObject.AddComponent<DeflectableEvent>().OnDeflect += force => pushes.Add(force);
            return pushes;
        }

        // J62: velocity deflect push
        [Fact]
        public void DeflectPushesEnemiesInRangeAlongTheAimWithAZapToEach()
        {
            var deflect = ScriptableObject.CreateInstance<DeflectSpell>();
            LineLinker linker = Zap<LineLinker>("Zap");
            // Five points and a flat zero noise curve, so point 4 is expected to lie exactly 0.8
            // of the way from the hand to the enemy.
            Set(linker, "subdivisions", 5);
            Set(linker, "perlinWeightOverLine", AnimationCurve.Linear(0, 0, 1, 0));
            deflect.ZapPrefab = linker.gameObject;
            deflect.ZapBallPrefab = Zap<LineBall>("Zap Ball").gameObject;
            deflect.properties.range = 5;
            deflect.properties.knockback = 3;
            Magic magic = Caster(deflect);
            CharacterHitBox enemy = Enemy("Enemy", new Vector3(3, 1, 2));
            Object.Instantiate(enemy.gameObject, enemy.transform.parent); // a second hit box
            List<Vector3> pushed = Pushes(enemy);
            // A Fighter without the AI_ENEMY team stands within range but must receive no push.
            List<Vector3> friend = Pushes(Fighter("Friend", c => c.transform.position = new Vector3(-2, 1, 0)));
            EngineLoop.Step(1 / 60f);

            magic.CastBeginDirection(binding, () => Vector3.forward);
            // One push despite the two hit boxes, of size knockback 3 along the aim +z, not toward
            // the enemy.
            Assert.Equal(new[] { new Vector3(0, 0, 3) }, pushed);
            Assert.Empty(friend);
            LineRenderer zap = Object.FindObjectOfType<LineLinker>().GetComponent<LineRenderer>();
            Near(Vector3.up, zap.GetPosition(0));
            Near(Vector3.Lerp(Vector3.up, new Vector3(3, 1, 2), 0.8f), zap.GetPosition(4));
            // The zap ball is expected at the hand, (0, 1, 0).
            Near(Vector3.up, Object.FindObjectOfType<LineBall>().transform.position);
        }

        // J63: deflect receivers
        [Fact]
        public void PushThroughAProxyReachesEveryReceiverOnItsTarget()
        {
            // seen records the action's start and end events and each pushed force, in the order
            // they happen.
            var seen = new List<string>();
            CharacterMover golem = Spawn<CharacterMover>("Golem", m =>
            {
                GameObject go = m.gameObject;
                // A momentum multiplier of 2: a push of 10 along x is expected to become x
                // velocity 20.
                Set(go.AddComponent<DeflectableMomentum>(), "multiplier", 2f);
                go.AddComponent<DeflectableTransform>();
                var action = go.AddComponent<DeflectableAction>();
                Set(action, "duration", 0.5f);
                ((UnityEvent)Get(action, "onDeflectStart")).AddListener(() => seen.Add("start"));
                ((UnityEvent)Get(action, "onDeflectEnd")).AddListener(() => seen.Add("end"));
                go.AddComponent<Stats>();
                // The flowscript is expected to drop the blackboard's RotateSpeed from 10 to 1
                // during the deflect and restore it afterwards.
                Set(go.AddComponent<DeflectableFlowscript>(), "durationMultiplier", Fixed(0.2f));
                go.GetComponent<Blackboard>().AddVariable("RotateSpeed", 10f);
                go.AddComponent<DeflectableEvent>().OnDeflect += force => seen.Add("push " + force);
                go.AddComponent<Motion>().maxTime = 10;
            });
            // The proxy is given the golem as target; the shell itself carries none of the
            // receivers.
            var shell = Spawn<DeflectableComponentProxy>("Shell", p => Set(p, "target", golem.gameObject));
            Variable<float> rotateSpeed = golem.GetComponent<Blackboard>().GetVariable<float>("RotateSpeed");
            Motion motion = golem.GetComponent<Motion>();
            EngineLoop.Step(1 / 60f);
            // A motion is started so the test can see the deflect stop it.
            motion.BeginMotion();

            shell.Deflect(new Vector3(10, 0, 0));
            Near(new Vector3(20, 0.2f, 0), golem.Velocity);
            Assert.False(motion.IsAnimating());
            Near(Vector3.right, golem.transform.forward);
            Assert.Equal(new[] { "start", "push " + new Vector3(10, 0, 0) }, seen);
            Assert.Equal(1, rotateSpeed.value, 4);

            // 0.6 s exceeds the action's 0.5 s duration, so the end event has fired; the further
            // 1.5 s lets RotateSpeed return to 10.
            EngineLoop.Run(0.6f);
            Assert.Equal("end", seen.Last());
            EngineLoop.Run(1.5f);
            Assert.Equal(10, rotateSpeed.value, 4);
        }

        // J64: proximity mine
        [Fact]
        public void MineCastsAtAnEnemyEachIntervalAndExplodesAfterItsLastUse()
        {
            var prefab = EngineLoop.CreatePrefab("Mine");
            prefab.AddComponent<Animator>();
            prefab.AddComponent<MineController>();
            var spell = ScriptableObject.CreateInstance<MineSpell>();
            spell.minePrefab = prefab;
            spell.sensorFilter = CharacterFilter.Enemies;
            // The mine is expected at offset 2 along the aim, at (0, 1, 2), and may be used twice,
            // 0.25 s apart.
            spell.offset = 2;
            spell.maxUses = 2;
            spell.castInterval = 0.25f;
            spell.properties.range = 3;
            spell.properties.maxContinuousTime = 5;
            spell.properties.cooldown = 1;
            Magic magic = Caster(spell);
            // The enemy is 1 to the +x side of the mine and inside the range of 3, so casts aim
            // along +x.
            Enemy("Enemy", new Vector3(1, 1, 2));

            magic.CastBeginDirection(binding, () => Vector3.forward);
            MineController mine = Object.FindObjectOfType<MineController>();
            Near(new Vector3(0, 1, 2), mine.transform.position);
            var animator = mine.GetComponent<Animator>();
            Assert.True(animator.GetBool("Spawn"));
            var casts = ChildCasts(magic);
            // No cast by 0.2 s and one by 0.3 s: the first cast comes once the 0.25 s interval has
            // passed.
            EngineLoop.Run(0.2f);
            Assert.Empty(casts);
            EngineLoop.Run(0.1f);
            Near(new Vector3(0, 1, 2), casts.Single().position);
            Near(Vector3.right, casts[0].direction);
            Assert.False(animator.GetBool("Explode"));

            // The second and last use comes one interval later and sets Explode.
            EngineLoop.Run(0.25f);
            Assert.Equal(2, casts.Count);
            Assert.True(animator.GetBool("Explode"));
            PlayState(animator, "Explode");
            Assert.False(mine.gameObject.activeSelf);
        }

        // J65: bullet time
        [Fact]
        public void BulletTimeSlowsTheWorldForItsLengthThenRestoresIt()
        {
            var bulletTime = ScriptableObject.CreateInstance<BulletTime>();
            // The world eases to timescale 0.3 for 3 s, at a lerp speed of 2 both ways.
            bulletTime.timeScale = 0.3f;
            bulletTime.length = 3;
            bulletTime.slowDownLerpSpeed = bulletTime.speedUpLerpSpeed = 2;
            bulletTime.slowSound = Sound("slow");
            bulletTime.fastSound = Sound("fast");
            Magic magic = Caster(bulletTime);
            ClipTuple fail = Sound("fail");
            Set(magic, "failAudio", fail);
            BulletTime cast = Primary<BulletTime>(magic);

            magic.CastBeginDirection(binding, () => Vector3.forward);
            Assert.True(cast.slowSound.InstanceCache.isPlaying);
            // Pausing sets the timescale to 0, and the ease is expected not to advance while the
            // game is paused.
            Pause.PauseGame(false); // the ease holds while paused
            // Each Run here steps 0.1 s at a time.
            EngineLoop.Run(0.3f, 0.1f);
            Assert.Equal(0, Time.timeScale);
            Pause.ResumeGame();
            EngineLoop.Run(0.6f, 0.1f);
            // 0.6 s after resuming, the slow-down has reached 0.3. A second cast during bullet
            // time is refused and plays failAudio.
            Assert.Equal(0.3f, Time.timeScale, 2);
            magic.CastBeginDirection(binding, () => Vector3.forward);
            Assert.True(fail.InstanceCache.isPlaying);

            // The fast sound has no instance yet after a further 1.4 s, and is expected to be
            // playing within the next 0.6 s, as the speed-up begins.
            EngineLoop.Run(1.4f, 0.1f);
            Assert.Null(cast.fastSound.InstanceCache);
            EngineLoop.Run(0.6f, 0.1f);
            Assert.True(cast.fastSound.InstanceCache.isPlaying);
            magic.CastBeginDirection(binding, () => Vector3.forward); // refused while time speeds up again
            EngineLoop.Run(0.6f, 0.1f);
            // Once the speed-up is over, the timescale is back at 1.
            Assert.Equal(1, Time.timeScale, 2);
        }

        // J66: spawn character
        [Fact]
        public void SpawnCharacterCastBringsAPooledCharacterFromTheSpawner()
        {
            var grunt = EngineLoop.CreatePrefab("Grunt");
            grunt.AddComponent<PoolableGameObject>();
            Spawn<Spawner>("Grunt Spawner", s =>
            {
                // The spawner faces +x and draws from its own pool of two Grunts.
                s.transform.rotation = Quaternion.LookRotation(Vector3.right);
                var pool = s.gameObject.AddComponent<GameObjectPool>();
                pool.prefab = grunt;
                Set(pool, "poolSize", 2);
                Set(s, "centralPool", pool);
            });
            var spell = ScriptableObject.CreateInstance<SpawnCharacter>();
            // The spell finds the spawner by its object name.
            spell.spawnerRef = new SceneReference { objectName = "Grunt Spawner" };
            Magic magic = Caster(spell);

            magic.CastBeginDirection(binding, () => Vector3.forward);
            PoolableGameObject spawned = Object.FindObjectsOfType<PoolableGameObject>().Single();
            // The Grunt is expected at the caster's position, facing the caster's aim +z rather
            // than the spawner's +x.
            Near(Vector3.up, spawned.transform.position);
            Near(Vector3.forward, spawned.transform.forward);
        }
    }
}
