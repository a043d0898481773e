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
        private const int PlayerLayer = 8;

        public InteractionTests()
        {
            UnityEngine.Random.InitState(5);
        }

        // A static trigger box of a level, 1 u wide at the given place.
        private static T Zone<T>(string name, Vector3 at, Action<T> setup = null) where T : Component => Spawn<T>(name, z =>
        {
            z.transform.position = at;
            z.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            setup?.Invoke(z);
        });

        // A fighter that moves as a kinematic body, so its hit box reports contacts; it walks to `at` once awake.
        private static CharacterHitBox Mover(string name, CharacterTeam team, Vector3 at)
        {
            CharacterHitBox box = Fighter(name, c =>
            {
                c.deffensiveTeams = new[] { team };
                c.transform.position = new Vector3(0, 100, 0);
                c.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            });
            EngineLoop.Step(1 / 60f);
            box.transform.parent.position = at;
            return box;
        }

        private static Character Owner(CharacterHitBox box) => box.GetComponentInParent<Character>();

        // J111: a delayed, limited gate runs the action a second later for its first two calls; the forced event fires on each.
        [Fact]
        public void GateDelaysItsActionAndCountsDownItsTriggers()
        {
            var spawned = new List<GameObject>();
            int forced = 0;
            var relay = Spawn<ObjectSpawnedTrigger>("Spawn Relay", r =>
            {
                r.eventSettings.delaySeconds = 1;
                r.eventSettings.maxTriggers = 2;
                r.eventSettings.forcedEvent.AddListener(() => forced++);
                r.OnSpawn += spawned.Add;
            });
            var enemy = new GameObject("Enemy");

            relay.Trigger(enemy);
            relay.Trigger(enemy);
            relay.Trigger(enemy);
            Assert.Equal(3, forced);
            EngineLoop.Run(0.9f);
            Assert.Empty(spawned);

            EngineLoop.Run(0.2f);
            Assert.Equal(new[] { enemy, enemy }, spawned);
            Assert.Equal(0, relay.eventSettings.maxTriggers);
        }

        [Fact]
        public void GateSkipsCallsOnAnInactiveObjectYetSpendsThemUnlessToldNotToCancel()
        {
            int fired = 0;
            int forced = 0;
            var relay = Spawn<ObjectSpawnedTrigger>("Spawn Relay", r =>
            {
                r.eventSettings.maxTriggers = 2;
                r.eventSettings.forcedEvent.AddListener(() => forced++);
                r.OnSpawn += g => fired++;
            });
            relay.gameObject.SetActive(false);

            relay.Trigger(null);
            Assert.Equal(0, fired);
            Assert.Equal(1, relay.eventSettings.maxTriggers);

            relay.gameObject.SetActive(true);
            relay.Trigger(null);
            relay.Trigger(null);
            Assert.Equal(1, fired);
            Assert.Equal(3, forced);

            relay.eventSettings.maxTriggers = -1;
            relay.eventSettings.cancelWhenDisabled = false;
            relay.gameObject.SetActive(false);
            relay.Trigger(null);
            Assert.Equal(2, fired);
            Assert.Equal(-1, relay.eventSettings.maxTriggers);
        }

        // J112: a trigger box on the Player layer mask reports the player entering and leaving, and ignores other layers.
        [Fact]
        public void ColliderTriggerReportsPlayerLayerEnterAndExitOnly()
        {
            var entered = new List<GameObject>();
            var exited = new List<GameObject>();
            Zone<ColliderTrigger>("Door Zone", Vector3.zero, z =>
            {
                Set(z, "triggers", (LayerMask)(1 << PlayerLayer));
                z.OnCollide += entered.Add;
                ((TriggerUnityEvent)Get(z, "exitUnityActions")).AddListener(exited.Add);
            });
            var crate = new GameObject("Crate");
            crate.AddComponent<BoxCollider>();
            crate.AddComponent<Rigidbody>().isKinematic = true;
            var player = new GameObject("Player") { layer = PlayerLayer };
            player.transform.position = new Vector3(5, 0, 0);
            player.AddComponent<BoxCollider>();
            player.AddComponent<Rigidbody>().isKinematic = true;

            EngineLoop.Run(0.1f);
            Assert.Empty(entered);

            player.transform.position = new Vector3(0.5f, 0, 0);
            EngineLoop.Run(0.1f);
            Assert.Equal(new[] { player }, entered);
            Assert.Empty(exited);

            player.transform.position = new Vector3(5, 0, 0);
            EngineLoop.Run(0.1f);
            Assert.Equal(new[] { player }, exited);
        }

        // J112: a character trigger filtered to enemies fires for an enemy hit box, not for the player's.
        [Fact]
        public void CharacterColliderTriggerFiresOnlyForHitBoxesMatchingItsFilter()
        {
            var touched = new List<GameObject>();
            Zone<CharacterColliderTrigger>("Alarm", Vector3.zero, z =>
            {
                Set(z, "filter", CharacterFilter.Enemies);
                z.OnCollide += touched.Add;
            });

            Mover("Player", CharacterTeam.PLAYER, Vector3.zero);
            EngineLoop.Run(0.1f);
            Assert.Empty(touched);

            CharacterHitBox enemy = Mover("Grunt", CharacterTeam.AI_ENEMY, Vector3.zero);
            EngineLoop.Run(0.1f);
            Assert.Equal(new[] { enemy.gameObject }, touched);
        }

        // J112: the multi variants forward hits on their direct children, the plain one whatever the layer.
        [Fact]
        public void MultiTriggersHookTheirChildColliders()
        {
            var hits = new List<GameObject>();
            var alarms = new List<GameObject>();
            Spawn<MultiColliderTrigger>("Plates", m =>
            {
                Set(m, "triggers", (LayerMask)(1 << PlayerLayer));
                m.OnCollide += hits.Add;
                Child("Plate", m.transform).gameObject.AddComponent<BoxCollider>().isTrigger = true;
            });
            Spawn<MultiCharacterColliderTrigger>("Tripwires", m =>
            {
                Child("Wire", m.transform).gameObject.AddComponent<BoxCollider>().isTrigger = true;
                m.transform.position = new Vector3(10, 0, 0);
                Set(m, "filter", CharacterFilter.Enemies);
                m.OnCollide += alarms.Add;
            });

            EngineLoop.Step(1 / 60f);
            var barrel = new GameObject("Barrel");
            barrel.AddComponent<BoxCollider>();
            barrel.AddComponent<Rigidbody>().isKinematic = true;
            CharacterHitBox enemy = Mover("Grunt", CharacterTeam.AI_ENEMY, new Vector3(10, 0, 0));
            EngineLoop.Run(0.1f);

            Assert.Equal(new[] { barrel }, hits);
            Assert.Equal(new[] { enemy.gameObject }, alarms);
        }

        // J113: an event trigger bound to a lever relays that lever's use with its user, and no other use.
        [Fact]
        public void EventTriggerRelaysTheChosenEventOfItsContextWithItsCause()
        {
            Spawn<EventManager>("Events");
            var lever = new GameObject("Lever");
            var users = new List<GameObject>();
            Spawn<EventTrigger>("Gate Opener", t =>
            {
                Set(t, "selection", new Assets.Scripts.Inspector.Properties.EventSelector { eventName = typeof(UseObject).FullName });
                Set(t, "context", lever);
                t.OnTrigger += users.Add;
            });
            EngineLoop.Step(1 / 60f);
            var player = new GameObject("Player");
            var other = new GameObject("Other Lever");

            EventManager.Trigger(new UseObject(player, other), (object)other);
            Assert.Empty(users);
            EventManager.Trigger(new UseObject(player, lever), (object)lever);
            Assert.Equal(new[] { player }, users);
        }

        // J113: pausing and resuming the game fire the paused and resumed events.
        [Fact]
        public void PauseResumeTriggerFiresOnPauseAndOnResume()
        {
            Spawn<EventManager>("Events");
            var seen = new List<string>();
            Spawn<PauseResumeTrigger>("Music Duck", t =>
            {
                t.OnPause += () => seen.Add("paused");
                t.OnResume += () => seen.Add("resumed");
            });
            EngineLoop.Step(1 / 60f);

            Pause.PauseGame(false);
            Assert.Equal(new[] { "paused" }, seen);
            Pause.ResumeGame();
            Assert.Equal(new[] { "paused", "resumed" }, seen);
        }

        // J114: an enable trigger fires on every enable; a start action fires its awake event, then its start event.
        [Fact]
        public void LifecycleRelaysFireOnEnableAwakeAndStart()
        {
            int enables = 0;
            var lamp = Spawn<OnEnableTrigger>("Lamp", t => t.OnEnableEvent += () => enables++);
            lamp.gameObject.SetActive(false);
            lamp.gameObject.SetActive(true);
            Assert.Equal(2, enables);

            var seen = new List<string>();
            Spawn<StartAction>("Intro", s =>
            {
                s.onAwake.AddListener(() => seen.Add("awake"));
                s.onStart.AddListener(() => seen.Add("start"));
            });
            Assert.Equal(new[] { "awake" }, seen);
            EngineLoop.Step(1 / 60f);
            Assert.Equal(new[] { "awake", "start" }, seen);
        }

        // J115: a spawn relay passes the spawned object on.
        [Fact]
        public void SpawnRelayPassesTheSpawnedObject()
        {
            var spawned = new List<GameObject>();
            var relay = Spawn<ObjectSpawnedTrigger>("Spawn Relay", r => r.OnSpawn += spawned.Add);
            var enemy = new GameObject("Enemy");

            relay.Trigger(enemy);
            Assert.Equal(new[] { enemy }, spawned);
        }

        // J116: an animation event runs the event of its id; an id past the list throws.
        [Fact]
        public void AnimationEventRunsTheEventOfItsIdAndThrowsPastTheList()
        {
            var seen = new List<int>();
            var trigger = Spawn<AnimationTrigger>("Chest", a =>
            {
                a.events = new[] { new UnityEvent(), new UnityEvent() };
                a.events[0].AddListener(() => seen.Add(0));
                a.events[1].AddListener(() => seen.Add(1));
            });

            trigger.gameObject.SendMessage("Execute", 1);
            Assert.Equal(new[] { 1 }, seen);
            trigger.gameObject.SendMessage("Execute", 2);
            Assert.Contains(Log, l => l.StartsWith("IndexOutOfRangeException"));
            Assert.Single(seen);
        }

        // J117: leaving the ground fires the aired events and landing the grounded ones; without a tester it throws.
        [Fact]
        public void GroundStateChangeFiresOnTakeOffAndLanding()
        {
            var ground = new GameObject("Ground");
            ground.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
            var seen = new List<string>();
            var jumper = Spawn<GroundStateChanged>("Jumper", g =>
            {
                g.transform.position = new Vector3(0, 1, 0);
                RayMidairTester ray = g.gameObject.AddComponent<RayMidairTester>();
                ray.characterRadius = 0.2f;
                ray.layerMask = -1;
                g.OnAired += () => seen.Add("aired");
                g.OnGrounded += () => seen.Add("grounded");
            });
            EngineLoop.Run(0.1f);
            Assert.Empty(seen);

            jumper.transform.position = new Vector3(0, 5, 0);
            EngineLoop.Run(0.1f);
            Assert.Equal(new[] { "aired" }, seen);
            jumper.transform.position = new Vector3(0, 1, 0);
            EngineLoop.Run(0.1f);
            Assert.Equal(new[] { "aired", "grounded" }, seen);

            Spawn<GroundStateChanged>("Statue");
            EngineLoop.Step(1 / 60f);
            Assert.Contains("MissingComponentException: No midair tester!", Log);
        }

        // J118: once waiting, a burst that lives and then dies fires the done events once.
        [Fact]
        public void ParticlesDoneFiresOnceTheBurstHasLivedAndDied()
        {
            int done = 0;
            ParticleSystemDoneTrigger trigger = null;
            var sparks = Spawn<ParticleSystem>("Sparks", p =>
            {
                ParticleSystem.MainModule main = p.main;
                main.playOnAwake = false;
                main.startLifetime = 1;
                trigger = p.gameObject.AddComponent<ParticleSystemDoneTrigger>();
                trigger.OnDone += () => done++;
            });

            trigger.StartWaiting();
            EngineLoop.Run(0.2f);
            Assert.Equal(0, done);
            sparks.Emit(5);
            EngineLoop.Run(0.8f);
            Assert.Equal(0, done);
            EngineLoop.Run(0.4f);
            Assert.Equal(1, done);
            EngineLoop.Run(0.5f);
            Assert.Equal(1, done);
        }

        // J119: with the camera 25 u away the far slot fires once; a distance no slot covers is logged.
        [Fact]
        public void LevelOfDetailFiresTheSlotOfTheCameraDistanceOnce()
        {
            var seen = new List<string>();
            LODSlot Slot(float min, float max) => new LODSlot
            {
                minDistance = min, maxDistance = max, infinityMax = max < 0, onEnter = new UnityEvent()
            };
            Spawn<Camera>("Main Camera", c =>
            {
                c.tag = "MainCamera";
                c.transform.position = new Vector3(0, 0, 25);
            });
            Spawn<LevelOfDetailTrigger>("Tower", t =>
            {
                LODSlot near = Slot(0, 20), far = Slot(20, -1);
                near.onEnter.AddListener(() => seen.Add("near"));
                far.onEnter.AddListener(() => seen.Add("far"));
                Set(t, "slots", new[] { near, far });
                Set(t, "updateTime", 0.1f);
            });

            EngineLoop.Run(0.5f);
            Assert.Equal(new[] { "far" }, seen);
            Assert.DoesNotContain("No slots found!", Log);

            Spawn<LevelOfDetailTrigger>("Hut", t => Set(t, "slots", new[] { Slot(0, 20) }));
            EngineLoop.Run(0.1f);
            Assert.Contains("No slots found!", Log);
        }

        // J120: a lever loads at rest at +angle around its pivot and a toggle swings it over to -angle.
        [Fact]
        public void LeverRestsAtItsEndPoseAndToggleSwingsItAroundThePivot()
        {
            Transform pivot = null;
            var lever = Spawn<LeverTrigger>("Lever", l =>
            {
                l.transform.position = Vector3.up;
                pivot = Child("Pivot", null);
                l.pivot = pivot;
                l.axis = Vector3.forward;
                l.toggleAngle = 45;
                l.toggleSpeed = 10;
            });
            var left = new Vector3(-0.7071f, 0.7071f, 0);

            EngineLoop.Step(1 / 60f);
            Near(left, lever.transform.position);
            EngineLoop.Run(0.5f);
            Near(left, lever.transform.position);

            lever.Toggle();
            EngineLoop.Run(0.1f);
            Assert.True(Mathf.Abs(lever.transform.position.x) < 0.6f);
            EngineLoop.Run(1.5f);
            Near(new Vector3(0.7071f, 0.7071f, 0), lever.transform.position);
        }

        // J121: a count gate sends on every third call when reset to zero, and only once when never sending again.
        [Fact]
        public void CountGateSendsOnEveryNthCallOrOnlyOnce()
        {
            var sent = new List<int>();
            int call = 0;
            var counter = Spawn<CountLogic>("Three Switches", c =>
            {
                c.countToSend = 3;
                c.mode = ResetMode.RESET_TO_ZERO;
                c.events.AddListener(() => sent.Add(call));
            });
            for (call = 1; call <= 7; call++)
            {
                counter.Trigger();
            }

            Assert.Equal(new[] { 3, 6 }, sent);

            int once = 0;
            var single = Spawn<CountLogic>("Seal", c =>
            {
                c.countToSend = 2;
                c.mode = ResetMode.NEVER_SEND_AGAIN;
                c.events.AddListener(() => once++);
            });
            for (int i = 0; i < 5; i++)
            {
                single.Trigger();
            }

            Assert.Equal(1, once);
            Assert.False(single.enabled);
        }

        // J122: a delay passes its event on after its time; a trigger while disabled is dropped.
        [Fact]
        public void DelayPassesTheEventOnAfterItsTimeAndDropsTriggersWhileDisabled()
        {
            int fired = 0;
            var delay = Spawn<DelayLogic>("Delay", d =>
            {
                d.time = 2;
                d.events.AddListener(() => fired++);
            });

            delay.Trigger();
            EngineLoop.Run(1.9f);
            Assert.Equal(0, fired);
            EngineLoop.Run(0.2f);
            Assert.Equal(1, fired);

            delay.enabled = false;
            delay.Trigger();
            delay.enabled = true;
            EngineLoop.Run(2.5f);
            Assert.Equal(1, fired);
        }

        // J123: a loop repeats its event setCount times at once; a random count stays within min and max - 1.
        [Fact]
        public void LoopRepeatsItsEventAFixedOrRandomNumberOfTimes()
        {
            int fired = 0;
            var loop = Spawn<LoopLogic>("Loop", l =>
            {
                l.setCount = 3;
                l.events.AddListener(() => fired++);
            });

            loop.Trigger();
            Assert.Equal(3, fired);

            loop.countType = LoopCount.RANDOM;
            loop.minCount = 1;
            loop.maxCount = 4;
            var counts = new HashSet<int>();
            for (int i = 0; i < 40; i++)
            {
                fired = 0;
                loop.Trigger();
                counts.Add(fired);
            }

            Assert.Equal(new[] { 1, 2, 3 }, counts.OrderBy(c => c));
        }

        // J124: spikes wired to a contact trigger take their damage from a player walking in; a crate is only logged.
        [Fact]
        public void SpikesDamageThePlayerThroughItsHitBoxAndLogWhatCannotBeDamaged()
        {
            Zone<DamageAction>("Spikes", Vector3.zero, s =>
            {
                s.damage = 10;
                s.filter = CharacterFilter.Player;
                s.gameObject.AddComponent<ColliderTrigger>().OnCollide += s.Trigger;
            });
            CharacterHitBox box = Mover("Player", CharacterTeam.PLAYER, Vector3.zero);
            EngineLoop.Run(0.1f);
            Assert.Equal(90, Owner(box).Health.CurrentAmount);

            var crate = new GameObject("Crate");
            crate.AddComponent<BoxCollider>();
            crate.AddComponent<Rigidbody>().isKinematic = true;
            EngineLoop.Run(0.1f);
            Assert.Contains("Can't damage Crate (UnityEngine.GameObject)", Log);
        }

        // J124: damage over time hits at once and then every delay until ended.
        [Fact]
        public void DamageOverTimeHitsAtOnceThenEveryDelayUntilEnded()
        {
            CharacterHitBox box = Mover("Player", CharacterTeam.PLAYER, Vector3.zero);
            Character player = Owner(box);
            var fire = Spawn<DamageOverTimeAction>("Fire", f =>
            {
                f.damage = 10;
                f.delay = 1;
            });

            fire.StartDamage(box.gameObject);
            Assert.Equal(90, player.Health.CurrentAmount);
            EngineLoop.Run(1.05f);
            Assert.Equal(80, player.Health.CurrentAmount);
            EngineLoop.Run(1f);
            Assert.Equal(70, player.Health.CurrentAmount);

            fire.EndDamage(player);
            EngineLoop.Run(2f);
            Assert.Equal(70, player.Health.CurrentAmount);
        }

        // J125: a heal adds health and a resource grant fills its slot and reports the amount added.
        [Fact]
        public void HealAndResourceGrantFillTheCharactersSlots()
        {
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            Character player = Owner(Fighter("Player", c =>
            {
                ConsumableResourceManager manager = c.GetComponent<ConsumableResourceManager>();
                manager.resources = manager.resources.Append(new ResourceSlot
                {
                    resource = mana, startingAmountStat = Fixed(0), maxAmountStat = Fixed(100)
                }).ToArray();
            }));
            EngineLoop.Step(1 / 60f);
            player.Health.UseResource(50);
            var added = new List<float>();
            ResourceSlot manaSlot = player.GetComponent<ConsumableResourceManager>().GetSlot(mana);
            manaSlot.OnAdded += added.Add;

            Spawn<AddHealth>("Potion", h => h.amount = 20).Trigger(player.gameObject);
            Assert.Equal(70, player.Health.CurrentAmount);

            Spawn<AddConsumableResource>("Mana Orb", r =>
            {
                r.amount = 30;
                r.resource = mana;
            }).Trigger(player.gameObject);
            Assert.Equal(30, manaSlot.CurrentAmount);
            Assert.Equal(new[] { 30f }, added);
        }

        // J126: a destroy action removes its target; a toggle flips its behaviour, or its own object without one.
        [Fact]
        public void DestroyRemovesTheTargetAndToggleFlipsABehaviourOrItsObject()
        {
            var crate = new GameObject("Crate");
            Spawn<DestroyAction>("Breaker").Trigger(crate);
            EngineLoop.Step(1 / 60f);
            Assert.True(crate == null);

            var light = new GameObject("Lamp").AddComponent<Light>();
            var toggle = Spawn<ToggleActiveAction>("Switch", t => Set(t, "behaviourTarget", light));
            toggle.Trigger();
            Assert.False(light.enabled);
            toggle.Trigger();
            Assert.True(light.enabled);

            var self = Spawn<ToggleActiveAction>("Bridge");
            self.Trigger();
            Assert.False(self.gameObject.activeSelf);
        }

        // J127: teleports move their object to a point, another object onto a location, or into a random box.
        [Fact]
        public void TeleportsMoveObjectsToAPointALocationOrIntoABox()
        {
            var portal = Spawn<TeleportTo>("Portal");
            portal.Trigger(new Vector3(0, 5, 0));
            Assert.Equal(new Vector3(0, 5, 0), portal.transform.position);

            var player = new GameObject("Player");
            var exit = new GameObject("Exit").transform;
            exit.position = new Vector3(3, 0, 3);
            exit.rotation = Quaternion.Euler(0, 90, 0);
            var door = Spawn<TeleportAction>("Door", d => d.location = exit);
            door.Target = player;
            door.Trigger();
            Assert.Equal(exit.position, player.transform.position);
            Near(exit.forward, player.transform.forward);

            var drop = Spawn<SetRandomPositionAction>("Drop Zone", s =>
            {
                s.transform.position = new Vector3(10, 0, 0);
                s.position = Vector3.up;
                s.size = new Vector3(4, 0, 4);
            });
            for (int i = 0; i < 10; i++)
            {
                drop.SetRandomPosition(player);
                Vector3 at = player.transform.position;
                Assert.InRange(at.x, 8f, 12f);
                Assert.Equal(1f, at.y);
                Assert.InRange(at.z, -2f, 2f);
            }
        }
    }
}
