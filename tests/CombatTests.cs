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
        private const int Wall = 8;
        private const float Frame = 1 / 60f;

        public CombatTests()
        {
            UnityEngine.Random.InitState(3);
        }

        private sealed class Heard : EventListener<MeleeStrikeEvent>
        {
            public readonly List<MeleeStrikeEvent> Events = new List<MeleeStrikeEvent>();

            public void HandleEvent(MeleeStrikeEvent evt) => Events.Add(evt);
        }

        private static CharacterHitBox Enemy(string name, Vector3 at, List<StrikeInfo> blows = null, CharacterTeam team = CharacterTeam.AI_ENEMY,
            System.Action<Character> more = null) =>
            Fighter(name, c =>
            {
                c.transform.position = at;
                c.deffensiveTeams = new[] { team };
                if (blows != null)
                {
                    c.events.damagedEvents.AddListener(blows.Add);
                }

                more?.Invoke(c);
            });

        private static float Health(CharacterHitBox box) => box.GetComponentInParent<Character>().Health.CurrentAmount;

        private static BoxCollider Block(Vector3 at, Vector3 size)
        {
            var block = new GameObject("Wall") { layer = Wall }.AddComponent<BoxCollider>();
            block.transform.position = at;
            block.size = size;
            return block;
        }

        private static AudioClip Clip(string name) => AudioClip.Create(name, 500, 1, 1000, false);

        // A strike definition asset as a striker's inspector holds it: damage from the stats, aimed at one team.
        private static StrikeInfoDefinition Blow(float damage, CharacterTeam team)
        {
            var blow = new StrikeInfoDefinition();
            Set(blow, "damage", Fixed(damage));
            Set(blow, "knockback", Fixed(2));
            Set(blow, "stun", Fixed(0.5f));
            Set(blow, "filter", new CharacterFilter { teams = new[] { team } });
            Set(blow, "damageType", DamageType.GetDefaultType());
            return blow;
        }

        private static ConeStriker Cone() =>
            Spawn<ConeStriker>("Tail", c =>
            {
                c.stats = c.gameObject.AddComponent<Stats>();
                c.layerMask = ~0;
                c.rangeStat = Fixed(5);
                c.spreadDot = 0.8f;
                c.falloff = AnimationCurve.Linear(0, 1, 1, 0);
                c.strikeInfo = Blow(20, CharacterTeam.AI_ENEMY);
            });

        // J33: a cone strike hits the enemy ahead, for the stat damage scaled by the falloff at its distance.
        [Fact]
        public void ConeStrikeHitsTheEnemyAheadForFalloffDamage()
        {
            var blows = new List<StrikeInfo>();
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(0, 0, 3), blows);
            ConeStriker cone = Cone();
            int swings = 0;
            cone.onStrike.AddListener(() => swings++);
            EngineLoop.Step(Frame);

            cone.StrikeForward();
            Assert.Equal(92, Health(grunt));
            Assert.Equal((2f, 0.5f), (blows.Single().Knockback, blows[0].Stun));
            Near(new Vector3(0, 0, 2.5f), blows[0].Point);
            Assert.Equal(1, swings);
        }

        [Fact]
        public void ConeSparesTargetsBehindBesideOrBehindAWall()
        {
            CharacterHitBox behind = Enemy("Behind", new Vector3(0, 0, -3));
            CharacterHitBox beside = Enemy("Beside", new Vector3(3, 0, 1));
            CharacterHitBox covered = Enemy("Covered", new Vector3(1.5f, 0, 3));
            Block(new Vector3(0.75f, 0, 1.5f), new Vector3(0.5f, 0.5f, 0.5f));
            ConeStriker cone = Cone();
            int swings = 0;
            cone.onStrike.AddListener(() => swings++);
            EngineLoop.Step(Frame);

            cone.StrikeForward();
            Assert.Equal(new[] { 100f, 100f, 100f }, new[] { behind, beside, covered }.Select(Health));
            Assert.Equal(1, swings);
        }

        // The main camera that flashes, known to the level's requirements.
        private static PostProcessingProfile FlashCamera()
        {
            var profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            GameObject camera = Spawn<CameraFlash>("Main Camera", f => f.gameObject.AddComponent<PostProcessingBehaviour>().profile = profile).gameObject;
            Spawn<GlobalRequirements>("Global", g =>
            {
                g.mainCamera = camera;
                g.checkForErrors = false;
            });
            return profile;
        }

        private static ExplosionStriker Blast(Vector3 at) =>
            Spawn<ExplosionStriker>("Blast", e =>
            {
                e.transform.position = at;
                Set(e, "blastRadius", 4f);
                Set(e, "damage", 20);
                Set(e, "screenFlash", 2f);
                Set(e, "knockback", 3f);
                Set(e, "layerMask", (LayerMask)~0);
                Set(e, "blockingLayerMask", (LayerMask)(1 << Wall));
                Set(e, "filter", CharacterFilter.Enemies);
                Set(e, "damageType", DamageType.GetDefaultType());
                Set(e, "falloff", AnimationCurve.Linear(0, 1, 1, 0));
            });

        // J34: an explosion strikes the enemy in its blast for the falloff damage, with knockback and stun, and flashes the camera.
        [Fact]
        public void ExplosionStrikesTheEnemyInItsBlastAndFlashesTheCamera()
        {
            PostProcessingProfile profile = FlashCamera();
            var blows = new List<StrikeInfo>();
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(2, 0, 10), blows);
            EngineLoop.Step(Frame);

            Blast(new Vector3(0, 0, 10));
            Assert.Equal(90, Health(grunt));
            Assert.Equal((10, 3f, 1f), (blows.Single().Damage, blows[0].Knockback, blows[0].Stun));
            Near(new Vector3(2, 0, 0), blows[0].Direction);
            Assert.Equal(2, profile.colorGrading.settings.basic.postExposure);
        }

        [Fact]
        public void ExplosionSparesFriendsTheFarAndTheShielded()
        {
            FlashCamera();
            CharacterHitBox friend = Enemy("Friend", new Vector3(0, 0, 12), team: CharacterTeam.PLAYER);
            CharacterHitBox far = Enemy("Far", new Vector3(0, 0, 15));
            CharacterHitBox shielded = Enemy("Shielded", new Vector3(-2, 0, 10));
            Block(new Vector3(-1, 0, 10), new Vector3(0.2f, 2, 2));
            EngineLoop.Step(Frame);

            Blast(new Vector3(0, 0, 10));
            Assert.Equal(new[] { 100f, 100f, 100f }, new[] { friend, far, shielded }.Select(Health));
        }

        // J35: a spear thrust through an enemy strikes it once, then this tip and its co-striker rest.
        [Fact]
        public void SpearThrustStrikesOnceThenEveryTipRests()
        {
            var blows = new List<StrikeInfo>();
            CharacterHitBox first = Enemy("First", new Vector3(0, 0, 3), blows);
            CharacterHitBox second = Enemy("Second", new Vector3(2, 0, 3.4f));
            var spear = new GameObject("Spear");
            spear.SetActive(false);
            SphereCastStriker Tip(string name, float x)
            {
                var striker = Child(name, spear.transform).gameObject.AddComponent<SphereCastStriker>();
                striker.transform.localPosition = new Vector3(x, 0, 0);
                striker.stats = striker.gameObject.AddComponent<Stats>();
                striker.strike = Blow(15, CharacterTeam.AI_ENEMY);
                striker.overrideRadius = true;
                striker.overridenRadius = 0.25f;
                striker.hitDelay = 1;
                striker.coStrikersRoot = spear.transform;
                return striker;
            }

            SphereCastStriker tip = Tip("Tip", 0);
            Tip("Second Tip", 2);
            spear.SetActive(true);
            int strikes = 0;
            tip.onStrike.AddListener(() => strikes++);
            EngineLoop.Step(Frame);

            for (int frame = 0; frame < 30; frame++)
            {
                spear.transform.position += new Vector3(0, 0, 0.2f);
                EngineLoop.Step(Frame);
            }

            Assert.Equal((85f, 100f), (Health(first), Health(second)));
            Assert.Equal(1, strikes);
            Assert.Equal(Vector3.forward, blows.Single().Direction.normalized);
        }

        // An attack of the combo: the knight's and the sword's triggers, a 0.1-0.3 s strike window, a 0.3 s freeze at 0.2 speed.
        private static MeleeAttackProperties Attack(string name)
        {
            var attack = ScriptableObject.CreateInstance<MeleeAttackProperties>();
            attack.name = name;
            attack.character = new MeleeCharacterProperties
            {
                mecanim = "Slash" + name, maximumTimeToContinue = 1, minimumTimeToContinue = 0.1f, damage = 10, freezeMultiply = 0.2f,
                freezeDuration = 0.3f, slashDelay = 0.05f, slashScale = new Vector3(2, 1, 1), cameraImpulseMultiplier = 2
            };
            attack.weapon = new MeleeWeaponProperties
            {
                mecanim = "Swing" + name, knockback = 4, stun = 0.5f, strikeWindow = new MinMaxSlider(0.1f, 0.3f, 0, 10), clip = Clip("Swish")
            };
            return attack;
        }

        // The level's globals: events, the stray-object parent, the main camera with its shake, the audio manager with the
        // requirements, the ground and a holder for weapons.
        private static CameraShake Level()
        {
            Spawn<EventManager>("Events");
            Spawn<GlobalParent>("Global Parent");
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
            new GameObject("Weapons");
            return shake;
        }

        // The sword prefab: swing frames sweeping left to right in front of its holder, a blade, a slash sheet, hit audio and sparks.
        private static GameObject SwordPrefab(params MeleeAttackProperties[] attacks)
        {
            GameObject sword = EngineLoop.CreatePrefab("Sword");
            MeleeWeapon weapon = sword.AddComponent<MeleeWeapon>();
            weapon.offensiveFilter.teams = new[] { CharacterTeam.AI_ENEMY };
            weapon.damageType = DamageType.GetDefaultType();
            weapon.obstacleMask = 1 << Wall;
            FollowTransform follow = sword.GetComponent<FollowTransform>();
            follow.positionSpeed = follow.rotationSpeed = 1000;

            Transform frames = Child("Frames", sword.transform);
            for (int i = 0; i < 3; i++)
            {
                Transform frame = Child("Frame " + i, frames);
                frame.localPosition = new Vector3(-2 + 2 * i, 0, 1.5f);
                frame.localScale = new Vector3(1, 1, 0.75f);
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
            slash.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Slash"));
            slash.gameObject.AddComponent<AnimateTiledTexture>().scriptControl = true;
            sword.AddComponent<WeaponPartGetter>().slashEffectObject = slash;

            RandomAudioClipPlayer hits = sword.AddComponent<MeleeAudio>().GetComponent<RandomAudioClipPlayer>();
            hits.enable = true;
            hits.clips = new[] { Clip("Clang"), Clip("Thud") };
            GameObject sparks = EngineLoop.CreatePrefab("Sparks");
            sparks.AddComponent<ParticleSystem>();
            MeleeParticles particles = sword.AddComponent<MeleeParticles>();
            particles.poolSize = 2;
            particles.prefab = sparks;
            return sword;
        }

        // A knight as a level has it: standing on the ground, a sword loaded into its hand, a combo, rage gained on hits.
        // Runs the level's first quarter second.
        private static MeleeSystem Knight(GameObject sword, params MeleeAttackProperties[] combo)
        {
            MeleeSystem melee = null;
            Fighter("Knight", c =>
            {
                c.transform.position = new Vector3(0, 1, 0);
                Animator animator = c.gameObject.AddComponent<Animator>();
                c.gameObject.AddComponent<CharacterMover>();
                Child("Chest", c.transform).gameObject.AddComponent<AimTarget>().transform.localPosition = new Vector3(0, 0.5f, 0);
                var rage = ScriptableObject.CreateInstance<ConsumableResource>();
                var resources = c.GetComponent<ConsumableResourceManager>();
                resources.resources = resources.resources
                    .Append(new ResourceSlot { resource = rage, startingAmountStat = Fixed(0), maxAmountStat = Fixed(100) }).ToArray();

                WeaponLoader loader = c.gameObject.AddComponent<WeaponLoader>();
                loader.weaponPrefab = sword;
                loader.mountPoint = Child("Hand", c.transform);
                loader.mountPoint.localPosition = Vector3.zero;
                loader.parent = GameObject.Find("Weapons").transform;

                var impulse = ScriptableObject.CreateInstance<FloatOption>();
                Set(impulse, "defaultValue", 1.5f);
                MeleeEffects effects = c.GetComponent<MeleeEffects>();
                effects.cameraImpulseAmplitudeOption = impulse;
                effects.cameraImpulseSpeed = 60;
                effects.cameraImpulseDelay = 0.1f;

                melee = c.GetComponent<MeleeSystem>();
                melee.animator = animator;
                melee.attackProperties = combo;
                melee.jumpAttackAirTime = 0.5f;
                melee.minTimeBetweenInput = 0.1f;
                melee.maxEnqueuedTime = 1;
                melee.earlyInputPunishmentTime = 0.5f;
                melee.resourceOnStrike = rage;
                melee.resourceIncreaseOnStrike = 5;
                melee.audio = c.gameObject.AddComponent<PlayAudioAction>();
                melee.audio.optionalPositionBind = c.gameObject;
            });
            EngineLoop.Run(0.25f);
            return melee;
        }

        // What the knight's animator controller does with a trigger: it takes it and plays the attack.
        private static void Consume(Animator animator, string trigger)
        {
            Assert.True(animator.GetBool(trigger), trigger + " was not set");
            animator.ResetTrigger(trigger);
            EngineLoop.Step(Frame);
        }

        // J36: a press starts the first attack once the animator takes its trigger: the sword's window opens, the knight slows,
        // a hit grants rage, and a press inside the combo window gives the second attack.
        [Fact]
        public void PressesChainTheComboWhileTheSwordStrikesAndRageGrows()
        {
            Level();
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(0, 1, 1.5f));
            MeleeAttackProperties first = Attack("A"), second = Attack("B");
            MeleeSystem melee = Knight(SwordPrefab(first, second), first, second);
            Animator sword = melee.weaponObject.GetComponent<Animator>();
            var physical = melee.GetComponent<PhysicalEffects>();

            melee.Attack();
            Assert.False(sword.GetBool("SwingA"));
            Consume(melee.animator, "SlashA");
            Assert.True(sword.GetBool("SwingA"));
            Assert.Equal((0.2f, 0.2f), (physical.VelocityMultiplier, physical.RotationSpeedMultiplier));
            EngineLoop.Run(0.35f);
            Assert.Equal((90f, 5f), (Health(grunt), melee.GetComponent<ConsumableResourceManager>().resources[1].CurrentAmount));
            Assert.Equal((1f, 1f), (physical.VelocityMultiplier, physical.RotationSpeedMultiplier));

            melee.Attack();
            Assert.True(melee.animator.GetBool("SlashB"));
            Assert.False(melee.animator.GetBool("SlashA"));
        }

        [Fact]
        public void PressingTooFastRestartsTheComboAfterAPenalty()
        {
            Level();
            MeleeAttackProperties first = Attack("A"), second = Attack("B");
            MeleeSystem melee = Knight(SwordPrefab(first, second), first, second);
            Animator animator = melee.animator;

            melee.Attack();
            Consume(animator, "SlashA");
            EngineLoop.Run(0.05f);
            melee.Attack(); // too soon: the combo restarts and the penalty begins
            EngineLoop.Run(0.35f);
            melee.Attack(); // inside the penalty: ignored
            Assert.False(animator.GetBool("SlashA") || animator.GetBool("SlashB"));

            EngineLoop.Run(0.3f);
            melee.Attack(); // inside the first attack's combo window, yet the combo starts over
            Assert.True(animator.GetBool("SlashA"));
            Assert.False(animator.GetBool("SlashB"));
        }

        [Fact]
        public void AWeaponObjectWithoutAMeleeWeaponIsReported()
        {
            Spawn<MeleeSystem>("Knight", m => m.weaponObject = new GameObject("Stick").transform);
            EngineLoop.Step(Frame);
            Assert.Contains("No MeleeWeapon found on weapon", Log);
        }

        // A knight's sword held in a hand the host swings, as the knight's animation would; the edge casts from two points.
        private static MeleeWeapon HandSword(MeleeAttackProperties attack, float handX, out GameObject knight, out Transform hand)
        {
            knight = new GameObject("Knight");
            knight.transform.position = new Vector3(0, 1, 0);
            Child("Chest", knight.transform).gameObject.AddComponent<AimTarget>().transform.localPosition = new Vector3(0, 0.5f, 0);
            Transform held = hand = Child("Hand", knight.transform);
            hand.position = new Vector3(handX, 1, 0.5f);
            GameObject wielder = knight;
            return Spawn<MeleeWeapon>("Sword", w =>
            {
                w.GetComponent<FollowTransform>().target = held;
                PointsMeleeCollider edge = w.gameObject.AddComponent<PointsMeleeCollider>();
                edge.raycasterParent = Child("Edge", w.transform);
                Child("Middle", edge.raycasterParent).localPosition = new Vector3(0, 0, 0.5f);
                Child("Tip", edge.raycasterParent).localPosition = new Vector3(0, 0, 1);
                edge.castRadius = 0.2f;
                edge.layerMask = 1;
                w.causeGameObject = wielder;
                w.offensiveFilter.teams = new[] { CharacterTeam.AI_ENEMY };
                w.damageType = DamageType.GetDefaultType();
                w.obstacleMask = 1 << Wall;
                w.events = new[] { new AttackEvents { Filter = new[] { attack }, OnEnd = new UnityEvent(), OnEndCollisions = new UnityEvent() } };
                w.transform.position = held.position;
            });
        }

        // Moves the hand along x, a frame at a time, as the swing animation would.
        private static void Swing(Transform hand, float speed, float seconds)
        {
            for (float t = 0; t < seconds - 1e-4f; t += Frame)
            {
                hand.position += new Vector3(speed * Frame, 0, 0);
                EngineLoop.Step(Frame);
            }
        }

        // J37: a blade crossing an enemy inside the strike window strikes it once and reports the strike; the window then closes.
        [Fact]
        public void BladeCrossingAnEnemyInTheWindowStrikesAndReportsIt()
        {
            Spawn<EventManager>("Events");
            var blows = new List<StrikeInfo>();
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(0, 1, 1.5f), blows);
            MeleeAttackProperties attack = Attack("A");
            attack.weapon.infiniteWeaponFollow = true;
            MeleeWeapon sword = HandSword(attack, -3.5f, out GameObject knight, out Transform hand);
            var ends = new List<string>();
            sword.events[0].OnEnd.AddListener(() => ends.Add("end"));
            sword.events[0].OnEndCollisions.AddListener(() => ends.Add("end collisions"));
            var heard = new Heard();
            EventManager.RegisterListener(heard, sword.gameObject);
            StrikeInfo reported = null;
            sword.onStrike.AddListener(s => reported = s);
            EngineLoop.Step(Frame);

            sword.StartAttack(attack, () => ends.Add("callback"));
            Swing(hand, 15, 0.28f);
            Assert.Equal(90, Health(grunt));
            StrikeInfo blow = blows.Single();
            Assert.Equal((10, 4f, 0.5f), (blow.Damage, blow.Knockback, blow.Stun));
            Assert.Same(knight, blow.Cause);
            Assert.Same(blow, reported);
            Assert.Same(grunt, heard.Events.Single().Target);
            Assert.Same(blow, heard.Events[0].StrikeInfo);
            Assert.Empty(ends);

            Swing(hand, 15, 0.05f);
            Assert.Equal(new[] { "callback", "end", "end collisions" }, ends.OrderBy(e => e));
        }

        [Fact]
        public void EachEnemyIsStruckOncePerAttackNeverAFriendNorThroughAWall()
        {
            Spawn<EventManager>("Events");
            CharacterHitBox friend = Enemy("Friend", new Vector3(-2.5f, 1, 1.5f), team: CharacterTeam.PLAYER);
            CharacterHitBox grunt = Enemy("Grunt", new Vector3(0, 1, 1.5f), more: c =>
            {
                Transform shield = Child("Shield", c.transform);
                shield.localPosition = new Vector3(-1.2f, 0, 0);
                shield.gameObject.AddComponent<BoxCollider>();
                shield.gameObject.AddComponent<CharacterHitBox>();
            });
            CharacterHitBox covered = Enemy("Covered", new Vector3(2.5f, 1, 1.5f));
            Block(new Vector3(1.25f, 1.25f, 0.75f), new Vector3(0.4f, 0.4f, 0.4f));
            MeleeAttackProperties attack = Attack("A");
            attack.weapon.infiniteWeaponFollow = true;
            attack.weapon.strikeWindow = new MinMaxSlider(0.05f, 0.9f, 0, 10);
            MeleeWeapon sword = HandSword(attack, -3.8f, out _, out Transform hand);
            EngineLoop.Step(Frame);

            sword.StartAttack(attack, () => { });
            Swing(hand, 19, 0.4f);
            Swing(hand, -19, 0.4f);
            EngineLoop.Run(0.15f);
            Assert.Equal(new[] { 100f, 90f, 100f }, new[] { friend, grunt, covered }.Select(Health));

            sword.StartAttack(attack, () => { });
            Swing(hand, 19, 0.4f);
            Assert.Equal(80, Health(grunt));
        }

        // J38: the knight's sword is made from its prefab under the weapon holder, follows the hand and knows its wielder, whom it spares.
        [Fact]
        public void LoadedSwordFollowsTheHandAndSparesItsWielder()
        {
            Level();
            MeleeAttackProperties attack = Attack("A");
            GameObject prefab = SwordPrefab(attack);
            prefab.GetComponent<MeleeWeapon>().offensiveFilter.teams = new[] { CharacterTeam.PLAYER, CharacterTeam.AI_ENEMY };
            MeleeSystem melee = Knight(prefab, attack);

            Transform sword = melee.weaponObject;
            Assert.Equal("Sword(Clone)", sword.name);
            Assert.Same(GameObject.Find("Weapons").transform, sword.parent);
            Transform hand = melee.transform.Find("Hand");
            Assert.Same(hand, sword.GetComponent<FollowTransform>().target);
            Near(hand.position, sword.position);
            Assert.Same(sword.Find("Slash"), melee.GetComponent<MeleeEffects>().slashEffectObject);

            MeleeWeapon weapon = sword.GetComponent<MeleeWeapon>();
            Assert.Same(melee.gameObject, weapon.causeGameObject);
            Assert.False(weapon.offensiveFilter.Matches(melee.GetComponent<Character>()));
            Assert.Empty(prefab.GetComponent<MeleeWeapon>().offensiveFilter.SpecificCharactersNot);
        }

        // J39: an attack plays the slash after its delay and pushes the camera; the strike rings a hit clip and throws sparks.
        [Fact]
        public void AttackSlashesPushesTheCameraAndItsStrikeRingsAndSparks()
        {
            CameraShake camera = Level();
            Vector3 cameraAt = camera.transform.position;
            var blows = new List<StrikeInfo>();
            Enemy("Grunt", new Vector3(0, 1, 1.5f), blows);
            MeleeAttackProperties attack = Attack("A");
            MeleeSystem melee = Knight(SwordPrefab(attack), attack);
            Transform slash = melee.weaponObject.Find("Slash");
            Assert.False(slash.gameObject.activeSelf);

            melee.Attack();
            Consume(melee.animator, "SlashA");
            Assert.False(slash.gameObject.activeSelf);
            EngineLoop.Run(0.05f);
            Assert.True(slash.gameObject.activeSelf);
            Assert.Equal(new Vector3(2, 1, 1), slash.localScale);
            Near(cameraAt, camera.transform.position);
            EngineLoop.Run(0.1f);
            Near(cameraAt + new Vector3(0, 0, 1.5f * 2), camera.transform.position);

            EngineLoop.Run(0.1f);
            StrikeInfo blow = blows.Single();
            AudioSource ring = melee.weaponObject.GetComponents<AudioSource>().Single();
            Assert.True(ring.isPlaying);
            Assert.Contains(ring.clip.name, new[] { "Clang", "Thud" });
            Transform sparks = GameObject.Find("Sparks(Clone)").transform;
            Near(blow.Point, sparks.position);
            Near(Vector3.right, sparks.forward);
            Assert.True(sparks.GetComponent<ParticleSystem>().isPlaying);
        }

        // J40: an idle sword gets the hide trigger, its renderers go off when the hide animation ends, and the next attack shows them.
        [Fact]
        public void IdleSwordHidesAfterItsAnimationAndTheNextAttackShowsIt()
        {
            Level();
            MeleeAttackProperties attack = Attack("A");
            GameObject prefab = SwordPrefab(attack);
            MeleeSummoner summoner = prefab.AddComponent<MeleeSummoner>();
            summoner.startHidden = false;
            summoner.secondsTillHide = 1;
            MeleeSystem melee = Knight(prefab, attack);
            Animator sword = melee.weaponObject.GetComponent<Animator>();
            Renderer blade = melee.weaponObject.Find("Blade").GetComponent<Renderer>();

            EngineLoop.Run(0.5f);
            Assert.False(sword.GetBool("Hide"));
            EngineLoop.Run(0.5f);
            Assert.True(sword.GetBool("Hide"));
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

        [Fact]
        public void SwordStartsHiddenAndAUseDuringTheHideKeepsItShown()
        {
            Renderer blade = null;
            MeleeSummoner summoner = Spawn<MeleeSummoner>("Sword", s =>
            {
                blade = Child("Blade", s.transform).gameObject.AddComponent<MeshRenderer>();
                s.secondsTillHide = 0.5f;
            });
            Animator animator = summoner.GetComponent<Animator>();
            EngineLoop.Step(Frame);
            Assert.False(blade.enabled);

            summoner.UseSword();
            Assert.True(blade.enabled);
            EngineLoop.Run(0.6f);
            Assert.True(animator.GetBool("Hide"));
            animator.SetState(0, "Hide");
            EngineLoop.Step(Frame);
            summoner.UseSword();
            animator.SetState(0, "Idle");
            EngineLoop.Run(2 * Frame);
            Assert.True(blade.enabled);
        }
    }
}
