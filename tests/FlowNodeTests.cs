using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ParadoxNotion.FlowCanvas.Module.Nodes.FlowControllers;
using Assets.ParadoxNotion.FlowCanvas.Module.Nodes.Simplex.Implemented_Nodes;
using Assets.Scripts.Application;
using Assets.Scripts.Environment.Territories;
using Assets.Scripts.Environment.Territories.Character;
using Assets.Scripts.Environment.Waypoints;
using Assets.Scripts.Flow;
using Assets.Scripts.Flow.Character;
using Assets.Scripts.Flow.Character.Attacking;
using Assets.Scripts.Flow.Character.Locomotion;
using Assets.Scripts.Flow.Character.Maneuvers;
using Assets.Scripts.Flow.Character.Territories;
using Assets.Scripts.Flow.Character.Vitals;
using Assets.Scripts.Flow.Environment.Events;
using Assets.Scripts.Flow.Tutorial;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.SpellsAI;
using Assets.Scripts.Spells.SubSpells;
using Assets.Scripts.Spells.Tuples;
using Assets.Scripts.StatLoading;
using Assets.Scripts.UGUI.PlayerHUD;
using FlowCanvas;
using FlowCanvas.Nodes;
using Pathfinding;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FlowNodeTests : EngineTest
    {
        private const float Dt = 1 / 60f;

        // The level's global object: stray parent, requirements and the audio manager.
        public FlowNodeTests()
        {
            UnityEngine.Random.InitState(7);
            Spawn<GlobalParent>("Global Parent");
            Spawn<AudioClipManager>("Global", m =>
            {
                m.globalClipSettings = new GlobalClipSettings[0];
                m.gameObject.AddComponent<GlobalRequirements>().checkForErrors = false;
            });
            EngineLoop.Step(Dt);
        }

        // Stands for the rest of a level's graph: "Out" fires when the test says so, "In" notes the time and what "Value" carries.
        private sealed class Probe : FlowNode
        {
            public readonly List<object> Heard = new List<object>();
            public readonly List<float> Times = new List<float>();
            private FlowOutput output;

            protected override void RegisterPorts()
            {
                output = AddFlowOutput("Out");
                ValueInput<object> value = AddValueInput<object>("Value");
                AddFlowInput("In", f =>
                {
                    Heard.Add(value.value);
                    Times.Add(Time.time);
                });
            }

            public void Fire() => output.Call(new Flow(1));
        }

        // A level's graph on an object: the wired nodes, run by a FlowScriptController (started now, or when the object wakes).
        private static FlowScriptController Graph(GameObject on, params FlowNode[] nodes)
        {
            var graph = ScriptableObject.CreateInstance<FlowScript>();
            foreach (FlowNode node in nodes)
            {
                graph.AddNode(node);
            }

            var controller = on.AddComponent<FlowScriptController>();
            controller.enabled = false;
            controller.graph = graph;
            controller.enabled = true;
            return controller;
        }

        private static object Out(FlowNode node, string port = "Value") => ((ValueOutput)node.GetOutputPort(port)).objectValue;

        private static BoxCollider Box(string name, Vector3 centre, Vector3 size)
        {
            var box = new GameObject(name).AddComponent<BoxCollider>();
            box.transform.position = centre;
            box.size = size;
            return box;
        }

        // J162: an instant cast at a point fires the spell at it, begins and ends in the one call, then cools down.
        [Fact]
        public void InstantCastFiresAtThePointAndEndsInTheSameCall()
        {
            GameObject ray = EngineLoop.CreatePrefab("Ray");
            ray.AddComponent<Animator>();
            ray.AddComponent<LineRenderer>().positionCount = 2;
            var remote = ScriptableObject.CreateInstance<RemoteCast>();
            remote.rayPrefab = ray;
            remote.properties.range = 20;
            remote.properties.cooldown = 2;
            remote.properties.castBeginAudio = new ClipTuple();
            var fire = ScriptableObject.CreateInstance<Element>();
            fire.elementName = "Fire";
            fire.solo = new PrimarySlot { subSpell = remote };
            var none = ScriptableObject.CreateInstance<Element>();
            none.elementName = "Null";
            none.solo = new PrimarySlot { subSpell = ScriptableObject.CreateInstance<NullSpell>() };
            none.secondary = new SecondarySlot
            {
                subSpell = ScriptableObject.CreateInstance<NullSpell>(),
                caster = ScriptableObject.CreateInstance<AutoSpellCaster>()
            };
            var binding = Set(ScriptableObject.CreateInstance<SpellBinding>(), "id", 0);
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            var target = new Vector3(3, 1.5f, 5);
            new GameObject("Dummy").AddComponent<SphereCollider>().transform.position = target;

            var trigger = new Probe();
            var cast = new CastAtPosition();
            FlowScript.Connect(trigger, "Out", cast, "In");
            Magic magic = null;
            Fighter("Mage", c =>
            {
                var resources = c.GetComponent<ConsumableResourceManager>();
                resources.resources = resources.resources
                    .Append(new ResourceSlot { resource = mana, startingAmountStat = Fixed(100), maxAmountStat = Fixed(100) }).ToArray();
                Transform hand = Child("Hand", c.transform);
                hand.position = new Vector3(0, 1.5f, 1);
                magic = c.gameObject.AddComponent<Magic>();
                Set(magic, "spellSourcePosition", hand);
                Set(magic, "resource", mana);
                c.gameObject.AddComponent<SpellAI>().spells = new[] { new SpellTuple(fire, none, binding) };
                FlowScript.SetInput(cast, "magic", magic);
                FlowScript.SetInput(cast, "target", target);
                FlowScript.SetInput(cast, "binding", binding);
                Graph(c.gameObject, trigger, cast);
            });
            EngineLoop.Step(Dt);
            var heard = new List<string>();
            magic.OnSpellCast += (spell, b) => heard.Add("cast " + b.Id);
            magic.OnSpellEnded += (spell, b) => heard.Add("ended " + b.Id);

            trigger.Fire();
            Assert.Equal(new[] { "cast 0", "ended 0" }, heard);
            Spell built = magic.Spells.Single();
            Assert.False(built.Primary.subSpell.IsActive());
            Near(new Vector3(2.7f, 1.5f, 4.6f), ((LineRenderer)Get(built.Primary.subSpell, "rayLine")).GetPosition(1));

            EngineLoop.Run(1);
            trigger.Fire();
            Assert.Equal(2, heard.Count);
            EngineLoop.Run(1.1f);
            trigger.Fire();
            Assert.Equal(4, heard.Count);
        }

        // J164 (with J163 read through it): the Player output is null until the loader spawns the player, then feeds its chest aim point.
        [Fact]
        public void PlayerOutputIsNullUntilTheLoaderSpawnsThePlayer()
        {
            GameObject prefab = EngineLoop.CreatePrefab("Player");
            var health = ScriptableObject.CreateInstance<ConsumableResource>();
            prefab.AddComponent<Stats>();
            prefab.AddComponent<ConsumableResourceManager>().resources = new[]
            {
                new ResourceSlot { resource = health, startingAmountStat = Fixed(100), maxAmountStat = Fixed(100) }
            };
            var body = prefab.AddComponent<Character>();
            body.healthResourceId = health;
            body.invincibilityAfterStruckStat = Fixed(0);
            prefab.AddComponent<PlayerLoadedEventCaller>();
            Transform chest = Child("Chest", prefab.transform);
            chest.localPosition = new Vector3(0, 1.5f, 0.4f);
            chest.gameObject.AddComponent<AimTarget>();

            var player = new GetPlayer();
            var aim = new GetAimTarget();
            FlowScript.Connect(player, "Player", aim, "target");
            Graph(new GameObject("Director"), player, aim);
            Assert.Null(Out(player, "Player"));

            Spawn<PlayerLoader>("Player Loader", l =>
            {
                l.transform.position = new Vector3(4, 0, 2);
                Set(l, "prefab", prefab);
            });
            EngineLoop.Step(Dt);
            var spawned = (GameObject)Out(player, "Player");
            Assert.NotNull(spawned);
            Assert.NotSame(prefab, spawned);
            Assert.NotNull(spawned.GetComponent<PlayerLoadedEventCaller>());
            Near(new Vector3(4, 0, 2), spawned.transform.position);
            Near(new Vector3(4, 1.5f, 2.4f), (Vector3)Out(aim));
        }

        // J165: a character whose graph calls the forward move every frame at speed 3 walks 3 u/s along its facing.
        [Fact]
        public void ForwardMoveEveryFrameWalksAtItsSpeedPerSecond()
        {
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
            CharacterMover mover = Spawn<CharacterMover>("Grunt", m =>
            {
                m.transform.position = new Vector3(0, 1.08f, 0);
                m.transform.rotation = Quaternion.Euler(0, 90, 0);
                var update = new UpdateEvent();
                var move = new CharacterMoverMovement();
                FlowScript.Connect(update, "Out", move, "In");
                FlowScript.SetInput(move, "mover", m);
                FlowScript.SetInput(move, "speed", 3f);
                Graph(m.gameObject, update, move);
            });
            EngineLoop.Run(0.1f);
            Vector3 start = mover.transform.position;

            EngineLoop.Run(1);
            Near(start + new Vector3(3, 0, 0), mover.transform.position, 0.02f);
        }

        // J166: turning toward a point 90 degrees right at 180 deg/s reaches the close angle in about 0.5 s, then the flow goes on.
        [Fact]
        public void RotateTowardsTurnsAtItsRateThenFinishes()
        {
            var sentry = new GameObject("Sentry");
            var trigger = new Probe();
            var turn = new RotateTowards();
            var done = new Probe();
            FlowScript.Connect(trigger, "Out", turn, "In");
            FlowScript.Connect(turn, "Finish", done, "In");
            FlowScript.SetInput(turn, "self", sentry.transform);
            FlowScript.SetInput(turn, "target", new Vector3(10, 0, 0));
            FlowScript.SetInput(turn, "speed", 180f);
            FlowScript.SetInput(turn, "closeAngle", 1f);
            Graph(sentry, trigger, turn, done);
            EngineLoop.Step(Dt);

            trigger.Fire();
            float start = Time.time;
            EngineLoop.Run(0.4f);
            Assert.Empty(done.Times);
            Assert.InRange(sentry.transform.eulerAngles.y, 60, 80);
            EngineLoop.Run(0.2f);
            Assert.Single(done.Times);
            Assert.InRange(done.Times[0] - start, 0.45f, 0.55f);
            Assert.Equal(90, sentry.transform.eulerAngles.y, 0);
        }

        // J166: the direct turn takes the shorter way and stops on the target; the spring overshoots until its velocity is reset.
        [Fact]
        public void DirectTurnStopsOnTheTargetWhileTheSpringOvershoots()
        {
            var left = new GameObject("Direct");
            var right = new GameObject("Spring");
            var update = new UpdateEvent();
            var direct = new DirectSteeringRotation();
            var spring = new SteeringRotation();
            var reset = new Probe();
            FlowScript.Connect(update, "Out", direct, "In");
            FlowScript.Connect(update, "Out", spring, "In");
            FlowScript.Connect(reset, "Out", spring, "Reset Velocity");
            FlowScript.SetInput(direct, "self", left.transform);
            FlowScript.SetInput(direct, "target", new Vector3(-10, 0, 0));
            FlowScript.SetInput(direct, "rotationSpeed", 90f);
            FlowScript.SetInput(spring, "self", right.transform);
            FlowScript.SetInput(spring, "target", new Vector3(10, 0, 0));
            FlowScript.SetInput(spring, "rotationSpeed", 1f);
            FlowScript.SetInput(spring, "reactionSpeed", 20f);
            FlowScript.SetInput(spring, "reactionDamp", 1f);
            Graph(new GameObject("Brain"), update, direct, spring, reset);

            EngineLoop.Run(0.5f);
            Assert.Equal(315, left.transform.eulerAngles.y, 0);
            float most = 0;
            for (int frame = 0; frame < 120; frame++)
            {
                EngineLoop.Step(Dt);
                most = Mathf.Max(most, right.transform.eulerAngles.y);
            }

            Assert.Equal(270, left.transform.eulerAngles.y, 3);
            Assert.True(most > 95, $"the spring peaked at {most}");

            float before = right.transform.eulerAngles.y;
            EngineLoop.Step(Dt);
            float swing = Mathf.Abs(Mathf.DeltaAngle(before, right.transform.eulerAngles.y));
            reset.Fire();
            before = right.transform.eulerAngles.y;
            EngineLoop.Step(Dt);
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(before, right.transform.eulerAngles.y)) < swing / 4);
        }

        // J167: a wander point is a random reachable ground point within the radius, lifted 0.5 above the ground.
        [Fact]
        public void WanderPointIsAReachableGroundPointWithinTheRadius()
        {
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
            Spawn<AstarPath>("A*");
            var start = new Vector3(2, 1, 3);
            var ask = new Probe();
            var wander = new ChooseWanderPoint();
            FlowScript.Connect(ask, "Out", wander, "In");
            FlowScript.SetInput(wander, "startPoint", start);
            FlowScript.SetInput(wander, "radius", 10f);
            FlowScript.SetInput(wander, "headHeight", 1f);
            FlowScript.SetInput(wander, "headRadius", 0.3f);
            FlowScript.SetInput(wander, "worldLayerMask", (LayerMask)1);
            FlowScript.SetInput(wander, "maxStepHeight", 1.5f);
            Graph(new GameObject("Deer"), ask, wander);

            var points = new List<Vector3>();
            for (int i = 0; i < 5; i++)
            {
                ask.Fire();
                points.Add((Vector3)Out(wander));
            }

            Assert.Equal(5, points.Distinct().Count());
            Assert.All(points, p => Assert.InRange(new Vector2(p.x - start.x, p.z - start.z).magnitude, 0.01f, 10));
            Assert.All(points, p => Assert.Equal(0.5f, p.y, 3));
            Assert.DoesNotContain("Unable to find wander point!", Log);
        }

        // J167: points behind a wall are refused; with no navigation graph no point is found, and the start comes back.
        [Fact]
        public void WanderPointsStayOnTheNearSideOfWallsAndAFailedSearchReturnsTheStart()
        {
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
            Box("Wall", new Vector3(0, 2, 2), new Vector3(40, 4, 0.5f));
            AstarPath astar = Spawn<AstarPath>("A*");
            var start = new Vector3(0, 1, 0);
            var ask = new Probe();
            var wander = new ChooseWanderPoint();
            FlowScript.Connect(ask, "Out", wander, "In");
            FlowScript.SetInput(wander, "startPoint", start);
            FlowScript.SetInput(wander, "radius", 10f);
            FlowScript.SetInput(wander, "headHeight", 1f);
            FlowScript.SetInput(wander, "headRadius", 0.3f);
            FlowScript.SetInput(wander, "worldLayerMask", (LayerMask)1);
            FlowScript.SetInput(wander, "maxStepHeight", 1.5f);
            Graph(new GameObject("Deer"), ask, wander);

            for (int i = 0; i < 10; i++)
            {
                ask.Fire();
                Assert.True(((Vector3)Out(wander)).z < 1.75f);
            }

            UnityEngine.Object.Destroy(astar.gameObject);
            EngineLoop.Step(Dt);
            ask.Fire();
            Assert.Equal(start, (Vector3)Out(wander));
            Assert.Contains("Unable to find wander point!", Log);
        }

        // J168: a target running 4 u/s on the flat, matched with multiplier 1.5, gives a speed of 6 (its climb does not count).
        [Fact]
        public void MatchedSpeedIsTheTargetsFlatSpeedTimesTheMultiplier()
        {
            var deer = Spawn<MotionAnalyzer>("Deer", a => Set(a, "samplePeriod", 0.25f));
            var update = new UpdateEvent();
            var match = new MatchTargetSpeed();
            FlowScript.Connect(update, "Out", match, "In");
            FlowScript.SetInput(match, "target", deer.gameObject);
            FlowScript.SetInput(match, "multiplier", 1.5f);
            Graph(new GameObject("Wolf"), update, match);

            for (int frame = 0; frame < 40; frame++)
            {
                deer.transform.position += new Vector3(0, 2, 4) * Dt;
                EngineLoop.Step(Dt);
            }

            Assert.Equal(6, (float)Out(match), 2);
        }

        // J169: a guard on its way keeps heading for waypoint A; once within reach it stays there for A's wait time, then gets B.
        [Fact]
        public void PatrolWaitsAtTheWaypointThenHeadsForTheNext()
        {
            Waypoint a = null, b = null;
            Spawn<WaypointRoute>("Route", r =>
            {
                a = Child("A", r.transform).gameObject.AddComponent<Waypoint>();
                Set(a, "waitTime", 2f);
                b = Child("B", r.transform).gameObject.AddComponent<Waypoint>();
                b.transform.position = new Vector3(10, 0, 0);
            });
            var update = new UpdateEvent();
            var patrol = new NavigateWaypoints();
            var heading = new Probe();
            FlowScript.Connect(update, "Out", patrol, "In");
            FlowScript.Connect(patrol, "Out", heading, "In");
            FlowScript.Connect(patrol, "Value", heading, "Value");
            FlowScript.SetInput(patrol, "current", a);
            FlowScript.SetInput(patrol, "position", new Vector3(0, 0, 3));
            FlowScript.SetInput(patrol, "closeEnoughDistance", 1f);
            FlowScript.SetInput(patrol, "forward", true);
            Graph(new GameObject("Guard"), update, patrol, heading);

            EngineLoop.Run(3);
            Assert.All(heading.Heard, w => Assert.Same(a, w));

            FlowScript.SetInput(patrol, "position", new Vector3(0.5f, 0, 0));
            heading.Heard.Clear();
            heading.Times.Clear();
            EngineLoop.Step(Dt);
            float arrived = Time.time;
            EngineLoop.Run(2.1f);
            int next = heading.Heard.IndexOf(b);
            Assert.True(next > 0, "B never came");
            Assert.InRange(heading.Times[next] - arrived, 2, 2.05f);
            Assert.All(heading.Heard.Take(next), w => Assert.Same(a, w));
        }

        // J170: once the path around a wall is ready, the node returns its next corner, and the one after when the seeker is there.
        [Fact]
        public void SeekerFollowsThePathCornersAroundAWall()
        {
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
            Box("Wall", new Vector3(0, 1.5f, 5), new Vector3(6, 3, 0.5f));
            Spawn<AstarPath>("A*");
            Seeker seeker = Spawn<Seeker>("Hound");
            var update = new UpdateEvent();
            var seek = new PathfindingSeek();
            FlowScript.Connect(update, "Out", seek, "In");
            FlowScript.SetInput(seek, "seeker", seeker);
            FlowScript.SetInput(seek, "current", new Vector3(0, 1, 0));
            FlowScript.SetInput(seek, "target", new Vector3(0, 1, 10));
            FlowScript.SetInput(seek, "searchInterval", 1f);
            FlowScript.SetInput(seek, "closeEnoughDistance", 0.5f);
            FlowScript.SetInput(seek, "constrainEndToNode", false);
            Graph(seeker.gameObject, update, seek);

            EngineLoop.Run(3 * Dt);
            Near(new Vector3(-3.5f, 1, 4.25f), (Vector3)Out(seek));

            FlowScript.SetInput(seek, "current", new Vector3(-3.4f, 1, 4));
            EngineLoop.Step(Dt);
            Near(new Vector3(-3.5f, 1, 5.75f), (Vector3)Out(seek));

            FlowScript.SetInput(seek, "current", new Vector3(-3.5f, 1, 5.6f));
            EngineLoop.Step(Dt);
            Near(new Vector3(0, 1, 10), (Vector3)Out(seek));
            Assert.DoesNotContain(Log, line => line.StartsWith("Pathing error"));
        }

        // J170: a new path is asked for at most once per search interval, and a failed path is logged.
        [Fact]
        public void PathIsAskedAtMostOncePerIntervalAndAFailedPathIsLogged()
        {
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
            AstarPath astar = Spawn<AstarPath>("A*");
            Seeker seeker = Spawn<Seeker>("Hound");
            var update = new UpdateEvent();
            var seek = new PathfindingSeek();
            FlowScript.Connect(update, "Out", seek, "In");
            FlowScript.SetInput(seek, "seeker", seeker);
            FlowScript.SetInput(seek, "current", new Vector3(0, 1, 0));
            FlowScript.SetInput(seek, "target", new Vector3(0, 1, 10));
            FlowScript.SetInput(seek, "searchInterval", 1f);
            FlowScript.SetInput(seek, "closeEnoughDistance", 0.5f);
            FlowScript.SetInput(seek, "constrainEndToNode", true);
            Graph(seeker.gameObject, update, seek);
            EngineLoop.Run(3 * Dt);
            Near(new Vector3(0, 0, 10), (Vector3)Out(seek));

            FlowScript.SetInput(seek, "target", new Vector3(8, 1, 0));
            EngineLoop.Run(0.5f);
            Near(new Vector3(0, 0, 10), (Vector3)Out(seek));
            EngineLoop.Run(0.6f);
            Near(new Vector3(8, 0, 0), (Vector3)Out(seek));

            UnityEngine.Object.Destroy(astar.gameObject);
            EngineLoop.Run(1.1f);
            Assert.Contains("Pathing error: ABPath failed, 0 points", Log);
            Near(new Vector3(8, 0, 0), (Vector3)Out(seek));
        }

        // J171: the sound node plays the clip in 3D through the audio manager on the object it is bound to.
        [Fact]
        public void SoundNodePlaysTheClipOnTheBoundObject()
        {
            var enemy = new GameObject("Troll");
            AudioClip roar = AudioClip.Create("roar", 2000, 1, 1000, false);
            var trigger = new Probe();
            var play = new PlayAudio();
            FlowScript.Connect(trigger, "Out", play, "In");
            FlowScript.SetInput(play, "bind", enemy);
            FlowScript.SetInput(play, "clip", roar);
            FlowScript.SetInput(play, "settings", new AProps { Volume = 1, PanLevel = 1 });
            Graph(enemy, trigger, play);

            trigger.Fire();
            AudioSource source = enemy.GetComponent<AudioSource>();
            Assert.Same(roar, source.clip);
            Assert.True(source.isPlaying);
        }

        // J172: a player invading the resident's territory fires "Invaded" with the player as Cause; leaving fires "Exited".
        [Fact]
        public void TerritoryNodeReportsInvasionAndExitWithTheCause()
        {
            TerritoryBounder bounds = Spawn<TerritoryBounder>("Bounds", t =>
            {
                Transform area = Child("Area", t.transform);
                area.gameObject.AddComponent<SphereCollider>().isTrigger = true;
                area.GetComponent<SphereCollider>().radius = 5;
                Set(area.gameObject.AddComponent<TerritoryBound>(), "filter", CharacterFilter.Player);
            });
            Territory territory = Spawn<Territory>("Den", t =>
            {
                Set(t, "alertBounder", bounds);
                Set(t, "forgetBounder", bounds);
            });
            var events = new TerritoryFlowEvents();
            var invaded = new Probe();
            var exited = new Probe();
            FlowScript.Connect(events, "Invaded", invaded, "In");
            FlowScript.Connect(events, "Cause", invaded, "Value");
            FlowScript.Connect(events, "Exited", exited, "In");
            FlowScript.Connect(events, "Cause", exited, "Value");
            TerritoryResident wolf = Spawn<TerritoryResident>("Wolf", r => Graph(r.gameObject, events, invaded, exited));
            territory.RegisterResident(wolf.gameObject);
            CharacterHitBox player = Fighter("Player", c =>
            {
                c.transform.position = new Vector3(10, 0, 0);
                c.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            });
            EngineLoop.Run(0.1f);

            player.transform.parent.position = new Vector3(3, 0, 0);
            EngineLoop.Run(0.1f);
            Assert.Equal(new object[] { player.gameObject }, invaded.Heard);
            Assert.Empty(exited.Heard);

            player.transform.parent.position = new Vector3(10, 0, 0);
            EngineLoop.Run(0.1f);
            Assert.Equal(new object[] { player.gameObject }, exited.Heard);
        }

        // J173: a watcher with a 60 degree cone and radius 15 sees the player 10 u ahead, but not itself.
        [Fact]
        public void VisionConeSeesThePlayerAheadButNotItself()
        {
            var watcher = new GameObject("Watcher") { layer = 8 };
            watcher.AddComponent<SphereCollider>();
            var player = new GameObject("Player") { layer = 8 };
            player.AddComponent<CapsuleCollider>();
            player.transform.position = new Vector3(0, 1, 10);
            var look = new Probe();
            var sense = new VisualSense();
            FlowScript.Connect(look, "Out", sense, "In");
            FlowScript.SetInput(sense, "self", watcher);
            FlowScript.SetInput(sense, "position", new Vector3(0, 1.5f, 0));
            FlowScript.SetInput(sense, "forward", Vector3.forward);
            FlowScript.SetInput(sense, "radius", 15f);
            FlowScript.SetInput(sense, "angle", 60f);
            FlowScript.SetInput(sense, "targetLayers", (LayerMask)(1 << 8));
            FlowScript.SetInput(sense, "blockingLayers", (LayerMask)1);
            Graph(watcher, look, sense);

            look.Fire();
            Assert.Equal(new[] { player }, (GameObject[])Out(sense));
        }

        // J173: a low wall hides the feet but not a chest marker; a tall wall, or standing outside the cone, hides the player.
        [Fact]
        public void VisionConeIsBlockedByWallsAndEndsAtItsAngle()
        {
            var watcher = new GameObject("Watcher");
            var player = new GameObject("Player") { layer = 8 };
            player.AddComponent<CapsuleCollider>();
            player.transform.position = new Vector3(0, 0, 10);
            Child("Chest", player.transform).gameObject.AddComponent<AimTarget>().transform.localPosition = new Vector3(0, 1.5f, 0);
            var look = new Probe();
            var sense = new VisualSense();
            FlowScript.Connect(look, "Out", sense, "In");
            FlowScript.SetInput(sense, "self", watcher);
            FlowScript.SetInput(sense, "position", new Vector3(0, 1.5f, 0));
            FlowScript.SetInput(sense, "forward", Vector3.forward);
            FlowScript.SetInput(sense, "radius", 15f);
            FlowScript.SetInput(sense, "angle", 60f);
            FlowScript.SetInput(sense, "targetLayers", (LayerMask)(1 << 8));
            FlowScript.SetInput(sense, "blockingLayers", (LayerMask)1);
            Graph(watcher, look, sense);
            GameObject[] Seen()
            {
                look.Fire();
                return (GameObject[])Out(sense);
            }

            BoxCollider wall = Box("Low Wall", new Vector3(0, 0.5f, 5), new Vector3(4, 1, 0.5f));
            Assert.Equal(new[] { player }, Seen());
            wall.size = new Vector3(4, 4, 0.5f);
            Assert.Empty(Seen());
            wall.enabled = false;
            player.transform.position = new Vector3(9, 0, 4);
            Assert.Empty(Seen());
            player.transform.position = new Vector3(7, 0, 6);
            Assert.Equal(new[] { player }, Seen());
        }

        // J174: a struck enemy fires damaged (Cause = player), stunned and interrupted; a killing blow fires killed.
        [Fact]
        public void StruckEnemyFiresItsVitalsEventsWithTheCause()
        {
            var damaged = new Probe();
            var killed = new Probe();
            var stunned = new Probe();
            var interrupted = new Probe();
            var onDamaged = new DamagedEvent();
            var onKilled = new KilledEvent();
            var onStunned = new StunnedEvent();
            var onInterrupt = new AttackInterruptEvent();
            FlowScript.Connect(onDamaged, "Out", damaged, "In");
            FlowScript.Connect(onDamaged, "Cause", damaged, "Value");
            FlowScript.Connect(onKilled, "Out", killed, "In");
            FlowScript.Connect(onKilled, "Cause", killed, "Value");
            FlowScript.Connect(onStunned, "Out", stunned, "In");
            FlowScript.Connect(onInterrupt, "Out", interrupted, "In");
            CharacterHitBox enemy = Fighter("Goblin", c =>
            {
                c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                Stunning stun = c.gameObject.AddComponent<Stunning>();
                Set(stun, "minPercentage", Fixed(0));
                Set(stun, "maxPercentage", Fixed(1));
                Set(stun, "minChance", Fixed(1));
                Set(stun, "maxChance", Fixed(1));
                Set(stun, "durationStat", Fixed(1));
                Set(c.gameObject.AddComponent<AttackInterrupts>(), "interruptCases", new[]
                {
                    new InterruptCase { MinDamageToInterrupt = Fixed(5), DamageType = DamageType.GetDefaultType() }
                });
                Graph(c.gameObject, onDamaged, onKilled, onStunned, onInterrupt, damaged, killed, stunned, interrupted);
            });
            var player = new GameObject("Player");
            EngineLoop.Run(0.3f);
            StrikeInfo Blow(int damage) =>
                new StrikeInfo(player, CharacterFilter.Enemies, damage, Vector3.zero, Vector3.back, DamageType.GetDefaultType(), 0, 0);

            Assert.True(enemy.Strike(Blow(10)));
            Assert.Equal(new object[] { player }, damaged.Heard);
            Assert.Single(stunned.Heard);
            Assert.Single(interrupted.Heard);
            Assert.Empty(killed.Heard);

            Assert.True(enemy.Strike(Blow(200)));
            Assert.Equal(new object[] { player }, killed.Heard);
            Assert.Single(damaged.Heard);
        }

        // J175: a player through a trigger fires Enter (Other = player), Stay, Exit, and Occupied then Unoccupied once.
        [Fact]
        public void PlayerThroughATriggerFiresEnterStayExitAndOccupation()
        {
            var events = new TriggerEvents();
            var occupation = new CharacterTriggerOccupationEvents();
            var entered = new Probe();
            var stayed = new Probe();
            var exited = new Probe();
            var occupied = new Probe();
            var vacated = new Probe();
            FlowScript.Connect(events, "Enter", entered, "In");
            FlowScript.Connect(events, "Other", entered, "Value");
            FlowScript.Connect(events, "Stay", stayed, "In");
            FlowScript.Connect(events, "Exit", exited, "In");
            FlowScript.Connect(events, "Other", exited, "Value");
            FlowScript.Connect(occupation, "Occupied", occupied, "In");
            FlowScript.Connect(occupation, "Other", occupied, "Value");
            FlowScript.Connect(occupation, "Unoccupied", vacated, "In");
            FlowScript.SetInput(events, "Filter", CharacterFilter.Player);
            FlowScript.SetInput(occupation, "Filter", CharacterFilter.Player);
            Spawn<BoxCollider>("Gate", g =>
            {
                g.isTrigger = true;
                g.size = new Vector3(4, 4, 4);
                Graph(g.gameObject, events, occupation, entered, stayed, exited, occupied, vacated);
            });
            CharacterHitBox player = Fighter("Player", c =>
            {
                c.transform.position = new Vector3(10, 0, 0);
                c.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            });
            EngineLoop.Run(0.1f);

            player.transform.parent.position = Vector3.zero;
            EngineLoop.Run(0.1f);
            Assert.Equal(new object[] { player.gameObject }, entered.Heard);
            Assert.Equal(new object[] { player.gameObject }, occupied.Heard);
            Assert.InRange(stayed.Heard.Count, 3, 5);

            player.transform.parent.position = new Vector3(10, 0, 0);
            EngineLoop.Run(0.1f);
            Assert.Equal(new object[] { player.gameObject }, exited.Heard);
            Assert.Single(vacated.Heard);
        }

        // J175: the filter drops an enemy, and the occupation stays taken until the last of two players has left.
        [Fact]
        public void TriggerFilterDropsEnemiesAndOccupationLastsUntilTheLastPlayerLeaves()
        {
            var events = new TriggerEvents();
            var occupation = new CharacterTriggerOccupationEvents();
            var entered = new Probe();
            var occupied = new Probe();
            var vacated = new Probe();
            FlowScript.Connect(events, "Enter", entered, "In");
            FlowScript.Connect(occupation, "Occupied", occupied, "In");
            FlowScript.Connect(occupation, "Unoccupied", vacated, "In");
            FlowScript.SetInput(events, "Filter", CharacterFilter.Player);
            FlowScript.SetInput(occupation, "Filter", CharacterFilter.Player);
            Spawn<BoxCollider>("Gate", g =>
            {
                g.isTrigger = true;
                g.size = new Vector3(4, 4, 4);
                Graph(g.gameObject, events, occupation, entered, occupied, vacated);
            });
            Transform Walker(string name, CharacterTeam team) => Fighter(name, c =>
            {
                c.deffensiveTeams = new[] { team };
                c.transform.position = new Vector3(10, 0, 0);
                c.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            }).transform.parent;
            Transform goblin = Walker("Goblin", CharacterTeam.AI_ENEMY);
            Transform first = Walker("First", CharacterTeam.PLAYER);
            Transform second = Walker("Second", CharacterTeam.PLAYER);
            EngineLoop.Run(0.1f);

            goblin.position = Vector3.zero;
            EngineLoop.Run(0.1f);
            Assert.Empty(entered.Heard);
            Assert.Empty(occupied.Heard);

            first.position = Vector3.zero;
            EngineLoop.Run(0.1f);
            second.position = Vector3.zero;
            EngineLoop.Run(0.1f);
            first.position = new Vector3(10, 0, 0);
            EngineLoop.Run(0.1f);
            Assert.Equal(2, entered.Heard.Count);
            Assert.Single(occupied.Heard);
            Assert.Empty(vacated.Heard);

            second.position = new Vector3(10, 0, 0);
            EngineLoop.Run(0.1f);
            Assert.Single(vacated.Heard);
        }

        // A graph holding one shared-object node of the group, with probes on its "Value Changed" (Value and Sender).
        private static (SharedObject<GameObject> node, Probe setter, Probe value, Probe sender) Sharer(GameObject self, GameObject group, GameObject value)
        {
            var node = new SharedObject<GameObject>();
            var setter = new Probe();
            var heardValue = new Probe();
            var heardSender = new Probe();
            FlowScript.Connect(setter, "Out", node, "Set");
            FlowScript.Connect(node, "Value Changed", heardValue, "In");
            FlowScript.Connect(node, "Value", heardValue, "Value");
            FlowScript.Connect(node, "Value Changed", heardSender, "In");
            FlowScript.Connect(node, "Sender", heardSender, "Value");
            FlowScript.SetInput(node, "Self", self);
            FlowScript.SetInput(node, "Group Holder", group);
            FlowScript.SetInput(node, "Value", value);
            Graph(self, node, setter, heardValue, heardSender);
            return (node, setter, heardValue, heardSender);
        }

        // J176: "Set" in one graph fires "Value Changed" (value, sender) in every graph of the group, and at once in a late starter.
        [Fact]
        public void SharedValueReachesEveryGraphOfTheGroupAndLateStarters()
        {
            var camp = new GameObject("Camp");
            var intruder = new GameObject("Intruder");
            var guardA = new GameObject("Guard A");
            var guardB = new GameObject("Guard B");
            var a = Sharer(guardA, camp, intruder);
            var b = Sharer(guardB, camp, null);
            var elsewhere = Sharer(new GameObject("Guard Elsewhere"), new GameObject("Other Camp"), null);

            a.setter.Fire();
            Assert.Equal(new object[] { intruder }, a.value.Heard);
            Assert.Equal(new object[] { intruder }, b.value.Heard);
            Assert.Equal(new object[] { guardA }, b.sender.Heard);
            Assert.Empty(elsewhere.value.Heard);

            var late = Sharer(new GameObject("Guard C"), camp, null);
            Assert.Equal(new object[] { intruder }, late.value.Heard);
        }

        // J176: setting the value a node already holds tells nobody, until that node is reset.
        [Fact]
        public void UnchangedSharedValueIsNotResentUntilTheNodeIsReset()
        {
            var camp = new GameObject("Camp");
            var intruder = new GameObject("Intruder");
            var a = Sharer(new GameObject("Guard A"), camp, intruder);
            var b = Sharer(new GameObject("Guard B"), camp, null);
            var reset = new Probe();
            FlowScript.Connect(reset, "Out", a.node, "Reset");

            a.setter.Fire();
            a.setter.Fire();
            Assert.Single(b.value.Heard);

            reset.Fire();
            a.setter.Fire();
            Assert.Equal(new object[] { intruder, intruder }, b.value.Heard);
        }

        // J177: with the saved profile owning Fire and holding the spell (Fire, Null), the queries answer from it.
        [Fact]
        public void ProfileQueriesAnswerFromTheLoadedProfile()
        {
            PlayerProfile saved = PlayerProfileManager.Instance.CreateNewProfile("Tester", "");
            saved.AcquiredElements.Add("Fire");
            saved.SetSpell(0, new SpellNameTuple("Fire", "Null"));
            PlayerProfileManager.Instance.SaveProfilesToDisk();
            NewSession();

            Element Named(string name)
            {
                var element = ScriptableObject.CreateInstance<Element>();
                element.elementName = name;
                return element;
            }

            var ownsFire = new HasElement();
            var ownsIce = new HasElement();
            var castsFire = new HasElementInSpell();
            var castsIce = new HasElementInSpell();
            FlowScript.SetInput(ownsFire, "element", Named("Fire"));
            FlowScript.SetInput(ownsIce, "element", Named("Ice"));
            FlowScript.SetInput(castsFire, "element", Named("Fire"));
            FlowScript.SetInput(castsIce, "element", Named("Ice"));
            Graph(new GameObject("Tutorial"), ownsFire, ownsIce, castsFire, castsIce);

            Assert.Equal("Tester", PlayerProfileManager.Instance.CurrentProfile.Name);
            Assert.Equal(new object[] { true, false, true, false }, new[] { Out(ownsFire), Out(ownsIce), Out(castsFire), Out(castsIce) });
        }

        // J178: opening and closing the HUD menu fires "On Open" and "On Close"; a stopped graph hears nothing more.
        [Fact]
        public void HudMenuEventsFollowTheMenuWhileTheGraphRuns()
        {
            HudMenu menu = Spawn<HudMenu>("HUD Menu");
            var actions = new HudMenuActions();
            var opened = new Probe();
            var closed = new Probe();
            FlowScript.Connect(actions, "On Open", opened, "In");
            FlowScript.Connect(actions, "On Close", closed, "In");
            FlowScript.SetInput(actions, "Hud Menu", menu);
            FlowScriptController tutorial = Graph(new GameObject("Tutorial"), actions, opened, closed);
            void Tab()
            {
                Input.SetKey(KeyCode.Tab, true);
                EngineLoop.Step(Dt);
                Input.SetKey(KeyCode.Tab, false);
                EngineLoop.Step(Dt);
            }

            Tab();
            Assert.True(menu.State);
            Assert.Single(opened.Heard);
            Assert.Empty(closed.Heard);
            Tab();
            Assert.Single(closed.Heard);

            tutorial.enabled = false;
            Tab();
            Tab();
            Assert.Single(opened.Heard);
            Assert.Single(closed.Heard);
        }

        // J179: polling every second, the node fires "Exists" while the object is there and "Doesnt Exist" once it is destroyed.
        [Fact]
        public void ExistencePollFiresEachIntervalForTheObjectsState()
        {
            var chest = new GameObject("Chest");
            var poll = new ObjectExists();
            var there = new Probe();
            var gone = new Probe();
            FlowScript.Connect(poll, "Exists", there, "In");
            FlowScript.Connect(poll, "Doesnt Exist", gone, "In");
            FlowScript.SetInput(poll, "Update Interval", 1f);
            FlowScript.SetInput(poll, "Object", chest);
            Graph(new GameObject("Quest"), poll, there, gone);

            EngineLoop.Run(2.5f);
            Assert.Equal(2, there.Times.Count);
            Assert.InRange(there.Times[1] - there.Times[0], 0.99f, 1.05f);
            Assert.Empty(gone.Times);

            UnityEngine.Object.Destroy(chest);
            EngineLoop.Run(2);
            Assert.Equal(2, there.Times.Count);
            Assert.Equal(2, gone.Times.Count);
        }

        // J180: started with Time 3 and Interval 1, the wait fires "Interval" about every second and "End" at 3 s.
        [Fact]
        public void RepeatingWaitFiresEachIntervalThenEnds()
        {
            var start = new Probe();
            var wait = new WaitRepeating();
            var tick = new Probe();
            var end = new Probe();
            FlowScript.Connect(start, "Out", wait, "Start");
            FlowScript.Connect(wait, "Interval", tick, "In");
            FlowScript.Connect(wait, "End", end, "In");
            FlowScript.SetInput(wait, "Time", 3f);
            FlowScript.SetInput(wait, "Interval", 1f);
            Graph(new GameObject("Bell"), start, wait, tick, end);
            EngineLoop.Step(Dt);

            float started = Time.time;
            start.Fire();
            EngineLoop.Run(4);
            Assert.Equal(2, tick.Times.Count);
            Assert.InRange(tick.Times[0] - started, 1, 1.05f);
            Assert.InRange(tick.Times[1] - started, 2, 2.1f);
            Assert.Single(end.Times);
            Assert.InRange(end.Times[0] - started, 3, 3.05f);
        }

        // J180: starting a running wait warns and restarts it; "Reset" restarts it without a warning.
        [Fact]
        public void StartingARunningWaitWarnsWhileResetRestartsQuietly()
        {
            var start = new Probe();
            var reset = new Probe();
            var wait = new WaitRepeating();
            var end = new Probe();
            FlowScript.Connect(start, "Out", wait, "Start");
            FlowScript.Connect(reset, "Out", wait, "Reset");
            FlowScript.Connect(wait, "End", end, "In");
            FlowScript.SetInput(wait, "Time", 1f);
            FlowScript.SetInput(wait, "Interval", 5f);
            Graph(new GameObject("Bell"), start, reset, wait, end);
            const string warning = "WaitRepeating node was told to start but is already started. Try using the 'Reset' input instead.";

            start.Fire();
            EngineLoop.Run(0.5f);
            reset.Fire();
            Assert.DoesNotContain(warning, Log);
            EngineLoop.Run(0.5f);
            start.Fire();
            Assert.Contains(warning, Log);
            EngineLoop.Run(0.9f);
            Assert.Empty(end.Times);
            EngineLoop.Run(0.2f);
            Assert.Single(end.Times);
        }

        // J181: objects at 5, 1 and 3 u sorted ascending by distance come out 1, 3, 5.
        [Fact]
        public void SortByDistanceOrdersTheObjectsNearestFirst()
        {
            GameObject At(string name, float x)
            {
                var go = new GameObject(name);
                go.transform.position = new Vector3(x, 0, 0);
                return go;
            }

            GameObject five = At("Five", 5), one = At("One", 1), three = At("Three", 3);
            var trigger = new Probe();
            var sort = new SortDistance();
            FlowScript.Connect(trigger, "Out", sort, "In");
            FlowScript.SetInput(sort, "point", Vector3.zero);
            FlowScript.SetInput(sort, "gameObjects", new[] { five, one, three });
            FlowScript.SetInput(sort, "sortMode", SortMode.Ascending);
            Graph(new GameObject("Picker"), trigger, sort);

            trigger.Fire();
            Assert.Equal(new[] { one, three, five }, (GameObject[])Out(sort));
        }

        // J181: descending from an object's position reverses the order; an unknown mode throws.
        [Fact]
        public void SortFromAnObjectDescendsAndRefusesAnUnknownMode()
        {
            var objects = new[] { 2f, 9f, 4f }.Select(x =>
            {
                var go = new GameObject("At " + x);
                go.transform.position = new Vector3(0, 0, x);
                return go;
            }).ToArray();
            var origin = new GameObject("Origin");
            origin.transform.position = new Vector3(0, 0, 10);
            var trigger = new Probe();
            var sort = new SortDistanceObject();
            FlowScript.Connect(trigger, "Out", sort, "In");
            FlowScript.SetInput(sort, "point", origin);
            FlowScript.SetInput(sort, "gameObjects", objects);
            FlowScript.SetInput(sort, "sortMode", SortMode.Descending);
            Graph(new GameObject("Picker"), trigger, sort);

            trigger.Fire();
            Assert.Equal(new[] { objects[0], objects[2], objects[1] }, (GameObject[])Out(sort));

            FlowScript.SetInput(sort, "sortMode", (SortMode)7);
            Assert.Throws<ArgumentOutOfRangeException>(() => trigger.Fire());
        }
    }
}
