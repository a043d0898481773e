/*
 * Exercises character vitals end to end: pooled holders, hit-box strikes and deaths, invincibility
 * windows, team and damage-type filters, stateless receivers, consumable mana, attack interrupts,
 * stuns and floating health bars. Each test builds fighters or components through the shared
 * helpers, fills their serialized fields by name, then advances time by stepping the engine loop.
 * Assertions read health, event logs and component state between steps. The order matters: most
 * checks depend on a character having been woken by its first frame and on exactly how much
 * simulated time has passed.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.GameCharacter;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.GameCharacter.Vitals.Visuals;
using Assets.Scripts.StatLoading;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class VitalsTests : EngineTest
    {
        /// <summary>
        /// Seeds Unity's random generator before every test so that chance-based rolls, such as the
        /// stun roll, come out the same on each run.
        /// </summary>
        public VitalsTests()
        {
            UnityEngine.Random.InitState(11);
        }

        /// <summary>
        /// Builds a damage type asset in memory; passing subtypes lets a parent type match strikes
        /// of its children, as when Fire holds Burn.
        /// </summary>
        private static DamageType Type(string name, params DamageType[] subTypes)
        {
            var type = ScriptableObject.CreateInstance<DamageType>();
            type.name = name;
            type.subTypes = subTypes;
            return type;
        }

        /// <summary>
        /// Strikes with no source and a zero-to-forward direction; an omitted filter aims at the
        /// player and an omitted type falls back to the default damage type.
        /// </summary>
        private static StrikeInfo Hit(int damage, DamageType type = null, CharacterFilter filter = null) =>
            new StrikeInfo(null, filter ?? CharacterFilter.Player, damage, Vector3.zero, Vector3.forward,
                type ?? DamageType.GetDefaultType(), 0, 0);

        // A fighter woken and bound by its first frame, as in a running level.
        private static CharacterHitBox Woken(string name, Action<Character> more = null)
        {
            // The single 1/60 s step is what binds the character to its hit box; before it, Body
            // reads null, as the unbound test shows.
            CharacterHitBox box = Fighter(name, more);
            EngineLoop.Step(1 / 60f);
            return box;
        }

        /// <summary>
        /// The hit box sits on a child object, so the character is found by searching upward
        /// through the parents.
        /// </summary>
        private static Character Owner(CharacterHitBox box) => box.GetComponentInParent<Character>();

        // J10: a pooled enemy taken again gets its drifted root back under the holder.
        [Fact]
        public void PooledCharacterRootReturnsToItsHolderOnReuse()
        {
            Transform root = null;
            var holder = Spawn<PoolableGameObject>("Enemy Holder", h =>
            {
                root = Child("Root", h.transform);
                // Assigns the holder's private root field by name; reuse later snaps this child
                // back under the holder.
                Set(h.gameObject.AddComponent<PoolableCharacterHolder>(), "root", root);
            });
            // The 0.6 s run after deactivation is longer than the 0.5 given here, and only after
            // it does the pool report an available object again.
            var pool = new Pool<PoolableGameObject>(0.5f);
            pool.AddObject(holder);

            pool.LoadActiveObject(new Vector3(5, 0, 5), Vector3.forward);
            // Drifts the root away from its holder to show that the next load undoes the offset.
            root.localPosition = new Vector3(3, 0, 2);
            holder.gameObject.SetActive(false);
            EngineLoop.Run(0.6f);
            Assert.True(pool.HasAvailableObjects);

            // The same holder comes back, with the root's local offset zeroed so its world
            // position lands on the new spawn point.
            Assert.Same(holder, pool.LoadActiveObject(new Vector3(1, 0, 1), Vector3.forward));
            Assert.Equal(Vector3.zero, root.localPosition);
            Near(new Vector3(1, 0, 1), root.position);
        }

        // J27: strikes on a hit box take health and raise damaged, and one that takes what is left kills.
        [Fact]
        public void StrikeOnHitBoxDamagesThenAStrikeOfAllThatIsLeftKills()
        {
            CharacterHitBox box = Woken("Player");
            Character player = Owner(box);
            var damaged = new List<int>();
            var killed = new List<int>();
            player.events.damagedEvents.AddListener(s => damaged.Add(s.Damage));
            player.events.killedEvents.AddListener(s => killed.Add(s.Damage));

            // The fighter starts at 100 health, so a hit of 10 leaves 90 and raises only the
            // damaged event.
            Assert.True(box.Strike(Hit(10)));
            Assert.Equal(90, player.Health.CurrentAmount);
            Assert.Equal(new[] { 10 }, damaged);
            Assert.True(player.Alive);

            // A 90 hit takes exactly what is left and raises the killed event instead of damaged,
            // so the damaged log keeps its single entry.
            Assert.True(box.Strike(Hit(90)));
            Assert.Equal(0, player.Health.CurrentAmount);
            Assert.Equal(new[] { 90 }, killed);
            Assert.Single(damaged);
            Assert.True(player.Dead);
            // A dead character's hit box refuses further strikes.
            Assert.False(box.Strike(Hit(10)));
            // Marked both invincible and of constant health, so health stays at 100 even though
            // the strike returns true.
            CharacterHitBox dummy = Woken("Dummy", c => c.invincible = c.constantHealth = true);
            Owner(dummy).events.damagedEvents.AddListener(s => damaged.Add(s.Damage));
            Assert.True(dummy.Strike(Hit(5))); // lives invincible, yet reports the hit
            Assert.Equal(new[] { 10, 5 }, damaged);
            Assert.Equal(100, Owner(dummy).Health.CurrentAmount);
        }

        [Fact]
        public void StruckCharacterRefusesASecondStrikeUntilItsInvincibilityEnds()
        {
            // A 0.5 s invincibility follows every accepted strike.
            CharacterHitBox box = Woken("Player", c => c.invincibilityAfterStruckStat = Fixed(0.5f));
            Character player = Owner(box);

            Assert.True(box.Strike(Hit(10)));
            Assert.True(player.invincible);
            Assert.False(box.Strike(Hit(10)));
            // At 0.4 s the window is still open and the strike is refused, leaving health at 90.
            EngineLoop.Run(0.4f);
            Assert.False(box.Strike(Hit(10)));
            Assert.Equal(90, player.Health.CurrentAmount);

            // By 0.6 s in total the window has closed and the next hit brings health to 80.
            EngineLoop.Run(0.2f);
            Assert.True(box.Strike(Hit(10)));
            Assert.Equal(80, player.Health.CurrentAmount);
        }

        [Fact]
        public void CharacterSpawnedWhileTheTimerHostRunsIsInvincibleForAFifthOfASecond()
        {
            // Any earlier pool or timer of the level leaves the host running.
            Assert.NotNull(CoroutineHost.Instance);
            CharacterHitBox box = Woken("Grunt");

            // Without any after-strike stat, the newly spawned grunt starts invincible; 0.2 s
            // later it takes the hit.
            Assert.True(Owner(box).invincible);
            Assert.False(box.Strike(Hit(10)));
            EngineLoop.Run(0.2f);
            Assert.True(box.Strike(Hit(10)));
            Assert.Equal(90, Owner(box).Health.CurrentAmount);
        }

        [Fact]
        public void HitBoxBodyReadBeforeItsCharacterBindsLogsAndGivesNull()
        {
            // Built without a frame step, so the hit box has not bound its character yet.
            CharacterHitBox box = Fighter("Player");

            Assert.Null(box.Body);
            // The early read logs this message instead of throwing.
            Assert.Contains("Entity was not set yet", Log);
            EngineLoop.Step(1 / 60f);
            Assert.Same(Owner(box).transform, box.Body);
        }

        // J28: an enemy that only takes fire is hurt by burning, a subtype of fire, through the enemies filter.
        [Fact]
        public void FireOnlyEnemyTakesABurnStrikeAimedAtEnemies()
        {
            DamageType burn = Type("Burn");
            // Fire lists Burn as a subtype, so a filter that allows only Fire also lets Burn
            // through.
            DamageType fire = Type("Fire", burn);
            CharacterHitBox box = Woken("Imp", c =>
            {
                // Defending as an AI enemy is what makes the Enemies filter reach this imp.
                c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                c.damageFilter.mode = FilterMode.ONLY_ALLOW_SELECTED;
                c.damageFilter.selectedTypes = new[] { fire };
            });

            Assert.True(box.Strike(Hit(10, burn, CharacterFilter.Enemies)));
            Assert.Equal(90, Owner(box).Health.CurrentAmount);
        }

        [Fact]
        public void StrikesOnExcludedCharactersOtherTeamsOrUnselectedTypesAreRefused()
        {
            DamageType fire = Type("Fire");
            DamageType ice = Type("Ice");
            CharacterHitBox box = Woken("Imp", c =>
            {
                c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                c.damageFilter.mode = FilterMode.ONLY_ALLOW_SELECTED;
                c.damageFilter.selectedTypes = new[] { fire };
            });
            Character imp = Owner(box);
            // This filter matches the imp's team but names the imp as excluded, so it must lose to
            // the exclusion.
            var spared = new CharacterFilter { teams = new[] { CharacterTeam.AI_ENEMY }, SpecificCharactersNot = new[] { imp } };

            // Three refusals in turn: excluded by name, aimed at the player team, and a type the
            // damage filter does not select; health stays at 100.
            Assert.False(box.Strike(Hit(10, fire, spared)));
            Assert.False(box.Strike(Hit(10, fire, CharacterFilter.Player)));
            Assert.False(box.Strike(Hit(10, ice, CharacterFilter.Enemies)));
            Assert.Equal(100, imp.Health.CurrentAmount);
        }

        // J29: a stateless receiver reports passing strikes and its own death with no health.
        [Fact]
        public void StatelessReceiverReportsPassingStrikesAndKillsItselfWithFive()
        {
            CharacterHitBox box = null;
            // The stateless receiver has no health; its hit box lives on a child with a collider,
            // as on the regular fighters.
            var target = Spawn<SimpleStatelessCharacter>("Target Dummy", t =>
            {
                t.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                Transform child = Child("Hit Box", t.transform);
                child.gameObject.AddComponent<BoxCollider>();
                box = child.gameObject.AddComponent<CharacterHitBox>();
            });
            var seen = new List<int>();
            target.damagedEvent.AddListener(s => seen.Add(s.Damage));
            EngineLoop.Step(1 / 60f);

            // Accepted because the target defends as an AI enemy; the Player-aimed strike after it
            // is refused and never reaches the damaged listener.
            Assert.True(box.Strike(Hit(40, null, CharacterFilter.Enemies)));
            Assert.False(box.Strike(Hit(40, null, CharacterFilter.Player)));
            // Killing itself reports a strike of 5, which is why the log ends 40 then 5.
            target.KillSelf();
            Assert.Equal(new[] { 40, 5 }, seen);
        }

        /// <summary>
        /// Gives the caster one mana slot that starts and tops out at 100, regenerates after a 1 s
        /// delay, and has a speed stat of 2.
        /// </summary>
        private static ConsumableResourceManager Caster(string name, ConsumableResource mana) =>
            Spawn<ConsumableResourceManager>(name, m =>
            {
                m.gameObject.AddComponent<Stats>();
                m.resources = new[]
                {
                    new ResourceSlot
                    {
                        resource = mana, startingAmountStat = Fixed(100), maxAmountStat = Fixed(100),
                        enableRegeneration = true, regenerationDelayStat = Fixed(1), regenerationSpeedStat = Fixed(2)
                    }
                };
            });

        // J30: spending mana leaves the rest, and after the delay it comes back at ten times its speed.
        [Fact]
        public void SpentManaComesBackAfterTheRegenerationDelay()
        {
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            ConsumableResourceManager mage = Caster("Mage", mana);
            EngineLoop.Step(0.1f);
            var changes = new List<float>();
            // Subscribed only after the first step, so the log holds changes from spending onward.
            mage.GetSlot(mana).OnChange += changes.Add;

            // Spending 30 of 100 leaves 70, and OnChange reports the new amount, not the amount
            // spent.
            Assert.True(mage.TryUseResource(mana, 30));
            Assert.Equal(70, mage.GetSlot(mana).CurrentAmount);
            Assert.Equal(new[] { 70f }, changes);

            // 0.9 s is still inside the 1 s delay, so nothing has come back.
            EngineLoop.Run(0.9f, 0.1f);
            Assert.Equal(70, mage.GetSlot(mana).CurrentAmount);
            // At 1.9 s the delay has been over for about 0.9 s; at twenty a second that gives back
            // roughly 18, inside the 85 to 95 range.
            EngineLoop.Run(1f, 0.1f);
            Assert.InRange(mage.GetSlot(mana).CurrentAmount, 85, 95);
            EngineLoop.Run(1f, 0.1f);
            // A further second would add more than the 30 missing, yet the amount stops exactly at
            // the maximum.
            Assert.Equal(100, mage.GetSlot(mana).CurrentAmount);
            mage.GetSlot(mana).startingAmountStat = Fixed(50);
            mage.ForceReset(); // starting at half, it still refills to the maximum
            EngineLoop.Run(3f, 0.1f);
            Assert.Equal(100, mage.GetSlot(mana).CurrentAmount);
        }

        [Fact]
        public void FailedUseFiresOnFailedAndAnUnknownResourceThrows()
        {
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            var rage = ScriptableObject.CreateInstance<ConsumableResource>();
            rage.name = "Rage";
            ConsumableResourceManager mage = Caster("Mage", mana);
            EngineLoop.Step(0.1f);
            int failed = 0;
            mage.GetSlot(mana).OnFailed += () => failed++;

            Assert.True(mage.TryUseResource(mana, 30));
            // 80 is more than the 70 remaining, so the use fails, fires OnFailed once and leaves
            // the amount untouched.
            Assert.False(mage.TryUseResource(mana, 80));
            Assert.Equal(1, failed);
            Assert.Equal(70, mage.GetSlot(mana).CurrentAmount);

            // With the second argument true a missing slot gives null; without it the lookup
            // throws.
            Assert.Null(mage.GetSlot(rage, true));
            Exception error = Assert.Throws<Exception>(() => mage.GetSlot(rage));
            // The message embeds the resource's object name and type, then the manager's object
            // name.
            Assert.Equal("Unable to find resource 'Rage (Assets.Scripts.GameCharacter.Consumable.ConsumableResource)' " +
                "on this character 'Mage'", error.Message);
        }

        // J31: a fire strike above the threshold interrupts the attack once; a weak or other strike does not.
        [Fact]
        public void StrongFireStrikeInterruptsTheAttack()
        {
            DamageType fire = Type("Fire");
            int interrupts = 0;
            CharacterHitBox box = Woken("Knight", c =>
            {
                // A single case: fire strikes of at least 15 damage interrupt.
                var interrupt = c.gameObject.AddComponent<AttackInterrupts>();
                Set(interrupt, "interruptCases", new[] { new InterruptCase { MinDamageToInterrupt = Fixed(15), DamageType = fire } });
                interrupt.OnInterrupt.AddListener(() => interrupts++);
            });

            // 20 fire passes the 15 threshold; the 10 fire strike falls below it and the ice
            // strike has the wrong type, so neither adds an interrupt.
            Assert.True(box.Strike(Hit(20, fire)));
            Assert.Equal(1, interrupts);
            Assert.True(box.Strike(Hit(10, fire)));
            Assert.True(box.Strike(Hit(20, Type("Ice"))));
            Assert.Equal(1, interrupts);
        }

        // J32: a heavy hit stuns, pausing the listed objects for the duration; a second stun extends it.
        [Fact]
        public void HeavyHitStunsAndPausesTheListedObjectsUntilTheStunEnds()
        {
            GameObject weapon = null;
            int stuns = 0;
            CharacterHitBox box = Woken("Knight", c =>
            {
                weapon = Child("Weapon", c.transform).gameObject;
                var stunning = c.gameObject.AddComponent<Stunning>();
                // A hit of 40 against 100 health reaches the 0.4 maxPercentage, where the chance
                // is 1, so every such hit stuns.
                Set(stunning, "minPercentage", Fixed(0));
                Set(stunning, "minChance", Fixed(0));
                Set(stunning, "maxPercentage", Fixed(0.4f));
                Set(stunning, "maxChance", Fixed(1));
                Set(stunning, "durationStat", Fixed(1));
                Set(stunning, "disableOnPause", new UnityEngine.Object[] { weapon });
                stunning.OnStun.AddListener(() => stuns++);
            });

            // The stun disables the listed weapon object straight away.
            Assert.True(box.Strike(Hit(40)));
            Assert.Equal(1, stuns);
            Assert.False(weapon.activeSelf);
            EngineLoop.Run(0.5f);
            // The strike at 0.5 s is accepted and stuns again.
            Assert.True(box.Strike(Hit(40)));
            Assert.Equal(2, stuns);
            // The weapon is still off at 1.8 s and back on by 2.1 s, later than the 1.5 s a
            // restarted one-second timer would give.
            EngineLoop.Run(1.3f);
            Assert.False(weapon.activeSelf);
            EngineLoop.Run(0.3f);
            Assert.True(weapon.activeSelf);
        }

        // J215: a hurt enemy's bar fills to its share of health and fades in; healed to full it hides at once.
        [Fact]
        public void FloatingBarShowsTheShareOfHealthLeftAndHidesWhenFull()
        {
            Image fill = null;
            CanvasGroup group = null;
            CharacterHitBox box = Woken("Grunt", c =>
            {
                c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                Transform canvas = Child("Bar", c.transform);
                fill = canvas.gameObject.AddComponent<Image>();
                group = canvas.gameObject.AddComponent<CanvasGroup>();
                var bar = canvas.gameObject.AddComponent<FloatingResourceBar>();
                Set(bar, "resources", c.GetComponent<ConsumableResourceManager>());
                Set(bar, "bar", fill);
                Set(bar, "resourceID", c.healthResourceId);
                Set(bar, "group", group);
            });
            // The bar stays hidden while health is full.
            Assert.Equal(0, group.alpha);

            // 25 of 100 leaves 75, so the fill is 0.75.
            Assert.True(box.Strike(Hit(25, null, CharacterFilter.Enemies)));
            Assert.Equal(0.75f, fill.fillAmount);
            // The fade in is partway at 0.25 s and complete by 0.55 s.
            EngineLoop.Run(0.25f);
            Assert.InRange(group.alpha, 0.1f, 0.9f);
            EngineLoop.Run(0.3f);
            Assert.Equal(1, group.alpha);

            // Healing back to full sets the fill to 1 and hides the bar at once, with no fade.
            Owner(box).Heal(25);
            Assert.Equal(1, fill.fillAmount);
            Assert.Equal(0, group.alpha);
            // Once its object is inactive, the bar no longer updates, so fill and alpha keep their
            // values through the run.
            group.gameObject.SetActive(false);
            EngineLoop.Run(0.6f);
            Assert.Equal((1f, 0f), (fill.fillAmount, group.alpha));
        }
    }
}
