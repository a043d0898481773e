/*
 * Drives platforms, marker paths, usable objects, pooled spawners, waves, wave music, territories
 * and waypoint routes through the stepped engine loop and checks the positions, log lines and
 * event order that result. Each test builds its scene from the small factory helpers below, which
 * fill private serialized fields by name through Set, and then advances time with EngineLoop.Step
 * or Run before asserting. The helpers share nothing but the scene and the Log that the tests
 * read. Order matters in the builders: a pool must exist before the spawner that points at it, and
 * Watch must subscribe before the first Spawn call or that spawn is not recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.External.ParadoxNotion.FlowCanvas.Framework.Utility;
using Assets.ParadoxNotion.FlowCanvas.Module.Nodes.FlowControllers;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Effects;
using Assets.Scripts.Environment.MovementMarkers;
using Assets.Scripts.Environment.ObjectUsage;
using Assets.Scripts.Environment.ObjectUsage.Events;
using Assets.Scripts.Environment.Platforming;
using Assets.Scripts.Environment.Spawning;
using Assets.Scripts.Environment.Spawning.Configurators;
using Assets.Scripts.Environment.Spawning.SpawnSystems;
using Assets.Scripts.Environment.Spawning.SpawnSystems.Waves;
using Assets.Scripts.Environment.Territories;
using Assets.Scripts.Environment.Territories.Character;
using Assets.Scripts.Environment.Waypoints;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.Player.Mechanics;
using Assets.Scripts.Pools.Types;
using Assets.Scripts.Utilities.HorseTags;
using Assets.Scripts.Utilities.MessageProxies;
using Assets.Scripts.Utilities.Pool;
using Assets.Scripts.Utilities.SceneReferences;
using FlowCanvas;
using FlowCanvas.Macros;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every test starts from the engine state that EngineTest provides, so a scene built in one
    /// test does not reach the next.
    /// </summary>
    public class PlatformAndSpawnTests : EngineTest
    {
        /// <summary>
        /// One frame at 60 Hz, about 0.0167 s. Slide moves by exactly this step, and several tests
        /// step one frame with it before they start.
        /// </summary>
        private const float Dt = 1 / 60f;

        /// <summary>
        /// Moves the transform by velocity times Dt and then steps the engine, once per frame, so
        /// colliders and riders see gradual motion instead of a jump. The 1e-4 slack stops rounding
        /// in the float sum from adding an extra frame. For 0.5 s that gives 30 frames, so a
        /// velocity of (3,0,0) moves the object 1.5 units.
        /// </summary>
        private static void Slide(Transform moved, Vector3 velocity, float seconds)
        {
            for (float t = 0; t < seconds - 1e-4f; t += Dt)
            {
                moved.position += velocity * Dt;
                EngineLoop.Step(Dt);
            }
        }

        /// <summary>
        /// Teleports the walker and then runs one 0.02 s step, so that trigger enter and exit
        /// events have fired before the caller asserts.
        /// </summary>
        private static void Walk(Transform walker, Vector3 to)
        {
            walker.position = to;
            EngineLoop.Step(0.02f);
        }

        /// <summary>
        /// Builds a Platform with a solid box that is size wide and one unit tall, so its top is at
        /// y 0.5. A trigger child centred 1.5 up and 2 tall spans y 0.5 to 2.5 over the same area,
        /// which is the zone a rider must stand in. The more callback runs last, so any extra
        /// component it adds sees a fully configured platform. Passing a parent nests the deck, as
        /// Cart does.
        /// </summary>
        private static Platform Deck(HorseTag riders, Transform parent = null, float size = 6, Action<Platform> more = null) =>
            Spawn<Platform>("Deck", p =>
            {
                p.gameObject.AddComponent<BoxCollider>().size = new Vector3(size, 1, size);
                Transform zone = Child("Leave Trigger", p.transform);
                zone.localPosition = new Vector3(0, 1.5f, 0);
                var trigger = zone.gameObject.AddComponent<BoxCollider>();
                trigger.size = new Vector3(size, 2, size);
                trigger.isTrigger = true;
                // The platform watches the trigger child through this proxy, not through its own
                // collider.
                Set(p, "leaveTrigger", zone.gameObject.AddComponent<PhysicsProxy>());
                Set(p, "movingParent", p.transform);
                // Only riders carrying this tag are accepted. A null riders argument, as Cart
                // passes, still gives a one-element array whose only entry is null.
                Set(p, "tags", new[] { riders });
                more?.Invoke(p);
            }, parent);

        /// <summary>
        /// A player character with a mover, a platformer controller and a tag list. A null tag
        /// gives an empty list, which the platform refuses. GetComponentInParent also searches the
        /// object it starts from, so it finds the mover added here.
        /// </summary>
        private static CharacterMover Rider(Vector3 at, HorseTag tag) =>
            Fighter("Player", c =>
            {
                c.transform.position = at;
                c.gameObject.AddComponent<CharacterMover>();
                c.gameObject.AddComponent<CharacterControllerPlatformer>();
                c.gameObject.AddComponent<CustomTag>().tags = tag == null ? new HorseTag[0] : new[] { tag };
            }).GetComponentInParent<CharacterMover>();

        /// <summary>
        /// A player with only a plain CharacterController. The tests move it, and set its layer,
        /// through the returned parent transform.
        /// </summary>
        private static Transform Intruder(Vector3 at) =>
            Fighter("Player", c =>
            {
                c.transform.position = at;
                c.gameObject.AddComponent<CharacterController>();
            }).transform.parent;

        // J148: a tagged rider rides the platform and keeps its speed on leaving; an untagged one is refused.
        [Fact]
        public void RiderOnAMovingPlatformIsCarriedAndKeepsItsSpeedOnLeaving()
        {
            var playerTag = ScriptableObject.CreateInstance<HorseTag>();
            Platform platform = Deck(playerTag);
            var touched = new List<GameObject>();
            // Recorded touches are later passed through Distinct, because the event may fire more
            // than once while the rider keeps standing on the surface.
            platform.OnTouchSurface += touched.Add;
            // Placed at y 1.6, inside the leave trigger just above the deck top.
            CharacterMover rider = Rider(new Vector3(1, 1.6f, 0), playerTag);
            // This untagged rider on the same deck is expected to produce the logged "acceptable
            // tag" exception and is never parented.
            Rider(new Vector3(-2, 1.6f, 0), null);
            EngineLoop.Run(0.2f);
            // Being carried means the rider is reparented under the platform transform.
            Assert.Same(platform.transform, rider.transform.parent);
            Assert.Same(rider.gameObject, touched.Distinct().Single());
            Assert.Contains("Exception: Object does not have an acceptable tag!", Log);

            // At 3 u/s for 0.5 s the deck moves 1.5 units, so a carried rider starting at x 1
            // should end at x 2.5, checked to one decimal place.
            Slide(platform.transform, new Vector3(3, 0, 0), 0.5f);
            Assert.Equal(2.5f, rider.transform.position.x, 1);

            // An upward speed of 8 lifts the rider above the trigger top at 2.5 during the next
            // slide. On leaving, the rider is unparented and keeps the deck's 3 u/s along x in its
            // own velocity.
            rider.Velocity = new Vector3(0, 8, 0);
            Slide(platform.transform, new Vector3(3, 0, 0), 0.5f);
            Assert.Null(rider.transform.parent);
            Assert.Equal(3, rider.Velocity.x, 1);
        }

        // J149: a rider on the edge makes it dip and tilt; it springs back after.
        [Fact]
        public void WobblyPlatformDipsTowardItsRiderAndSpringsBackAfter()
        {
            var playerTag = ScriptableObject.CreateInstance<HorseTag>();
            // This deck also gets a WobblyPlatform that reacts only to player characters.
            Platform platform = Deck(playerTag, more: p =>
            {
                var wobble = p.gameObject.AddComponent<WobblyPlatform>();
                Set(wobble, "platform", p);
                Set(wobble, "filter", CharacterFilter.Player);
                // Both axes use the same four field names with an axis prefix, such as
                // verticalCorrect or rotationDamp. The rotation axis gets stronger pushes (10
                // initial and 5 constant) than the vertical one (2 and 1).
                foreach (string axis in new[] { "vertical", "rotation" })
                {
                    bool turn = axis == "rotation";
                    Set(wobble, axis + "Correct", 60f);
                    Set(wobble, axis + "InitialForce", turn ? 10f : 2f);
                    Set(wobble, axis + "ConstantForce", turn ? 5f : 1f);
                    Set(wobble, axis + "Damp", 3f);
                }
            });
            // Settles the deck for 0.6 s so the dip measured below comes only from the rider.
            EngineLoop.Run(0.6f);
            // x 2.5 is near the +x edge of the 6-wide deck, whose edge is at x 3, so the weight
            // sits off centre.
            CharacterMover rider = Rider(new Vector3(2.5f, 1.6f, 0), playerTag);
            EngineLoop.Run(0.25f);
            Transform deck = platform.transform;
            // After 0.25 s the deck is expected to have sunk between 0.15 and 0.3 units.
            Assert.InRange(deck.position.y, -0.3f, -0.15f);
            // Compares the deck's surface points under the rider and at the mirrored x -2.5. The
            // rider's side must be more than 0.15 lower, which shows the deck tilts toward the
            // rider.
            Assert.True(deck.TransformPoint(new Vector3(2.5f, 0, 0)).y < deck.TransformPoint(new Vector3(-2.5f, 0, 0)).y - 0.15f);

            // Moving the rider far off the deck removes its weight. Three seconds lets correction
            // and damping bring the deck back to the origin within 0.01.
            rider.transform.position = new Vector3(20, 5, 0);
            EngineLoop.Run(3);
            Near(Vector3.zero, deck.position, 0.01f);
        }

        /// <summary>
        /// Builds one child per point, named M0, M1 and so on, each placed, turned to its yaw and
        /// given a Marker with the same timeToNext.
        /// </summary>
        private static MarkerPath Path(float timeToNext, params (Vector3 at, float yaw)[] points) =>
            Spawn<MarkerPath>("Path", p =>
            {
                for (int i = 0; i < points.Length; i++)
                {
                    Transform point = Child("M" + i, p.transform);
                    point.position = points[i].at;
                    point.rotation = Quaternion.Euler(0, points[i].yaw, 0);
                    Set(point.gameObject.AddComponent<Marker>(), "timeToNext", timeToNext);
                }
            });

        // J150: the spline blends markers; a follower arrives at each in turn.
        [Fact]
        public void SplineBlendsBetweenMarkersAndAFollowerArrivesAtEachInTurn()
        {
            // Three markers one second apart: the origin facing 0°, (2,0,0) facing 90°, and
            // (2,0,2) facing 180°.
            MarkerPath path = Path(1, (Vector3.zero, 0), (new Vector3(2, 0, 0), 90), (new Vector3(2, 0, 2), 180));
            Marker[] markers = path.GetComponentsInChildren<Marker>();
            // Halfway between M0 and M1 the curve is expected at (1,0,-0.125), slightly off the
            // straight segment. Its rotation is expected at 39.375°, not the plain midpoint of
            // 45°.
            SplineResult half = path.Spline.Evaluate(0.5f);
            Near(new Vector3(1, 0, -0.125f), half.Position);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 39.375f, 0), half.Rotation) < 0.1f);
            // Parameter 3 is expected to sit on M0 again. In Marker mode its rotation matches M0's
            // zero yaw. In FollowPath mode it faces along (-1,0,-1), the heading from M2 at
            // (2,0,2) back to the origin.
            Assert.True(Quaternion.Angle(Quaternion.identity, new Spliner(markers, true, MarkerOrientation.Marker, default).Evaluate(3).Rotation) < 0.1f);
            Near(new Vector3(-1, 0, -1).normalized, new Spliner(markers, true, MarkerOrientation.FollowPath, default).Evaluate(3).Rotation * Vector3.forward);

            var arrivals = new List<string>();
            // Each marker gets two listeners: one on the inspector UnityEvent, read by reflection,
            // and one on the code event. The expected list below shows the inspector one firing
            // first for every marker.
            foreach (Marker marker in markers)
            {
                ((UnityEvent<GameObject>)Get(marker, "onArrive")).AddListener(g => arrivals.Add("inspector " + marker.name));
                marker.OnArrive += g => arrivals.Add(marker.name + " " + g.name);
            }

            // The follower starts at M0. M0 therefore reports an arrival too.
            var cart = Spawn<MarkerFollower>("Cart", f => Set(f, "path", path));
            // 2.5 s covers the two one-second legs with spare time at the end.
            EngineLoop.Run(2.5f);
            Assert.Equal(new[] { "inspector M0", "M0 Cart", "inspector M1", "M1 Cart", "inspector M2", "M2 Cart" }, arrivals);
            Assert.True(cart.AtEnd);
            Near(markers[2].transform.position, cart.transform.position);
        }

        /// <summary>
        /// Builds a MarkerFollowerBlocker and reads the follower from the same object. A 2-wide
        /// deck child with no accepted riders serves as the collider that checks for blockers.
        /// </summary>
        private static MarkerFollower Cart(MarkerPath path) =>
            Spawn<MarkerFollowerBlocker>("Cart", b =>
            {
                Set(b.GetComponent<MarkerFollower>(), "path", path);
                Set(b, "blockableCollider", Deck(null, b.transform, 2).GetComponent<Collider>());
            }).GetComponent<MarkerFollower>();

        // J151: a player ahead stops the platform until they step away.
        [Fact]
        public void PlayerAheadOfAMovingPlatformBlocksItUntilTheyStepAway()
        {
            // The path runs from x 0 to x 8 in 4 s, so the cart moves at 2 u/s.
            MarkerFollower cart = Cart(Path(4, (Vector3.zero, 0), (new Vector3(8, 0, 0), 0)));
            // The intruder stands at x 6, in the cart's way.
            Transform player = Intruder(new Vector3(6, 0.5f, 0));
            player.gameObject.layer = 8;
            EngineLoop.Run(1.5f);
            float stopped = cart.transform.position.x;
            // Without a block the cart would reach about x 3 after 1.5 s. It is expected to stop
            // between x 2 and 2.5, short of the player.
            Assert.InRange(stopped, 2f, 2.5f);
            EngineLoop.Run(0.5f);
            // Exact equality: the stopped cart must not move at all during the extra half second.
            Assert.Equal(stopped, cart.transform.position.x);

            // Moving the player 10 units along z clears the way. The remaining 6 units at 2 u/s
            // take 3 s, which fits in 3.5 s.
            player.position = new Vector3(6, 0.5f, 10);
            EngineLoop.Run(3.5f);
            Near(new Vector3(8, 0, 0), cart.transform.position);
        }

        /// <summary>
        /// 60000 samples at 1000 Hz in one channel is a 60 s clip, so it is still playing when the
        /// tests read the audio sources.
        /// </summary>
        private static AudioClip Clip(string name) => AudioClip.Create(name, 60000, 1, 1000, false);

        /// <summary>
        /// Records the three usage events from the event manager as text in the order they arrive,
        /// so the tests can compare them with an expected list.
        /// </summary>
        private sealed class Heard : EventListener<SelectObject>, EventListener<UseObject>, EventListener<DeSelectObject>
        {
            public readonly List<string> Events = new List<string>();

            public void HandleEvent(SelectObject evt) => Events.Add("select " + evt.Target.name);

            public void HandleEvent(UseObject evt) => Events.Add("use " + evt.Target.name + " by " + evt.Character.name);

            public void HandleEvent(DeSelectObject evt) => Events.Add("deselect " + evt.Target.name);
        }

        /// <summary>
        /// Builds the global audio manager (no clip settings, error checks off), the event manager,
        /// and a Player object that Heard listens on. Returns an ObjectUser placed under the
        /// Player. The selection curves grow the aura's scale and alpha from 0 to 1 in 0.25 s. The
        /// use curves grow its scale from 1 to 2 and fade its alpha from 1 to 0 over the same time.
        /// </summary>
        private static ObjectUser User(Heard heard)
        {
            Spawn<AudioClipManager>("Global", m =>
            {
                m.globalClipSettings = new GlobalClipSettings[0];
                m.gameObject.AddComponent<GlobalRequirements>().checkForErrors = false;
            });
            Spawn<EventManager>("Events");
            var player = new GameObject("Player");
            // GlobalRequirements.Instance is read only after the component above has been spawned,
            // so these two steps cannot be swapped.
            GlobalRequirements.Instance.Player = player;
            EventManager.RegisterListener<SelectObject>(heard, player);
            EventManager.RegisterListener<UseObject>(heard, player);
            EventManager.RegisterListener<DeSelectObject>(heard, player);
            var prompt = new GameObject("Prompt");
            // The prompt starts hidden and shows only while an object is selected.
            prompt.SetActive(false);
            return Spawn<ObjectUser>("Usage Zone", u =>
            {
                u.gameObject.AddComponent<SphereCollider>().isTrigger = true;
                // A kinematic rigidbody lets the trigger sphere report overlaps with static
                // colliders, which have no rigidbody of their own.
                u.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                u.messageObject = prompt;
                u.usageText = Child("Text", prompt.transform).gameObject.AddComponent<Text>();
                u.lineLinker = Spawn<LineLinker>("Line", l =>
                {
                    l.gameObject.AddComponent<LineRenderer>();
                    Set(l, "subdivisions", 4);
                    Set(l, "perlinWeightOverLine", AnimationCurve.Linear(0, 0, 1, 1));
                });
                u.lineStart = player.transform;
                u.characterObject = player;
                u.clipProps = new AProps { Volume = 1 };
                u.selectClip = Clip("select");
                u.deSelectClip = Clip("deselect");
                // After a use, the prompt stays hidden for 0.5 s before the object is selected
                // again. The tests wait 0.6 s to get past this.
                u.reSelectDelay = 0.5f;
                u.selectionCurve = new UsageCurves { scaleCurve = AnimationCurve.Linear(0, 0, 0.25f, 1), alphaCurve = AnimationCurve.Linear(0, 0, 0.25f, 1) };
                u.usageCurve = new UsageCurves { scaleCurve = AnimationCurve.Linear(0, 1, 0.25f, 2), alphaCurve = AnimationCurve.Linear(0, 1, 0.25f, 0) };
            }, player.transform);
        }

        // J152: a tap lever is selected, used, reselected and deselected; going on to a second, each aura fades alone.
        [Fact]
        public void TapObjectIsSelectedUsedReselectedAndDeselectedOnLeaving()
        {
            var heard = new Heard();
            ObjectUser user = User(heard);
            var lever = Spawn<UseableObject>("Lever", o =>
            {
                o.transform.position = new Vector3(10, 0, 0);
                o.gameObject.AddComponent<BoxCollider>();
                o.useageType = UseageTypeName.TAP;
                o.useVerb = "to Pull";
                o.aura = Child("Aura", o.transform);
                o.aura.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { color = new Color(1, 1, 0, 0.8f) };
                o.shaderColours = new[] { "_Color" };
            });
            // Listeners are added to the lever's own UnityEvents, read by name. Each one prefixes
            // the event name, so the shared list shows these events alongside the event-manager
            // ones.
            foreach (string name in new[] { "onSelect", "onUse", "onUseCompleted", "onDeSelect" })
            {
                ((UnityEvent<GameObject>)Get(lever.events, name)).AddListener(g => heard.Events.Add(name + " " + g.name));
            }

            // One frame lets the newly spawned objects run an update before the player first walks
            // up.
            EngineLoop.Step(Dt);

            // The Player is the user's parent. At x 9 it overlaps the lever at x 10, and the
            // prompt text is "Press F " followed by the use verb.
            Walk(user.transform.parent, new Vector3(9, 0, 0));
            Assert.Equal("Press F to Pull", user.usageText.text);
            EngineLoop.Run(0.3f);
            // The selection curve ends at 0.25 s, so after 0.3 s the aura is at full scale.
            Assert.Equal(Vector3.one, lever.aura.localScale);

            // Using hides the prompt at once. After 0.6 s, longer than reSelectDelay, the lever is
            // selected again and the prompt returns. This is the second "onSelect" in the list
            // below.
            user.Use();
            Assert.False(user.messageObject.activeSelf);
            EngineLoop.Run(0.6f);
            Assert.True(user.messageObject.activeSelf);

            // A wall with no UseableObject sits at x 30. Walking onto it logs the
            // missing-component exception and deselects the lever.
            new GameObject("Wall").AddComponent<BoxCollider>().transform.position = new Vector3(30, 0, 0);
            Walk(user.transform.parent, new Vector3(30, 0, 0));
            Assert.Contains("MissingComponentException: No UseableObject component found on Wall", Log);
            EngineLoop.Run(0.3f);
            // After the deselect fade both the scale and the alpha are 0.
            Assert.Equal(Vector3.zero, lever.aura.localScale);
            Assert.Equal(0, lever.aura.GetComponent<MeshRenderer>().material.color.a, 3);
            // For every step the lever's own UnityEvent comes before the event-manager event. The
            // use produces a completion because the lever is TAP.
            Assert.Equal(new[] { "onSelect Player", "select Lever", "onUse Player", "use Lever by Player", "onUseCompleted Player",
                "onSelect Player", "select Lever", "onDeSelect Player", "deselect Lever" }, heard.Events);
            // The 2D audio player holds one source per played clip, in order: select, reselect,
            // then deselect.
            Assert.Equal(new[] { "select", "select", "deselect" },
                GameObject.Find("2D Audio Player").GetComponents<AudioSource>().Select(s => s.clip.name));

            // The clone at x 20 has its own aura. The walk selects the lever at x 9, steps to x 15
            // between the two objects, then selects the bell at x 19. The lever must end faded and
            // the bell at full scale, each unaffected by the other.
            UseableObject bell = UnityEngine.Object.Instantiate(lever, new Vector3(20, 0, 0), Quaternion.identity);
            Walk(user.transform.parent, new Vector3(9, 0, 0));
            EngineLoop.Run(0.3f);
            Walk(user.transform.parent, new Vector3(15, 0, 0));
            Walk(user.transform.parent, new Vector3(19, 0, 0));
            EngineLoop.Run(0.3f);
            Assert.Equal((Vector3.zero, Vector3.one), (lever.aura.localScale, bell.aura.localScale));
        }

        // J152: a bell without an aura completes its use; a crate carried away is dropped by the next interact.
        [Fact]
        public void UseWithoutAuraCompletesAndACarriedCrateIsDroppedAway()
        {
            var heard = new Heard();
            ObjectUser user = User(heard);
            // The bell is TAP at x 10 and the crate is TOGGLE at x 20. Neither has an aura, so use
            // and selection must work without one.
            foreach (var (name, x, type) in new[] { ("Bell", 10, UseageTypeName.TAP), ("Crate", 20, UseageTypeName.TOGGLE) })
            {
                Spawn<UseableObject>(name, o =>
                {
                    o.transform.position = new Vector3(x, 0, 0);
                    o.gameObject.AddComponent<BoxCollider>();
                    o.useageType = type;
                    o.events.onUseCompleted.AddListener(g => heard.Events.Add("completed " + name));
                });
            }

            EngineLoop.Step(Dt);
            Transform player = user.transform.parent;
            Walk(player, new Vector3(9, 0, 0));
            // Using the bell completes it even though there is no aura curve to play.
            user.Use();
            EngineLoop.Step(Dt);
            // Walking back to the origin deselects the bell. The 0.6 s wait then passes the
            // reselect delay before the crate.
            Walk(player, Vector3.zero);
            EngineLoop.Run(0.6f);
            Walk(player, new Vector3(19, 0, 0));
            // Using the crate picks it up. Walking away with it and using again gives a second
            // "use Crate" and then the deselect. The TOGGLE crate never reports completion.
            user.Use();
            Walk(player, Vector3.zero);
            user.Use();
            Assert.Equal(new[] { "select Bell", "use Bell by Player", "completed Bell", "deselect Bell",
                "select Crate", "use Crate by Player", "use Crate by Player", "deselect Crate" }, heard.Events);
        }

        /// <summary>
        /// A configurator that records every object Setup receives, so a test can check that Spawn
        /// passes it the spawned enemy.
        /// </summary>
        private sealed class Seen : SpawnConfigurator
        {
            public readonly List<GameObject> Targets = new List<GameObject>();

            public void Setup(GameObject target) => Targets.Add(target);
        }

        /// <summary>
        /// Creates a prefab marked as poolable, lets the caller add components to it, and spawns a
        /// pool named name plus " Pool" holding size copies.
        /// </summary>
        private static GameObjectPool Pool(string name, int size, Action<GameObject> prefabMore = null)
        {
            GameObject prefab = EngineLoop.CreatePrefab(name);
            prefab.AddComponent<PoolableGameObject>();
            prefabMore?.Invoke(prefab);
            return Spawn<GameObjectPool>(name + " Pool", p =>
            {
                p.prefab = prefab;
                Set(p, "poolSize", size);
            });
        }

        /// <summary>
        /// The pool is created first, because the spawner's centralPool field points at it. The
        /// more callback runs afterwards, so it can override that field.
        /// </summary>
        private static Spawner Spawner(string enemy, int size, Action<Spawner> more = null, Action<GameObject> prefabMore = null)
        {
            GameObjectPool pool = Pool(enemy, size, prefabMore);
            return Spawn<Spawner>(enemy + " Spawner", s =>
            {
                Set(s, "centralPool", pool);
                more?.Invoke(s);
            });
        }

        /// <summary>
        /// Collects every object the spawner reports, in spawn order.
        /// </summary>
        private static List<GameObject> Watch(Spawner spawner)
        {
            var spawned = new List<GameObject>();
            spawner.OnSpawn += spawned.Add;
            return spawned;
        }

        // J153: Spawn(P, D) activates a pooled enemy at P (a destroyed pool falls back to the reference); its return is a kill.
        [Fact]
        public void SpawnActivatesAPooledEnemyWithItsEffectAndCountsItsReturnAsAKill()
        {
            // A one-slot pool for the spawn effect. The effect finds it by the name "Puff Pool".
            Pool("Puff", 1);
            Spawner spawner = Spawner("Goblin", 2, s =>
            {
                // A destroyed pool component compares equal to null in Unity. The spawner must
                // therefore fall back to the pool named by centralPoolReference.
                var gone = s.gameObject.AddComponent<GameObjectPool>();
                UnityEngine.Object.DestroyImmediate(gone);
                Set(s, "centralPool", gone);
                Set(s, "centralPoolReference", new SceneReference { objectName = "Goblin Pool" });
            }, p =>
            {
                var effect = p.AddComponent<SpawnEffect>();
                effect.SpawnEffectPool = new SceneReference { objectName = "Puff Pool" };
                // The effect is placed at the spawn point plus this offset and scaled uniformly by
                // 2.
                effect.Offset = new Vector3(0, 1, 0);
                effect.SpawnEffectScale = 2;
            });
            var counts = new List<string>();
            spawner.OnCountsChanged += () => counts.Add($"{spawner.TotalSpawned} {spawner.CurrentlyAlive} {spawner.TotalKilled}");
            List<GameObject> spawned = Watch(spawner);
            var config = new Seen();

            // Spawns at (3,0,4) facing left and passes the recording configurator.
            spawner.Spawn(new Vector3(3, 0, 4), Vector3.left, config);
            GameObject goblin = spawned.Single();
            Assert.Equal(new Vector3(3, 0, 4), goblin.transform.position);
            Near(Vector3.left, goblin.transform.forward);
            Assert.Same(goblin, config.Targets.Single());
            // The effect is the single active child of the Puff pool's container. It sits at
            // (3,1,4), the spawn point plus the (0,1,0) offset, with scale 2 on every axis.
            Transform effect = GameObject.Find("GameObject Pool - Puff - Puff Pool").transform.Cast<Transform>().Single(t => t.gameObject.activeSelf);
            Assert.Equal(new Vector3(3, 1, 4), effect.position);
            Assert.Equal(new Vector3(2, 2, 2), effect.localScale);

            // Deactivating the goblin returns it to the pool. After 0.6 s the counts (total,
            // alive, killed) move from "1 1 0" to "1 0 1".
            goblin.SetActive(false);
            EngineLoop.Run(0.6f);
            Assert.Equal(new[] { "1 1 0", "1 0 1" }, counts);
        }

        // J154: an area spawner of radius 5 scatters 3 spawns within 5 u.
        [Fact]
        public void AreaSpawnsScatterWithinItsRadius()
        {
            // A fixed seed makes the scattered positions the same on every run.
            UnityEngine.Random.InitState(3);
            Spawner spawner = Spawner("Goblin", 3, s =>
            {
                s.transform.position = new Vector3(10, 2, 0);
                var area = s.gameObject.AddComponent<SpawnInArea>();
                Set(area, "onStart", true);
                Set(area, "defaultCount", 3);
                Set(area, "radius", 5f);
            });
            List<GameObject> spawned = Watch(spawner);
            EngineLoop.Step(Dt);

            Assert.Equal(3, spawned.Distinct().Count());
            // The 0.01 lower bound also rules out a spawn landing exactly on the spawner's centre
            // at (10,2,0).
            Assert.All(spawned, g => Assert.InRange(Vector3.Distance(new Vector3(10, 2, 0), g.transform.position), 0.01f, 5));
        }

        // J154: a point spawner spawns on each of its points; round robin cycles them with their facing.
        [Fact]
        public void PointSpawnsOnePerPointAndRoundRobinCyclesThePointsWithTheirFacing()
        {
            // Three points at x 0, 3 and 6, turned to yaws 0, 90 and 180.
            Spawner onPoints = Spawner("Goblin", 3, s =>
            {
                for (int i = 0; i < 3; i++)
                {
                    Transform point = Child("Point " + i, s.transform);
                    point.position = new Vector3(3 * i, 0, 0);
                    point.rotation = Quaternion.Euler(0, 90 * i, 0);
                }

                Set(s.gameObject.AddComponent<SpawnOnPoints>(), "onStart", true);
            });
            List<GameObject> goblins = Watch(onPoints);
            // The orc spawner takes its points from the goblin spawner's children.
            Spawner robin = Spawner("Orc", 4, s => s.gameObject.AddComponent<SpawnOnPointsConfigurator>().SetParent(onPoints.transform));
            List<GameObject> orcs = Watch(robin);
            EngineLoop.Step(Dt);
            // The x values are sorted because the test does not check which point spawns first,
            // only that each point gets one goblin.
            Assert.Equal(new[] { 0f, 3, 6 }, goblins.Select(g => g.transform.position.x).OrderBy(x => x));

            // The round robin is expected to start at point 1: the spawns go to points 1, 2, 0 and
            // then 1 again. The fourth spawn shows the wrap, and each orc takes its point's
            // facing.
            for (int i = 0; i < 4; i++)
            {
                robin.Spawn();
                Transform point = onPoints.transform.GetChild((i + 1) % 3);
                Near(point.position, orcs[i].transform.position);
                Near(point.forward, orcs[i].transform.forward);
            }
        }

        /// <summary>
        /// Reads the current float value on the named input port of the single WaitRepeating node
        /// inside the wrapper's macro.
        /// </summary>
        private static float Port(MacroNodeWrapper wrapper, string port) =>
            ((ValueInput<float>)wrapper.macro.allNodes.OfType<WaitRepeating>().Single().GetInputPort(port)).value;

        // J155: a spawned enemy gets the AI variables and a running module macro.
        [Fact]
        public void SpawnedEnemyRunsTheModuleMacroWithTheSpawnersVariables()
        {
            // The macro holds one WaitRepeating node. Its Interval input is bound to the variable
            // "interval" and its Time input to "aggression".
            var macro = ScriptableObject.CreateInstance<Macro>();
            var waiting = macro.AddNode(new WaitRepeating());
            FlowScript.BindInput(waiting, "Interval", "interval");
            FlowScript.BindInput(waiting, "Time", "aggression");
            Spawner spawner = Spawner("Wolf", 2, s =>
            {
                var ai = s.gameObject.AddComponent<SetAI>();
                // One AI slot only, so the second Spawn below finds none and logs the pool-size
                // message.
                Set(ai, "aiPoolSize", 1);
                ai.tweakables.AddVariable("aggression", 0.7f);
                var module = s.gameObject.AddComponent<ModuleAdder>();
                Set(module, "macro", macro);
                module.tweakables.AddVariable("interval", 1.5f);
            }, p => p.AddComponent<PoolableFlowScript>());
            List<GameObject> spawned = Watch(spawner);
            spawner.Spawn();

            var script = spawned.Single().GetComponent<PoolableFlowScript>();
            // "aggression" comes from SetAI's tweakables and "interval" from ModuleAdder's. Both
            // must reach the macro's ports through the spawned script.
            Assert.Equal(0.7f, script.blackboard.GetVariable("aggression").value);
            MacroNodeWrapper wrapper = script.graph.allNodes.OfType<MacroNodeWrapper>().Single();
            Assert.True(wrapper.macro.isRunning);
            Assert.Same(script, wrapper.macro.agent);
            Assert.Equal(1.5f, Port(wrapper, "Interval"));
            Assert.Equal(0.7f, Port(wrapper, "Time"));

            spawner.Spawn();
            Assert.Contains("No AI found in pool! You should increase the AI pool size of this spawner.", Log);
        }

        /// <summary>
        /// Each wave is placed under "Waves" at z 10 times its index and holds one enemy entry
        /// using the counts value. Only the wave at the checkpoint index is flagged as a
        /// checkpoint.
        /// </summary>
        private static WaveSpawner Waves(Spawner spawner, int[] counts, int checkpoint = -1) =>
            Spawn<WaveSpawner>("Wave Spawner", w =>
            {
                Transform parent = Child("Waves", w.transform);
                for (int i = 0; i < counts.Length; i++)
                {
                    var wave = Child("Wave " + i, parent).gameObject.AddComponent<SpawnWave>();
                    wave.transform.position = new Vector3(0, 0, 10 * i);
                    Set(wave, "enemies", new[] { new SpawnWaveEnemy { spawner = spawner, count = counts[i] } });
                    Set(wave, "checkpoint", i == checkpoint);
                }

                Set(w, "wavesParent", parent);
                Set(w, "buttons", Child("Buttons", w.transform));
            });

        private static SpawnWave Wave(WaveSpawner waves, int index) => waves.transform.Find("Waves").GetChild(index).GetComponent<SpawnWave>();

        /// <summary>
        /// Deactivating each enemy returns it to its pool. The 0.6 s run gives the spawners time to
        /// count the returns as kills.
        /// </summary>
        private static void KillAll(IEnumerable<GameObject> enemies)
        {
            foreach (GameObject enemy in enemies)
            {
                enemy.SetActive(false);
            }

            EngineLoop.Run(0.6f);
        }

        // J156: a wave spawns its enemies; their deaths finish it and prepare the next.
        [Fact]
        public void AdvancedWaveSpawnsItsEnemiesAndFinishesWhenTheyDie()
        {
            Spawner spawner = Spawner("Goblin", 4);
            List<GameObject> spawned = Watch(spawner);
            WaveSpawner waves = Waves(spawner, new[] { 2, 3 }, checkpoint: 1);
            var heard = new List<string>();
            waves.OnWaveStarted.AddListener(w => heard.Add("started " + w.Index));
            waves.OnWaveFinished.AddListener(w => heard.Add("finished " + w.Index));
            ((UnityEvent)Get(Wave(waves, 1), "onPrepare")).AddListener(() => heard.Add("prepared 1"));
            EngineLoop.Step(Dt);

            // The second call comes while wave 0 is still active. Only two goblins spawn and only
            // "started 0" is heard, so it starts nothing.
            waves.AdvanceWave();
            waves.AdvanceWave();
            Assert.True(WaveSpawner.WaveActive);
            EngineLoop.Run(0.3f);
            Assert.Equal(2, spawned.Count);

            KillAll(spawned);
            Assert.False(WaveSpawner.WaveActive);
            Assert.Equal(new[] { "started 0", "prepared 1", "finished 0" }, heard);
            // Once wave 0 ends, the buttons move to the next wave's position at z 10.
            Assert.Equal(new Vector3(0, 0, 10), waves.transform.Find("Buttons").position);
            // Wave 1 is the checkpoint. Preparing it after wave 0 finishes stores 1 in the saved
            // checkpoint.
            Assert.Equal(1, PlayerPrefs.GetInt("wave-checkpoint"));
            Assert.Contains(Log, l => l.StartsWith("Analytics: WaveFinished {Wave=Wave0, Duration="));

            // This starts wave 1 with its three goblins. KillAll then covers the whole recorded
            // list, so wave 1 finishes with the final "finished 1" event.
            waves.AdvanceWave();
            EngineLoop.Run(0.3f);
            KillAll(spawned);
            Assert.Equal((false, "finished 1"), (WaveSpawner.WaveActive, heard.Last()));
        }

        // J157: wave index 2 shows "3" and the enemies left.
        [Fact]
        public void WaveCounterShowsTheWaveNumberAndTheEnemiesLeft()
        {
            Spawner spawner = Spawner("Goblin", 5);
            List<GameObject> spawned = Watch(spawner);
            // A saved checkpoint of 2 makes the first AdvanceWave start wave index 2, which the
            // counter shows as "3".
            PlayerPrefs.SetInt("wave-checkpoint", 2);
            WaveSpawner waves = Waves(spawner, new[] { 1, 1, 5, 1 });
            var holder = new GameObject("Wave Display");
            holder.SetActive(false);
            var number = Child("Wave", holder.transform).gameObject.AddComponent<Text>();
            var left = Child("Left", holder.transform).gameObject.AddComponent<Text>();
            Spawn<WaveCounter>("Wave Counter", c =>
            {
                Set(c, "holder", holder);
                Set(c, "waveCounter", number);
                Set(c, "enemyCounter", left);
                Set(c, "spawner", waves);
            });
            EngineLoop.Step(Dt);

            waves.AdvanceWave();
            Assert.True(holder.activeSelf);
            // Right after the advance the counter already reads 1 enemy left. After the 0.6 s run
            // it reads the wave's 5, and killing one brings it to 4.
            Assert.Equal(("3", "1"), (number.text, left.text));
            EngineLoop.Run(0.6f);
            Assert.Equal("5", left.text);
            KillAll(spawned.Take(1));
            Assert.Equal("4", left.text);
        }

        /// <summary>
        /// Builds an array of the private nested WaveIndexMusic type by reflection. Each entry
        /// holds a starting wave index plus calm and fight commands for its two clips.
        /// </summary>
        private static Array Entries(params (int start, AudioClip calm, AudioClip fight)[] entries)
        {
            Type entry = typeof(WaveMusic).GetNestedType("WaveIndexMusic", BindingFlags.NonPublic);
            Array list = Array.CreateInstance(entry, entries.Length);
            for (int i = 0; i < entries.Length; i++)
            {
                object music = Activator.CreateInstance(entry, true);
                Set(music, "WaveStart", entries[i].start);
                Set(music, "CalmMusic", new MusicMixer.Command { Clip = entries[i].calm });
                Set(music, "FightMusic", new MusicMixer.Command { Clip = entries[i].fight });
                list.SetValue(music, i);
            }

            return list;
        }

        /// <summary>
        /// 0.15 s is longer than the 0.1 s fades, so exactly one enabled source should be playing.
        /// Single throws if a crossfade is still running on both.
        /// </summary>
        private static string Playing(MusicMixer mixer)
        {
            EngineLoop.Run(0.15f);
            return mixer.GetComponents<AudioSource>().Single(s => s.enabled && s.isPlaying).clip.name;
        }

        // J158: a wave plays its entry's fight track, a finish its calm one.
        [Fact]
        public void WaveMusicPicksTheEntryForEachWaveIndex()
        {
            // Checkpoint 2 again, with five waves. new int[5] gives each wave a count of 0.
            PlayerPrefs.SetInt("wave-checkpoint", 2);
            WaveSpawner waves = Waves(Spawner("Goblin", 1), new int[5]);
            MusicMixer mixer = Spawn<MusicMixer>("Music", m =>
            {
                Set(m, "fadeInCurve", AnimationCurve.Linear(0, 0, 0.1f, 1));
                Set(m, "fadeOutCurve", AnimationCurve.Linear(0, 1, 0.1f, 0));
                m.gameObject.AddComponent<AudioSource>();
                m.gameObject.AddComponent<AudioSource>();
            });
            Spawn<WaveMusic>("Wave Music", w =>
            {
                Set(w, "mixer", mixer);
                // Waves from index 0 use A and B. Waves from index 3 onward use C and D.
                Set(w, "waves", Entries((0, Clip("A"), Clip("B")), (3, Clip("C"), Clip("D"))));
                Set(w, "spawner", waves);
            });
            // Before any wave, the calm track of the first entry plays.
            Assert.Equal("A", Playing(mixer));
            // This starts wave 2. Since 2 is below 3 it uses entry 0's fight track B, and
            // deactivating the wave returns to calm A. The next advance starts wave 3, which
            // switches to D, and its end plays C.
            waves.AdvanceWave();
            Assert.Equal("B", Playing(mixer));
            Wave(waves, 2).Deactivate();
            Assert.Equal("A", Playing(mixer));
            waves.AdvanceWave();
            Assert.Equal("D", Playing(mixer));
            Wave(waves, 3).Deactivate();
            Assert.Equal("C", Playing(mixer));
        }

        /// <summary>
        /// Builds two bounders, each made of two player-only trigger spheres centred at z 0 and z
        /// 5. The alert spheres have radius 5 and the forget spheres radius 10, so the forget area
        /// surrounds the alert one.
        /// </summary>
        private static Territory Territory() =>
            Spawn<Territory>("Territory", t =>
            {
                foreach ((string name, float radius) in new[] { ("alertBounder", 5f), ("forgetBounder", 10f) })
                {
                    var bounder = Child(name, t.transform).gameObject.AddComponent<TerritoryBounder>();
                    foreach (float z in new[] { 0f, 5f })
                    {
                        var bound = Child("Bound", bounder.transform).gameObject.AddComponent<SphereCollider>();
                        bound.transform.position = new Vector3(0, 0, z);
                        bound.radius = radius;
                        bound.isTrigger = true;
                        Set(bound.gameObject.AddComponent<TerritoryBound>(), "filter", CharacterFilter.Player);
                    }
                    Set(t, name, bounder);
                }
            });

        /// <summary>
        /// Records both territory events with the resident's name, so the order across residents
        /// can be checked.
        /// </summary>
        private static void Listen(TerritoryResident resident, List<string> alerts)
        {
            resident.OnTerritoryInvaded += g => alerts.Add(resident.name + " invaded by " + g.name);
            resident.OnTerritoryExited += g => alerts.Add(resident.name + " left by " + g.name);
        }

        // J159: the alert bound alerts residents until the forget bound is left.
        [Fact]
        public void PlayerCrossingTheAlertBoundAlertsResidentsUntilTheyLeaveTheForgetBound()
        {
            Territory territory = Territory();
            var alerts = new List<string>();
            foreach (string name in new[] { "Wolf", "Bear" })
            {
                var resident = Spawn<TerritoryResident>(name);
                Listen(resident, alerts);
                territory.RegisterResident(resident.gameObject);
            }

            Transform player = Intruder(new Vector3(30, 0, 0));
            // At x 8 the player is outside both alert spheres (9.4 from the one at z 5) but inside
            // the forget area, so nothing fires yet.
            Walk(player, new Vector3(8, 0, 0));
            Assert.Empty(alerts);
            // x 3 is inside the alert sphere, so both residents are alerted in registration order.
            // Going back to x 8 stays inside the forget area, so nothing is reported as exited.
            Walk(player, new Vector3(3, 0, 0));
            Walk(player, new Vector3(8, 0, 0));
            Assert.Equal(new[] { "Wolf invaded by Player", "Bear invaded by Player" }, alerts);
            // (0,0,14) is 9 units from the forget sphere at z 5, so the player is still inside the
            // forget area even though it is far outside the alert one.
            Walk(player, new Vector3(0, 0, 14));
            Assert.True(((TerritoryBounder)Get(territory, "forgetBounder")).Contains(player.gameObject));
            // Only leaving the whole forget area reports the exit to both residents.
            Walk(player, new Vector3(30, 0, 0));
            Assert.Equal(new[] { "Wolf left by Player", "Bear left by Player" }, alerts.Skip(2));
        }

        // J160: residents registered by configurator or flow node are alerted.
        [Fact]
        public void EnemySpawnedIntoATerritoryIsAlertedByItsInvasion()
        {
            Territory territory = Territory();
            // The RegisterTerritory configurator links each spawned wolf to the territory. The
            // prefab carries its resident on a child named "Senses".
            Spawner spawner = Spawner("Wolf", 2, s => Set(s.gameObject.AddComponent<RegisterTerritory>(), "territory", territory),
                p => Child("Senses", p.transform).gameObject.AddComponent<TerritoryResident>());
            List<GameObject> spawned = Watch(spawner);
            spawner.Spawn(new Vector3(2, 0, 0), Vector3.forward);
            var alerts = new List<string>();
            Listen(spawned.Single().GetComponentInChildren<TerritoryResident>(), alerts);
            var bear = Spawn<TerritoryResident>("Bear");
            Listen(bear, alerts);
            // The flow-node form registers the bear with the same territory.
            new Assets.Scripts.Flow.Character.Territories.RegisterTerritory().Invoke(bear.gameObject, territory);

            Transform player = Intruder(new Vector3(30, 0, 0));
            Walk(player, new Vector3(8, 0, 0));
            // Walking to x 8 alerts no one. Prompting the bear alone is expected to alert every
            // registered resident, the spawned wolf's Senses first.
            bear.PromptInvasion(player.gameObject);
            Assert.Equal(new[] { "Senses invaded by Player", "Bear invaded by Player" }, alerts);
        }

        // J161: a looped route links its children in a ring and finds the closest.
        [Fact]
        public void LoopedRouteLinksItsChildrenInARingAndFindsTheClosest()
        {
            // A looped route with children A, B and C.
            var route = Spawn<WaypointRoute>("Route", r =>
            {
                Set(r, "loop", true);
                foreach (string name in new[] { "A", "B", "C" })
                {
                    // name[0] - 'A' gives 0, 1 and 2, which places the points at x 0, 5 and 10.
                    Child(name, r.transform).position = new Vector3(5 * (name[0] - 'A'), 0, 0);
                }
            });
            Waypoint[] points = route.GetComponentsInChildren<Waypoint>();
            // With the loop, Get(true) gives each point's successor and C wraps to A. Get(false)
            // gives the predecessor and A wraps to C.
            Assert.Equal(new[] { "B", "C", "A" }, points.Select(p => p.Get(true).name));
            Assert.Equal(new[] { "C", "A", "B" }, points.Select(p => p.Get(false).name));
            // (6,0,2) is about 2.24 from B at x 5 and about 4.47 from C at x 10, so B is the
            // closest.
            Assert.Same(points[1], route.GetClosest(new Vector3(6, 0, 2)));
        }
    }
}
