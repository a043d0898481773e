/*
 * Covers area strikes and the melee combo system by building fighters, walls and weapons in the
 * engine harness, stepping its loop and reading health, logs and component state. Enemy spawns
 * fighters whose damaged events can feed a list of blows. Health reads the parent Character's
 * current amount, which every assertion takes to start at 100. The Knight helper assembles a whole
 * level around a loaded sword prefab and runs it a quarter second before returning its
 * MeleeSystem. Tests then press attack, advance time with Step or Run, and consume animator
 * triggers in place of a controller.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Effects.Post;
using Assets.Scripts.Environment.Interaction.Actions;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter.Attacking;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Melee;
using Assets.Scripts.GameCharacter.Melee.MeleeActions;
using Assets.Scripts.GameCharacter.Melee.MeleeColliders;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.Inspector.Properties;
using Assets.Scripts.Options.Definitions;
using Assets.Scripts.StatLoading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.PostProcessing;
using Xunit;

namespace Tests
{
    public class CombatTests : EngineTest
    {
        /// <summary>
        /// Blocks go on layer 8, so masks built as 1 &lt;&lt; Wall catch them, while masks of 1,
        /// which cover only layer 0, do not.
        /// </summary>
        private const int Wall = 8;
        private const float Frame = 1 / 60f;

        /// <summary>
        /// Each enemy defends a single team, AI_ENEMY unless one is given. The blows list is
        /// optional; the null-conditional makes the listener do nothing when none is passed.
        /// </summary>
        private static CharacterHitBox Enemy(string name, Vector3 at, List<StrikeInfo> blows = null, CharacterTeam team = CharacterTeam.AI_ENEMY) =>
            Fighter(name, c =>
            {
                c.transform.position = at;
                c.deffensiveTeams = new[] { team };
                c.events.damagedEvents.AddListener(blow => blows?.Add(blow));
            });

        private static float Health(CharacterHitBox box) => box.GetComponentInParent<Character>().Health.CurrentAmount;

        private static void Block(Vector3 at, Vector3 size)
        {
            var block = new GameObject("Wall") { layer = Wall }.AddComponent<BoxCollider>();
            block.transform.position = at;
            block.size = size;
        }

        // Stat damage, knockback and stun, on enemies.
        private static StrikeInfoDefinition Blow(float damage)
        {
            // All stats are fixed values set by reflection, and the filter lists only the AI_ENEMY
            // team.
            var blow = new StrikeInfoDefinition();
            Set(blow, "damage", Fixed(damage));
            Set(blow, "knockback", Fixed(2));
            Set(blow, "stun", Fixed(0.5f));
            Set(blow, "filter", new CharacterFilter { teams = new[] { CharacterTeam.AI_ENEMY } });
            return blow;
        }

        // J33: a cone strike hits the enemy ahead for falloff damage, not one behind it or a wall.
        [Fact]
        public void ConeStrikeHitsTheEnemyAheadForFalloffDamage()
        {
            // The grunt is 3 ahead within range 5 and the second enemy lies behind. The covered
            // one sits behind the wall block placed midway toward it.
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(0, 0, 3));
            CharacterHitBox behind = Enemy("Behind", new Vector3(0, 0, -3));
            CharacterHitBox covered = Enemy("Covered", new Vector3(1.5f, 0, 3));
            Block(new Vector3(0.75f, 0, 1.5f), new Vector3(0.5f, 0.5f, 0.5f));
            ConeStriker cone = Spawn<ConeStriker>("Tail", c =>
            {
                c.stats = c.gameObject.AddComponent<Stats>();
                c.layerMask = ~0;
                c.rangeStat = Fixed(5);
                c.spreadDot = 0.8f;
                // Linear falloff runs from 1 at the centre to 0 at the edge. The grunt at 3 of 5
                // sits at 0.6, so it takes 20 × 0.4 = 8 and drops to 92.
                c.falloff = AnimationCurve.Linear(0, 1, 1, 0);
                c.strikeInfo = Blow(20);
            });
            int swings = 0;
            cone.onStrike.AddListener(() => swings++);
            EngineLoop.Step(Frame);

            // A single StrikeForward is expected to raise onStrike exactly once.
            cone.StrikeForward();
            Assert.Equal(new[] { 92f, 100f, 100f }, new[] { grunt, behind, covered }.Select(Health));
            Assert.Equal(1, swings);
        }

        // J34: an explosion strikes the enemy in its blast, not a friend nor the shielded, and flashes.
        [Fact]
        public void ExplosionStrikesTheEnemyInItsBlastAndFlashesTheCamera()
        {
            // The camera flash writes into this profile, so its post exposure after the blast
            // shows the flash value of 2 was applied.
            var profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            GameObject camera = Spawn<CameraFlash>("Main Camera", f => f.gameObject.AddComponent<PostProcessingBehaviour>().profile = profile).gameObject;
            Spawn<GlobalRequirements>("Global", g =>
            {
                g.mainCamera = camera;
                g.checkForErrors = false;
            });
            var blows = new List<StrikeInfo>();
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(2, 0, 10), blows);
            CharacterHitBox friend = Enemy("Friend", new Vector3(0, 0, 12), team: CharacterTeam.PLAYER);
            CharacterHitBox shielded = Enemy("Shielded", new Vector3(-2, 0, 10));
            Block(new Vector3(-1, 0, 10), new Vector3(0.2f, 2, 2));
            EngineLoop.Step(Frame);

            // The assertions follow the spawn directly, so the blast strikes during its creation.
            // Its private fields are set by reflection inside the setup callback before then.
            Spawn<ExplosionStriker>("Blast", e =>
            {
                e.transform.position = new Vector3(0, 0, 10);
                Set(e, "blastRadius", 4f);
                Set(e, "damage", 20);
                Set(e, "screenFlash", 2f);
                Set(e, "knockback", 3f);
                Set(e, "layerMask", (LayerMask)~0);
                Set(e, "blockingLayerMask", (LayerMask)(1 << Wall));
                Set(e, "filter", CharacterFilter.Enemies);
                // The grunt at (2, 0, 10) is 2 of radius 4 from the centre, so falloff gives 20 ×
                // 0.5 = 10 and it ends at 90. The friend is on the player team, and the shielded
                // one stands behind a wall on the blocking layer.
                Set(e, "falloff", AnimationCurve.Linear(0, 1, 1, 0));
            });
            Assert.Equal(new[] { 90f, 100f, 100f }, new[] { grunt, friend, shielded }.Select(Health));
            Assert.Equal((3f, 1f), (blows.Single().Knockback, blows[0].Stun));
            Assert.Equal(2, profile.colorGrading.settings.basic.postExposure);
        }

        // J35: a thrust strikes an enemy once, then the tip and its co-striker rest.
        [Fact]
        public void SpearThrustStrikesOnceThenEveryTipRests()
        {
            // The second enemy is 2 to the side, in line with the second tip. Its staying at 100
            // shows that tip rests once the first tip strikes.
            CharacterHitBox first = Enemy("First", new Vector3(0, 0, 3));
            CharacterHitBox second = Enemy("Second", new Vector3(2, 0, 3.4f));
            var spear = new GameObject("Spear");
            spear.SetActive(false);
            SphereCastStriker Tip(string name, float x)
            {
                var striker = Child(name, spear.transform).gameObject.AddComponent<SphereCastStriker>();
                striker.transform.localPosition = new Vector3(x, 0, 0);
                striker.stats = striker.gameObject.AddComponent<Stats>();
                striker.strike = Blow(15);
                striker.overrideRadius = true;
                striker.overridenRadius = 0.25f;
                // The one-second hit delay and the shared coStrikersRoot tie the two tips together
                // under the spear.
                striker.hitDelay = 1;
                striker.coStrikersRoot = spear.transform;
                return striker;
            }

            SphereCastStriker tip = Tip("Tip", 0);
            Tip("Second Tip", 2);
            // The spear is built inactive and activated only after both tips are fully configured.
            spear.SetActive(true);
            int strikes = 0;
            tip.onStrike.AddListener(() => strikes++);
            EngineLoop.Step(Frame);

            // Thirty frames of 0.2 each move the spear 6 along z, through the first enemy at z 3.
            for (int frame = 0; frame < 30; frame++)
            {
                spear.transform.position += new Vector3(0, 0, 0.2f);
                EngineLoop.Step(Frame);
            }

            Assert.Equal((85f, 100f), (Health(first), Health(second)));
            Assert.Equal(1, strikes);
            CharacterHitBox third = Enemy("Third", new Vector3(0, 0, 7));
            // Running one second lets the hit delay expire before the spear moves again.
            EngineLoop.Run(1);
            spear.transform.position += new Vector3(0, 0, 0.2f);
            EngineLoop.Step(Frame); // stops short of the third, so it is not struck
            Assert.Equal(100f, Health(third));
            CharacterHitBox far = Enemy("Far", new Vector3(0.6f, 0, 9));
            // After 0.3 s more, one frame jumps the spear from z 6.2 to 9.2, a single long sweep
            // past enemies at z 7 and 9.
            EngineLoop.Run(0.3f);
            spear.transform.position += new Vector3(0, 0, 3);
            EngineLoop.Step(Frame); // crosses the third, then the far one: the nearer is struck
            Assert.Equal((85f, 100f), (Health(third), Health(far)));
        }

        // A combo attack: strike window 0.1-0.3 s, 0.3 s freeze at 0.2.
        private static MeleeAttackProperties Attack(string name)
        {
            // Trigger names are Slash plus the name for the character animator and Swing plus the
            // name for the sword's. Damage 10, knockback 4 and stun 0.5 are the values later
            // assertions expect.
            var attack = ScriptableObject.CreateInstance<MeleeAttackProperties>();
            attack.name = name;
            attack.character = new MeleeCharacterProperties
            {
                mecanim = "Slash" + name, maximumTimeToContinue = 1, minimumTimeToContinue = 0.1f, damage = 10, freezeMultiply = 0.2f,
                freezeDuration = 0.3f, slashDelay = 0.05f, cameraImpulseMultiplier = 2
            };
            attack.weapon = new MeleeWeaponProperties
            {
                mecanim = "Swing" + name, knockback = 4, stun = 0.5f, strikeWindow = new MinMaxSlider(0.1f, 0.3f, 0, 10)
            };
            return attack;
        }

        // A sword prefab: swing frames sweeping ahead, a blade, a slash, hit audio and sparks.
        private static GameObject SwordPrefab(params MeleeAttackProperties[] attacks)
        {
            GameObject sword = EngineLoop.CreatePrefab("Sword");
            MeleeWeapon weapon = sword.AddComponent<MeleeWeapon>();
            weapon.offensiveFilter.teams = new[] { CharacterTeam.AI_ENEMY };
            // FollowTransform is already present once MeleeWeapon is added. Its high speeds let
            // the sword keep up with the hand within a frame.
            FollowTransform follow = sword.GetComponent<FollowTransform>();
            follow.positionSpeed = follow.rotationSpeed = 1000;

            Transform frames = Child("Frames", sword.transform);
            // Three markers at x −2, 0 and 2, each 1.5 ahead. The frame curve moves from marker 0
            // to marker 2 over 0.2 s, sweeping across an enemy standing straight in front.
            for (int i = 0; i < 3; i++)
            {
                Transform frame = Child("Frame " + i, frames);
                frame.localPosition = new Vector3(-2 + 2 * i, 0, 1.5f);
            }

            SwingMeleeCollider swing = sword.AddComponent<SwingMeleeCollider>();
            Set(swing, "layerMask", (LayerMask)1);
            Set(swing, "attacks", attacks.Select(a =>
            {
                var map = new SwingMeleeCollider.AttackMap();
                Set(map, "attack", a);
                Set(map, "markerParent", frames);
                Set(map, "divisions", 3);
                Set(map, "frameOverTime", AnimationCurve.Linear(0, 0, 0.2f, 2));
                Set(map, "radius", 0.2f);
                return map;
            }).ToArray());

            Child("Blade", sword.transform).gameObject.AddComponent<MeshRenderer>();
            Transform slash = Child("Slash", sword.transform);
            slash.gameObject.AddComponent<AnimateTiledTexture>().scriptControl = true;
            sword.AddComponent<WeaponPartGetter>().slashEffectObject = slash;

            // MeleeAudio comes with a RandomAudioClipPlayer. Two short generated clips give the
            // hit sound names the tests can check.
            RandomAudioClipPlayer hits = sword.AddComponent<MeleeAudio>().GetComponent<RandomAudioClipPlayer>();
            hits.enable = true;
            hits.clips = new[] { AudioClip.Create("Clang", 500, 1, 1000, false), AudioClip.Create("Thud", 500, 1, 1000, false) };
            GameObject sparks = EngineLoop.CreatePrefab("Sparks");
            sparks.AddComponent<ParticleSystem>();
            // Sparks are cloned from this prefab into a pool of two.
            MeleeParticles particles = sword.AddComponent<MeleeParticles>();
            particles.poolSize = 2;
            particles.prefab = sparks;
            return sword;
        }

        // A level (events, shaking camera, audio, ground) with a knight loading the sword, the named combo and rage on hits.
        private static MeleeSystem Knight(System.Action<GameObject> prefab, params string[] combo)
        {
            Spawn<EventManager>("Events");
            // The Main Camera holds the CameraShake that melee effects push. The ground box's top
            // face lies at y 0.
            CameraShake shake = Spawn<CameraShake>("Main Camera", s => s.transform.position = new Vector3(0, 3, -8));
            Spawn<AudioClipManager>("Global", m =>
            {
                GlobalRequirements global = m.gameObject.AddComponent<GlobalRequirements>();
                global.mainCamera = shake.gameObject;
                global.checkForErrors = false;
            });
            Spawn<BoxCollider>("Ground", g =>
            {
                g.size = new Vector3(40, 1, 40);
                g.transform.position = new Vector3(0, -0.5f, 0);
            });
            Transform weapons = new GameObject("Weapons").transform;
            MeleeAttackProperties[] attacks = combo.Select(Attack).ToArray();
            GameObject sword = SwordPrefab(attacks);
            prefab?.Invoke(sword);
            MeleeSystem melee = null;
            Fighter("Knight", c =>
            {
                c.transform.position = new Vector3(0, 1, 0);
                Animator animator = c.gameObject.AddComponent<Animator>();
                c.gameObject.AddComponent<CharacterMover>();
                Child("Chest", c.transform).gameObject.AddComponent<AimTarget>().transform.localPosition = new Vector3(0, 0.5f, 0);
                var rage = ScriptableObject.CreateInstance<ConsumableResource>();
                var resources = c.GetComponent<ConsumableResourceManager>();
                // Rage is appended after the existing resources, so it is resources[1] in
                // assertions, starting at 0 with a cap of 100.
                resources.resources = resources.resources
                    .Append(new ResourceSlot { resource = rage, startingAmountStat = Fixed(0), maxAmountStat = Fixed(100) }).ToArray();

                WeaponLoader loader = c.gameObject.AddComponent<WeaponLoader>();
                loader.weaponPrefab = sword;
                loader.mountPoint = Child("Hand", c.transform);
                loader.mountPoint.localPosition = Vector3.zero;
                loader.parent = weapons;

                // Camera impulse amplitude 1.5 times the attack's multiplier 2 gives the 3-unit
                // push checked later, after the 0.1 s delay.
                var impulse = ScriptableObject.CreateInstance<FloatOption>();
                Set(impulse, "defaultValue", 1.5f);
                MeleeEffects effects = c.GetComponent<MeleeEffects>();
                effects.cameraImpulseAmplitudeOption = impulse;
                effects.cameraImpulseSpeed = 60;
                effects.cameraImpulseDelay = 0.1f;

                melee = c.GetComponent<MeleeSystem>();
                melee.animator = animator;
                melee.attackProperties = attacks;
                melee.jumpAttackAirTime = 0.5f;
                melee.minTimeBetweenInput = 0.1f;
                melee.earlyInputPunishmentTime = 0.5f;
                melee.resourceOnStrike = rage;
                melee.resourceIncreaseOnStrike = 5;
                melee.audio = c.gameObject.AddComponent<PlayAudioAction>();
            });
            // A quarter second lets the loader create and mount the sword before any attack.
            EngineLoop.Run(0.25f);
            return melee;
        }

        // The animator controller takes the trigger.
        private static void Consume(Animator animator, string trigger)
        {
            // Nothing plays the animator, so the trigger is checked and cleared by hand, then one
            // frame is stepped for the system to react.
            Assert.True(animator.GetBool(trigger), trigger + " was not set");
            animator.ResetTrigger(trigger);
            EngineLoop.Step(Frame);
        }

        // J36: a press swings and slows, a hit grants rage, a press in time chains, one too soon restarts later.
        [Fact]
        public void PressesChainTheComboWhileTheSwordStrikesAndRageGrows()
        {
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(0, 1, 1.5f));
            MeleeSystem melee = Knight(null, "A", "B", "C");
            Animator animator = melee.animator;
            Animator sword = melee.weaponObject.GetComponent<Animator>();
            var physical = melee.GetComponent<PhysicalEffects>();

            // Attack sets the character trigger first. The sword's Swing trigger only appears
            // after the slash trigger is consumed and a frame passes.
            melee.Attack();
            Assert.False(sword.GetBool("SwingA"));
            Consume(animator, "SlashA");
            Assert.True(sword.GetBool("SwingA"));
            // While swinging, movement and turning are scaled by freezeMultiply 0.2; after the 0.3
            // s freeze both return to 1.
            Assert.Equal((0.2f, 0.2f), (physical.VelocityMultiplier, physical.RotationSpeedMultiplier));
            EngineLoop.Run(0.35f);
            // One hit of 10 leaves 90 health and adds resourceIncreaseOnStrike 5 to rage.
            Assert.Equal((90f, 5f), (Health(grunt), melee.GetComponent<ConsumableResourceManager>().resources[1].CurrentAmount));
            Assert.Equal((1f, 1f), (physical.VelocityMultiplier, physical.RotationSpeedMultiplier));

            melee.Attack();
            Consume(animator, "SlashB");
            EngineLoop.Run(0.05f);
            melee.Attack(); // too soon: the combo restarts and the penalty begins
            EngineLoop.Run(0.35f);
            melee.Attack(); // inside the penalty: ignored
            Assert.False(animator.GetBool("SlashA") || animator.GetBool("SlashC"));
            EngineLoop.Run(0.3f);
            melee.Attack(); // inside B's combo window, yet the combo starts over
            Assert.True(animator.GetBool("SlashA"));
            Assert.False(animator.GetBool("SlashC"));
            melee.attackProperties[0].character.freezeDuration = 0.1f;
            Consume(animator, "SlashA");
            EngineLoop.Run(0.2f);
            melee.Attack(); // B starts while A's strike window is still open; both strike
            Consume(animator, "SlashB");
            EngineLoop.Run(0.35f);
            // Three more hits of 10 in total bring the grunt from 90 down to 60.
            Assert.Equal(60f, Health(grunt));

            (melee.maxEnqueuedTime, melee.attackProperties[0].character.freezeDuration) = (1, 0.3f);
            EngineLoop.Run(2);
            melee.Attack();
            Consume(animator, "SlashA");
            EngineLoop.Run(0.15f);
            melee.Attack(); // in A's freeze, long after the last end: B waits for A
            EngineLoop.Run(0.2f);
            Assert.True(animator.GetBool("SlashB"));
        }

        [Fact]
        public void AForcedAttackStartsWithoutAnEarlierOne()
        {
            MeleeSystem melee = Knight(null, "A");
            // Passing true starts the first attack with no attack in progress before it.
            melee.StartAttackSequence(melee.attackProperties[0], true);
            Assert.True(melee.animator.GetBool("SlashA"));
        }

        [Fact]
        public void AWeaponObjectWithoutAMeleeWeaponIsReported()
        {
            // The stick has no MeleeWeapon, so one step is enough for the system to log the
            // missing component.
            Spawn<MeleeSystem>("Knight", m => m.weaponObject = new GameObject("Stick").transform);
            EngineLoop.Step(Frame);
            Assert.Contains("No MeleeWeapon found on weapon", Log);
        }

        // Moves the hand along x, frame by frame.
        private static void Swing(Transform hand, float speed, float seconds)
        {
            // The 1e-4 margin keeps float drift from adding an extra frame: 0.4 s at 1/60 gives
            // exactly 24 frames.
            for (float t = 0; t < seconds - 1e-4f; t += Frame)
            {
                hand.position += new Vector3(speed * Frame, 0, 0);
                EngineLoop.Step(Frame);
            }
        }

        // J37: a swing strikes each enemy once in the window (no friend, none behind a wall), then ends.
        [Fact]
        public void BladeCrossingAnEnemyInTheWindowStrikesAndReportsIt()
        {
            Spawn<EventManager>("Events");
            var blows = new List<StrikeInfo>();
            // Friend, grunt and covered stand 2.5 apart along x at z 1.5. The small wall block
            // sits midway between the chest aim target at (0, 1.5, 0) and the covered enemy.
            CharacterHitBox friend = Enemy("Friend", new Vector3(-2.5f, 1, 1.5f), team: CharacterTeam.PLAYER);
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(0, 1, 1.5f), blows);
            CharacterHitBox covered = Enemy("Covered", new Vector3(2.5f, 1, 1.5f));
            Block(new Vector3(1.25f, 1.25f, 0.75f), new Vector3(0.4f, 0.4f, 0.4f));
            MeleeAttackProperties attack = Attack("A");
            // Infinite follow and a 0.05 to 0.9 s window keep the blade live through both sweeps.
            attack.weapon.infiniteWeaponFollow = true;
            attack.weapon.strikeWindow = new MinMaxSlider(0.05f, 0.9f, 0, 10);
            var knight = new GameObject("Knight");
            Child("Chest", knight.transform).gameObject.AddComponent<AimTarget>().transform.position = new Vector3(0, 1.5f, 0);
            Transform hand = Child("Hand", knight.transform);
            // At 19 per second for 0.4 s the hand travels 7.6, from x −3.8 to 3.8 and back,
            // crossing all three enemies' x positions twice.
            hand.position = new Vector3(-3.8f, 1, 0.5f);
            MeleeWeapon sword = Spawn<MeleeWeapon>("Sword", w =>
            {
                w.GetComponent<FollowTransform>().target = hand;
                PointsMeleeCollider edge = w.gameObject.AddComponent<PointsMeleeCollider>();
                edge.raycasterParent = Child("Edge", w.transform);
                Child("Tip", edge.raycasterParent).localPosition = new Vector3(0, 0, 1);
                edge.castRadius = 0.2f;
                edge.layerMask = 1;
                w.causeGameObject = knight;
                w.offensiveFilter.teams = new[] { CharacterTeam.AI_ENEMY };
                w.obstacleMask = 1 << Wall;
                w.events = new[] { new AttackEvents { Filter = new[] { attack }, OnEnd = new UnityEvent(), OnEndCollisions = new UnityEvent() } };
            });
            var ends = new List<string>();
            sword.events[0].OnEnd.AddListener(() => ends.Add("end"));
            sword.events[0].OnEndCollisions.AddListener(() => ends.Add("end collisions"));
            StrikeInfo reported = null;
            sword.onStrike.AddListener(s => reported = s);
            EngineLoop.Step(Frame);

            sword.StartAttack(attack, () => ends.Add("callback"));
            Swing(hand, 19, 0.4f);
            Swing(hand, -19, 0.4f);
            // No end event fires during the 0.8 s of sweeps. The extra 0.15 s passes the window's
            // 0.9 s end, after which the callback and both events fire once each, in any order.
            Assert.Empty(ends);
            EngineLoop.Run(0.15f);
            // The grunt is crossed twice yet loses only one 10, so each enemy is struck at most
            // once per attack.
            Assert.Equal(new[] { 100f, 90f, 100f }, new[] { friend, grunt, covered }.Select(Health));
            Assert.Equal((4f, 0.5f), (blows.Single().Knockback, blows[0].Stun));
            Assert.Same(blows[0], reported);
            Assert.Equal(new[] { "callback", "end", "end collisions" }, ends.OrderBy(e => e));

            // A new attack allows a fresh hit, and one more sweep takes the grunt from 90 to 80.
            sword.StartAttack(attack, () => { });
            Swing(hand, 19, 0.4f);
            Assert.Equal(80, Health(grunt));
        }

        // J38: the sword is made under the holder, follows the hand, knows and spares its wielder.
        [Fact]
        public void LoadedSwordFollowsTheHandAndSparesItsWielder()
        {
            // The prefab's filter is widened to include PLAYER, so the false Matches result for
            // the wielder cannot come from the team list alone.
            MeleeSystem melee = Knight(
                p => p.GetComponent<MeleeWeapon>().offensiveFilter.teams = new[] { CharacterTeam.PLAYER, CharacterTeam.AI_ENEMY }, "A");

            Transform sword = melee.weaponObject;
            Assert.Same(GameObject.Find("Weapons").transform, sword.parent);
            Assert.Same(melee.transform.Find("Hand"), sword.GetComponent<FollowTransform>().target);

            MeleeWeapon weapon = sword.GetComponent<MeleeWeapon>();
            Assert.Same(melee.gameObject, weapon.causeGameObject);
            Assert.False(weapon.offensiveFilter.Matches(melee.GetComponent<Character>()));
        }

        // J39: an attack slashes and pushes the camera after delays; its strike rings and sparks.
        [Fact]
        public void AttackSlashesPushesTheCameraAndItsStrikeRingsAndSparks()
        {
            var blows = new List<StrikeInfo>();
            Enemy("Grunt", new Vector3(0, 1, 1.5f), blows);
            MeleeSystem melee = Knight(null, "A");
            Transform camera = GameObject.Find("Main Camera").transform;
            Vector3 cameraAt = camera.position;
            Transform slash = melee.weaponObject.Find("Slash");

            melee.Attack();
            Consume(melee.animator, "SlashA");
            // The slash effect shows only after slashDelay 0.05 s. The camera stays put until the
            // 0.1 s impulse delay passes, then is pushed 3 along z.
            Assert.False(slash.gameObject.activeSelf);
            EngineLoop.Run(0.05f);
            Assert.True(slash.gameObject.activeSelf);
            Near(cameraAt, camera.position);
            EngineLoop.Run(0.1f);
            Near(cameraAt + new Vector3(0, 0, 1.5f * 2), camera.position);

            EngineLoop.Run(0.1f);
            // By then the strike has landed: a random clip sits on the weapon's AudioSource, and a
            // pooled spark is placed at the hit point facing +x.
            Assert.Contains(melee.weaponObject.GetComponent<AudioSource>().clip.name, new[] { "Clang", "Thud" });
            Transform sparks = GameObject.Find("Sparks(Clone)").transform;
            Near(blows.Single().Point, sparks.position);
            Near(Vector3.right, sparks.forward);
        }

        // J40: a sword starts hidden, shows to attack, hides after its idle animation, shows again.
        [Fact]
        public void IdleSwordHidesAfterItsAnimationAndTheNextAttackShowsIt()
        {
            // With secondsTillHide at 1, the Hide bool is still false at 0.9 s and set by 1.1 s.
            MeleeSystem melee = Knight(p => p.AddComponent<MeleeSummoner>().secondsTillHide = 1, "A");
            Animator sword = melee.weaponObject.GetComponent<Animator>();
            Renderer blade = melee.weaponObject.Find("Blade").GetComponent<Renderer>();
            Assert.False(blade.enabled);

            melee.Attack();
            Consume(melee.animator, "SlashA");
            Assert.True(blade.enabled);
            EngineLoop.Run(0.9f);
            Assert.False(sword.GetBool("Hide"));
            EngineLoop.Run(0.2f);
            Assert.True(sword.GetBool("Hide"));
            // SetState forces animator states because nothing plays them. The blade stays shown in
            // Hide and turns off within two frames of Idle.
            sword.SetState(0, "Hide");
            EngineLoop.Run(0.5f);
            Assert.True(blade.enabled);
            sword.SetState(0, "Idle");
            EngineLoop.Run(2 * Frame);
            Assert.False(blade.enabled);

            melee.Attack();
            Consume(melee.animator, "SlashA");
            Assert.True(blade.enabled);
        }
    }
}
