/*
 * Exercises enemy behaviours (the Mistwraith boss with its popups, orbit and death route, the
 * serpent chain, wave and level-edge attack, spear stab and throw, the Spiney tackle, both turrets
 * and the NPC gap jump) and developer tools (the dev-keys switch, reload and pause keys, infinite
 * resources, free-fly, target lock, the gallop HUD, key triggers and the movement trail). Each
 * test builds its scene from the static helpers below, fills private fields by reflection through
 * With, then advances the stepped engine loop in 60 Hz frames before asserting positions, events
 * heard or state. The dev-keys flag and the loaded config are static, so Dispose resets both after
 * every test. Dev-gated keys only respond after DevKeysOn has run, so it has to come before the
 * key is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.CharacterScripts.Serpent;
using Assets.Scripts.CharacterScripts.Spear;
using Assets.Scripts.CharacterScripts.Spiney;
using Assets.Scripts.CharacterScripts.Turret;
using Assets.Scripts.Developer;
using Assets.Scripts.Environment;
using Assets.Scripts.Environment.MovementMarkers;
using Assets.Scripts.Flow.Character.Attacking;
using Assets.Scripts.Flow.Environment.Events;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter.Attacking;
using Assets.Scripts.GameCharacter.Checkpoints;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Ragdoll;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.GameTime;
using Assets.Scripts.NPC;
using Assets.Scripts.Player.Input;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Building;
using Assets.Scripts.Spells.SubSpells.Projectile;
using Assets.Scripts.StatLoading;
using Assets.Scripts.Utilities.HorseTags;
using CharacterScripts.Mistwraith;
using CharacterScripts.TorTurret;
using FlowCanvas;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Motion = Assets.Scripts.GameCharacter.Transformation.MotionCurves.Motion;

namespace Tests
{
    public class EnemyAndDeveloperTests : EngineTest
    {
        /// <summary>
        /// One 60 Hz frame, so frame limits such as 60 * 16 read as seconds (16 here).
        /// </summary>
        private const float Dt = 1 / 60f;

        /// <summary>
        /// Minimal config that ConfigFile swaps in so that developer_mode reads true; the
        /// target-lock test depends on it.
        /// </summary>
        private const string DeveloperConfig = "<config><application><developer_mode>true</developer_mode></application></config>";

        public EnemyAndDeveloperTests()
        {
            // Fixed seed, so any random choices the components make, such as which popup path
            // comes next, are the same on every run.
            UnityEngine.Random.InitState(3);
            // Every test gets an event manager, because the level-edge hit and the lock-target
            // events go through EventManager.Trigger and RegisterListener.
            Spawn<EventManager>("Events");
        }

        // The dev-keys switch and the loaded config are statics: reset them.
        public override void Dispose()
        {
            DevKeys.KeysEnabled = false;
            ConfigFile(null);
            base.Dispose();
        }

        /// <summary>
        /// Sets each named field through the Set reflection helper and returns the same component,
        /// so a component can be created, configured and assigned in one expression. The names must
        /// match the component's own field names exactly.
        /// </summary>
        private static T With<T>(T component, params (string field, object value)[] fields)
        {
            foreach ((string field, object value) in fields)
            {
                Set(component, field, value);
            }

            return component;
        }

        /// <summary>
        /// Reads the named field as a parameterless UnityEvent and appends that field's name to
        /// heard each time it fires. Tests can then assert the order of events as a plain list of
        /// names.
        /// </summary>
        private static void Heard(object component, string unityEvent, List<string> heard) =>
            ((UnityEvent)Get(component, unityEvent)).AddListener(() => heard.Add(unityEvent));

        // A ground box whose top face is at `top`.
        private static BoxCollider Slab(Vector3 top, Vector3 size)
        {
            var box = new GameObject("Ground").AddComponent<BoxCollider>();
            box.size = size;
            // The box is centred half its height below `top`. For example, top (0, 0, 12.5) with
            // size.y 1 puts the centre at y -0.5 and the top face at y 0.
            box.transform.position = top - new Vector3(0, size.y / 2, 0);
            return box;
        }

        /// <summary>
        /// Creates one "Marker" child per point, in argument order, at those world positions. A
        /// null parent leaves the path at the scene root.
        /// </summary>
        private static MarkerPath Path(string name, Transform parent, params Vector3[] points) => Spawn<MarkerPath>(name, path =>
        {
            foreach (Vector3 point in points)
            {
                Child("Marker", path.transform).position = point;
            }
        }, parent);

        // An entry path 6 east, then paths rising out of the ground 10 east and 10 west.
        private static RandomPathPopups Popups(GameObject boss)
        {
            var paths = new GameObject("Popup Paths").transform;
            // Both rise paths climb from ground level (y 0) to y 3 at x = ±10, so every completed
            // rise ends at |x| = 10.
            Path("Rise East", paths, new Vector3(10, 0, 0), new Vector3(10, 3, 0));
            Path("Rise West", paths, new Vector3(-10, 0, 0), new Vector3(-10, 3, 0));
            // The follower starts disabled; the popups component drives it, and the popups test
            // checks that disabling popups also disables the follower.
            boss.AddComponent<MarkerFollower>().enabled = false;
            // Equal min and max delays make the pause between rises a fixed 0.5 s. The entry path
            // runs from x 6 to x 8, so it never ends at |x| = 10 and cannot be confused with a
            // rise.
            return With(boss.AddComponent<RandomPathPopups>(), ("pathsParent", paths.gameObject),
                ("firstTransitionPath", Path("Entry", null, new Vector3(6, 0, 0), new Vector3(8, 0, 0))),
                ("minDelay", 0.5f), ("maxDelay", 0.5f), ("transitionSpeed", 20f));
        }

        // Orbits at a 10 radius shrinking to 5, breaking away past 20.
        private static PlayerOrbiter Orbiter(GameObject boss, Transform player)
        {
            var orbiter = boss.AddComponent<PlayerOrbiter>();
            orbiter.Target = player;
            // The orbit is aimed 2 units above the target. With a radius of 10 shrinking at 10 per
            // second toward the breakaway radius of 5, each attack's tightest pass is near 5 units
            // out.
            return With(orbiter, ("targetOffset", new Vector3(0, 2, 0)), ("targetTrackingSpeed", 100f), ("moveTowardsOrbitSpeed", 60f),
                ("moveInOrbitSpeed", 40f), ("breakawaySpeed", 30f), ("orbitSpeed", 1f), ("initialRadius", 10f), ("radiusShrinkSpeed", 10f),
                ("breakawayRadius", 5f), ("breakawayDistance", 20f), ("breakawayDelay", 0.2f));
        }

        // The boss: an AI enemy with popups, orbiter and the fight.
        private static MistwraithBossFight Mistwraith(Transform player, Action<MistwraithBossFight> more = null)
        {
            // Fighter builds the character through a callback, so the fight component is captured
            // from inside the lambda and returned afterwards.
            MistwraithBossFight fight = null;
            Fighter("Mistwraith", c =>
            {
                c.transform.position = new Vector3(0, 5, 0);
                c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                // Popups and orbiter both start disabled; the phase test reads which one the fight
                // has switched on to tell what it is doing.
                Popups(c.gameObject).enabled = false;
                Orbiter(c.gameObject, player).enabled = false;
                // switchMin = switchMax = 1 pins every popups phase to exactly one second.
                // Serpent(0) gives the boss a node manager with no bones.
                fight = With(c.gameObject.AddComponent<MistwraithBossFight>(), ("switchMin", 1f), ("switchMax", 1f), ("nodes", Serpent(0)));
                // Runs last, so a test can overwrite any field set above, as the death test does
                // with the win screen and route.
                more?.Invoke(fight);
            });
            return fight;
        }

        // A head target and nodes one unit apart behind it, along -z.
        private static SerpentNodeManager Serpent(int count)
        {
            // The head target sits unparented at the origin, and bone i starts at z = -i, so
            // consecutive bones begin one unit apart.
            var head = new GameObject("Serpent Head").transform;
            return Spawn<SerpentNodeManager>("Serpent", m =>
            {
                m.initialTarget = head;
                m.nodes = Enumerable.Range(1, count).Select(i =>
                {
                    SerpentNode node = Child("Bone " + i, m.transform).gameObject.AddComponent<SerpentNode>();
                    node.transform.position = new Vector3(0, 0, -i);
                    node.useTargetUp = false;
                    return node;
                }).ToArray();
                // A flat curve of 1 from 0 to 10 keeps the amplitude unchanged along the body.
                m.amplitudeOverLength = AnimationCurve.Linear(0, 1, 10, 1);
                m.rootUpCorrectSpeed = 60;
            });
        }

        // J182: Mistwraith boss fight.
        [Fact]
        public void BossAlternatesPopupsWithARiseAndTwoOrbitAttacks()
        {
            // A player object is registered on GlobalRequirements with error checks off, while the
            // orbiter itself gets a null target here.
            Spawn<GlobalRequirements>("Global", g => g.checkForErrors = false).Player = new GameObject("Player");
            MistwraithBossFight boss = Mistwraith(null);
            var popups = boss.GetComponent<RandomPathPopups>();
            var orbiter = boss.GetComponent<PlayerOrbiter>();
            var phases = new List<(string phase, float at)>();
            // Runs for at most 16 seconds or until four phases have been recorded. A frame counts
            // as "rise" when neither popups nor orbiter is enabled.
            for (int frame = 0; frame < 60 * 16 && phases.Count < 4; frame++)
            {
                EngineLoop.Step(Dt);
                string phase = popups.enabled ? "popups" : orbiter.enabled ? "orbit" : "rise";
                // Only phase changes are recorded, each stamped with the time it began.
                if (phases.Count == 0 || phases.Last().phase != phase)
                {
                    phases.Add((phase, Time.time));
                    // The orbit must never begin below y 90, so the rise phase has to lift the
                    // boss at least that high first.
                    Assert.True(phase != "orbit" || boss.transform.position.y >= 90, $"orbiting from {boss.transform.position}");
                }
            }

            Assert.Equal(new[] { "popups", "rise", "orbit", "popups" }, phases.Select(p => p.phase));
            // The rise starts one second after the popups, matching the switch time of 1 set in
            // Mistwraith, within a tolerance of one decimal place.
            Assert.Equal(1, phases[1].at - phases[0].at, 1);
            // Two finished orbit attacks are expected before the fight returns to popups.
            Assert.Equal(2, orbiter.AttacksFinished);
        }

        [Fact]
        public void BossDeathClearsTheArenaWalksItsRouteAndEndsOnThePausedWinScreen()
        {
            var win = new GameObject("Win Screen");
            // The win screen starts hidden so the test can see when the death sequence shows it.
            win.SetActive(false);
            var point = new GameObject("Waypoint").transform;
            // The boss starts at (0, 5, 0), about 18 units from this waypoint, so at speed 40 it
            // arrives in roughly 0.45 s, inside the one-second run before `arrived` is checked.
            point.position = new Vector3(0, 20, 10);
            bool arrived = false;
            var arrive = new UnityEvent();
            arrive.AddListener(() => arrived = true);
            // The waypoint type is resolved by name from the boss assembly and filled through
            // Activator and reflection, then placed in a one-element array of that exact type so
            // it can be assigned to deathWaypoints.
            Type waypoint = typeof(MistwraithBossFight).Assembly.GetType("CharacterScripts.Mistwraith.DeathSequenceWaypoint");
            Array route = Array.CreateInstance(waypoint, 1);
            route.SetValue(With(Activator.CreateInstance(waypoint), ("speed", 40f), ("point", point), ("onArrive", arrive)), 0);
            MistwraithBossFight boss = Mistwraith(new GameObject("Player").transform, f => With(f, ("WinScreen", win), ("deathWaypoints", route)));
            // A second AI enemy, a live fireball and a spell builder give the death sequence
            // something to clear. The camera input is there so its sensitivity multiplier can be
            // checked at the end.
            Character wisp = Fighter("Wisp", c => c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY }).GetComponentInParent<Character>();
            var fireball = Spawn<ProjectileController>("Fireball", p => p.Properties = new GenericSpellProperties { speed = 1, range = 100 });
            GameObject builder = Spawn<SpellBuilder>("Spell Builder", b => b.enabled = false).gameObject;
            Spawn<MainControlsHolder>("Controls");
            var view = Spawn<CameraOrbit>("Main Camera", o => o.gameObject.AddComponent<UserCameraInput>()).GetComponent<UserCameraInput>();
            EngineLoop.Run(0.5f);

            boss.GetComponent<Character>().KillSelf();
            // The fight has run for 0.5 s, so exactly one analytics line should report a duration
            // starting at 0.5.
            Assert.Single(Log, l => l.StartsWith("Analytics: BossKilled {Duration=0.5"));
            Assert.False(builder.activeSelf || fireball.gameObject.activeSelf);
            Assert.True(wisp.Dead);
            EngineLoop.Run(1);
            Assert.True(arrived);
            // After the kill, 1 + 14 = 15 seconds pass with the win screen still hidden, and by 17
            // seconds it is shown. The screen must therefore appear somewhere in that two-second
            // window.
            EngineLoop.Run(14, 0.1f);
            Assert.False(win.activeSelf);
            EngineLoop.Run(2, 0.1f);
            Assert.True(win.activeSelf && Pause.IsPaused);
            // Showing the win screen also pauses the game: time scale and camera sensitivity are
            // both zero.
            Assert.Equal((0f, 0f), (Time.timeScale, view.SensitivityMultiplier));
        }

        // J183: Mistwraith popups.
        [Fact]
        public void PopupsSinkAtTheFirstPathThenRiseAlongRandomPathsUntilDisabled()
        {
            var boss = new GameObject("Mistwraith");
            // Components added to an inactive object do not get Awake or OnEnable until it is
            // activated, so the popups are fully configured before they start.
            boss.SetActive(false);
            boss.transform.position = new Vector3(0, 5, 0);
            RandomPathPopups popups = Popups(boss);
            boss.SetActive(true);
            var follower = boss.GetComponent<MarkerFollower>();

            EngineLoop.Run(0.15f);
            // 0.15 s at transitionSpeed 20 covers about 3 units; the assert expects that much
            // sideways progress (x between 1 and 4) with the height still at 5.
            Assert.Equal(5, boss.transform.position.y);
            Assert.InRange(boss.transform.position.x, 1, 4);
            float lowest = 5;
            var ends = new List<float>();
            // 300 frames is five seconds. A rise end is counted on the frame where AtEnd switches
            // from false to true, so each path is counted once.
            for (int frame = 0; frame < 300; frame++)
            {
                bool wasAtEnd = follower.AtEnd;
                EngineLoop.Step(Dt);
                lowest = Mathf.Min(lowest, boss.transform.position.y);
                if (follower.AtEnd && !wasAtEnd)
                {
                    ends.Add(boss.transform.position.x);
                }
            }

            // The lowest point must reach the rise paths' ground level, within half a unit below
            // it.
            Assert.InRange(lowest, -0.5f, 0);
            Assert.True(ends.Count >= 3, $"ended {ends.Count} paths");
            // Every counted end lies at |x| = 10 to two decimal places, so only rise paths count;
            // the entry path ends at x 8.
            Assert.All(ends, x => Assert.Equal(10, Math.Abs(x), 2));
            popups.enabled = false;
            Assert.False(follower.enabled);
        }

        // J184: Mistwraith orbit attacks.
        [Fact]
        public void OrbiterClosesInShrinksItsOrbitAndCountsEachBreakaway()
        {
            var player = new GameObject("Player").transform;
            var boss = new GameObject("Mistwraith");
            boss.SetActive(false);
            // Starting 60 units above the player makes the orbiter travel a long way before it
            // orbits, which exercises the move-towards-orbit state first.
            boss.transform.position = new Vector3(0, 60, 0);
            PlayerOrbiter orbiter = Orbiter(boss, player);
            boss.SetActive(true);
            float closest = float.MaxValue;
            // Runs for at most six seconds, stopping as soon as one attack has finished.
            for (int frame = 0; frame < 60 * 6 && orbiter.AttacksFinished == 0; frame++)
            {
                EngineLoop.Step(Dt);
                if (orbiter.CurrentState == PlayerOrbiter.State.Orbiting)
                {
                    // Only horizontal distance from the player at the origin is measured, since
                    // the orbit is aimed 2 units above the player.
                    closest = Mathf.Min(closest, new Vector2(boss.transform.position.x, boss.transform.position.z).magnitude);
                }
            }

            Assert.Equal(1, orbiter.AttacksFinished);
            // After a breakaway the orbiter goes back to approaching the orbit rather than
            // orbiting straight away.
            Assert.Equal(PlayerOrbiter.State.MovingTowardsOrbit, orbiter.CurrentState);
            // The tightest orbit comes within half a unit of breakawayRadius 5.
            Assert.InRange(closest, 4.5f, 5.5f);
        }

        // J185: Serpent body chain.
        [Fact]
        public void SerpentSegmentsFollowTheHeadAtTheirRestDistance()
        {
            SerpentNodeManager serpent = Serpent(3);
            // A first frame lets the chain settle at its starting spacing before the head moves.
            EngineLoop.Step(Dt);

            serpent.initialTarget.position = new Vector3(0, 0, 5);
            EngineLoop.Step(Dt);
            // With the head moved to z 5, one frame brings each bone one unit behind the one in
            // front (4, 3 and 2). Positions are rounded to four decimals to absorb float error.
            Assert.Equal(new[] { 4f, 3f, 2f }, serpent.nodes.Select(n => (float)Math.Round(n.transform.position.z, 4)));
        }

        // J186: Serpent body wave.
        [Fact]
        public void WaveScalesTheSegmentsAndSweepsTheHighlightForTwoSeconds()
        {
            SerpentNodeManager serpent = Serpent(4);
            SkinnedMeshRenderer skin = null;
            var wave = Spawn<SerpentCurveAnimation>("Serpent Wave", w =>
            {
                w.enabled = false;
                // The y curves are flat zero, so only scale changes. scaleOverTime rises from 0 at
                // time -1 to 1 at time 1, and the highlight sweeps from 0 to 10 over two seconds.
                With(w, ("nodes", serpent), ("scaleEffectOverBody", AnimationCurve.Linear(0, 1, 2, 1)), ("scaleOverTime", AnimationCurve.Linear(-1, 0, 1, 1)),
                    ("yOverTime", AnimationCurve.Linear(0, 0, 1, 0)), ("yEffectOverBody", AnimationCurve.Linear(0, 0, 1, 0)), ("indexOffset", 2f), ("speed", 1f),
                    ("render", skin = w.gameObject.AddComponent<SkinnedMeshRenderer>()), ("highlightPosition", AnimationCurve.Linear(0, 0, 2, 10)));
            });

            wave.Animate();
            EngineLoop.Run(0.5f);
            // Half a second in, the first bone is scaled by 1.25 and the fourth by 2.
            Assert.Equal(1.25, serpent.nodes[0].transform.localScale.x, 0.01);
            Assert.Equal(2, serpent.nodes[3].transform.localScale.x, 3);
            var block = new MaterialPropertyBlock();
            skin.GetPropertyBlock(block);
            // highlightPosition at 0.5 s is 10 × 0.5 / 2 = 2.5, which becomes the x of
            // _CentrePoint on the renderer's property block.
            Assert.Equal(2.5f, block.GetVector(Shader.PropertyToID("_CentrePoint")).x, 1);
            EngineLoop.Run(1.6f);
            // By 2.1 s the two-second sweep is over and the wave has disabled itself.
            Assert.False(wave.enabled);
        }

        // J187: Serpent at the level edge.
        [Fact]
        public void LevelEdgeHitRaisesTheSerpentAndPullsTheCameraBackOnce()
        {
            Spawn<GlobalParent>("Global Parent");
            // Supplies the audio manager for the eat clip and a GlobalRequirements with its error
            // checks off. The serpent spawns under GlobalParent's miscellaneous parent.
            Spawn<AudioClipManager>("Global", m => m.gameObject.AddComponent<GlobalRequirements>().checkForErrors = false);
            CameraOrbit orbit = Spawn<CameraOrbit>("Main Camera", o =>
            {
                o.tag = "MainCamera";
                o.gameObject.AddComponent<Camera>();
            });
            GameObject prefab = EngineLoop.CreatePrefab("Serpent");
            Child("Jaws", prefab.transform).gameObject.AddComponent<Animator>();
            Spawn<SerpentEat>("Serpent Spawner", s =>
            {
                s.transform.position = new Vector3(0, -2, 40);
                // A 90° yaw turns the spawner's forward toward +x, so distanceBehind -5 places the
                // serpent at x -5, as the later Near assert expects.
                s.transform.rotation = Quaternion.Euler(0, 90, 0);
                s.distanceBehind = -5;
                s.serpentPrefab = prefab;
                s.cameraDistanceMultiplier = 2;
                s.cameraDistanceSpeedMultipler = 0.5f;
                s.eatClip = AudioClip.Create("eat", 1000, 1, 1000, false);
                s.clipSettings = new AProps();
            });
            Character eaten = Fighter("Player").GetComponentInParent<Character>();
            var player = eaten.gameObject.AddComponent<CharacterController>();
            EngineLoop.Step(Dt);
            // After one frame the spawner has already created the serpent as the first
            // miscellaneous child, but left it inactive.
            GameObject serpent = GlobalParent.GetMiscellaneousParent().GetChild(0).gameObject;
            Assert.False(serpent.activeSelf);

            // The camera distance and anti-collide speed must read 10 after both hits, so the
            // second hit must not pull the camera back again.
            for (int hit = 0; hit < 2; hit++)
            {
                EventManager.Trigger(new LevelBoundHit(player));
                Assert.Equal((10f, 10f), (orbit.targetDistance, orbit.antiCollideSpeed));
            }

            Assert.True(serpent.activeSelf);
            Near(new Vector3(-5, -2, 40), serpent.transform.position);
            Assert.True(serpent.GetComponentInChildren<Animator>().GetBool("Open"));
            // Three seconds after the jaws open, the player character is dead.
            EngineLoop.Run(3);
            Assert.True(eaten.Dead);
        }

        // A spear in hand, a reach trigger and the graph: enter -> draw -> attack, exit -> retract.
        private static SpearHandler Spearman(List<string> heard, Action<SpearHandler, Transform> more, FlowNode draw, FlowNode attack)
        {
            return Spawn<SpearHandler>("Spearman", h =>
            {
                // Unity only reports trigger contacts when one of the bodies has a Rigidbody; a
                // kinematic one keeps the spearman from being moved by physics.
                h.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                var reach = h.gameObject.AddComponent<SphereCollider>();
                reach.isTrigger = true;
                reach.radius = 6;
                Transform spear = Child("Held Spear", h.transform);
                spear.localPosition = new Vector3(0.5f, 1, 0);
                Heard(h, "onDraw", heard);
                Heard(h, "onRetract", heard);
                // Runs before the graph is built, so the stab or throw components exist on the
                // object when the graph is set up.
                more(h, spear);
                var ai = ScriptableObject.CreateInstance<FlowScript>();
                var events = ai.AddNode(new TriggerEvents());
                // Only the player passes the filter. Enter starts the draw node with the entering
                // collider as its target, draw's Out chains into the attack, and Exit triggers the
                // retract.
                FlowScript.SetInput(events, "Filter", CharacterFilter.Player);
                FlowScript.Connect(events, "Enter", ai.AddNode(draw), "In");
                FlowScript.Connect(events, "Other", draw, "target");
                FlowScript.Connect(draw, "Out", ai.AddNode(attack), "In");
                var retract = ai.AddNode(new SpearRetract());
                FlowScript.Connect(events, "Exit", retract, "In");
                foreach (FlowNode node in new[] { draw, attack, retract })
                {
                    // Each action node acts on the spearman object rather than on the graph's
                    // owner.
                    FlowScript.SetInput(node, "self", h.gameObject);
                }

                h.gameObject.AddComponent<FlowScriptController>().graph = ai;
            });
        }

        // J188: Spear stab (AI melee).
        [Fact]
        public void SpearmanGraphDrawsOverThePlayerStabsAndRetractsWhenTheyLeave()
        {
            var heard = new List<string>();
            SphereCastStriker tip = null;
            Transform spear = null;
            SpearHandler spearman = Spearman(heard, (h, held) =>
            {
                spear = held;
                tip = held.gameObject.AddComponent<SphereCastStriker>();
                tip.enabled = false;
                tip.stats = h.gameObject.AddComponent<Stats>();
                SpearStabber stabber = With(h.gameObject.AddComponent<SpearStabber>(), ("heldSpear", held), ("stabTime", 0.5f), ("stabAttackTime", 0.2f),
                    ("startHoldRadius", 3f), ("holdLerpSpeed", 10f), ("holdRadius", 2f), ("holdAngle", 90f), ("stopTrackingTime", 0.3f), ("striker", tip));
                // The stabber starts disabled and the striker tip is only switched on during the
                // attack window.
                stabber.enabled = false;
                foreach (string evt in new[] { "onStabDraw", "onStab", "onStabAttack", "onStabEnd" })
                {
                    Heard(stabber, evt, heard);
                }
            }, new SpearDrawStab(), new SpearStab());
            Transform player = Fighter("Player", c => c.transform.position = new Vector3(0, 1, 4)).transform.parent;
            // Two frames are enough for the player's hit box to enter the 6-unit reach and for the
            // graph to run draw and stab.
            EngineLoop.Run(2 * Dt);
            Assert.Equal(new[] { "onDraw", "onStabDraw", "onStab" }, heard);
            Assert.Same(player.Find("Hit Box").gameObject, spearman.Target);
            // Stab times count from when the stab begins, roughly when the graph fires. At about
            // 0.18 s the 0.2 s attack time hasn't passed, so the tip is still off. At about 0.28 s
            // the tip is on. At about 0.58 s the 0.5 s stab has ended, so the tip is off again.
            EngineLoop.Run(0.15f);
            Near(new Vector3(0, 3, 4), spear.position, 0.3f);
            Assert.False(tip.enabled);
            EngineLoop.Run(0.1f);
            Assert.True(tip.enabled);
            Assert.Equal("onStabAttack", heard.Last());
            EngineLoop.Run(0.3f);
            Assert.False(tip.enabled);
            Assert.Equal("onStabEnd", heard.Last());

            // At z 20 the player is well outside the 6-unit reach, so the trigger exit fires the
            // retract.
            player.position = new Vector3(0, 1, 20);
            EngineLoop.Run(0.1f);
            Assert.Equal("onRetract", heard.Last());
            Assert.Null(spearman.Target);
        }

        // A pool of two spears that strike the player's team for 10.
        private static SpearThrower Thrower(List<string> heard)
        {
            GameObject prefab = EngineLoop.CreatePrefab("Spear");
            prefab.AddComponent<Rigidbody>();
            // A small collider on the spear prefab. minimumTime 0.2 and the player filter limit
            // which hits count; each hit does 10 damage.
            prefab.AddComponent<SphereCollider>().radius = 0.1f;
            SpearController flying = prefab.AddComponent<SpearController>();
            flying.minimumTime = 0.2f;
            flying.damage = 10;
            flying.filter = CharacterFilter.Player;
            flying.damageType = DamageType.GetDefaultType();
            SpearThrower thrower = null;
            Spearman(heard, (h, held) =>
            {
                // A pool of two spears is kept, and the pool is updated every 0.5 s.
                thrower = With(h.gameObject.AddComponent<SpearThrower>(), ("throwAngle", 30f), ("heldSpear", held), ("spearPrefab", prefab),
                    ("poolSize", 2), ("poolUpdateTime", 0.5f));
                Heard(thrower, "onThrow", heard);
            }, new SpearDrawThrow(), new SpearThrow());
            return thrower;
        }

        // J189: Spear throw.
        [Fact]
        public void ThrownSpearArcsOntoThePlayerStrikesAndStops()
        {
            var heard = new List<string>();
            SpearThrower thrower = Thrower(heard);
            // Widening the reach to 16 lets the throw start from 15 units away.
            thrower.GetComponent<SphereCollider>().radius = 16;
            CharacterHitBox box = Fighter("Player", c => c.transform.position = new Vector3(0.5f, 1, 40));
            // The player starts 40 units out, beyond the reach, and one frame passes before moving
            // them in, so the trigger sees a real enter.
            EngineLoop.Step(Dt);

            box.transform.parent.position = new Vector3(0.5f, 1, 15);
            EngineLoop.Run(2 * Dt);
            Assert.Equal(new[] { "onDraw", "onThrow" }, heard);
            // After the throw the thrower is disabled.
            Assert.False(thrower.enabled);
            // GetComponentsInChildren skips inactive objects, so Single checks that exactly one of
            // the two pooled spears is in flight.
            SpearController spear = GameObject.Find("Spears - Spearman").GetComponentsInChildren<SpearController>().Single();
            // The launch velocity makes an angle with +z between 28° and just over 30°, the 30°
            // throw angle.
            Assert.InRange(Vector3.Angle(Vector3.forward, spear.GetComponent<Rigidbody>().velocity), 28, 30.01f);
            var health = box.GetComponentInParent<Character>().Health;
            // Steps for at most two seconds, stopping at the first damage.
            for (int frame = 0; frame < 120 && health.CurrentAmount == 100; frame++)
            {
                EngineLoop.Step(Dt);
            }

            Assert.Equal(90, health.CurrentAmount);
            // One hit takes 10 of the 100 health. Forward speed is zero afterwards, so the spear
            // stopped on impact.
            Assert.Equal(0, spear.GetComponent<Rigidbody>().velocity.z);
        }

        // J190: Spiney tackle.
        [Fact]
        public void TackleLeadsARunningTargetAndEndsOnLanding()
        {
            Slab(Vector3.zero, new Vector3(60, 1, 60));
            var prey = new GameObject("Horse");
            // The target needs a MotionAnalyzer so the tackle can read its velocity and lead it.
            Set(prey.AddComponent<MotionAnalyzer>(), "samplePeriod", 0.1f);
            prey.transform.position = new Vector3(0, 1, 12);
            var heard = new List<string>();
            Tackle spiney = Spawn<Tackle>("Spiney", t =>
            {
                // Starts just above the slab top at y 0.
                t.transform.position = new Vector3(0, 1.08f, 0);
                t.gameObject.AddComponent<CharacterMover>();
                t.GetComponent<MidairTester>().timeToBeConsideredMidair = 0.1f;
                t.jumpMotion = t.gameObject.AddComponent<Motion>();
                t.jumpMotion.maxTime = 1;
                t.jumpMotion.distance.enable = t.jumpMotion.height.enable = true;
                t.jumpMotion.distance.multiplier = 6;
                t.jumpMotion.height.multiplier = 8;
                // Flat curves make the jump cover 6 units forward and 8 up over its one-second
                // maximum.
                t.jumpMotion.distance.curve = t.jumpMotion.height.curve = AnimationCurve.Linear(0, 1, 1, 1);
                t.predictionAmount = 1;
                t.onTackleBegin.AddListener(() => heard.Add("begin"));
                t.onTackleEnd.AddListener(() => heard.Add("end"));
            });
            // Twenty frames at 3 units per second move the target to x = 1 and give the analyzer
            // samples of its speed.
            for (int frame = 0; frame < 20; frame++)
            {
                prey.transform.position += new Vector3(3 * Dt, 0, 0);
                EngineLoop.Step(Dt);
            }

            spiney.TackleTarget(prey, () => heard.Add("landed"));
            Assert.True(spiney.CurrentlyTackling);
            // With the target at x 1 the expected yaw is atan2(7, 12), about 30.3°: the aim point
            // sits 6 units farther along x than the target's current position, 12 units ahead in
            // z.
            float yaw = Mathf.Atan2(prey.transform.position.x + 6, 12) * Mathf.Rad2Deg;
            Assert.Equal(yaw, spiney.transform.eulerAngles.y, 1);
            EngineLoop.Run(1.8f);
            Assert.False(spiney.CurrentlyTackling);
            Assert.Equal(new[] { "begin", "end", "landed" }, heard);
            Vector3 at = spiney.transform.position;
            // The landing is about 6 units out horizontally, matching the jump's distance
            // multiplier.
            Assert.InRange(new Vector2(at.x, at.z).magnitude, 5.5f, 6.5f);
        }

        // A yaw ring, a pitch barrel with its gear and spinner.
        private static TorTurretAim TorTurret(GameObject body)
        {
            // Kept inactive while the fields are filled so the aim component starts with them set.
            // The pitch barrel sits 1 unit up inside the yaw ring, the gear turns with the yaw
            // ring and the spinner with the barrel.
            body.SetActive(false);
            Transform yaw = Child("Yaw", body.transform), pitch = Child("Pitch", yaw);
            pitch.localPosition = new Vector3(0, 1, 0);
            TorTurretAim aim = With(body.AddComponent<TorTurretAim>(), ("xAxis", yaw), ("yAxis", pitch), ("gear", Child("Gear", yaw)),
                ("spinner", Child("Spinner", pitch)), ("root", body), ("acceleration", 20f), ("damping", 5f), ("maxSpeed", 360f), ("gearRatio", 2f),
                ("yMin", -10f), ("yMax", 30f), ("spinSpeed", 720f), ("spinSpeedAcceleration", 1440f),
                ("recoilCurve", AnimationCurve.Linear(0, -10, 0.25f, 0)), ("failCurve", AnimationCurve.Linear(0, 20, 0.5f, 0)));
            body.SetActive(true);
            return aim;
        }

        // J191: TorTurret aim with ragdoll handoff.
        [Fact]
        public void TorTurretAimsAtThePlayerAndHandsItsPoseToTheRagdoll()
        {
            Spawn<GlobalParent>("Global Parent");
            var player = new GameObject("Player").transform;
            player.position = new Vector3(10, 5, 10);
            GameObject ragdoll = EngineLoop.CreatePrefab("Tor Turret Ragdoll");
            // The ragdoll prefab gets the same rig, so its pose can be compared part by part with
            // the live turret's.
            TorTurret(ragdoll);
            TorTurretAim turret = null;
            CharacterHitBox box = Fighter("Tor Turret", c =>
            {
                var death = c.gameObject.AddComponent<RagdollOnDeath>();
                death.ragdollPrefab = ragdoll;
                // A fixed zero strike-direction effect keeps any hit from pushing the ragdoll.
                death.strikeDirectionEffectStat = Fixed(0);
                turret = TorTurret(c.gameObject);
            });
            EngineLoop.Step(Dt);

            turret.SetTarget(player);
            EngineLoop.Run(3);
            // The player at (10, 5, 10) lies 45° from +z, so the yaw ring settles at 45.
            Assert.Equal(45, ((Transform)Get(turret, "xAxis")).localEulerAngles.y, 0);
            Transform pitch = (Transform)Get(turret, "yAxis");
            // 350 is -10 in Unity's 0–360 angles, the same value as yMin.
            Assert.Equal(350, pitch.localEulerAngles.x, 0);
            // After three seconds the spinner has reached its full speed of 720; at 1440 per
            // second of acceleration that takes half a second.
            Assert.Equal(720f, (float)Get(turret, "currentSpinSpeed"));
            turret.Recoil();
            EngineLoop.Run(0.1f);
            // The recoil curve runs from -10 at 0 s to 0 at 0.25 s, so 0.1 s in it reads -6 and
            // the pitch goes from 350 to 344.
            Assert.Equal(344, pitch.localEulerAngles.x, 0);
            turret.SetFail();
            EngineLoop.Step(Dt);
            // The fail curve starts at 20, so one frame after SetFail the yaw reads about 45 + 20
            // = 65.
            Assert.InRange(((Transform)Get(turret, "xAxis")).localEulerAngles.y, 64, 66);

            // The ragdoll instance is fetched before the kill so its parts can be compared with
            // the live turret afterwards.
            GameObject corpse = box.GetComponentInParent<RagdollOnDeath>().GetRagdoll();
            box.GetComponentInParent<Character>().KillSelf();
            Assert.True(corpse.activeSelf);
            foreach (string part in new[] { "xAxis", "yAxis", "gear", "spinner" })
            {
                var from = (Transform)Get(turret, part);
                var to = (Transform)Get(corpse.GetComponent<TorTurretAim>(), part);
                // Every rig part of the corpse must be within 0.1° of the live turret's world
                // rotation.
                Assert.True(Quaternion.Angle(from.rotation, to.rotation) < 0.1f, part);
            }
        }

        // J192: Simple turret aim.
        [Fact]
        public void SimpleTurretTurnsTowardThePlayerAtItsRotateSpeed()
        {
            var player = new GameObject("Player").transform;
            // The 1.5 position offset lifts the aim point to (10, 0, 0), level with the turret, so
            // only yaw changes: a 90° turn from +z to +x.
            player.position = new Vector3(10, -1.5f, 0);
            var turret = Spawn<TurretAimController>("Turret Pivot", t =>
            {
                t.pivotRotateSpeed = 45;
                t.targetMoveSpeed = 20;
                t.positionOffset = new Vector3(0, 1.5f, 0);
            });
            EngineLoop.Step(Dt);

            turret.SetTarget(player);
            EngineLoop.Run(1);
            // At 45° per second the turret has turned exactly 45° after one second.
            Assert.Equal(45, Vector3.Angle(Vector3.forward, turret.transform.forward), 0);
            EngineLoop.Run(1.1f);
            // After 2.1 seconds the full 90° turn is done, and the turret faces +x.
            Near(Vector3.right, turret.transform.forward);
        }

        // Puts a config.xml in place of the loaded one; null reloads the shipped one.
        private static void ConfigFile(string xml)
        {
            // Parses the string into an XPathDocument and writes it and its navigator over
            // Config's private static fields; null clears both.
            XPathDocument doc = xml == null ? null : new XPathDocument(XmlReader.Create(new System.IO.StringReader(xml)));
            typeof(Config).GetField("doc", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, doc);
            typeof(Config).GetField("nav", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, doc?.CreateNavigator());
        }

        /// <summary>
        /// One frame held, then one frame released, so components that act on the release, like the
        /// dev-keys toggle, see both edges.
        /// </summary>
        private static void Tap(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.Step(Dt);
            Input.SetKey(key, false);
            EngineLoop.Step(Dt);
        }

        /// <summary>
        /// The display child is the object the toggle shows and hides.
        /// </summary>
        private static DevKeys Keys() => Spawn<DevKeys>("Dev Keys", k =>
        {
            k.Toggle = KeyCode.F12;
            k.Display = Child("Dev Keys On", k.transform).gameObject;
        });

        /// <summary>
        /// Spawns a DevKeys and taps its toggle once, leaving KeysEnabled true until Dispose resets
        /// it.
        /// </summary>
        private static void DevKeysOn()
        {
            Keys();
            Tap(KeyCode.F12);
        }

        // Adds a component the game keeps internal, by its type name.
        private static MonoBehaviour AddInternal(string name, string type, params (string field, object value)[] fields)
        {
            // Kept inactive while the fields are set, so the component's Awake and OnEnable see
            // the configured values. The type is looked up in Config's assembly under the
            // Assets.Scripts.Application namespace.
            var go = new GameObject(name);
            go.SetActive(false);
            var component = With((MonoBehaviour)go.AddComponent(typeof(Config).Assembly.GetType("Assets.Scripts.Application." + type)), fields);
            go.SetActive(true);
            return component;
        }

        private static KeyTrigger Trigger(string key, bool forPlayers, List<string> heard) => Spawn<KeyTrigger>("Key " + key, k =>
        {
            // Binds a button action to the named keyboard key. enableForPlayers false makes the
            // trigger a developer one that needs dev keys.
            k.keyTrigger = new InputAction(key, InputActionType.Button, "<Keyboard>/" + key);
            k.enableForPlayers = forPlayers;
            k.events.AddListener(() => heard.Add(key));
        });

        private static void ToggleFlight(DeveloperFly fly)
        {
            // A press followed by a release is one toggle of flight.
            fly.flyAction.Press();
            fly.flyAction.Release();
        }

        private class LockHeard : EventListener<DeveloperLockTargetEvent>
        {
            public readonly List<Transform> Targets = new List<Transform>();

            /// <summary>
            /// Records every announced target, including the null that an unlock sends.
            /// </summary>
            public void HandleEvent(DeveloperLockTargetEvent evt) => Targets.Add(evt.Target);
        }

        // J193: Dev-keys master switch.
        [Fact]
        public void ReleasingTheToggleKeySwitchesDevKeysAndTheirDisplay()
        {
            DevKeys keys = Keys();
            Tap(KeyCode.F12);
            Assert.True(DevKeys.KeysEnabled && keys.Display.activeSelf);
            // A second tap turns both the flag and its display off again.
            Tap(KeyCode.F12);
            Assert.False(DevKeys.KeysEnabled || keys.Display.activeSelf);
            Debug.isDebugBuild = false;
            // Outside a debug build a newly spawned DevKeys object deactivates itself.
            Assert.False(Keys().gameObject.activeSelf);
        }

        // J194: Pause and reload hotkeys.
        [Fact]
        public void ReloadKeysReloadTheLevelAndTheCheckpointKeyForgetsTheCheckpoint()
        {
            int loads = 0;
            // Every load of the scene increments the counter and rebuilds the dev keys, the
            // checkpoint system and the reloader.
            SceneManager.AddScene("Swamp", () =>
            {
                loads++;
                Keys();
                Spawn<CheckpointSystem>("Checkpoints");
                AddInternal("Reloader", "ReloadOnKey", ("key", KeyCode.R), ("checkpointReloadKey", KeyCode.C), ("devOnly", true));
            });
            SceneManager.LoadScene("Swamp");
            EngineLoop.Step(Dt);
            // Stores a saved checkpoint so the test can tell a plain reload, which keeps it, from
            // a checkpoint reload, which deletes it.
            PlayerPrefs.SetString("current-checkpoint", "{\"Index\":2}");

            // devOnly is set, so R does nothing until dev keys are on and the load count stays at
            // 1.
            Tap(KeyCode.R);
            Assert.Equal(1, loads);
            Tap(KeyCode.F12);
            Tap(KeyCode.R);
            Assert.Equal(2, loads);
            Assert.True(PlayerPrefs.HasKey("current-checkpoint"));

            // After the reload the test taps F12 again before C is accepted. C reloads and also
            // removes the saved checkpoint.
            Tap(KeyCode.F12);
            Tap(KeyCode.C);
            Assert.Equal(3, loads);
            Assert.False(PlayerPrefs.HasKey("current-checkpoint"));
        }

        [Fact]
        public void PauseKeyPausesTheEditorAfterItsFrame()
        {
            AddInternal("Breaker", "PauseOnKey", ("key", KeyCode.P));
            // The key is held through a single frame, and the editor reports paused once that
            // frame ends.
            Input.SetKey(KeyCode.P, true);
            EngineLoop.Step(Dt);
            Assert.True(EngineLoop.EditorPaused);
        }

        // J195: Infinite resource toggle.
        [Fact]
        public void DevKeyMakesTheResourceInfiniteOnlyWithDevKeysOn()
        {
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            mana.name = "Mana";
            var tool = Spawn<DeveloperConsumableResource>("Wizard", d =>
            {
                d.gameObject.AddComponent<Stats>();
                // The slot starts mana at 50 out of 100; only its infinite flag is checked here.
                d.gameObject.AddComponent<ConsumableResourceManager>().resources = new[]
                {
                    new ResourceSlot { resource = mana, startingAmountStat = Fixed(50), maxAmountStat = Fixed(100) }
                };
                d.Key = KeyCode.I;
                d.Resource = mana;
            });
            ResourceSlot slot = tool.GetComponent<ConsumableResourceManager>().GetSlot(mana);

            Tap(KeyCode.I);
            Assert.False(slot.infinite);
            DevKeysOn();
            Tap(KeyCode.I);
            Assert.True(slot.infinite);
            // The change is also logged with the resource name and the new value.
            Assert.Contains("Set resource Mana to infinite True", Log);
        }

        // J196: Free-fly.
        [Fact]
        public void FreeFlyDisablesTheListedBehavioursAndFliesAlongTheSteering()
        {
            Behaviour walk = new GameObject("Walker").AddComponent<Animator>();
            DeveloperFly fly = Spawn<DeveloperFly>("Player", f =>
            {
                f.steeringObject = new GameObject("Fly Camera").transform;
                // A 90° yaw turns the steering forward toward +x.
                f.steeringObject.rotation = Quaternion.Euler(0, 90, 0);
                f.flyAction = new InputAction("Fly", InputActionType.Button);
                f.forwardAxis = new InputAction("Forward");
                f.strafeAxis = new InputAction("Strafe");
                f.verticalAxis = new InputAction("Vertical");
                f.speedControlAcis = new InputAction("Speed");
                f.lookAxis = new InputAction("Look");
                f.speed = 6;
                f.disable = new[] { walk };
            });
            EngineLoop.Step(Dt);
            // Toggling before dev keys are on must not start flight.
            ToggleFlight(fly);
            Assert.False(fly.flying);

            DevKeysOn();
            ToggleFlight(fly);
            Assert.True(fly.flying);
            Assert.False(walk.enabled);
            fly.forwardAxis.SetValue(1f);
            fly.verticalAxis.SetValue(-1f);
            EngineLoop.Run(0.5f);
            // At speed 6 for 0.5 s, forward 1 moves 3 units along +x and vertical -1 moves 3 units
            // down.
            Near(new Vector3(3, -3, 0), fly.transform.position, 0.01f);
            ToggleFlight(fly);
            // Leaving flight re-enables the behaviours it disabled.
            Assert.True(walk.enabled);
        }

        // J197: Target lock.
        [Fact]
        public void LockKeyAnnouncesTheNearestTaggedTargetAndUnlockAnnouncesNone()
        {
            // Developer mode is switched on through the config file rather than the dev keys.
            ConfigFile(DeveloperConfig);
            var lockable = ScriptableObject.CreateInstance<HorseTag>();
            GameObject Target(string name, float x) => Spawn<CustomTag>(name, t =>
            {
                t.transform.position = new Vector3(x, 0, 0);
                t.tags = new[] { lockable };
            }).gameObject;

            Target("Far", -8);
            // Targets at x -8 and x 3 sit 8 and 3 units from the developer at the origin, so the
            // lock picks "Near".
            GameObject near = Target("Near", 3);
            var developer = Spawn<DeveloperLockTarget>("Developer", d => d.targetTag = lockable);
            var heard = new LockHeard();
            var here = new LockHeard();
            EventManager.RegisterListener(heard);
            // One listener is global and one is registered on the developer's object; both must
            // get the same events.
            EventManager.RegisterListener(here, developer.gameObject);
            EngineLoop.Step(Dt);

            // Keypad 2 locks and announces the nearest tagged target; Keypad 3 unlocks and
            // announces null.
            Tap(KeyCode.Keypad2);
            Assert.Equal(new[] { near.transform }, heard.Targets);
            Tap(KeyCode.Keypad3);
            Assert.Equal(new[] { near.transform, null }, heard.Targets);
            Assert.Equal(heard.Targets, here.Targets);
        }

        // J198: Gallop debug HUD.
        [Fact]
        public void GallopHudShowsSpeedAndProgressAsBarsAndText()
        {
            var hud = Spawn<GallopDebug>("Gallop Debug", g =>
            {
                foreach (string part in new[] { "speed", "progress", "rotation" })
                {
                    // Each readout gets a Text and an Image bar; the rotation pair is created but
                    // not asserted.
                    Set(g, part, Child(part, g.transform).gameObject.AddComponent<Text>());
                    Set(g, part + "Bar", Child(part + " Bar", g.transform).gameObject.AddComponent<Image>());
                }
            });

            hud.Target = 7;
            hud.Speed = 7;
            hud.Progress = 0.5f;
            // Speed equal to the target of 7 fills the speed bar to full scale, and the text shows
            // one decimal.
            Assert.Equal(Vector3.one, ((Image)Get(hud, "speedBar")).transform.localScale);
            Assert.Equal("7.0", ((Text)Get(hud, "speed")).text);
            Assert.Equal(new Vector3(0.5f, 1, 1), ((Image)Get(hud, "progressBar")).transform.localScale);
            // A progress of 0.5 scales the bar to half width, and the text uses the current
            // culture's one-decimal percent format.
            Assert.Equal(0.5f.ToString("P1"), ((Text)Get(hud, "progress")).text);
        }

        // J199: Key to UnityEvent.
        [Fact]
        public void KeyTriggerInvokesItsEventsAndDeveloperOnesNeedDevKeys()
        {
            var heard = new List<string>();
            KeyTrigger player = Trigger("t", true, heard), developer = Trigger("k", false, heard);
            EngineLoop.Step(Dt);

            player.keyTrigger.Press();
            // The developer trigger ignores the press while dev keys are off.
            developer.keyTrigger.Press();
            Assert.Equal(new[] { "t" }, heard);
            // The key is released before dev keys turn on, so the next press is a new press.
            developer.keyTrigger.Release();
            DevKeysOn();
            developer.keyTrigger.Press();
            Assert.Equal(new[] { "t", "k" }, heard);
        }

        // J200: Movement trail.
        [Fact]
        public void MovingObjectLeavesATrailThatFadesAfterItsDuration()
        {
            var tracer = Spawn<PositionTracer>("Horse", p => p.duration = 0.5f);
            // A first frame records the starting point at the origin.
            EngineLoop.Step(Dt);
            for (int frame = 1; frame <= 3; frame++)
            {
                tracer.transform.position = new Vector3(frame, 0, 0);
                EngineLoop.Step(Dt);
            }

            Vector3 one = Vector3.right, two = 2 * one, three = 3 * one;
            // One segment is drawn for each move between consecutive positions; zero-length lines
            // are filtered out.
            Assert.Equal(new[] { (Vector3.zero, one), (one, two), (two, three) }, Debug.lines.Where(l => l.start != l.end));
            // After the 0.5 s duration every segment has faded.
            EngineLoop.Run(0.5f);
            Assert.DoesNotContain(Debug.lines, l => l.start != l.end);
        }

        // A 5-wide gap across z 0 with a tagged trigger on each edge.
        private static JumpZone Gap(HorseTag jumpTrigger)
        {
            // The slabs span z -22.5 to -2.5 and 2.5 to 22.5 with tops at y 0, leaving the 5-wide
            // gap between them.
            Slab(new Vector3(0, 0, -12.5f), new Vector3(10, 1, 20));
            Slab(new Vector3(0, 0, 12.5f), new Vector3(10, 1, 20));
            return Spawn<JumpZone>("Gap", z =>
            {
                Transform Side(string name, float at)
                {
                    Transform side = Child(name, z.transform);
                    side.localPosition = new Vector3(0, 1, at);
                    // Each edge trigger is 4 wide, 2 tall and 1 deep, centred 1 unit up at z ∓3,
                    // just outside the gap.
                    side.localScale = new Vector3(4, 2, 1);
                    side.gameObject.AddComponent<BoxCollider>().isTrigger = true;
                    side.gameObject.AddComponent<CustomTag>().tags = new[] { jumpTrigger };
                    return side;
                }

                With(z, ("triggerA", Side("Near Edge", -3)), ("triggerB", Side("Far Edge", 3)));
            });
        }

        // J218: NPC gap jump.
        [Fact]
        public void NpcJumpsTheGapItFacesAndLandsWithItsAiBackOn()
        {
            var jumpTrigger = ScriptableObject.CreateInstance<HorseTag>();
            JumpZone zone = Gap(jumpTrigger);
            var heard = new List<string>();
            CharacterControllerJumps npc = Spawn<CharacterControllerJumps>("Goblin", j =>
            {
                j.transform.position = new Vector3(0, 1.08f, -7);
                j.gameObject.AddComponent<Stats>();
                // The jump speed is a fixed stat of 6; mid-jump the AI is switched off through the
                // ai field and the animator gets the Jump and Land parameters.
                With(j, ("mecanimJump", "Jump"), ("mecanimLand", "Land"), ("minimumJumpTime", 0.2f), ("jumpSpeedStat", Fixed(6)),
                    ("animator", j.gameObject.AddComponent<Animator>()), ("ai", j.gameObject.AddComponent<FlowScriptController>()), ("heightFactor", 0.25f));
                Heard(j, "onJump", heard);
                Heard(j, "onLand", heard);
                // AutoJump reacts to triggers carrying jumpTrigger, the same tag placed on both
                // gap edges.
                Set(j.gameObject.AddComponent<AutoJump>(), "triggerTag", jumpTrigger);
            });
            var ai = npc.GetComponent<FlowScriptController>();
            var animator = npc.GetComponent<Animator>();
            float peak = 0;
            // Runs for at most three seconds, stopping once both the jump and the landing have
            // been heard.
            for (int frame = 0; frame < 180 && heard.Count < 2; frame++)
            {
                if (ai.enabled)
                {
                    // Stands in for the AI walking forward at 3 units per second, and is only
                    // applied while the AI is enabled.
                    npc.GetComponent<CharacterMover>().AddMove(new Vector3(0, 0, 3 * Dt));
                }

                EngineLoop.Step(Dt);
                peak = Mathf.Max(peak, npc.transform.position.y);
                // Between the jump and the landing the AI must stay disabled and the Jump
                // parameter set.
                Assert.True(heard.Count != 1 || (!ai.enabled && animator.GetBool("Jump")), "the AI runs in mid-jump");
            }

            Assert.Equal(new[] { "onJump", "onLand" }, heard);
            Assert.True(ai.enabled && animator.GetBool("Land"));
            // The peak rises between 1.4 and 2.1 above the starting height of 1.08.
            Assert.InRange(peak, 1.08f + 1.4f, 1.08f + 2.1f);
            // The landing is just past the far edge at z 2.5.
            Assert.InRange(npc.transform.position.z, 2.5f, 4);
            // Asking for a jump from a transform that is neither edge trigger throws, and the
            // message names the zone.
            Exception refused = Assert.Throws<Exception>(() => zone.GetJumpTo(zone.transform));
            Assert.StartsWith("From did not match any trigger! Gap", refused.Message);
        }
    }
}
