/*
 * Exercises a set of FlowCanvas nodes inside a running engine loop by building a small graph per
 * test, feeding the nodes inline inputs, and firing or hearing them through Probe nodes that stand
 * in for the rest of a level's graph. Each test wires its probes to the node first, then hands the
 * node to a FlowScriptController through Graph, and only then steps or runs the engine so the
 * graph starts with every connection in place. Results are read either from what a listener probe
 * recorded (values and Time.time per call) or straight from a node's value output through Out.
 * Time advances only through EngineLoop.Step and Run, so timings are asserted against Time.time
 * read before and after those calls.
 */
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
        /// <summary>
        /// One frame at 60 frames per second, about 0.0167 s; Run durations in the tests are
        /// multiples of whole frames of this length.
        /// </summary>
        private const float Dt = 1 / 60f;

        // The level's globals: stray parent, requirements and the audio manager.
        public FlowNodeTests()
        {
            // A fixed seed makes the random draws behind wander points, stun rolls and similar
            // choices repeat from run to run.
            UnityEngine.Random.InitState(7);
            Spawn<GlobalParent>("Global Parent");
            Spawn<AudioClipManager>("Global", m =>
            {
                m.globalClipSettings = new GlobalClipSettings[0];
                m.gameObject.AddComponent<GlobalRequirements>().checkForErrors = false;
            });
            // One step lets the globals spawned above run their start-up before any test builds
            // its graph.
            EngineLoop.Step(Dt);
        }

        // The rest of a level's graph (wired, not added): "Out" fires when told; "In" notes time and "Value".
        private sealed class Probe : FlowNode
        {
            /// <summary>
            /// Each entry is whatever the "Value" input held at the moment "In" was called, so an
            /// unconnected "Value" records null.
            /// </summary>
            public readonly List<object> Heard = new List<object>();
            /// <summary>
            /// Kept in step with Heard, one entry per call, so Heard[i] and Times[i] always
            /// describe the same call.
            /// </summary>
            public readonly List<float> Times = new List<float>();
            private FlowOutput output;

            protected override void RegisterPorts()
            {
                output = AddFlowOutput("Out");
                ValueInput<object> value = AddValueInput<object>("Value");
                // The handler reads the value port when the flow arrives, not when it is wired, so
                // the recorded value is the source's output at that instant.
                AddFlowInput("In", f =>
                {
                    Heard.Add(value.value);
                    Times.Add(Time.time);
                });
            }

            /// <summary>
            /// The call runs the connected node synchronously, so an assertion placed right after
            /// Fire already sees everything the node did for that flow.
            /// </summary>
            public void Fire() => output.Call(new Flow(1));
        }

        // A level's graph run by a FlowScriptController on the object.
        private static FlowScriptController Graph(GameObject on, params FlowNode[] nodes)
        {
            var graph = ScriptableObject.CreateInstance<FlowScript>();
            foreach (FlowNode node in nodes)
            {
                graph.AddNode(node);
            }

            var controller = on.AddComponent<FlowScriptController>();
            // The graph is assigned while the component is disabled, so the enable that follows
            // starts the controller with these nodes already in the graph.
            controller.enabled = false;
            controller.graph = graph;
            controller.enabled = true;
            return controller;
        }

        // A probe whose "Out" fires the node's `port`.
        private static Probe Trigger(FlowNode node, string port = "In")
        {
            var probe = new Probe();
            // The probe is connected but never added to the graph, so the test drives the node
            // directly while the graph owns only the node under test.
            FlowScript.Connect(probe, "Out", node, port);
            return probe;
        }

        // A probe on the node's flow output `port`, hearing its output `value` if named.
        private static Probe Listener(FlowNode node, string port, string value = null)
        {
            var probe = new Probe();
            FlowScript.Connect(node, port, probe, "In");
            // With no value port named, the probe's "Value" stays unconnected and records null for
            // each call.
            if (value != null)
            {
                FlowScript.Connect(node, value, probe, "Value");
            }

            return probe;
        }

        // Sets the node's inline input values, as the graph editor would.
        private static T With<T>(T node, params (string port, object value)[] inputs) where T : FlowNode
        {
            // Port names must match ports the node declares; the node is returned so the call can
            // wrap a constructor inline.
            foreach ((string port, object value) in inputs)
            {
                FlowScript.SetInput(node, port, value);
            }

            return node;
        }

        /// <summary>
        /// Casts the port to ValueOutput, so naming a flow output here fails at the cast rather
        /// than returning a value.
        /// </summary>
        private static object Out(FlowNode node, string port = "Value") => ((ValueOutput)node.GetOutputPort(port)).objectValue;

        private static BoxCollider Box(string name, Vector3 centre, Vector3 size)
        {
            // The new object keeps the default layer, which is why layer mask 1 in the wander,
            // seek and vision tests treats these boxes as world geometry.
            var box = new GameObject(name).AddComponent<BoxCollider>();
            box.transform.position = centre;
            box.size = size;
            return box;
        }

        // A kinematic character of the team, 10 u east until moved.
        private static CharacterHitBox Outsider(string name, CharacterTeam team = CharacterTeam.PLAYER) => Fighter(name, c =>
        {
            c.deffensiveTeams = new[] { team };
            // At x = 10 the character starts outside the 5 u territory sphere and the 4 u gate, so
            // nothing fires until a test moves it in.
            c.transform.position = new Vector3(10, 0, 0);
            // A kinematic body lets trigger callbacks fire when the test moves the character by
            // setting positions.
            c.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        });

        // J162: an instant cast fires at the point, begins and ends in the one call, then cools down.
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
            // An empty clip tuple for the cast-begin sound means casting needs no real audio
            // asset.
            remote.properties.castBeginAudio = new ClipTuple();
            var fire = ScriptableObject.CreateInstance<Element>();
            fire.elementName = "Fire";
            fire.solo = new PrimarySlot { subSpell = remote };
            var none = ScriptableObject.CreateInstance<Element>();
            none.elementName = "Null";
            none.solo = new PrimarySlot { subSpell = ScriptableObject.CreateInstance<NullSpell>() };
            // The secondary slot pairs a null spell with an auto caster, so the tuple built below
            // has both a primary and a secondary element to cast with.
            none.secondary = new SecondarySlot
            {
                subSpell = ScriptableObject.CreateInstance<NullSpell>(),
                caster = ScriptableObject.CreateInstance<AutoSpellCaster>()
            };
            // Binding id 0 is what the handlers below print, so the expected strings read "cast 0"
            // and "ended 0".
            var binding = Set(ScriptableObject.CreateInstance<SpellBinding>(), "id", 0);
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            var target = new Vector3(3, 1.5f, 5);
            // A collider at the target gives the ray something to hit, so the line's end lands on
            // the sphere's surface short of the target point itself.
            new GameObject("Dummy").AddComponent<SphereCollider>().transform.position = target;

            var cast = new CastAtPosition();
            Probe trigger = Trigger(cast);
            Magic magic = Mage(mana, (m, hand) =>
            {
                m.gameObject.AddComponent<SpellAI>().spells = new[] { new SpellTuple(fire, none, binding) };
                Graph(m.gameObject, With(cast, ("magic", m), ("target", target), ("binding", binding)));
            });
            EngineLoop.Step(Dt);
            var heard = new List<string>();
            // Handlers are attached after the first step, so only casts triggered below are
            // recorded, each as its kind plus the binding id.
            magic.OnSpellCast += (spell, b) => heard.Add("cast " + b.Id);
            magic.OnSpellEnded += (spell, b) => heard.Add("ended " + b.Id);

            trigger.Fire();
            Assert.Equal(new[] { "cast 0", "ended 0" }, heard);
            // The ray's far end sits at the hit point on the dummy's sphere, slightly short of (3,
            // 1.5, 5) along the line of fire.
            Near(new Vector3(2.7f, 1.5f, 4.6f), ((LineRenderer)Get(magic.Spells.Single().Primary.subSpell, "rayLine")).GetPosition(1));

            // One second into the 2 s cooldown, the second trigger must add nothing, so the count
            // stays at 2.
            EngineLoop.Run(1);
            trigger.Fire();
            Assert.Equal(2, heard.Count);
            // After 2.1 s in total the cooldown has passed, and the third trigger adds another
            // cast and end, giving 4.
            EngineLoop.Run(1.1f);
            trigger.Fire();
            Assert.Equal(4, heard.Count);
        }

        // J164 (J163 read through it): Player is null until the loader spawns it, then feeds its chest aim point.
        [Fact]
        public void PlayerOutputIsNullUntilTheLoaderSpawnsThePlayer()
        {
            GameObject prefab = EngineLoop.CreatePrefab("Player");
            prefab.AddComponent<Character>();
            prefab.AddComponent<PlayerLoadedEventCaller>();
            // The chest sits 1.5 u up and 0.4 u forward of the player's root, which the aim output
            // must reproduce after spawning.
            Child("Chest", prefab.transform).gameObject.AddComponent<AimTarget>().transform.localPosition = new Vector3(0, 1.5f, 0.4f);

            var player = new GetPlayer();
            var aim = new GetAimTarget();
            FlowScript.Connect(player, "Player", aim, "target");
            Graph(new GameObject("Director"), player, aim);
            // Before any loader exists there is no player, so the output reads null.
            Assert.Null(Out(player, "Player"));

            // The loader spawns the prefab at its own position, so the player should land at (4,
            // 0, 2).
            Spawn<PlayerLoader>("Player Loader", l => Set(l, "prefab", prefab).transform.position = new Vector3(4, 0, 2));
            EngineLoop.Step(Dt);
            Near(new Vector3(4, 0, 2), ((GameObject)Out(player, "Player")).transform.position);
            // Chest offset (0, 1.5, 0.4) added to the spawn point (4, 0, 2) gives (4, 1.5, 2.4).
            Near(new Vector3(4, 1.5f, 2.4f), (Vector3)Out(aim));
        }

        // J165: a forward move at speed 3 every frame walks 3 u/s along the facing.
        [Fact]
        public void ForwardMoveEveryFrameWalksAtItsSpeedPerSecond()
        {
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
            CharacterMover mover = Spawn<CharacterMover>("Grunt", m =>
            {
                // The character starts just above the ground box, whose top face is at y = 0.
                m.transform.position = new Vector3(0, 1.08f, 0);
                // A yaw of 90 degrees turns the facing to +x, so forward motion should show up on
                // the x axis alone.
                m.transform.rotation = Quaternion.Euler(0, 90, 0);
                var update = new UpdateEvent();
                var move = With(new CharacterMoverMovement(), ("mover", m), ("speed", 3f));
                FlowScript.Connect(update, "Out", move, "In");
                Graph(m.gameObject, update, move);
            });
            // The first 0.1 s lets the mover settle on the ground before the start position is
            // taken, so landing does not count as walking.
            EngineLoop.Run(0.1f);
            Vector3 start = mover.transform.position;

            EngineLoop.Run(1);
            // Speed 3 for 1 s along +x gives a 3 u shift east, allowed 0.02 u of frame-rounding
            // error.
            Near(start + new Vector3(3, 0, 0), mover.transform.position, 0.02f);
        }

        // J166: a 90 degree turn at 180 deg/s ends in about 0.5 s; the direct turn takes the short way; the spring overshoots.
        [Fact]
        public void RotateTowardsTurnsAtItsRateThenFinishes()
        {
            var sentry = new GameObject("Sentry");
            var left = new GameObject("Direct");
            var right = new GameObject("Spring");
            // Facing +z, the target at +x lies 90 degrees to the right, so at 180 deg/s the turn
            // should finish after about 0.5 s, within 1 degree of the target.
            var turn = With(new RotateTowards(), ("self", sentry.transform), ("target", new Vector3(10, 0, 0)), ("speed", 180f), ("closeAngle", 1f));
            var update = new UpdateEvent();
            // The target at -x lies at yaw 270, so the short way is turning left through 360; at
            // 90 deg/s about 0.6 s of turning gives roughly 306.
            var direct = With(new DirectSteeringRotation(), ("self", left.transform), ("target", new Vector3(-10, 0, 0)), ("rotationSpeed", 90f));
            // A high reaction speed with damping 1 drives the spring toward yaw 90, and the test
            // expects it to swing past that.
            var spring = With(new SteeringRotation(), ("self", right.transform), ("target", new Vector3(10, 0, 0)), ("rotationSpeed", 1f),
                ("reactionSpeed", 20f), ("reactionDamp", 1f));
            Probe trigger = Trigger(turn);
            Probe done = Listener(turn, "Finish");
            FlowScript.Connect(update, "Out", direct, "In");
            FlowScript.Connect(update, "Out", spring, "In");
            Graph(sentry, turn, update, direct, spring);
            EngineLoop.Step(Dt);

            trigger.Fire();
            float start = Time.time;
            EngineLoop.Run(0.6f);
            Assert.Single(done.Times);
            // The finish falls within 0.45 to 0.55 s of the trigger, matching 90 degrees divided
            // by 180 deg/s.
            Assert.InRange(done.Times[0] - start, 0.45f, 0.55f);
            Assert.Equal(90, sentry.transform.eulerAngles.y, 0);
            Assert.InRange(left.transform.eulerAngles.y, 300, 310);

            // Tracks the largest yaw the spring reaches over 120 frames, that is 2 s, to catch an
            // overshoot past 90.
            float most = 0;
            for (int frame = 0; frame < 120; frame++)
            {
                EngineLoop.Step(Dt);
                most = Mathf.Max(most, right.transform.eulerAngles.y);
            }

            // After a further 2 s the direct turn has covered the full 90 degrees and rests at yaw
            // 270.
            Assert.Equal(270, left.transform.eulerAngles.y, 3);
            Assert.True(most > 95, $"the spring peaked at {most}");
        }

        // J167: wander points lie within the radius, 0.5 up, before a wall; without a navmesh the start returns.
        [Fact]
        public void WanderPointIsAReachableGroundPointWithinTheRadius()
        {
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
            // The wall is 0.5 u thick at z = 5, so its near face is at z = 4.75, in front of the
            // start point at z = 3.
            Box("Wall", new Vector3(0, 2, 5), new Vector3(40, 4, 0.5f));
            // The A* object supplies the navigation graph the wander search uses; destroying it
            // later exercises the fallback.
            AstarPath astar = Spawn<AstarPath>("A*");
            var start = new Vector3(2, 1, 3);
            var wander = With(new ChooseWanderPoint(), ("startPoint", start), ("radius", 10f), ("headHeight", 1f), ("headRadius", 0.3f),
                ("worldLayerMask", (LayerMask)1), ("maxStepHeight", 1.5f));
            Probe ask = Trigger(wander);
            Graph(new GameObject("Deer"), wander);

            var points = new List<Vector3>();
            // Ten separate asks, each reading the output straight after its synchronous fire.
            for (int i = 0; i < 10; i++)
            {
                ask.Fire();
                points.Add((Vector3)Out(wander));
            }

            Assert.Equal(10, points.Distinct().Count());
            // Each point is measured on the flat x-z plane from the start, so it must lie more
            // than 0.01 u and at most 10 u away.
            Assert.All(points, p => Assert.InRange(new Vector2(p.x - start.x, p.z - start.z).magnitude, 0.01f, 10));
            // The ground's top is at y = 0, and every chosen point sits 0.5 u above it.
            Assert.All(points, p => Assert.Equal(0.5f, p.y, 3));
            // No point may lie on or beyond the wall's near face at z = 4.75.
            Assert.All(points, p => Assert.True(p.z < 4.75f, $"{p} is behind the wall"));

            UnityEngine.Object.Destroy(astar.gameObject);
            EngineLoop.Step(Dt);
            ask.Fire();
            // Without the navigation graph the node falls back to returning the start point and
            // logs its failure.
            Assert.Equal(start, (Vector3)Out(wander));
            Assert.Contains("Unable to find wander point!", Log);
        }

        // J168: a target running 4 u/s on the flat, times 1.5, gives 6 (its climb does not count).
        [Fact]
        public void MatchedSpeedIsTheTargetsFlatSpeedTimesTheMultiplier()
        {
            // A 0.25 s sample period means the analyzer's speed reflects the last quarter second
            // of motion.
            var deer = Spawn<MotionAnalyzer>("Deer", a => Set(a, "samplePeriod", 0.25f));
            var update = new UpdateEvent();
            var match = With(new MatchTargetSpeed(), ("target", deer.gameObject), ("multiplier", 1.5f));
            FlowScript.Connect(update, "Out", match, "In");
            Graph(new GameObject("Wolf"), update, match);

            for (int frame = 0; frame < 40; frame++)
            {
                // Each frame moves the deer 4 u/s horizontally and 2 u/s upward; 40 frames cover
                // about 0.67 s, well over one sample period.
                deer.transform.position += new Vector3(0, 2, 4) * Dt;
                EngineLoop.Step(Dt);
            }

            // Only the flat 4 u/s counts, and 4 times 1.5 gives 6, checked to two decimals.
            Assert.Equal(6, (float)Out(match), 2);
        }

        // J169: a guard far from waypoint A heads for it; there it waits A's wait time, then gets B.
        [Fact]
        public void PatrolWaitsAtTheWaypointThenHeadsForTheNext()
        {
            Waypoint a = null, b = null;
            Spawn<WaypointRoute>("Route", r =>
            {
                a = Child("A", r.transform).gameObject.AddComponent<Waypoint>();
                // A's 2 s wait is what the timing assertion below measures.
                Set(a, "waitTime", 2f);
                b = Child("B", r.transform).gameObject.AddComponent<Waypoint>();
                // B is placed 10 u east so it is plainly a different target from A.
                b.transform.position = new Vector3(10, 0, 0);
            });
            var update = new UpdateEvent();
            // The guard starts 3 u from A, outside the 1 u closeEnoughDistance, so the node keeps
            // reporting A each frame.
            var patrol = With(new NavigateWaypoints(), ("current", a), ("position", new Vector3(0, 0, 3)),
                ("closeEnoughDistance", 1f), ("forward", true));
            FlowScript.Connect(update, "Out", patrol, "In");
            Probe heading = Listener(patrol, "Out", "Value");
            Graph(new GameObject("Guard"), update, patrol);

            EngineLoop.Run(3);
            // For 3 s the guard never arrives, so every reported waypoint must still be A.
            Assert.All(heading.Heard, w => Assert.Same(a, w));

            // Setting position (0.5, 0, 0) places the guard 0.5 u from A, inside the 1 u
            // closeEnoughDistance, so arrival starts A's wait.
            FlowScript.SetInput(patrol, "position", new Vector3(0.5f, 0, 0));
            EngineLoop.Step(Dt);
            float arrived = Time.time;
            EngineLoop.Run(2.1f);
            int next = heading.Heard.IndexOf(b);
            // The first report of B must come 2 s after arrival, allowing up to 0.05 s for frame
            // rounding.
            Assert.InRange(heading.Times[next] - arrived, 2, 2.05f);
        }

        // J170: the node returns the corners around a wall in turn, asks once per interval, logs a failed path.
        [Fact]
        public void SeekerFollowsThePathCornersAroundAWall()
        {
            Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
            // The wall spans x from -3 to 3 and z from 4.75 to 5.25, blocking the straight line
            // from z = 0 to z = 10.
            Box("Wall", new Vector3(0, 1.5f, 5), new Vector3(6, 3, 0.5f));
            AstarPath astar = Spawn<AstarPath>("A*");
            Seeker seeker = Spawn<Seeker>("Hound");
            var update = new UpdateEvent();
            var seek = With(new PathfindingSeek(), ("seeker", seeker), ("current", new Vector3(0, 1, 0)), ("target", new Vector3(0, 1, 10)),
                ("searchInterval", 1f), ("closeEnoughDistance", 0.5f), ("constrainEndToNode", false));
            FlowScript.Connect(update, "Out", seek, "In");
            Graph(seeker.gameObject, update, seek);
            // On the first frame no path is ready yet, so the output is the raw target.
            EngineLoop.Step(Dt);
            Near(new Vector3(0, 1, 10), (Vector3)Out(seek));

            // Three more frames let the path finish; the first corner lies 0.5 u past the wall's
            // left end and 0.5 u in front of it.
            EngineLoop.Run(3 * Dt);
            Near(new Vector3(-3.5f, 1, 4.25f), (Vector3)Out(seek));

            // The new position is about 0.27 u from the first corner, inside the 0.5 u
            // closeEnoughDistance, so the node moves on to the next corner.
            FlowScript.SetInput(seek, "current", new Vector3(-3.4f, 1, 4));
            EngineLoop.Step(Dt);
            // The next corner is 0.5 u behind the wall at its left end.
            Near(new Vector3(-3.5f, 1, 5.75f), (Vector3)Out(seek));

            UnityEngine.Object.Destroy(astar.gameObject);
            // With a 1 s search interval, no new search falls inside this half second, so no error
            // has been logged yet.
            EngineLoop.Run(0.5f);
            Assert.DoesNotContain(Log, line => line.StartsWith("Pathing error"));
            // By 1.1 s the next search runs without the navigation graph and logs a failed path
            // with no points.
            EngineLoop.Run(0.6f);
            Assert.Contains("Pathing error: ABPath failed, 0 points", Log);
        }

        // J171: the sound node plays the clip in 3D on the bound object.
        [Fact]
        public void SoundNodePlaysTheClipOnTheBoundObject()
        {
            var enemy = new GameObject("Troll");
            // The clip is 2000 samples at 1000 Hz, so it lasts 2 s and is still playing when
            // checked.
            AudioClip roar = AudioClip.Create("roar", 2000, 1, 1000, false);
            // A pan level of 1 asks for fully 3D playback on the bound troll.
            var play = With(new PlayAudio(), ("bind", enemy), ("clip", roar), ("settings", new AProps { Volume = 1, PanLevel = 1 }));
            Probe trigger = Trigger(play);
            Graph(enemy, play);

            trigger.Fire();
            // The node adds the AudioSource to the bound object, so it is looked up there after
            // the fire.
            AudioSource source = enemy.GetComponent<AudioSource>();
            Assert.Same(roar, source.clip);
            Assert.True(source.isPlaying);
        }

        // J172: a player invading fires "Invaded" with the player as Cause; leaving fires "Exited".
        [Fact]
        public void TerritoryNodeReportsInvasionAndExitWithTheCause()
        {
            TerritoryBounder bounds = Spawn<TerritoryBounder>("Bounds", t =>
            {
                var area = Child("Area", t.transform).gameObject.AddComponent<SphereCollider>();
                area.isTrigger = true;
                // A 5 u trigger sphere that only counts players, so the wolf and other teams do
                // not trip it.
                area.radius = 5;
                Set(area.gameObject.AddComponent<TerritoryBound>(), "filter", CharacterFilter.Player);
            });
            Territory territory = Spawn<Territory>("Den", t =>
            {
                // The same bounder serves for both alert and forget, so entering alerts and
                // leaving forgets through one sphere.
                Set(t, "alertBounder", bounds);
                Set(t, "forgetBounder", bounds);
            });
            var events = new TerritoryFlowEvents();
            Probe invaded = Listener(events, "Invaded", "Cause");
            Probe exited = Listener(events, "Exited", "Cause");
            TerritoryResident wolf = Spawn<TerritoryResident>("Wolf", r => Graph(r.gameObject, events));
            territory.RegisterResident(wolf.gameObject);
            CharacterHitBox player = Outsider("Player");
            EngineLoop.Run(0.1f);
            // Toggling the controller restarts the graph once the resident is registered and the
            // 0.1 s of setup has run.
            var graph = wolf.GetComponent<FlowScriptController>();
            graph.enabled = false;
            graph.enabled = true;

            // The hitbox sits under a parent object, so the parent is moved; at x = 3 it is inside
            // the 5 u sphere.
            player.transform.parent.position = new Vector3(3, 0, 0);
            EngineLoop.Run(0.1f);
            Assert.Equal(new object[] { player.gameObject }, invaded.Heard);

            // At x = 10 the player is outside the sphere again, which must fire "Exited" with the
            // player as the Cause.
            player.transform.parent.position = new Vector3(10, 0, 0);
            EngineLoop.Run(0.1f);
            Assert.Equal(new object[] { player.gameObject }, exited.Heard);
        }

        // J173: the cone sees the player ahead, not itself, nor past a tall wall or its angle; a low wall hides the feet.
        [Fact]
        public void VisionConeSeesThePlayerAheadButNotItself()
        {
            // The watcher shares the target layer with the player, so the node must exclude its
            // own collider to pass the first check.
            var watcher = new GameObject("Watcher") { layer = 8 };
            watcher.AddComponent<SphereCollider>();
            var player = new GameObject("Player") { layer = 8 };
            player.AddComponent<CapsuleCollider>();
            player.transform.position = new Vector3(0, 0, 10);
            Child("Chest", player.transform).gameObject.AddComponent<AimTarget>().transform.localPosition = new Vector3(0, 1.5f, 0);
            // The eye is at (0, 1.5, 0) looking along +z; the walls are on the default layer that
            // blockingLayers 1 covers.
            var sense = With(new VisualSense(), ("self", watcher), ("position", new Vector3(0, 1.5f, 0)), ("forward", Vector3.forward),
                ("radius", 15f), ("angle", 60f), ("targetLayers", (LayerMask)(1 << 8)), ("blockingLayers", (LayerMask)1));
            Probe look = Trigger(sense);
            Graph(watcher, sense);
            // Fires the sense synchronously and reads the seen objects from its output right away.
            GameObject[] Seen()
            {
                look.Fire();
                return (GameObject[])Out(sense);
            }

            Assert.Equal(new[] { player }, Seen());
            // A 1 u high wall at z = 5 sits below the line from the eye to the chest, both at y =
            // 1.5, so the player is still seen.
            BoxCollider wall = Box("Low Wall", new Vector3(0, 0.5f, 5), new Vector3(4, 1, 0.5f));
            Assert.Equal(new[] { player }, Seen());
            // Raised to 4 u, the wall cuts that line and the player is hidden.
            wall.size = new Vector3(4, 4, 0.5f);
            Assert.Empty(Seen());
            wall.enabled = false;
            // The wall is turned off; the player is now about 66 degrees off forward, outside the
            // 60 degree angle, though within the 15 u radius.
            player.transform.position = new Vector3(9, 0, 4);
            Assert.Empty(Seen());
            // At about 49 degrees off forward and roughly 9.2 u away, the player is inside both
            // limits and seen again.
            player.transform.position = new Vector3(7, 0, 6);
            Assert.Equal(new[] { player }, Seen());
        }

        // J174: a struck enemy fires damaged (Cause), stunned and interrupted; a killing blow fires killed.
        [Fact]
        public void StruckEnemyFiresItsVitalsEventsWithTheCause()
        {
            var onDamaged = new DamagedEvent();
            var onKilled = new KilledEvent();
            var onStunned = new StunnedEvent();
            var onInterrupt = new AttackInterruptEvent();
            Probe damaged = Listener(onDamaged, "Out", "Cause");
            Probe killed = Listener(onKilled, "Out", "Cause");
            Probe stunned = Listener(onStunned, "Out");
            Probe interrupted = Listener(onInterrupt, "Out");
            CharacterHitBox enemy = Fighter("Goblin", c =>
            {
                c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                Stunning stun = c.gameObject.AddComponent<Stunning>();
                // A zero minimum and ones for the other stun settings make the stun certain on any
                // damaging blow.
                Set(stun, "minPercentage", Fixed(0));
                foreach (string field in new[] { "maxPercentage", "minChance", "maxChance", "durationStat" })
                {
                    Set(stun, field, Fixed(1));
                }

                // Any hit of 5 or more of the default damage type interrupts, so the 10 damage
                // blow below qualifies.
                Set(c.gameObject.AddComponent<AttackInterrupts>(), "interruptCases", new[]
                {
                    new InterruptCase { MinDamageToInterrupt = Fixed(5), DamageType = DamageType.GetDefaultType() }
                });
                Graph(c.gameObject, onDamaged, onKilled, onStunned, onInterrupt);
            });
            var player = new GameObject("Player");
            EngineLoop.Run(0.3f);
            // Each blow comes from the player object and targets enemies, matching the goblin's
            // AI_ENEMY team.
            StrikeInfo Blow(int damage) =>
                new StrikeInfo(player, CharacterFilter.Enemies, damage, Vector3.zero, Vector3.back, DamageType.GetDefaultType(), 0, 0);
            // The controller is found in the parent because the hitbox sits below the object that
            // carries the graph.
            var graph = enemy.GetComponentInParent<FlowScriptController>();
            graph.enabled = false;
            graph.enabled = true;

            // One 10 damage blow must fire damaged with the player as Cause, plus exactly one stun
            // and one interrupt.
            Assert.True(enemy.Strike(Blow(10)));
            Assert.Equal(new object[] { player }, damaged.Heard);
            Assert.Single(stunned.Heard);
            Assert.Single(interrupted.Heard);

            // A 200 damage blow is enough to kill, which must fire killed with the same player as
            // Cause.
            Assert.True(enemy.Strike(Blow(200)));
            Assert.Equal(new object[] { player }, killed.Heard);
        }

        // J175: a player fires Enter (Other), Stay, Exit, an enemy nothing; occupation ends as the last player leaves.
        [Fact]
        public void PlayerThroughATriggerFiresEnterStayExitAndOccupation()
        {
            var events = With(new TriggerEvents(), ("Filter", CharacterFilter.Player));
            var occupation = With(new CharacterTriggerOccupationEvents(), ("Filter", CharacterFilter.Player));
            Probe entered = Listener(events, "Enter", "Other");
            Probe stayed = Listener(events, "Stay");
            Probe exited = Listener(events, "Exit", "Other");
            Probe occupied = Listener(occupation, "Occupied", "Other");
            Probe vacated = Listener(occupation, "Unoccupied");
            Spawn<BoxCollider>("Gate", g =>
            {
                g.isTrigger = true;
                // A 4 u cube centred on the origin reaches 2 u each way, so characters at x = 10
                // are outside and at the origin inside.
                g.size = new Vector3(4, 4, 4);
                Graph(g.gameObject, events, occupation);
            });
            // The goblin is on the enemy team, so the player filter must ignore it even when it
            // stands in the gate.
            Transform goblin = Outsider("Goblin", CharacterTeam.AI_ENEMY).transform.parent;
            CharacterHitBox first = Outsider("First");
            Transform second = Outsider("Second").transform.parent;
            EngineLoop.Run(0.1f);

            goblin.position = Vector3.zero;
            first.transform.parent.position = Vector3.zero;
            // Stay fires about once per physics step while the player is inside, so 0.1 s yields a
            // small count, here 3 to 5.
            EngineLoop.Run(0.1f);
            Assert.Equal(new object[] { first.gameObject }, entered.Heard);
            Assert.Equal(new object[] { first.gameObject }, occupied.Heard);
            Assert.InRange(stayed.Heard.Count, 3, 5);

            // The second player enters before the first leaves, so the gate is never empty in
            // between.
            second.position = Vector3.zero;
            EngineLoop.Run(0.1f);
            first.transform.parent.position = new Vector3(10, 0, 0);
            EngineLoop.Run(0.1f);
            Assert.Equal(new object[] { first.gameObject }, exited.Heard);
            // Occupation began with the first player only; the second entering does not fire
            // "Occupied" again.
            Assert.Single(occupied.Heard);
            // One player is still inside, so leaving does not yet fire "Unoccupied".
            Assert.Empty(vacated.Heard);

            // Moving the last player out empties the gate and fires "Unoccupied" exactly once.
            second.position = new Vector3(10, 0, 0);
            EngineLoop.Run(0.1f);
            Assert.Single(vacated.Heard);
        }

        // A graph with a shared-object node of the group, probes on "Value Changed" (Value, Sender).
        private static (SharedObject<GameObject> node, Probe setter, Probe value, Probe sender) Sharer(GameObject self, GameObject group, GameObject value)
        {
            // Every node built here shares a group when given the same "Group Holder", and only
            // the node whose "Set" is fired supplies its "Value".
            var node = With(new SharedObject<GameObject>(), ("Self", self), ("Group Holder", group), ("Value", value));
            // "Set" is the flow input that publishes the value, so the setter probe drives that
            // port rather than "In".
            Probe setter = Trigger(node, "Set");
            Probe heardValue = Listener(node, "Value Changed", "Value");
            Probe heardSender = Listener(node, "Value Changed", "Sender");
            Graph(self, node);
            return (node, setter, heardValue, heardSender);
        }

        // J176: "Set" fires "Value Changed" (value, sender) in the group and late starters; a repeat only after "Reset".
        [Fact]
        public void SharedValueReachesEveryGraphOfTheGroupAndLateStarters()
        {
            var camp = new GameObject("Camp");
            var intruder = new GameObject("Intruder");
            var guardA = new GameObject("Guard A");
            var a = Sharer(guardA, camp, intruder);
            var b = Sharer(new GameObject("Guard B"), camp, null);
            var elsewhere = Sharer(new GameObject("Guard Elsewhere"), new GameObject("Other Camp"), null);
            Probe reset = Trigger(a.node, "Reset");
            // The controller behind b's node is reached through the node's graph agent and toggled
            // to restart that graph.
            var graph = (Behaviour)b.node.graph.agent;
            graph.enabled = false;
            graph.enabled = true;

            a.setter.Fire();
            Assert.Equal(new object[] { intruder }, a.value.Heard);
            // The value reaches b through the shared group, with a's own object recorded as the
            // sender.
            Assert.Equal(new object[] { intruder }, b.value.Heard);
            Assert.Equal(new object[] { guardA }, b.sender.Heard);
            // A node in another group hears nothing from this camp.
            Assert.Empty(elsewhere.value.Heard);

            var late = Sharer(new GameObject("Guard C"), camp, null);
            // A graph that starts after the value was set still hears it on start-up.
            Assert.Equal(new object[] { intruder }, late.value.Heard);

            // Firing "Set" again with an unchanged shared value must not notify b a second time.
            a.setter.Fire();
            Assert.Single(b.value.Heard);
            // After "Reset", the same value counts as new and reaches b again, giving two entries.
            reset.Fire();
            a.setter.Fire();
            Assert.Equal(new object[] { intruder, intruder }, b.value.Heard);
        }

        // J177: with the saved profile owning Fire and the spell (Fire, Null), the queries answer from it.
        [Fact]
        public void ProfileQueriesAnswerFromTheLoadedProfile()
        {
            // The profile is written to disk before the new session, so the queries must read the
            // value saved there.
            PlayerProfile saved = PlayerProfileManager.Instance.CreateNewProfile("Tester", "");
            saved.AcquiredElements.Add("Fire");
            saved.SetSpell(0, new SpellNameTuple("Fire", "Null"));
            PlayerProfileManager.Instance.SaveProfilesToDisk();
            NewSession();

            // Elements are made by name only, and the queries match them against the profile's
            // element names.
            Element Named(string name) => Set(ScriptableObject.CreateInstance<Element>(), "elementName", name);

            FlowNode[] queries =
            {
                With(new HasElement(), ("element", Named("Fire"))),
                With(new HasElement(), ("element", Named("Ice"))),
                With(new HasElementInSpell(), ("element", Named("Fire"))),
                With(new HasElementInSpell(), ("element", Named("Ice")))
            };
            Graph(new GameObject("Tutorial"), queries);

            // Fire is owned and in spell slot 0, Ice is neither, so the answers read true, false,
            // true, false.
            Assert.Equal(new object[] { true, false, true, false }, queries.Select(query => Out(query)));
        }

        // J178: opening and closing the HUD menu fires "On Open" and "On Close"; a stopped graph hears nothing.
        [Fact]
        public void HudMenuEventsFollowTheMenuWhileTheGraphRuns()
        {
            HudMenu menu = Spawn<HudMenu>("HUD Menu");
            var actions = With(new HudMenuActions(), ("Hud Menu", menu));
            Probe opened = Listener(actions, "On Open");
            Probe closed = Listener(actions, "On Close");
            FlowScriptController tutorial = Graph(new GameObject("Tutorial"), actions);
            // A press and a release over two frames toggle the menu once.
            void Tab()
            {
                Input.SetKey(KeyCode.Tab, true);
                EngineLoop.Step(Dt);
                Input.SetKey(KeyCode.Tab, false);
                EngineLoop.Step(Dt);
            }

            Tab();
            Assert.Single(opened.Heard);
            Tab();
            Assert.Single(closed.Heard);

            // With the controller disabled, opening and closing the menu again must leave both
            // counts at one.
            tutorial.enabled = false;
            Tab();
            Tab();
            Assert.Single(opened.Heard);
            Assert.Single(closed.Heard);
        }

        // J179: polling each second fires "Exists" while the object is there, "Doesnt Exist" once destroyed.
        [Fact]
        public void ExistencePollFiresEachIntervalForTheObjectsState()
        {
            var chest = new GameObject("Chest");
            var poll = With(new ObjectExists(), ("Update Interval", 1f), ("Object", chest));
            Probe there = Listener(poll, "Exists");
            Probe gone = Listener(poll, "Doesnt Exist");
            Graph(new GameObject("Quest"), poll);

            // Polling each second for 2.5 s fires "Exists" at 1 s and 2 s, so two times are
            // recorded.
            EngineLoop.Run(2.5f);
            Assert.Equal(2, there.Times.Count);
            Assert.Empty(gone.Times);

            // Destroying the object makes the next two polls, within 2 s, fire "Doesnt Exist"
            // while "Exists" stays at two.
            UnityEngine.Object.Destroy(chest);
            EngineLoop.Run(2);
            Assert.Equal(2, there.Times.Count);
            Assert.Equal(2, gone.Times.Count);
        }

        // J180: Time 3, Interval 1 fires "Interval" each second, "End" at 3 s; "Reset" restarts quietly, "Start" again warns.
        [Fact]
        public void RepeatingWaitFiresEachIntervalThenEnds()
        {
            // With a 3 s length and a 1 s interval, ticks come at 1 s and 2 s and the 3 s moment
            // goes to "End".
            var wait = With(new WaitRepeating(), ("Time", 3f), ("Interval", 1f));
            Probe start = Trigger(wait, "Start");
            Probe reset = Trigger(wait, "Reset");
            Probe tick = Listener(wait, "Interval");
            Probe end = Listener(wait, "End");
            Graph(new GameObject("Bell"), wait);
            EngineLoop.Step(Dt);

            float started = Time.time;
            start.Fire();
            EngineLoop.Run(4);
            Assert.Equal(2, tick.Times.Count);
            // The first tick falls 1 s after start, allowing up to 0.05 s of frame rounding.
            Assert.InRange(tick.Times[0] - started, 1, 1.05f);
            Assert.InRange(end.Times[0] - started, 3, 3.05f);

            // "Reset" restarts the wait without a warning, so the "Start" right after finds it
            // running and logs the warning exactly once.
            reset.Fire();
            start.Fire();
            Assert.Single(Log, line => line == "WaitRepeating node was told to start but is already started. Try using the 'Reset' input instead.");
            EngineLoop.Run(3.1f);
            // The restarted wait reaches its own end within 3.1 s, making two "End" times in all.
            Assert.Equal(2, end.Times.Count);
        }

        // J181: objects at 5, 1 and 3 u sort to 1, 3, 5 ascending, 5, 3, 1 descending; an unknown mode throws.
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
            // The objects are given out of order at 5, 1 and 3 u from the origin, so the sort has
            // to rearrange them.
            var sort = With(new SortDistance(), ("point", Vector3.zero), ("gameObjects", new[] { five, one, three }), ("sortMode", SortMode.Ascending));
            Probe trigger = Trigger(sort);
            Graph(new GameObject("Picker"), sort);

            trigger.Fire();
            Assert.Equal(new[] { one, three, five }, (GameObject[])Out(sort));
            FlowScript.SetInput(sort, "sortMode", SortMode.Descending);
            trigger.Fire();
            Assert.Equal(new[] { five, three, one }, (GameObject[])Out(sort));

            // 7 is not a named SortMode, and the node throws on it when fired.
            FlowScript.SetInput(sort, "sortMode", (SortMode)7);
            Assert.Throws<ArgumentOutOfRangeException>(() => trigger.Fire());
        }
    }
}
