/*
 * Tests for the interaction triggers, actions and logic gates, each spawning components through
 * the EngineTest helpers, advancing time with EngineLoop, and asserting on what their events
 * reported. Every listener built by Note appends its label to the shared heard list, so the order
 * of entries is the order in which the events fired. Tests that need a start step call
 * EngineLoop.Step before triggering. Errors the components raise are read back from Log rather
 * than caught.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Environment.Interaction.Actions;
using Assets.Scripts.Environment.Interaction.Logic;
using Assets.Scripts.Environment.Interaction.Triggers;
using Assets.Scripts.Environment.ObjectUsage.Events;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.GameTime;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class InteractionTests : EngineTest
    {
        /// <summary>
        /// Masks are built as 1 &lt;&lt; 8 = 256, so a trigger given this mask selects bodies on
        /// this layer only.
        /// </summary>
        private const int PlayerLayer = 8;

        /// <summary>
        /// xUnit creates a fresh test-class instance for each test, so this list starts empty in
        /// every test.
        /// </summary>
        private readonly List<string> heard = new List<string>();

        /// <summary>
        /// Each call returns a new closure. Listeners added with the same label stay separate, and
        /// each firing adds one entry.
        /// </summary>
        private UnityAction Note(string name) => () => heard.Add(name);

        // A static trigger box, 1 u wide at the origin.
        private static T Zone<T>(string name, Action<T> setup) where T : Component => Spawn<T>(name, z =>
        {
            // The collider is made a trigger so that bodies overlapping it produce trigger events
            // instead of being pushed out.
            z.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            setup(z);
        });

        // A kinematic fighter at the origin, so its hit box reports contacts.
        private static CharacterHitBox Mover(string name, CharacterTeam team) => Fighter(name, c =>
        {
            // deffensiveTeams is given just the one team, which is what the character filters in
            // these tests are expected to match on.
            c.deffensiveTeams = new[] { team };
            // Unity reports trigger contacts only when one of the two colliders has a Rigidbody.
            // Making it kinematic keeps gravity from moving the fighter off the origin.
            c.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        });

        // A kinematic box at the origin.
        private static GameObject Body(string name, int layer = 0)
        {
            // The layer is set before any collider exists, so the mask check sees it from the
            // first physics step.
            var body = new GameObject(name) { layer = layer };
            body.AddComponent<BoxCollider>();
            body.AddComponent<Rigidbody>().isKinematic = true;
            return body;
        }

        // J111, J115: a limited, delayed spawn relay passes the object on; inactive calls are spent.
        [Fact]
        public void GateDelaysItsActionAndCountsDownItsTriggers()
        {
            var spawned = new List<GameObject>();
            var relay = Spawn<ObjectSpawnedTrigger>("Spawn Relay", r =>
            {
                // The one-second delay and three-trigger limit combine below: four calls are made,
                // one while inactive, and only two objects arrive after the delay.
                r.eventSettings.delaySeconds = 1;
                r.eventSettings.maxTriggers = 3;
                r.eventSettings.forcedEvent.AddListener(Note("forced"));
                r.OnSpawn += spawned.Add;
            });
            var enemy = new GameObject("Enemy");
            // The object is inactive during this first call. The test expects the call to use up
            // one of the three triggers without ever spawning.
            relay.gameObject.SetActive(false);
            relay.Trigger(enemy);
            relay.gameObject.SetActive(true);

            relay.Trigger(enemy);
            relay.Trigger(enemy);
            relay.Trigger(enemy);
            // After 0.9 s the one-second delay has not passed, so nothing is spawned yet. The next
            // 0.2 s takes the total to 1.1 s and releases both pending objects.
            EngineLoop.Run(0.9f);
            Assert.Empty(spawned);
            EngineLoop.Run(0.2f);
            Assert.Equal(new[] { enemy, enemy }, spawned);
            // The forced listener heard all four calls, including the inactive and the over-limit
            // one, while maxTriggers has counted down from 3 to 0.
            Assert.Equal((4, 0), (heard.Count, relay.eventSettings.maxTriggers));
        }

        // J112: a Player-layer box hears the player enter and leave; enemy-filtered triggers hear an enemy.
        [Fact]
        public void ColliderTriggerReportsPlayerLayerEnterAndExitOnly()
        {
            var entered = new List<GameObject>();
            var exited = new List<GameObject>();
            var touched = new List<GameObject>();
            // Both fighters sit at the origin inside every zone, so the filters alone decide who
            // is reported.
            Mover("Hero", CharacterTeam.PLAYER);
            CharacterHitBox enemy = Mover("Grunt", CharacterTeam.AI_ENEMY);
            Zone<ColliderTrigger>("Door Zone", z =>
            {
                // With the mask at 256, the Door Zone ignores the crate on layer 31 and the
                // fighters, and reports only the player box.
                Set(z, "triggers", (LayerMask)(1 << PlayerLayer));
                z.OnCollide += entered.Add;
                ((TriggerUnityEvent)Get(z, "exitUnityActions")).AddListener(exited.Add);
            });
            Spawn<MultiColliderTrigger>("Plates", m =>
            {
                Set(m, "triggers", (LayerMask)(1 << PlayerLayer));
                // The handler records the name of whatever object it is given. The assertions
                // expect Crate among them.
                m.OnCollide += plate => heard.Add(plate.name);
                Child("Plate", m.transform).gameObject.AddComponent<BoxCollider>().isTrigger = true;
            });
            Zone<CharacterColliderTrigger>("Alarm", z =>
            {
                // CharacterFilter.Enemies should exclude Hero and pass only Grunt.
                Set(z, "filter", CharacterFilter.Enemies);
                z.OnCollide += touched.Add;
            });
            Spawn<MultiCharacterColliderTrigger>("Tripwires", m =>
            {
                Child("Wire", m.transform).gameObject.AddComponent<BoxCollider>().isTrigger = true;
                Set(m, "filter", CharacterFilter.Enemies);
                m.OnCollide += touched.Add;
            });
            // Vault has no mask set, and the test expects it to report the crate.
            Zone<ColliderTrigger>("Vault", z => z.OnCollide += g => heard.Add("vault " + g.name));
            Body("Crate", 31);
            GameObject player = Body("Player", PlayerLayer);
            // The first 0.1 s registers the overlaps. Moving the player to x = 5 takes it well
            // outside the 1 u zone, so the second run produces its exit.
            EngineLoop.Run(0.1f);
            player.transform.position = new Vector3(5, 0, 0);
            EngineLoop.Run(0.1f);

            Assert.Equal(new[] { player }, entered);
            Assert.Equal(new[] { player }, exited);
            Assert.Contains("Crate", heard);
            Assert.Contains("vault Crate", heard);
            // Grunt appears twice, once from the Alarm zone and once from the Tripwire child, and
            // Hero never appears.
            Assert.Equal(new[] { enemy.gameObject, enemy.gameObject }, touched);
        }

        // J113: an event trigger relays its lever's use; a pause trigger relays pause and resume.
        [Fact]
        public void EventTriggerRelaysTheChosenEventOfItsContextWithItsCause()
        {
            Spawn<EventManager>("Events");
            var lever = new GameObject("Lever");
            Spawn<EventTrigger>("Gate Opener", t =>
            {
                // The selector names the UseObject event by its full type name.
                Set(t, "selection", new Assets.Scripts.Inspector.Properties.EventSelector { eventName = typeof(UseObject).FullName });
                Set(t, "context", lever);
                t.OnTrigger += user => heard.Add(user.name);
            });
            Spawn<PauseResumeTrigger>("Music Duck", t =>
            {
                t.OnPause += Note("paused");
                t.OnResume += Note("resumed");
            });
            // One step lets the trigger components start before any event is raised.
            EngineLoop.Step(1 / 60f);

            // The second argument is the context. This call names a different lever, so the
            // trigger must stay silent; only the call below for the lever itself records its user.
            EventManager.Trigger(new UseObject(new GameObject("Player"), lever), new GameObject("Other Lever"));
            EventManager.Trigger(new UseObject(new GameObject("Player"), lever), lever);
            Pause.PauseGame(false);
            Pause.ResumeGame();
            Assert.Equal(new[] { "Player", "paused", "resumed" }, heard);
        }

        // J114: an enable trigger fires on each enable; a start action on awake, then start.
        [Fact]
        public void LifecycleRelaysFireOnEnableAwakeAndStart()
        {
            // The enable event fires once when the lamp spawns and again after it is deactivated
            // and reactivated, giving the two leading "enable" entries.
            var lamp = Spawn<OnEnableTrigger>("Lamp", t => t.OnEnableEvent += Note("enable"));
            lamp.gameObject.SetActive(false);
            lamp.gameObject.SetActive(true);
            Spawn<StartAction>("Intro", s =>
            {
                s.onAwake.AddListener(Note("awake"));
                s.onStart.AddListener(Note("start"));
            });
            // Awake already ran at spawn; this step is what runs Start, giving "awake" before
            // "start".
            EngineLoop.Step(1 / 60f);
            Assert.Equal(new[] { "enable", "enable", "awake", "start" }, heard);
        }

        // J116: an animation event runs the event of its id; an id past the list throws.
        [Fact]
        public void AnimationEventRunsTheEventOfItsIdAndThrowsPastTheList()
        {
            var trigger = Spawn<AnimationTrigger>("Chest", a =>
            {
                a.events = new[] { new UnityEvent(), new UnityEvent() };
                a.events[0].AddListener(Note("0"));
                a.events[1].AddListener(Note("1"));
            });

            // SendMessage calls the component's Execute method with the id. Id 1 runs the second
            // event.
            trigger.gameObject.SendMessage("Execute", 1);
            // Id 2 is past the two-element array. The resulting IndexOutOfRangeException is
            // expected in Log, not thrown into the test.
            trigger.gameObject.SendMessage("Execute", 2);
            Assert.Equal(new[] { "1" }, heard);
            Assert.Contains(Log, l => l.StartsWith("IndexOutOfRangeException"));
        }

        // J117: take-off and landing fire their events; without a tester it throws.
        [Fact]
        public void GroundStateChangeFiresOnTakeOffAndLanding()
        {
            // The ground's top face is at y = 0.5, half a unit below the jumper's starting height
            // of 1.
            new GameObject("Ground").AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
            var jumper = Spawn<GroundStateChanged>("Jumper", g =>
            {
                g.transform.position = new Vector3(0, 1, 0);
                // A layerMask of -1 has every bit set, so the ray tester hits the ground on any
                // layer.
                g.gameObject.AddComponent<RayMidairTester>().layerMask = -1;
                g.OnAired += Note("aired");
                g.OnGrounded += Note("grounded");
            });
            // The heights 1, 5, 1 mean staying grounded, leaving the ground, then landing. Only
            // the two changes fire, so the initial grounded state adds nothing.
            foreach (float height in new[] { 1, 5, 1 })
            {
                jumper.transform.position = new Vector3(0, height, 0);
                EngineLoop.Run(0.1f);
            }

            Assert.Equal(new[] { "aired", "grounded" }, heard);
            // The statue has no RayMidairTester, and the test expects its first step to log the
            // missing-component error.
            Spawn<GroundStateChanged>("Statue");
            EngineLoop.Step(1 / 60f);
            Assert.Contains("MissingComponentException: No midair tester!", Log);
        }

        // J118: once waiting, a burst that lives and dies fires the done events once.
        [Fact]
        public void ParticlesDoneFiresOnceTheBurstHasLivedAndDied()
        {
            var sparks = Spawn<ParticleSystem>("Sparks", p =>
            {
                ParticleSystem.MainModule main = p.main;
                // With playOnAwake off, no particles exist until Emit, so the first 0.2 s of
                // waiting must not count as done.
                main.playOnAwake = false;
                main.startLifetime = 1;
            });
            var trigger = sparks.gameObject.AddComponent<ParticleSystemDoneTrigger>();
            trigger.OnDone += Note("done");

            trigger.StartWaiting();
            EngineLoop.Run(0.2f);
            sparks.Emit(5);
            // The burst was emitted at 0.2 s with a 1 s lifetime, so at 0.8 s of age it is still
            // alive. The next 0.4 s takes it to 1.2 s, past its death, and done fires exactly
            // once.
            EngineLoop.Run(0.8f);
            Assert.Empty(heard);
            EngineLoop.Run(0.4f);
            Assert.Single(heard);
        }

        // J119: the camera 25 u away fires the far slot once; an uncovered distance is logged.
        [Fact]
        public void LevelOfDetailFiresTheSlotOfTheCameraDistanceOnce()
        {
            LODSlot Slot(float min, float max, string name)
            {
                // A negative max marks the slot as open-ended through infinityMax.
                var slot = new LODSlot { minDistance = min, maxDistance = max, infinityMax = max < 0, onEnter = new UnityEvent() };
                slot.onEnter.AddListener(Note(name));
                return slot;
            }

            // The camera at z = 25 is 25 u from both spawned objects at the origin.
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().transform.position = new Vector3(0, 0, 25);
            Spawn<LevelOfDetailTrigger>("Tower", t =>
            {
                Set(t, "slots", new[] { Slot(0, 20, "near"), Slot(20, -1, "far") });
                // With a 0.1 s update over 0.5 s the tower rechecks several times. The test
                // expects the far slot (20 and up) to fire only once, on entry.
                Set(t, "updateTime", 0.1f);
            });
            // The hut covers only 0–20 u, so the 25 u distance matches no slot and "No slots
            // found!" is logged.
            Spawn<LevelOfDetailTrigger>("Hut", t => Set(t, "slots", new[] { Slot(0, 20, "hut") }));

            EngineLoop.Run(0.5f);
            Assert.Equal(new[] { "far" }, heard);
            Assert.Contains("No slots found!", Log);
        }

        // J120: a lever loads at rest at +angle and a toggle swings it to -angle.
        [Fact]
        public void LeverRestsAtItsEndPoseAndToggleSwingsItAroundThePivot()
        {
            var lever = Spawn<LeverTrigger>("Lever", l =>
            {
                l.transform.position = Vector3.up;
                // The pivot is created with no parent, and the lever at (0, 1, 0) swings around it
                // on the z axis.
                l.pivot = Child("Pivot", null);
                l.axis = Vector3.forward;
                l.toggleAngle = 45;
                l.toggleSpeed = 10;
            });

            EngineLoop.Step(1 / 60f);
            // Rotating (0, 1, 0) by +45° about z gives (−sin 45°, cos 45°) = (−0.7071, 0.7071),
            // the resting pose after start.
            Near(new Vector3(-0.7071f, 0.7071f, 0), lever.transform.position);

            lever.Toggle();
            EngineLoop.Run(0.1f);
            // Both end poses have |x| = 0.7071, so |x| < 0.6 after 0.1 s shows the lever is
            // mid-swing rather than snapping.
            Assert.True(Mathf.Abs(lever.transform.position.x) < 0.6f);
            EngineLoop.Run(1.5f);
            // The −45° pose mirrors the start: (0.7071, 0.7071).
            Near(new Vector3(0.7071f, 0.7071f, 0), lever.transform.position);
        }

        // J121: a count gate sends on every third call, or only once.
        [Fact]
        public void CountGateSendsOnEveryNthCallOrOnlyOnce()
        {
            int call = 0;
            CountLogic Gate(int count, ResetMode mode) => Spawn<CountLogic>(mode.ToString(), c =>
            {
                c.countToSend = count;
                c.mode = mode;
                // The closure reads call when the event fires, so each entry records which loop
                // pass triggered it.
                c.events.AddListener(() => heard.Add(mode + " " + call));
            });
            // counter sends at calls 3 and 6 and resets to zero. single sends at call 2 and then
            // disables itself, which is why its entry comes first.
            CountLogic counter = Gate(3, ResetMode.RESET_TO_ZERO), single = Gate(2, ResetMode.NEVER_SEND_AGAIN);
            for (call = 1; call <= 7; call++)
            {
                counter.Trigger();
                single.Trigger();
            }

            Assert.Equal(new[] { "NEVER_SEND_AGAIN 2", "RESET_TO_ZERO 3", "RESET_TO_ZERO 6" }, heard);
            Assert.False(single.enabled);
        }

        // J122: a delay passes its event on after its time; one while disabled is dropped.
        [Fact]
        public void DelayPassesTheEventOnAfterItsTimeAndDropsTriggersWhileDisabled()
        {
            var delay = Spawn<DelayLogic>("Delay", d =>
            {
                d.time = 2;
                d.events.AddListener(Note("fired"));
            });

            // The call made while disabled is dropped outright, not queued for later.
            delay.enabled = false;
            delay.Trigger();
            delay.enabled = true;
            delay.Trigger();
            // At 1.9 s the 2 s delay is not up. Another 2 s takes the total to 3.9 s, and the
            // single remaining trigger fires once.
            EngineLoop.Run(1.9f);
            Assert.Empty(heard);
            EngineLoop.Run(2f);
            Assert.Single(heard);
        }

        // J123: a loop repeats its event setCount times, or min to max - 1 times.
        [Fact]
        public void LoopRepeatsItsEventAFixedOrRandomNumberOfTimes()
        {
            var loop = Spawn<LoopLogic>("Loop", l =>
            {
                l.setCount = 3;
                l.events.AddListener(Note("fired"));
            });

            loop.Trigger();
            // No engine time passes, so the three repetitions happen inside the Trigger call
            // itself.
            Assert.Equal(3, heard.Count);

            // A fixed seed makes the 40 random draws the same on every run.
            UnityEngine.Random.InitState(5);
            loop.countType = LoopCount.RANDOM;
            loop.minCount = 1;
            loop.maxCount = 4;
            var counts = new HashSet<int>();
            for (int i = 0; i < 40; i++)
            {
                heard.Clear();
                loop.Trigger();
                counts.Add(heard.Count);
            }

            // With min 1 and max 4 only 1, 2 and 3 occur, so the maximum is exclusive. This
            // matches UnityEngine.Random.Range on ints.
            Assert.Equal(new[] { 1, 2, 3 }, counts.OrderBy(c => c));
        }

        // J124: spikes damage a player and log a crate; damage over time repeats until ended.
        [Fact]
        public void SpikesDamageThePlayerThroughItsHitBoxAndLogWhatCannotBeDamaged()
        {
            Character player = Mover("Player", CharacterTeam.PLAYER).GetComponentInParent<Character>();
            Zone<DamageAction>("Spikes", s =>
            {
                s.damage = 10;
                s.filter = CharacterFilter.Player;
                s.eventSettings.maxTriggers = 2;
                // The zone's own ColliderTrigger feeds every contact into the damage action.
                s.gameObject.AddComponent<ColliderTrigger>().OnCollide += s.Trigger;
            });
            Body("Crate");
            EngineLoop.Run(0.1f);
            // The player loses one 10-point hit. The crate has no character, so it is logged as
            // undamageable instead.
            Assert.Equal(90, player.Health.CurrentAmount);
            Assert.Contains("Can't damage Crate (UnityEngine.GameObject)", Log);

            var fire = Spawn<DamageOverTimeAction>("Fire", f =>
            {
                f.damage = 10;
                f.delay = 1;
            });
            fire.StartDamage(player);
            // A second start for the same character adds no second tick. Only one immediate
            // 10-point hit lands, taking health to 80.
            fire.StartDamage(player);
            Assert.Equal(80, player.Health.CurrentAmount);
            // Over 2.05 s with a 1 s delay, ticks at 1 s and 2 s take health to 60. The restart
            // then hits once more, to 50, and ending it stops further ticks during the final 2 s.
            EngineLoop.Run(2.05f);
            fire.EndDamage(player);
            fire.StartDamage(player);
            fire.EndDamage(player);
            EngineLoop.Run(2f);
            Assert.Equal(50, player.Health.CurrentAmount);
        }

        // J125: a heal adds health and a resource grant fills its slot.
        [Fact]
        public void HealAndResourceGrantFillTheCharactersSlots()
        {
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            Character player = Fighter("Player", c =>
            {
                ConsumableResourceManager manager = c.GetComponent<ConsumableResourceManager>();
                // The mana slot starts at 0 with a cap of 100, so the grant below must show up as
                // exactly 30.
                manager.resources = manager.resources.Append(new ResourceSlot
                {
                    resource = mana, startingAmountStat = Fixed(0), maxAmountStat = Fixed(100)
                }).ToArray();
            }).GetComponentInParent<Character>();
            // The step lets the resource slots initialise before any are used. Spending 50 health
            // leaves 50, and the 20 heal brings it to 70.
            EngineLoop.Step(1 / 60f);
            player.Health.UseResource(50);

            Spawn<AddHealth>("Potion", h => h.amount = 20).Trigger(player.gameObject);
            Spawn<AddConsumableResource>("Mana Orb", r =>
            {
                r.amount = 30;
                r.resource = mana;
            }).Trigger(player.gameObject);
            Assert.Equal(70, player.Health.CurrentAmount);
            Assert.Equal(30, player.GetComponent<ConsumableResourceManager>().GetSlot(mana).CurrentAmount);
        }

        // J126: a destroy action removes its target; a toggle flips a behaviour or its object.
        [Fact]
        public void DestroyRemovesTheTargetAndToggleFlipsABehaviourOrItsObject()
        {
            var crate = new GameObject("Crate");
            Spawn<DestroyAction>("Breaker").Trigger(crate);
            // Unity defers Destroy until the end of the frame, so the object is only gone after a
            // step. The == null check relies on Unity's overloaded equality for destroyed objects.
            EngineLoop.Step(1 / 60f);
            Assert.True(crate == null);

            var light = new GameObject("Lamp").AddComponent<Light>();
            // The Light starts enabled, so one trigger turns it off.
            var toggle = Spawn<ToggleActiveAction>("Switch", t => Set(t, "behaviourTarget", light));
            toggle.Trigger();
            Assert.False(light.enabled);

            // With no behaviour target, the toggle flips its own GameObject instead.
            var self = Spawn<ToggleActiveAction>("Bridge");
            self.Trigger();
            Assert.False(self.gameObject.activeSelf);
        }

        // J127: teleports move objects to a point, onto a location, or into a random box.
        [Fact]
        public void TeleportsMoveObjectsToAPointALocationOrIntoABox()
        {
            var portal = Spawn<TeleportTo>("Portal");
            // TeleportTo moves its own transform to the given point.
            portal.Trigger(new Vector3(0, 5, 0));
            Assert.Equal(new Vector3(0, 5, 0), portal.transform.position);

            var player = new GameObject("Player");
            var door = Spawn<TeleportAction>("Door", d => d.location = portal.transform);
            // The door sends the player onto the portal's position, (0, 5, 0), set above.
            door.Target = player;
            door.Trigger();
            Assert.Equal(portal.transform.position, player.transform.position);

            var drop = Spawn<SetRandomPositionAction>("Drop Zone", s =>
            {
                // The box centre is the object position plus the offset: (10, 0, 0) + (0, 1, 0) =
                // (10, 1, 0). With a 4 × 0 × 4 size, x spans 8–12, z spans −2 to 2, and y is fixed
                // at 1.
                s.transform.position = new Vector3(10, 0, 0);
                s.position = Vector3.up;
                s.size = new Vector3(4, 0, 4);
            });
            // Parenting the player under the portal at y = 5 checks that the random point lands in
            // world space regardless of the parent.
            player.transform.SetParent(portal.transform);
            for (int i = 0; i < 10; i++)
            {
                drop.SetRandomPosition(player);
                Assert.True(new Bounds(new Vector3(10, 1, 0), new Vector3(4, 0, 4)).Contains(player.transform.position));
            }
        }
    }
}
