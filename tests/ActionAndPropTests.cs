using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.CharacterScripts.Serpent;
using Assets.Scripts.Environment;
using Assets.Scripts.Environment.Fracture;
using Assets.Scripts.Environment.Interaction.Actions;
using Assets.Scripts.Environment.Spawning;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter.Clothing;
using Assets.Scripts.GameCharacter.Clothing.ArticleTypes;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.Pools.Types;
using Assets.Scripts.StatLoading;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.HorseTags;
using Assets.Scripts.Utilities.Pool;
using Assets.Scripts.Utilities.Spline;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ActionAndPropTests : EngineTest
    {
        private const float Dt = 1 / 60f;

        public ActionAndPropTests()
        {
            UnityEngine.Random.InitState(11);
        }

        private static StrikeInfo Blow(GameObject cause, Vector3 point, Vector3 direction, int damage = 500) =>
            new StrikeInfo(cause, CharacterFilter.Player, damage, point, direction, DamageType.GetDefaultType(), 0, 0);

        private static AudioClip Clip(string name, float seconds = 1) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

        // The level's global object with the audio manager, and a main camera with its orbit.
        private static CameraOrbit Level()
        {
            Spawn<EventManager>("Events");
            Spawn<GlobalParent>("Global Parent");
            var orbit = Spawn<CameraOrbit>("Main Camera", o =>
            {
                o.tag = "MainCamera";
                o.gameObject.AddComponent<Camera>();
            });
            Spawn<AudioClipManager>("Global", m =>
            {
                m.globalClipSettings = new GlobalClipSettings[0];
                var global = m.gameObject.AddComponent<GlobalRequirements>();
                global.checkForErrors = false;
                global.mainCamera = orbit.gameObject;
            });
            EngineLoop.Step(Dt);
            return orbit;
        }

        // An action on a spline of loose nodes, walked at one node a second, placed at (9, 9, 9).
        private static T OnPath<T>(string name, Vector3[] points, System.Action<T> setup = null) where T : Component =>
            Spawn<T>(name, a =>
            {
                a.transform.position = new Vector3(9, 9, 9);
                a.GetComponent<SplineController>().nodes = points.Select(p =>
                {
                    Transform node = new GameObject("Node").transform;
                    node.position = p;
                    return node;
                }).ToArray();
                setup?.Invoke(a);
            });

        // J128: the random mesh action picks one of its meshes for its own filter.
        [Fact]
        public void RandomMeshPicksEachOfItsMeshes()
        {
            Mesh rockA = new Mesh { name = "Rock A" };
            Mesh rockB = new Mesh { name = "Rock B" };
            var rock = Spawn<SetRandomMesh>("Rock", r => r.meshes = new[] { rockA, rockB });
            var seen = new HashSet<Mesh>();
            for (int i = 0; i < 20; i++)
            {
                rock.Trigger();
                seen.Add(rock.GetComponent<MeshFilter>().mesh);
            }

            Assert.Equal(new[] { rockA, rockB }.ToHashSet(), seen);
        }

        // J129: a strike pushes the body by the multiplier along its direction; the plain triggers use the set or given force.
        [Fact]
        public void StrikePushesTheBodyAlongItsDirectionByTheMultiplier()
        {
            var crate = Spawn<RigidbodyForce>("Crate", f =>
            {
                f.force = new Vector3(0, 3, 0);
                f.forceMode = ForceMode.VelocityChange;
                f.strikeInfoMultiplier = 5;
                f.GetComponent<Rigidbody>().useGravity = false;
            });
            EngineLoop.Step(Dt);
            var body = crate.GetComponent<Rigidbody>();

            crate.Trigger(Blow(null, Vector3.zero, new Vector3(0, 0, 2)));
            Assert.Equal(new Vector3(0, 0, 5), body.velocity);
            crate.Trigger();
            crate.Trigger(new Vector3(1, 0, 0));
            Assert.Equal(new Vector3(1, 3, 5), body.velocity);
        }

        // J130: the animator bool flips on each trigger and Set writes the default parameter.
        [Fact]
        public void AnimatorBoolFlipsOnTriggerAndSetWritesTheDefault()
        {
            var door = Spawn<ToggleAnimatorBool>("Door", t =>
            {
                t.gameObject.AddComponent<Animator>();
                Set(t, "defaultParameter", "Open");
            });
            var animator = door.GetComponent<Animator>();

            door.Trigger();
            Assert.True(animator.GetBool("Open"));
            door.Trigger("Locked");
            Assert.True(animator.GetBool("Locked"));
            door.Set(false);
            Assert.False(animator.GetBool("Open"));
            door.Trigger();
            door.Trigger();
            Assert.False(animator.GetBool("Open"));
            Assert.True(animator.GetBool("Locked"));
        }

        // J131: a flash lerps the colour toward the goal along the curve, then restores the original colours.
        [Fact]
        public void FlashLerpsTheColourAlongTheCurveThenRestoresIt()
        {
            var grey = new Color(0.2f, 0.2f, 0.2f);
            var body = Spawn<MeshRenderer>("Golem", r =>
            {
                r.sharedMaterials = new[] { new Material((Shader)null) { color = grey }, new Material((Shader)null) { color = Color.black } };
                r.gameObject.AddComponent<MaterialSharer>();
                var flash = r.gameObject.AddComponent<FlashMaterials>();
                flash.initialTargets = new[] { r.gameObject };
                flash.colorGoal = new Color(1, 0, 0);
                flash.multiplier = 0.5f;
                flash.colorOverTime = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
                flash.shaderColorName = "_Color";
            });
            EngineLoop.Step(Dt);
            Material[] instances = body.sharedMaterials;
            Assert.All(instances, m => Assert.EndsWith("(Shared Instance)", m.name));

            body.GetComponent<FlashMaterials>().Trigger();
            EngineLoop.Run(0.5f);
            Color peak = instances[0].color;
            Assert.Equal(0.5f, peak.r, 1);
            Assert.Equal(0, peak.g, 1);
            Assert.Equal(0.5f, instances[1].color.r, 1);

            EngineLoop.Run(0.6f);
            Assert.Equal(grey, instances[0].color);
            Assert.Equal(Color.black, instances[1].color);
        }

        // J132: a strike from +x tips the post about its base away from the blow, then it eases home.
        [Fact]
        public void StrikeTipsThePostAboutItsPivotThenItEasesHome()
        {
            var post = Spawn<Shake>("Post", s =>
            {
                s.transform.position = new Vector3(0, 1, 0);
                s.pivot = new Vector3(0, -1, 0);
                s.effect = 30;
            });

            post.Trigger(Blow(null, new Vector3(1, 1, 0), Vector3.left));
            Near(new Vector3(-Mathf.Sin(30 * Mathf.Deg2Rad), Mathf.Cos(30 * Mathf.Deg2Rad), 0), post.transform.up);
            Near(new Vector3(-0.5f, 0.866f, 0), post.transform.position);
            EngineLoop.Run(0.1f);
            Assert.InRange(Vector3.Angle(Vector3.up, post.transform.up), 5, 25);

            EngineLoop.Run(0.6f);
            Assert.Equal(Quaternion.identity, post.transform.rotation);
            Assert.Equal(new Vector3(0, 1, 0), post.transform.position);
        }

        // J133: the gibs wait paused until a strike turns them along it (plus the offset) and plays them.
        [Fact]
        public void GibsWaitPausedThenBurstAlongTheStrike()
        {
            ParticleSystem bits = null;
            var gibs = Spawn<GibAction>("Gibs", g =>
            {
                bits = Child("Bits", g.transform).gameObject.AddComponent<ParticleSystem>();
                g.offset = new Vector3(-90, 0, 0);
            });
            var system = gibs.GetComponent<ParticleSystem>();
            EngineLoop.Step(Dt);
            Assert.False(system.isPlaying || bits.isPlaying);

            gibs.Trigger(Blow(null, Vector3.zero, new Vector3(0, 0, 3)));
            Near(Vector3.up, gibs.transform.forward);
            Assert.True(system.isPlaying && bits.isPlaying);
        }

        // J134: the action plays its clip on the bound door, a cancel stops it, and one allowed trigger plays once.
        [Fact]
        public void ActionPlaysOnTheBoundObjectAndCancelStopsIt()
        {
            Level();
            var door = new GameObject("Door");
            door.transform.position = new Vector3(4, 0, 0);
            var creak = Spawn<PlayAudioAction>("Creak", a =>
            {
                a.clip = Clip("creak");
                a.settings = new AProps { Volume = 1, VolumeVariance = 0, PitchVariance = 0 };
                a.optionalPositionBind = door;
                a.eventSettings.maxTriggers = 1;
            });

            creak.Trigger();
            AudioSource source = door.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            Assert.Equal("creak", source.clip.name);
            EngineLoop.Run(0.5f);
            creak.Cancel();
            Assert.False(source.isPlaying);
            creak.Trigger();
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void SurrogateStaysWhereTheBindWasAndUnboundClipsPlayFlat()
        {
            Level();
            var cart = new GameObject("Cart");
            cart.transform.position = new Vector3(2, 0, 5);
            var rattle = Spawn<PlayAudioAction>("Rattle", a =>
            {
                a.settings = new AProps { Volume = 1, VolumeVariance = 0, PitchVariance = 0 };
                a.optionalPositionBind = cart;
                a.useBindSurrogate = true;
            });
            rattle.Trigger(Clip("rattle", 0.2f));
            cart.transform.position = Vector3.zero;
            EngineLoop.Step(Dt);
            GameObject surrogate = GameObject.Find("Audio Surrogate");
            Assert.Equal(new Vector3(2, 0, 5), surrogate.transform.position);
            Assert.Null(cart.GetComponent<AudioSource>());

            rattle.optionalPositionBind = null;
            rattle.Trigger(Clip("bell", 0.2f));
            Assert.True(GameObject.Find("2D Audio Player").GetComponent<AudioSource>().isPlaying);
        }

        // J135: entering the wardrobe puts on the article, and its and the wardrobe's renderers get the overrides.
        [Fact]
        public void WardrobePutsOnTheArticleWithTheOverrides()
        {
            var added = new List<GameObject>();
            var player = Spawn<ClothingManager>("Player", m =>
            {
                m.root = m.gameObject;
                m.onClothingAdded = new ClothingLoadedEvent();
                m.onClothingAdded.AddListener(added.Add);
                m.onClothingRemoved = new ClothingLoadedEvent();
                m.gameObject.AddComponent<ClothingMountList>().mountPoints = new[] { new MountPoint { type = ClothingType.Hat, mount = Child("Head", m.transform) } };
            });
            GameObject prefab = EngineLoop.CreatePrefab("Top Hat");
            var felt = new Material((Shader)null) { name = "Felt" };
            prefab.AddComponent<MeshRenderer>().sharedMaterial = felt;
            prefab.AddComponent<MountedClothing>().type = ClothingType.Hat;
            var velvet = new Material((Shader)null) { name = "Velvet" };
            var pattern = new Texture2D(4, 4);
            var wardrobe = Spawn<ApplyClothing>("Wardrobe", a =>
            {
                a.gameObject.AddComponent<MeshRenderer>().sharedMaterial = felt;
                a.articlePrefab = prefab.GetComponent<MountedClothing>();
                a.materialOverride = velvet;
                a.textureOverride = pattern;
            });
            EngineLoop.Step(Dt);

            wardrobe.Trigger(player.gameObject);
            GameObject hat = added.Single();
            Assert.Equal("Head", hat.transform.parent.name);
            foreach (Renderer r in new Renderer[] { hat.GetComponent<MeshRenderer>(), wardrobe.GetComponent<MeshRenderer>() })
            {
                Assert.Equal("Velvet (Instance)", r.sharedMaterial.name);
                Assert.Same(pattern, r.sharedMaterial.mainTexture);
            }

            Assert.Null(velvet.mainTexture);
            Assert.Null(felt.mainTexture);
        }

        // J136: the cinematic takes the camera from its orbit along the spline with black bars, and gives it back one node early.
        [Fact]
        public void CinematicFliesTheCameraAlongTheSplineThenGivesItBack()
        {
            CameraOrbit orbit = Level();
            var bars = new GameObject("Black Bars");
            bars.SetActive(false);
            var hud = new GameObject("HUD");
            var cinematic = OnPath<CinematicAction>("Flyover", new[] { new Vector3(0, 5, 0), new Vector3(10, 5, 0), new Vector3(20, 5, 0) }, c =>
            {
                c.blackBars = bars;
                c.disable = new[] { hud };
            });
            EngineLoop.Step(Dt);

            cinematic.Trigger();
            Assert.False(orbit.enabled || hud.activeSelf);
            Assert.True(bars.activeSelf);
            Assert.Equal(new Vector3(0, 5, 0), orbit.transform.position);
            EngineLoop.Run(0.9f);
            Assert.False(orbit.enabled);
            Assert.InRange(orbit.transform.position.x, 8, 10);

            EngineLoop.Run(0.2f);
            Assert.True(orbit.enabled && hud.activeSelf);
            Assert.False(bars.activeSelf);
        }

        // J137: TriggerSelf sends the action's own object along the spline to its last node.
        [Fact]
        public void TriggerSelfSendsTheObjectAlongTheSpline()
        {
            var action = OnPath<SplineAction>("Rail", new[] { Vector3.zero, new Vector3(0, 0, 5), new Vector3(5, 0, 5) });
            Transform path = action.transform;
            EngineLoop.Step(Dt);

            action.TriggerSelf();
            Assert.Equal(Vector3.zero, path.position);
            EngineLoop.Run(1);
            Near(new Vector3(0, 0, 5), path.position, 0.05f);
            EngineLoop.Run(1.5f);
            Assert.Equal(new Vector3(5, 0, 5), path.position);
        }

        [Fact]
        public void PlainTriggerMovesTheDefaultTargetAndTargetedMovesTheGivenOne()
        {
            var lift = new GameObject("Lift").transform;
            var crate = new GameObject("Crate").transform;
            var action = OnPath<SplineAction>("Shaft", new[] { Vector3.zero, new Vector3(0, 4, 0) }, a => a.GetComponent<SplineController>().defaultTarget = lift);
            EngineLoop.Step(Dt);

            action.Trigger();
            EngineLoop.Run(1.1f);
            Assert.Equal(new Vector3(0, 4, 0), lift.position);
            action.Trigger_Targeted(crate);
            EngineLoop.Run(1.1f);
            Assert.Equal(new Vector3(0, 4, 0), crate.position);
            Assert.Equal(new Vector3(9, 9, 9), action.transform.position);
        }

        // J138: a strike by the player alerts the AI once; the next check gets nothing.
        [Fact]
        public void StrikeAlertsTheAiOnceWithItsCause()
        {
            var player = new GameObject("Player");
            var alert = Spawn<AlertAiAction>("Guard");
            alert.Alert(Blow(player, Vector3.zero, Vector3.forward));
            EngineLoop.Step(Dt);

            Assert.Same(player, alert.CheckAndReset());
            EngineLoop.Step(Dt);
            Assert.Null(alert.CheckAndReset());
        }

        [Fact]
        public void SecondCheckInAFrameIsRefusedAndKeepsTheAlert()
        {
            var thief = new GameObject("Thief");
            var alert = Spawn<AlertAiAction>("Guard");
            EngineLoop.Step(Dt);

            Assert.Null(alert.CheckAndReset());
            alert.Alert(thief);
            Assert.Null(alert.CheckAndReset());
            Assert.Contains("EntityAlerter was already checked once this frame", Log);
            EngineLoop.Step(Dt);
            Assert.Same(thief, alert.CheckAndReset());
        }

        // J139: the debug action logs the given text, its own message or an object.
        [Fact]
        public void DebugActionLogsTheGivenMessage()
        {
            var log = Spawn<DebugLogAction>("Door Log", d => d.message = "door ready");
            log.Trigger("door opened");
            log.Trigger();
            log.Trigger(log.gameObject);
            Assert.Equal(new[] { "door opened", "door ready", "Door Log (UnityEngine.GameObject)" }, Log);
        }

        // The crate of a level: a character with its intact mesh, hidden particles and a pool of debris of two shards.
        private static Fracture Crate()
        {
            GameObject debris = EngineLoop.CreatePrefab("Crate Debris");
            var broken = debris.AddComponent<FracturedObject>();
            broken.forceDistance = 4;
            broken.forceMax = 1;
            broken.hideSpeed = 2;
            broken.hideDistance = 1;
            foreach (float x in new[] { -0.5f, 0.5f })
            {
                Transform shard = Child("Shard", debris.transform);
                shard.localPosition = new Vector3(x, 0, 0);
                shard.gameObject.AddComponent<Rigidbody>().useGravity = false;
            }

            var fractures = Spawn<FracturePool>("Fracture Pool", p =>
            {
                p.prefab = debris;
                p.poolSize = 2;
                p.updateTime = 0.5f;
                p.hideTime = 1;
            });
            Fracture crate = null;
            Fighter("Crate", c =>
            {
                c.transform.position = new Vector3(2, 0, 1);
                c.transform.rotation = Quaternion.Euler(0, 30, 0);
                crate = c.gameObject.AddComponent<Fracture>();
                crate.normalObject = Child("Intact", c.transform).gameObject;
                crate.particles = Child("Splinters", c.transform).gameObject;
                crate.fracturePool = fractures;
                crate.force = 10;
                c.OnDeath.AddListener(crate.Trigger);
            });
            EngineLoop.Run(0.3f);
            return crate;
        }

        // J140: a crate killed from its left breaks into debris in its pose, pushed away from the hit, which sinks; a reset brings it back.
        [Fact]
        public void KilledCrateBreaksIntoDebrisThatSinksAndResetBringsItBack()
        {
            Fracture crate = Crate();
            var character = crate.GetComponent<Character>();
            var restore = Spawn<ResetFractured>("Reset", r => Set(r, "restoreCharacters", true));
            crate.transform.SetParent(restore.transform);
            Assert.False(crate.particles.activeSelf);

            Assert.True(crate.GetComponentInChildren<CharacterHitBox>().Strike(Blow(null, new Vector3(1, 0, 1), Vector3.right)));
            Assert.True(character.Dead);
            Assert.False(crate.normalObject.activeSelf);
            Assert.True(crate.particles.activeSelf);
            Near(new Vector3(2, 0, 1), crate.particles.transform.position);
            Near(Vector3.right, crate.particles.transform.forward);
            FracturedObject debris = Object.FindObjectsOfType<FracturedObject>().Single();
            Assert.Equal((crate.transform.position, crate.transform.rotation), (debris.transform.position, debris.transform.rotation));
            Rigidbody[] shards = debris.GetComponentsInChildren<Rigidbody>().OrderBy(b => b.transform.position.x).ToArray();
            Assert.True(shards[0].velocity.x > shards[1].velocity.x && shards[1].velocity.x > 0);
            Assert.Equal(0, shards[0].velocity.y);

            EngineLoop.Run(1.1f);
            Assert.True(debris.gameObject.activeSelf);
            Assert.True(shards.All(s => s.transform.position.y < 0));
            EngineLoop.Run(0.5f);
            Assert.False(debris.gameObject.activeSelf);

            restore.Trigger();
            Assert.True(crate.normalObject.activeSelf);
            Assert.False(crate.particles.activeSelf);
            Assert.Equal(100, character.Health.CurrentAmount);
        }

        [Fact]
        public void FailedResetIsLoggedAndTheOthersStillReset()
        {
            var restore = Spawn<ResetFractured>("Reset");
            Fighter("Barrel", c =>
            {
                c.transform.SetParent(restore.transform);
                c.gameObject.AddComponent<Fracture>().normalObject = Child("Intact", c.transform).gameObject;
            });
            Fracture crate = Crate();
            crate.transform.SetParent(restore.transform);
            crate.normalObject.SetActive(false);

            restore.Trigger();
            Assert.Contains(Log, l => l.StartsWith("Failed resetting Barrel"));
            Assert.True(crate.normalObject.activeSelf);
        }

        // A player with a mana bar (empty unless told) and an aim target at chest height.
        private static ConsumableResourceManager Player(ConsumableResource mana, float start, Vector3 at)
        {
            return Spawn<ConsumableResourceManager>("Player", m =>
            {
                m.transform.position = at;
                m.gameObject.AddComponent<Stats>();
                m.resources = new[] { new ResourceSlot { resource = mana, startingAmountStat = Fixed(start), maxAmountStat = Fixed(10) } };
                Child("Chest", m.transform).gameObject.AddComponent<AimTarget>().transform.localPosition = Vector3.up;
            });
        }

        // An enemy dropping 2 to 4 goobers when killed, from a pool, launched along the blow and upward.
        private static Spawner GooberEnemy(ConsumableResource mana, out CharacterHitBox box)
        {
            GameObject prefab = EngineLoop.CreatePrefab("Goober");
            prefab.AddComponent<PoolableGameObject>();
            prefab.AddComponent<Rigidbody>().useGravity = false;
            prefab.AddComponent<SphereCollider>();
            var goober = prefab.AddComponent<Goober>();
            goober.moveSpeedMin = goober.moveSpeedMax = 4;
            goober.turnSpeedMin = goober.turnSpeedMax = 5;
            goober.disableDelay = 0.2f;
            goober.disableImmediately = Child("Glow", prefab.transform).gameObject;
            var pool = Spawn<GameObjectPool>("Goober Pool", p =>
            {
                p.prefab = prefab;
                Set(p, "poolSize", 5);
            });

            Spawner spawner = null;
            box = Fighter("Slime", c =>
            {
                c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                spawner = c.gameObject.AddComponent<Spawner>();
                Set(spawner, "centralPool", pool);
                var drops = c.gameObject.AddComponent<SpawnGoobers>();
                Set(drops, "onKill", true);
                Set(drops, "min", 2);
                Set(drops, "max", 5);
                Set(drops, "spawnRadius", 0.5f);
                Set(drops, "force", 2f);
                Set(drops, "upForce", 5f);
                Set(drops, "spawner", spawner);
                Set(drops, "disableWhenResourceFull", mana);
            });
            EngineLoop.Run(0.3f);
            return spawner;
        }

        // J141: an enemy killed by a player short of mana drops 2-4 goobers that home on the player's aim target and go back to the pool.
        [Fact]
        public void KilledEnemyDropsGoobersThatHomeOnThePlayer()
        {
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            ConsumableResourceManager player = Player(mana, 2, new Vector3(6, 0, 0));
            Spawner spawner = GooberEnemy(mana, out CharacterHitBox slime);
            var spawned = new List<GameObject>();
            spawner.OnSpawn += spawned.Add;
            var acquired = new List<GameObject>();

            Assert.True(slime.Strike(new StrikeInfo(player.gameObject, CharacterFilter.Enemies, 500, Vector3.zero, Vector3.right, DamageType.GetDefaultType(), 0, 0)));
            Assert.InRange(spawned.Count, 2, 4);
            Assert.All(spawned, g => Assert.Equal(new Vector3(2, 5, 0), g.GetComponent<Rigidbody>().velocity));
            Assert.All(spawned, g => Assert.InRange(g.transform.position.magnitude, 0, 0.5f));

            foreach (GameObject g in spawned)
            {
                g.GetComponent<Goober>().onAcquire.AddListener(acquired.Add);
                g.GetComponent<Goober>().Activate(player.gameObject);
            }

            EngineLoop.Run(3);
            Assert.Equal(spawned.Count, acquired.Count);
            Assert.All(acquired, g => Assert.Same(player.gameObject, g));
            Assert.All(spawned, g => Assert.False(g.activeSelf));
            Assert.Equal(0, spawner.CurrentlyAlive);
        }

        [Fact]
        public void FullManaOrAFilteredBlowDropsNothing()
        {
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            ConsumableResourceManager player = Player(mana, 10, new Vector3(6, 0, 0));
            Spawner spawner = GooberEnemy(mana, out CharacterHitBox slime);
            var drops = spawner.GetComponent<SpawnGoobers>();

            drops.Spawn(new StrikeInfo(player.gameObject, CharacterFilter.Enemies, 5, Vector3.zero, Vector3.right, DamageType.GetDefaultType(), 0, 0));
            var ice = ScriptableObject.CreateInstance<DamageType>();
            Set(drops, "filter", new DamageTypeFilter { mode = FilterMode.ONLY_ALLOW_SELECTED, selectedTypes = new DamageType[0] });
            drops.Spawn(new StrikeInfo(null, CharacterFilter.Enemies, 5, Vector3.zero, Vector3.right, ice, 0, 0));
            Assert.Equal(0, spawner.TotalSpawned);
        }

        [Fact]
        public void GooberTakenDuringItsCooldownWaitsAndKeepsItsFirstTarget()
        {
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            ConsumableResourceManager player = Player(mana, 0, new Vector3(0, 0, 6));
            ConsumableResourceManager thief = Player(mana, 0, new Vector3(0, 0, -6));
            Spawner spawner = GooberEnemy(mana, out _);
            GameObject g = spawner.SpawnNow(Vector3.zero);
            var goober = g.GetComponent<Goober>();
            goober.onEnableCooldown = 0.5f;
            var acquired = new List<GameObject>();
            goober.onAcquire.AddListener(acquired.Add);

            EngineLoop.Run(0.2f);
            goober.Activate(player.gameObject);
            EngineLoop.Run(0.2f);
            Assert.False(g.GetComponent<Rigidbody>().isKinematic);
            EngineLoop.Run(0.15f);
            Assert.True(g.GetComponent<Rigidbody>().isKinematic);
            goober.Activate(thief.gameObject);
            EngineLoop.Run(3);
            Assert.Equal(new[] { player.gameObject }, acquired);
        }

        // J142: when the lower segment of a totem dies, the one stacked on it dies too.
        [Fact]
        public void UpperTotemSegmentDiesWithTheOneBelow()
        {
            Character Segment(string name, float y, bool stacked) => Fighter(name, c =>
            {
                c.transform.position = new Vector3(0, y, 0);
                if (stacked)
                {
                    var stack = c.gameObject.AddComponent<Stackable>();
                    Set(stack, "castDownRadius", 0.4f);
                    Set(stack, "castDownDistance", 2f);
                    Set(stack, "castDownMask", (LayerMask)(-1));
                }
            }).transform.parent.GetComponent<Character>();
            Character bottom = Segment("Bottom", 0, false);
            Character top = Segment("Top", 1.2f, true);
            Character beside = Segment("Beside", 0, false);
            beside.transform.position = new Vector3(3, 0, 0);
            EngineLoop.Run(0.3f);

            beside.KillSelf();
            Assert.False(top.Dead);
            bottom.KillSelf();
            Assert.True(top.Dead);
        }

        // J143: a sprite keeps facing the camera about its locked axis, plus its offset turn.
        [Fact]
        public void SpriteTurnsAboutItsAxisToFaceTheCamera()
        {
            var camera = Spawn<Camera>("Main Camera", c =>
            {
                c.tag = "MainCamera";
                c.transform.position = new Vector3(10, 5, 0);
            });
            var sprite = Spawn<Billboard>("Tree Sprite", b =>
            {
                b.updatePeriod = 0;
                b.offset = new Vector3(0, 90, 0);
            });
            Near(Vector3.back, sprite.transform.forward);

            camera.transform.position = new Vector3(0, 8, -10);
            EngineLoop.Step(Dt);
            Near(Vector3.left, sprite.transform.forward);
        }

        // J144: a pickup spins about its axis at spinSpeed and bobs up and down.
        [Fact]
        public void PickupSpinsAndBobs()
        {
            var pickup = Spawn<BobSpin>("Pickup", b =>
            {
                b.randomStart = false;
                b.randomSineSeed = false;
                b.spinSpeed = 90;
                b.bobSpeed = Mathf.PI;
                b.bobAmplitude = 1;
            });
            EngineLoop.Run(1);
            Assert.Equal(90, pickup.transform.localEulerAngles.y, 0);
            Assert.Equal(2 / Mathf.PI, pickup.transform.localPosition.y, 1);
            EngineLoop.Run(1);
            Assert.Equal(180, pickup.transform.localEulerAngles.y, 0);
            Assert.Equal(0, pickup.transform.localPosition.y, 1);
        }

        // J145: an object moving along +x turns its forward toward +x.
        [Fact]
        public void MovingObjectTurnsToFaceItsMovement()
        {
            var boat = Spawn<FaceMovementDirection>("Boat", f => Set(f, "speed", 10f));
            for (int frame = 0; frame < 60; frame++)
            {
                boat.transform.position += new Vector3(0.1f, 0, 0);
                EngineLoop.Step(Dt);
            }

            Near(Vector3.right, boat.transform.forward, 0.01f);
        }

        // J146: a tagged player falling into the bound raises LevelBoundHit, and the serpent rises behind the level to eat them.
        [Fact]
        public void PlayerFallingIntoTheBoundWakesTheSerpent()
        {
            CameraOrbit orbit = Level();
            orbit.targetDistance = 4;
            var playerTag = ScriptableObject.CreateInstance<HorseTag>();
            GameObject serpent = EngineLoop.CreatePrefab("Serpent");
            Child("Jaws", serpent.transform).gameObject.AddComponent<Animator>();
            var pit = Spawn<SerpentEat>("Serpent Pit", s =>
            {
                s.transform.position = new Vector3(0, -20, 0);
                s.distanceBehind = -5;
                s.serpentPrefab = serpent;
                s.cameraDistanceMultiplier = 2;
                s.cameraDistanceSpeedMultipler = 1;
            });
            Spawn<LevelBound>("Kill Plane", b =>
            {
                var box = b.gameObject.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(100, 1, 100);
                b.transform.position = new Vector3(0, -10, 0);
                b.detectTags = new[] { playerTag };
            });
            CharacterController Faller(string name, HorseTag tag) => Spawn<CharacterController>(name, c =>
            {
                c.gameObject.AddComponent<CustomTag>().tags = tag == null ? new HorseTag[0] : new[] { tag };
            });
            CharacterController crate = Faller("Crate", null);
            CharacterController player = Faller("Player", playerTag);
            EngineLoop.Step(0.02f);
            var eater = (GameObject)Get(pit, "instance");
            Assert.False(eater.activeSelf);

            crate.transform.position = new Vector3(0, -10, 0);
            EngineLoop.Step(0.02f);
            Assert.False(eater.activeSelf);
            player.transform.position = new Vector3(0, -10, 0);
            EngineLoop.Step(0.02f);
            Assert.True(eater.activeSelf);
            Assert.Equal(new Vector3(0, -20, -5), eater.transform.position);
            Assert.True(eater.GetComponentInChildren<Animator>().GetBool("Open"));
            Assert.Equal(8, orbit.targetDistance);
        }

        // J147: ice whose surface normal leans toward +x (as turned with the ice) makes a character standing on it slide that way.
        [Fact]
        public void CharacterOnTurnedIceSlidesAlongItsNormal()
        {
            var slippery = ScriptableObject.CreateInstance<HorseTag>();
            Spawn<BoxCollider>("Ice", b =>
            {
                b.size = new Vector3(40, 1, 40);
                b.transform.position = new Vector3(0, -0.5f, 0);
                b.transform.rotation = Quaternion.Euler(0, 90, 0);
                b.gameObject.AddComponent<CustomTag>().tags = new[] { slippery };
                Set(b.gameObject.AddComponent<SlipperySurface>(), "relativeNormal", new Vector3(0, 1, 0.3f));
            });
            var horse = Spawn<CharacterMover>("Horse", m =>
            {
                m.transform.position = new Vector3(0, 1.08f, 0);
                m.GetComponent<FlatGroundTester>().slipperyTag = slippery;
            });
            EngineLoop.Run(1);

            Assert.True(horse.GetComponent<FlatGroundTester>().OnSlippery);
            Assert.True(horse.transform.position.x > 0.5f, horse.transform.position.ToString());
            Assert.Equal(0, horse.transform.position.z, 2);
        }
    }
}
