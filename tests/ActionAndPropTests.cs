/*
 * Exercises the game's interaction actions and props one at a time. Each test spawns objects with
 * the components under test, sets them up in the spawn callback, and advances simulated time with
 * EngineLoop.Step or Run. It then asserts on the resulting transforms, physics, audio, materials
 * or log. Level and OnPath build the scenery some actions need, Blow makes a uniform strike, and
 * Player makes a resource holder. The constructor seeds UnityEngine.Random, and xUnit builds a
 * fresh instance for each test, so every test starts from the same random sequence.
 */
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
        /// <summary>
        /// One frame at 60 frames a second, about 0.0167 s. Most tests step by it once so freshly
        /// spawned components run a frame before they are triggered.
        /// </summary>
        private const float Dt = 1 / 60f;

        public ActionAndPropTests()
        {
            // With a fixed seed, random choices such as SetRandomMesh's pick and the goober drop
            // count repeat from run to run.
            UnityEngine.Random.InitState(11);
        }

        /// <summary>
        /// Every blow has the player character filter, the default damage type and the same fixed
        /// numbers. Only the cause, direction and hit point vary, and the point defaults to the
        /// origin.
        /// </summary>
        private static StrikeInfo Blow(GameObject cause, Vector3 direction, Vector3 point = default) =>
            new StrikeInfo(cause, CharacterFilter.Player, 500, point, direction, DamageType.GetDefaultType(), 0, 0);

        // The level's audio manager and main camera with its orbit.
        private static CameraOrbit Level()
        {
            Spawn<EventManager>("Events");
            Spawn<GlobalParent>("Global Parent");
            var orbit = Spawn<CameraOrbit>("Main Camera", o =>
            {
                // The MainCamera tag plus a Camera component make this the scene's main camera.
                // The audio manager's GlobalRequirements is pointed at this same object.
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
            // One step, so everything spawned here has run a frame before the test triggers
            // anything.
            EngineLoop.Step(Dt);
            return orbit;
        }

        // An action on a spline of loose nodes, walked at one node a second.
        private static T OnPath<T>(string name, Vector3[] points, System.Action<T> setup = null) where T : Component =>
            Spawn<T>(name, a =>
            {
                // Each point becomes a separate, unparented node object at that position, so
                // moving the action's own object does not drag its path along.
                a.GetComponent<SplineController>().nodes = points.Select(p =>
                {
                    var node = new GameObject("Node").transform;
                    node.position = p;
                    return node;
                }).ToArray();
                // Setup runs after the nodes are in place, so a caller's callback can read them.
                setup?.Invoke(a);
            });

        // J128: the random mesh action picks one of its meshes.
        [Fact]
        public void RandomMeshPicksEachOfItsMeshes()
        {
            Mesh[] rocks = { new Mesh(), new Mesh() };
            var rock = Spawn<SetRandomMesh>("Rock", r => r.meshes = rocks);
            var seen = new HashSet<Mesh>();
            // Twenty picks from two meshes. With the fixed seed the outcome repeats. Even
            // unseeded, a fair pick would miss one mesh with chance 2 × 0.5^20, about one in
            // 524288.
            for (int i = 0; i < 20; i++)
            {
                rock.Trigger();
                // MeshFilter.mesh in these stubs hands back the assigned mesh itself, so the set
                // holds the very Mesh objects from rocks.
                seen.Add(rock.GetComponent<MeshFilter>().mesh);
            }

            // Set equality: both meshes were chosen at least once and nothing else was.
            Assert.Equal(rocks.ToHashSet(), seen);
        }

        // J129: a strike pushes by the multiplier; plain triggers by the set or given force.
        [Fact]
        public void StrikePushesTheBodyAlongItsDirectionByTheMultiplier()
        {
            var crate = Spawn<RigidbodyForce>("Crate", f =>
            {
                f.force = new Vector3(0, 3, 0);
                f.forceMode = ForceMode.VelocityChange;
                f.strikeInfoMultiplier = 5;
                // Gravity is off, so velocity changes only through the triggers. The following
                // step lets the body start before it is pushed.
                f.GetComponent<Rigidbody>().useGravity = false;
            });
            EngineLoop.Step(Dt);
            var body = crate.GetComponent<Rigidbody>();

            // The strike direction has length 2, yet the velocity becomes (0,0,5). That is the
            // unit direction (0,0,1) times the multiplier 5, applied as a velocity change.
            crate.Trigger(Blow(null, new Vector3(0, 0, 2)));
            Assert.Equal(new Vector3(0, 0, 5), body.velocity);
            // A plain trigger adds the set force (0,3,0), giving (0,3,5). A trigger given a vector
            // adds that vector instead of the set force, giving (1,3,5).
            crate.Trigger();
            crate.Trigger(new Vector3(1, 0, 0));
            Assert.Equal(new Vector3(1, 3, 5), body.velocity);
        }

        // J130: the animator bool flips on each trigger; Set writes it.
        [Fact]
        public void AnimatorBoolFlipsOnTriggerAndSetWritesTheDefault()
        {
            var door = Spawn<ToggleAnimatorBool>("Door", t =>
            {
                t.gameObject.AddComponent<Animator>();
                Set(t, "defaultParameter", "Open");
            });
            var animator = door.GetComponent<Animator>();

            // Trace: the first trigger makes it true, Set(false) makes it false, and two more
            // triggers flip it true and back to false. Each trigger inverts the current value
            // rather than forcing true.
            door.Trigger();
            Assert.True(animator.GetBool("Open"));
            door.Set(false);
            Assert.False(animator.GetBool("Open"));
            door.Trigger();
            door.Trigger();
            Assert.False(animator.GetBool("Open"));
        }

        // J131: a flash lerps the colour along the curve, then restores it.
        [Fact]
        public void FlashLerpsTheColourAlongTheCurveThenRestoresIt()
        {
            var body = Spawn<MeshRenderer>("Golem", r =>
            {
                r.sharedMaterial = new Material((Shader)null) { color = Color.blue };
                r.gameObject.AddComponent<MaterialSharer>();
                var flash = r.gameObject.AddComponent<FlashMaterials>();
                flash.initialTargets = new[] { r.gameObject };
                flash.colorGoal = Color.red;
                flash.multiplier = 0.5f;
                // The curve rises from 0 to 1 at its middle and falls back to 0 at its end, so the
                // colour is furthest from blue halfway through the flash.
                flash.colorOverTime = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
                flash.shaderColorName = "_Color";
            });
            EngineLoop.Step(Dt);
            // Read after the first step, so the test follows whatever material the renderer holds
            // once MaterialSharer and FlashMaterials have started, and it checks that same object
            // afterwards.
            var instance = body.sharedMaterial;

            body.GetComponent<FlashMaterials>().Trigger();
            EngineLoop.Run(0.5f);
            // Half a second in, the red channel has reached 0.5, compared to one decimal place.
            Assert.Equal(0.5f, instance.color.r, 1);
            EngineLoop.Run(0.6f);
            // At 1.1 s the flash is over and the colour is exactly the original blue, not merely
            // close to it.
            Assert.Equal(Color.blue, instance.color);
        }

        // J132: a strike from +x tips the post about its base, then it eases home.
        [Fact]
        public void StrikeTipsThePostAboutItsPivotThenItEasesHome()
        {
            var post = Spawn<Shake>("Post", s =>
            {
                s.transform.position = new Vector3(0, 1, 0);
                // The pivot is taken relative to the post, which puts it at the origin, one unit
                // below the centre.
                s.pivot = new Vector3(0, -1, 0);
                s.effect = 30;
            });

            // The blow hits the +x side heading left, so the post leans toward −x. An effect of 30
            // shows as a 30° tilt about the base: the centre, 1 from the origin, moves to (−sin
            // 30°, cos 30°, 0) = (−0.5, 0.866, 0).
            post.Trigger(Blow(null, Vector3.left, new Vector3(1, 1, 0)));
            Near(new Vector3(-0.5f, 0.866f, 0), post.transform.position);
            EngineLoop.Run(0.7f);
            // After 0.7 s the post stands upright again at exactly (0,1,0).
            Assert.Equal(new Vector3(0, 1, 0), post.transform.position);
        }

        // J133: paused gibs turn along a strike (plus the offset) and play.
        [Fact]
        public void GibsWaitPausedThenBurstAlongTheStrike()
        {
            ParticleSystem bits = null;
            var gibs = Spawn<GibAction>("Gibs", g =>
            {
                bits = Child("Bits", g.transform).gameObject.AddComponent<ParticleSystem>();
                // The Euler offset (−90,0,0) is applied on top of the strike's heading. The strike
                // runs along +z, and turning (0,0,1) by −90° about x gives (0,1,0), which is why
                // forward ends up as up.
                g.offset = new Vector3(-90, 0, 0);
            });
            var system = gibs.GetComponent<ParticleSystem>();
            EngineLoop.Step(Dt);
            // After a frame, neither the gibs' own system nor the child's is playing; both wait
            // paused until struck.
            Assert.False(system.isPlaying || bits.isPlaying);

            gibs.Trigger(Blow(null, new Vector3(0, 0, 3)));
            Near(Vector3.up, gibs.transform.forward);
            // One trigger starts both the action's own system and the one on its child.
            Assert.True(system.isPlaying && bits.isPlaying);
        }

        // J134: the clip plays on the bound door until cancelled; one allowed trigger plays once.
        [Fact]
        public void ActionPlaysOnTheBoundObjectAndCancelStopsIt()
        {
            // Level supplies the audio manager and main camera this action needs.
            Level();
            var door = new GameObject("Door");
            var creak = Spawn<PlayAudioAction>("Creak", a =>
            {
                // 1000 samples at 1000 Hz make a one-second clip. At 0.5 s it would still be
                // playing, so only Cancel can have stopped it.
                a.clip = AudioClip.Create("creak", 1000, 1, 1000, false);
                a.settings = new AProps();
                // Bound to the door, so the AudioSource is looked up on the door, not on the
                // action's object.
                a.optionalPositionBind = door;
                a.eventSettings.maxTriggers = 1;
            });

            creak.Trigger();
            var source = door.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            EngineLoop.Run(0.5f);
            creak.Cancel();
            Assert.False(source.isPlaying);
            creak.Trigger();
            // With maxTriggers 1, the second trigger is refused and nothing plays.
            Assert.False(source.isPlaying);
        }

        // J135: the wardrobe puts on the article; both get the overrides.
        [Fact]
        public void WardrobePutsOnTheArticleWithTheOverrides()
        {
            var player = Spawn<ClothingManager>("Player", m =>
            {
                m.root = m.gameObject;
                m.onClothingAdded = new ClothingLoadedEvent();
                // A single hat mount on a Head child; the mounted hat is found below as that
                // child's first child.
                m.gameObject.AddComponent<ClothingMountList>().mountPoints = new[] { new MountPoint { type = ClothingType.Hat, mount = Child("Head", m.transform) } };
            });
            var prefab = EngineLoop.CreatePrefab("Top Hat");
            prefab.AddComponent<MeshRenderer>();
            prefab.AddComponent<MountedClothing>().type = ClothingType.Hat;
            var velvet = new Material((Shader)null) { name = "Velvet" };
            var pattern = new Texture2D(4, 4);
            var wardrobe = Spawn<ApplyClothing>("Wardrobe", a =>
            {
                a.gameObject.AddComponent<MeshRenderer>();
                a.articlePrefab = prefab.GetComponent<MountedClothing>();
                a.materialOverride = velvet;
                a.textureOverride = pattern;
            });
            // Stepping before the trigger lets the wardrobe and the clothing manager start.
            EngineLoop.Step(Dt);

            wardrobe.Trigger(player.gameObject);
            var hat = player.transform.Find("Head").GetChild(0);
            // Both the mounted hat and the wardrobe's own renderer are checked. Each holds an
            // instance of Velvet, carrying the ' (Instance)' suffix the stub Renderer gives a
            // material taken per renderer, with pattern as its main texture.
            foreach (Renderer r in new Renderer[] { hat.GetComponent<MeshRenderer>(), wardrobe.GetComponent<MeshRenderer>() })
            {
                Assert.Equal("Velvet (Instance)", r.sharedMaterial.name);
                Assert.Same(pattern, r.sharedMaterial.mainTexture);
            }
        }

        // J136: the cinematic flies the camera along the spline, then gives it back.
        [Fact]
        public void CinematicFliesTheCameraAlongTheSplineThenGivesItBack()
        {
            var orbit = Level();
            var bars = new GameObject("Black Bars");
            // The bars start hidden and the HUD shown, so both the trigger and the end of the
            // flight produce a visible change.
            bars.SetActive(false);
            var hud = new GameObject("HUD");
            // Three nodes ten units apart along x, at height 5.
            var cinematic = OnPath<CinematicAction>("Flyover", new[] { new Vector3(0, 5, 0), new Vector3(10, 5, 0), new Vector3(20, 5, 0) }, c =>
            {
                c.blackBars = bars;
                c.disable = new[] { hud };
            });
            EngineLoop.Step(Dt);

            cinematic.Trigger();
            // While the cinematic runs, the orbit is disabled, the HUD is hidden and the bars are
            // shown.
            Assert.False(orbit.enabled || hud.activeSelf);
            Assert.True(bars.activeSelf);
            EngineLoop.Run(0.9f);
            // 0.9 s in, the camera has moved from x 0 to between 8 and 10, nearing the second node
            // at x 10.
            Assert.InRange(orbit.transform.position.x, 8, 10);

            // 1.1 s after the trigger, control is back: orbit on, HUD shown, bars hidden again.
            EngineLoop.Run(0.2f);
            Assert.True(orbit.enabled && hud.activeSelf);
            Assert.False(bars.activeSelf);
        }

        // J137: TriggerSelf sends its own object along the spline.
        [Fact]
        public void TriggerSelfSendsTheObjectAlongTheSpline()
        {
            // Nodes at the origin, then 5 along z, then 5 along x, making two legs.
            var action = OnPath<SplineAction>("Rail", new[] { Vector3.zero, new Vector3(0, 0, 5), new Vector3(5, 0, 5) });
            EngineLoop.Step(Dt);

            action.TriggerSelf();
            // 2.5 s covers both legs at one node a second with time to spare, so the object rests
            // exactly on the last node (5,0,5).
            EngineLoop.Run(2.5f);
            Assert.Equal(new Vector3(5, 0, 5), action.transform.position);
        }

        // J138: a strike alerts the AI once; a second check in a frame is refused.
        [Fact]
        public void StrikeAlertsTheAiOnceWithItsCause()
        {
            var player = new GameObject("Player");
            var alert = Spawn<AlertAiAction>("Guard");
            alert.Alert(Blow(player, Vector3.forward));
            EngineLoop.Step(Dt);

            // The first check in a frame returns the strike's cause and resets it. A second check
            // in the same frame returns null and logs the warning. The next frame still gives
            // null, because the first check already cleared the cause.
            Assert.Same(player, alert.CheckAndReset());
            Assert.Null(alert.CheckAndReset());
            Assert.Contains("EntityAlerter was already checked once this frame", Log);
            EngineLoop.Step(Dt);
            Assert.Null(alert.CheckAndReset());
        }

        // J139: logs the given text, its own message or an object.
        [Fact]
        public void DebugActionLogsTheGivenMessage()
        {
            var log = Spawn<DebugLogAction>("Door Log", d => d.message = "door ready");
            log.Trigger("door opened");
            log.Trigger();
            log.Trigger(log.gameObject);
            // Given text, it logs that text; with no argument, it logs its message field; given an
            // object, it logs the object, which Unity's Object.ToString renders as the name
            // followed by the type in brackets.
            Assert.Equal(new[] { "door opened", "door ready", "Door Log (UnityEngine.GameObject)" }, Log);
        }

        // J140: a killed crate breaks into sinking debris; a reset brings it back though another fails.
        [Fact]
        public void KilledCrateBreaksIntoDebrisThatSinksAndResetBringsItBack()
        {
            var prefab = EngineLoop.CreatePrefab("Crate Debris");
            var broken = prefab.AddComponent<FracturedObject>();
            broken.forceDistance = 1;
            broken.forceMax = 1;
            broken.hideSpeed = 2;
            broken.hideDistance = 1;
            // The debris prefab has two shards, one unit apart along x, with gravity off so only
            // the break force moves them.
            foreach (float x in new[] { -0.5f, 0.5f })
            {
                var shard = Child("Shard", prefab.transform);
                shard.localPosition = new Vector3(x, 0, 0);
                shard.gameObject.AddComponent<Rigidbody>().useGravity = false;
            }

            var fractures = Spawn<FracturePool>("Fracture Pool", p =>
            {
                p.prefab = prefab;
                p.poolSize = 2;
                p.updateTime = 0.5f;
                p.hideTime = 1;
            });
            // restoreCharacters is on, so the reset also restores the characters under it, as the
            // final health assert shows.
            var restore = Spawn<ResetFractured>("Reset", r => Set(r, "restoreCharacters", true));
            // Barrel is a second Fracture under the reset with only normalObject set. Its reset is
            // the one that fails and is logged.
            Fighter("Barrel", c =>
            {
                c.transform.SetParent(restore.transform);
                c.gameObject.AddComponent<Fracture>().normalObject = Child("Intact", c.transform).gameObject;
            });
            Fracture crate = null;
            var box = Fighter("Crate", c =>
            {
                c.transform.SetParent(restore.transform);
                c.transform.position = new Vector3(2, 0, 1);
                c.transform.rotation = Quaternion.Euler(0, 30, 0);
                crate = c.gameObject.AddComponent<Fracture>();
                crate.normalObject = Child("Intact", c.transform).gameObject;
                crate.particles = Child("Splinters", c.transform).gameObject;
                crate.fracturePool = fractures;
                // The crate's death triggers its fracture.
                c.OnDeath.AddListener(crate.Trigger);
            });
            // 0.3 s lets the characters, pool and fractures start before the blow.
            EngineLoop.Run(0.3f);

            // The blow kills the crate: its intact model hides and its splinters show.
            Assert.True(box.Strike(Blow(null, Vector3.right, new Vector3(1, 0, 1))));
            Assert.False(crate.normalObject.activeSelf);
            Assert.True(crate.particles.activeSelf);
            var debris = Object.FindObjectsOfType<FracturedObject>().Single();
            // The debris takes the crate's exact position and rotation.
            Assert.Equal((crate.transform.position, crate.transform.rotation), (debris.transform.position, debris.transform.rotation));
            var shards = debris.GetComponentsInChildren<Rigidbody>().OrderBy(b => b.transform.position.x).ToArray();
            // With the crate at (2,0,1) turned 30° about y, the shards sit near (1.57,0,1.25) and
            // (2.43,0,0.75). Their distances from the hit point (1,0,1) are about 0.62 and 1.46,
            // so only the left one, within forceDistance 1, is pushed along +x.
            Assert.True(shards[0].velocity.x > 0 && shards[1].velocity.x == 0);

            EngineLoop.Run(1.1f);
            // 1.1 s later both shards have sunk below y 0. Another 0.5 s and the debris object is
            // disabled.
            Assert.True(shards.All(s => s.transform.position.y < 0));
            EngineLoop.Run(0.5f);
            Assert.False(debris.gameObject.activeSelf);

            restore.Trigger();
            // The Barrel's failure is only logged. The reset still restores the crate: intact
            // model shown, splinters hidden, health back at 100.
            Assert.Contains(Log, l => l.StartsWith("Failed resetting Barrel"));
            Assert.True(crate.normalObject.activeSelf);
            Assert.False(crate.particles.activeSelf);
            Assert.Equal(100, crate.GetComponent<Character>().Health.CurrentAmount);
        }

        // A player with a mana bar of 10 and an aim target at chest height.
        private static ConsumableResourceManager Player(ConsumableResource mana, float start, Vector3 at) =>
            Spawn<ConsumableResourceManager>("Player", m =>
            {
                m.transform.position = at;
                m.gameObject.AddComponent<Stats>();
                // One mana slot, starting at start with a maximum of 10. A start of 10 means the
                // holder is already full.
                m.resources = new[] { new ResourceSlot { resource = mana, startingAmountStat = Fixed(start), maxAmountStat = Fixed(10) } };
                // The aim target sits one unit up, on a Chest child.
                Child("Chest", m.transform).gameObject.AddComponent<AimTarget>().transform.localPosition = Vector3.up;
            });

        // J141: a killed enemy drops goobers that home on the player, then go back to the pool.
        [Fact]
        public void KilledEnemyDropsGoobersThatHomeOnThePlayer()
        {
            var prefab = EngineLoop.CreatePrefab("Goober");
            prefab.AddComponent<PoolableGameObject>();
            prefab.AddComponent<Rigidbody>().useGravity = false;
            var goober = prefab.AddComponent<Goober>();
            // Min equals max for both speed and turn, so every goober moves alike. The 0.5 s
            // cooldown matters in the second phase below.
            goober.moveSpeedMin = goober.moveSpeedMax = 4;
            goober.turnSpeedMin = goober.turnSpeedMax = 5;
            goober.onEnableCooldown = 0.5f;
            goober.disableImmediately = Child("Glow", prefab.transform).gameObject;
            var pool = Spawn<GameObjectPool>("Goober Pool", p =>
            {
                p.prefab = prefab;
                // A pool of five goobers; later drops can reuse the ones returned by the first
                // batch.
                Set(p, "poolSize", 5);
            });
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            var player = Player(mana, 2, new Vector3(6, 0, 0));
            // Both holders share one mana asset: the player has 2 of 10, while the thief is
            // already full.
            var thief = Player(mana, 10, new Vector3(0, 0, -6));
            Spawner spawner = null;
            SpawnGoobers drops = null;
            var slime = Fighter("Slime", c =>
            {
                spawner = c.gameObject.AddComponent<Spawner>();
                Set(spawner, "centralPool", pool);
                drops = c.gameObject.AddComponent<SpawnGoobers>();
                Set(drops, "onKill", true);
                Set(drops, "min", 2);
                // The asserts accept 2 to 4 drops per kill, never max 5.
                Set(drops, "max", 5);
                Set(drops, "force", 2f);
                // Each drop gets force 2 along the strike, here +x, plus upForce 5 upward, which
                // gives the velocity (2,5,0) checked below.
                Set(drops, "upForce", 5f);
                Set(drops, "spawner", spawner);
                Set(drops, "disableWhenResourceFull", mana);
            });
            EngineLoop.Run(0.3f);
            var spawned = new List<GameObject>();
            // Subscribed only now, so spawned collects just the drops from the kills that follow.
            spawner.OnSpawn += spawned.Add;
            var acquired = new List<GameObject>();

            Assert.True(slime.Strike(Blow(player.gameObject, Vector3.right)));
            Assert.InRange(spawned.Count, 2, 4);
            Assert.All(spawned, g => Assert.Equal(new Vector3(2, 5, 0), g.GetComponent<Rigidbody>().velocity));
            foreach (GameObject g in spawned)
            {
                g.GetComponent<Goober>().onAcquire.AddListener(acquired.Add);
                g.GetComponent<Goober>().Activate(player.gameObject);
            }

            // Taken in its cooldown, a goober waits, then keeps its first target.
            EngineLoop.Run(0.4f);
            // At 0.4 s, still inside the 0.5 s cooldown, no body has been made kinematic.
            Assert.All(spawned, g => Assert.False(g.GetComponent<Rigidbody>().isKinematic));
            EngineLoop.Run(0.2f);
            // At 0.6 s, past the cooldown, each goober is offered the thief. Yet every acquisition
            // in the next 3 s goes to the player.
            spawned.ForEach(g => g.GetComponent<Goober>().Activate(thief.gameObject));
            EngineLoop.Run(3);
            Assert.Equal(Enumerable.Repeat(player.gameObject, spawned.Count), acquired);
            // Each goober was acquired exactly once and then disabled.
            Assert.All(spawned, g => Assert.False(g.activeSelf));

            // A striker without the resource drops as usual.
            drops.Spawn(Blow(Fighter("Brute").transform.parent.gameObject, Vector3.right));
            // Another 2 to 4 drops, for 4 to 8 in all. The earlier goobers are inactive again, so
            // the pool of five can supply them.
            Assert.InRange(spawned.Count, 4, 8);

            // A striker with full mana, or a filtered damage type, drops nothing.
            int dropped = spawned.Count;
            // The thief's mana is already at its maximum of 10, so this strike drops nothing.
            drops.Spawn(Blow(thief.gameObject, Vector3.right));
            Set(drops, "filter", new DamageTypeFilter { mode = FilterMode.ONLY_ALLOW_SELECTED, selectedTypes = new DamageType[0] });
            // A fresh DamageType is not in the filter's empty selection. Since the filter allows
            // only selected types, this strike drops nothing too.
            drops.Spawn(new StrikeInfo(null, CharacterFilter.Player, 5, Vector3.zero, Vector3.right, ScriptableObject.CreateInstance<DamageType>(), 0, 0));
            Assert.Equal(dropped, spawned.Count);
        }

        // J142: the totem segment stacked on a dying one dies too.
        [Fact]
        public void UpperTotemSegmentDiesWithTheOneBelow()
        {
            var bottom = Fighter("Bottom").transform.parent.GetComponent<Character>();
            var top = Fighter("Top", c =>
            {
                c.transform.position = new Vector3(0, 1.2f, 0);
                var stack = c.gameObject.AddComponent<Stackable>();
                Set(stack, "castDownDistance", 2f);
                // Top stands 1.2 above bottom, and a 2-unit cast down on every layer (mask −1)
                // reaches it.
                Set(stack, "castDownMask", (LayerMask)(-1));
            }).transform.parent.GetComponent<Character>();
            // 0.3 s lets the stack find what lies below it before the kill.
            EngineLoop.Run(0.3f);

            bottom.KillSelf();
            Assert.True(top.Dead);
        }

        // J143: a sprite faces the camera about its axis, plus its offset.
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
                // An updatePeriod of 0 makes it turn on every frame.
                b.updatePeriod = 0;
                b.offset = new Vector3(0, 90, 0);
            });

            // The camera moves before the first step, so only this position counts. Its height
            // does not matter, since the sprite turns only about its axis.
            camera.transform.position = new Vector3(0, 8, -10);
            EngineLoop.Step(Dt);
            // From the origin, the camera lies toward −z, a yaw of 180°. The offset adds 90° for
            // 270°, whose forward is (−1,0,0).
            Near(Vector3.left, sprite.transform.forward);
        }

        // J144: a pickup spins at spinSpeed and bobs.
        [Fact]
        public void PickupSpinsAndBobs()
        {
            var pickup = Spawn<BobSpin>("Pickup", b =>
            {
                b.randomStart = false;
                b.randomSineSeed = false;
                // With random start and seed off, spin and bob begin from zero on every run.
                b.spinSpeed = 90;
                b.bobSpeed = Mathf.PI;
            });
            EngineLoop.Run(1);
            Assert.Equal(2 / Mathf.PI, pickup.transform.localPosition.y, 1);
            EngineLoop.Run(1);
            // 90° a second for 2 s gives 180°, compared to whole degrees. The bob is near 2/π ≈
            // 0.64 after 1 s and back to 0 after 2 s.
            Assert.Equal(180, pickup.transform.localEulerAngles.y, 0);
            Assert.Equal(0, pickup.transform.localPosition.y, 1);
        }

        // J145: an object moving along +x turns to face +x.
        [Fact]
        public void MovingObjectTurnsToFaceItsMovement()
        {
            var boat = Spawn<FaceMovementDirection>("Boat", f => Set(f, "speed", 10f));
            // 60 frames of 0.1 along x move the boat 6 units over 1 s. By then its heading is
            // within 0.01 of +x.
            for (int frame = 0; frame < 60; frame++)
            {
                boat.transform.position += new Vector3(0.1f, 0, 0);
                EngineLoop.Step(Dt);
            }

            Near(Vector3.right, boat.transform.forward, 0.01f);
        }

        // J146: only a tagged player falling into the bound wakes the serpent.
        [Fact]
        public void PlayerFallingIntoTheBoundWakesTheSerpent()
        {
            Level();
            var playerTag = ScriptableObject.CreateInstance<HorseTag>();
            var serpent = EngineLoop.CreatePrefab("Serpent");
            serpent.AddComponent<Animator>();
            var pit = Spawn<SerpentEat>("Serpent Pit", s =>
            {
                s.transform.position = new Vector3(0, -20, 0);
                s.distanceBehind = -5;
                s.serpentPrefab = serpent;
            });
            Spawn<LevelBound>("Kill Plane", b =>
            {
                var box = b.gameObject.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(100, 1, 100);
                b.transform.position = new Vector3(0, -10, 0);
                // Only objects carrying playerTag through a CustomTag count.
                b.detectTags = new[] { playerTag };
            });
            var crate = Spawn<CharacterController>("Crate");
            var player = Spawn<CharacterController>("Player", c => c.gameObject.AddComponent<CustomTag>().tags = new[] { playerTag });
            EngineLoop.Step(0.02f);
            // The 0.02 s step lets the pit make its serpent instance, read here through Get. The
            // instance starts inactive.
            var eater = (GameObject)Get(pit, "instance");

            crate.transform.position = new Vector3(0, -10, 0);
            EngineLoop.Step(0.02f);
            // The untagged crate reaches the plane at y −10, and the serpent stays asleep.
            Assert.False(eater.activeSelf);
            player.transform.position = new Vector3(0, -10, 0);
            EngineLoop.Step(0.02f);
            Assert.True(eater.activeSelf);
            // The tagged player wakes the serpent at the pit (0,−20,0) shifted 5 toward −z, the
            // value distanceBehind −5 gives here.
            Assert.Equal(new Vector3(0, -20, -5), eater.transform.position);
        }

        // J147: a character slides along the normal of turned ice, toward +x.
        [Fact]
        public void CharacterOnTurnedIceSlidesAlongItsNormal()
        {
            var slippery = ScriptableObject.CreateInstance<HorseTag>();
            Spawn<BoxCollider>("Ice", b =>
            {
                b.size = new Vector3(40, 1, 40);
                b.transform.position = new Vector3(0, -0.5f, 0);
                // One unit thick and centred at y −0.5, so its top is at y 0. The 90° turn about y
                // carries the relative normal (0,1,0.3) to (0.3,1,0) in world space: its z part
                // becomes x.
                b.transform.rotation = Quaternion.Euler(0, 90, 0);
                b.gameObject.AddComponent<CustomTag>().tags = new[] { slippery };
                Set(b.gameObject.AddComponent<SlipperySurface>(), "relativeNormal", new Vector3(0, 1, 0.3f));
            });
            var horse = Spawn<CharacterMover>("Horse", m =>
            {
                // The horse starts 1.08 above the ice's top.
                m.transform.position = new Vector3(0, 1.08f, 0);
                m.GetComponent<FlatGroundTester>().slipperyTag = slippery;
            });
            EngineLoop.Run(1);
            Assert.True(horse.transform.position.x > 0.5f);
            // After 1 s it has slid past x 0.5 with z still 0 to two decimals. The turned normal,
            // not the local one, drives the slide.
            Assert.Equal(0, horse.transform.position.z, 2);
        }
    }
}
