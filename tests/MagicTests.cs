/*
 * Drives the game's spell system through an engine test harness. Each test builds a mage with
 * Caster, which creates four elements, three bindings, a spell registry and a selected profile.
 * The test then casts, drains mana or presses input actions, and checks cooldowns, costs, audio,
 * saved files and HUD state. Caster must run before any helper that reads bindings, profile or
 * definitions, because those fields stay null until it does. Time moves only through
 * EngineLoop.Step and Run, so every timing assertion is a count of sixtieth-of-a-second frames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Flow.Character.Attacking;
using Assets.Scripts.Flow.Character.Vitals;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.GameTime;
using Assets.Scripts.Options;
using Assets.Scripts.Options.Definitions;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Input;
using Assets.Scripts.Player.Mechanics;
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Building;
using Assets.Scripts.Spells.Building.Displays;
using Assets.Scripts.Spells.SpellsAI;
using Assets.Scripts.Spells.SubSpells;
using Assets.Scripts.Spells.Tuples;
using Assets.Scripts.UGUI.Actions;
using Assets.Scripts.UGUI.PlayerHUD;
using Assets.Scripts.UGUI.Radial;
using FlowCanvas;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MagicTests : EngineTest
    {
        /// <summary>
        /// One simulated frame. Point and the Step calls use it, so a run of n frames lasts n/60
        /// seconds.
        /// </summary>
        private const float Frame = 1 / 60f;
        /// <summary>
        /// The single mana resource shared by the mage, the Mana helper and the bar test; every
        /// spell cost below is charged against it.
        /// </summary>
        private readonly ConsumableResource mana = ScriptableObject.CreateInstance<ConsumableResource>();
        /// <summary>
        /// Played by the magic component when a cast is refused; the first test checks that it
        /// reaches the 2D audio player.
        /// </summary>
        private readonly AudioClip fizzle = AudioClip.Create("fizzle", 500, 1, 1000, false);
        private readonly AudioClip whoosh = AudioClip.Create("whoosh", 3000, 1, 1000, false);
        private readonly Sprite mouseGlyph = new Sprite(), triggerGlyph = new Sprite();
        /// <summary>
        /// Filled by Caster in the order Null, Fire, Ice, Wind, so elements[1] is Fire and
        /// elements[2] is Ice.
        /// </summary>
        private Element[] elements;
        /// <summary>
        /// Bindings with ids 0, 1 and 2, also created by Caster; a test that indexes them must call
        /// Caster first.
        /// </summary>
        private SpellBinding[] bindings;
        private SpellDefinitions definitions;
        private PlayerProfile profile;

        // The level's globals, and the controls with their glyphs.
        public MagicTests()
        {
            Spawn<EventManager>("Events");
            Spawn<GlobalParent>("Global Parent");
            // Error checks are turned off so the global requirements component does not log about
            // this sparse scene, since tests search that log.
            Spawn<AudioClipManager>("Global", m => m.gameObject.AddComponent<GlobalRequirements>().checkForErrors = false);
            var glyphs = ScriptableObject.CreateInstance<InputActionDisplays>();
            // Each entry maps a control path to the label and sprite the HUD shows. The HUD test
            // expects LMB with the mouse glyph for mouse input, and RT with the trigger glyph
            // after gamepad input.
            Set(glyphs, "entries", new[]
            {
                new InputActionDisplays.Entry { controlPath = "<Mouse>/leftButton", text = "LMB", sprite = mouseGlyph },
                new InputActionDisplays.Entry { controlPath = "<Gamepad>/rightTrigger", text = "RT", sprite = triggerGlyph }
            });
            Spawn<MainControlsHolder>("Controls", c => Set(c, "displays", glyphs));
        }

        // Remote-cast elements, bindings 0-2, a save owning Fire and Ice, a mage with 100 mana.
        private Magic Caster(Action<Magic> more = null)
        {
            // One ray prefab is shared by every remote-cast part. It needs an Animator and a
            // LineRenderer; the cast test reads the ray's end points back from the LineRenderer.
            var ray = EngineLoop.CreatePrefab("Ray");
            ray.AddComponent<Animator>();
            ray.AddComponent<LineRenderer>();
            // Builds a remote-cast part with range 10, a 2 s cooldown and the given begin cost.
            // Its continuing cost of 10 is seen draining 5 mana over the 0.5 s hold limit.
            SubSpell Remote(float cost)
            {
                var remote = ScriptableObject.CreateInstance<RemoteCast>();
                remote.rayPrefab = ray;
                remote.properties.range = 10;
                remote.properties.cooldown = 2;
                remote.properties.beginResourceAmount = cost;
                remote.properties.continueResourceAmount = 10;
                remote.properties.maxContinuousTime = 0.5f;
                remote.properties.castBeginAudio = new ClipTuple { clip = whoosh, settings = new AProps() };
                return remote;
            }

            // The Null element gets a NullSpell instead of a remote cast, so a Fire/Null spell
            // pays only Fire's cost.
            SubSpell Part(string name, float cost) => name == "Null" ? ScriptableObject.CreateInstance<NullSpell>() : Remote(cost);
            elements = new[] { "Null", "Fire", "Ice", "Wind" }.Select(name =>
            {
                var element = ScriptableObject.CreateInstance<Element>();
                element.elementName = name;
                element.icon = new Sprite();
                // Solo and primary parts cost 10 and secondary parts 5. A Fire/Null spell
                // therefore takes 10 mana, and a Fire/Ice spell 10 + 5 = 15, leaving 85 of 100.
                element.solo = new PrimarySlot { subSpell = Part(name, 10) };
                element.primary = new PrimarySlot { subSpell = Part(name, 10) };
                element.secondary = new SecondarySlot { subSpell = Part(name, 5), caster = ScriptableObject.CreateInstance<AutoSpellCaster>() };
                return element;
            }).ToArray();
            bindings = Enumerable.Range(0, 3).Select(i =>
            {
                // Set writes the id field directly. The id decides which gameplay cast action the
                // binding returns, as the slots test checks.
                var binding = Set(ScriptableObject.CreateInstance<SpellBinding>(), "id", i);
                binding.name = "Spell " + i;
                return binding;
            }).ToArray();
            definitions = Spawn<SpellDefinitions>("Spell Definitions", d =>
            {
                d.elementFiles = elements;
                d.bindings = bindings;
            });

            // Creating and selecting a profile gives SetSpell, LoadSelectDefinitions and the
            // builder a current profile. Only Fire and Ice are added as acquired elements.
            profile = PlayerProfileManager.Instance.CreateNewProfile("Tester", "");
            PlayerProfileManager.Instance.SelectCurrentProfile(profile);
            profile.AcquiredElements.AddRange(new[] { "Fire", "Ice" });

            // The extra setup callback runs after the hand and fail audio are set, so tests can
            // add components that rely on a fully configured magic component.
            return Mage(mana, (magic, hand) =>
            {
                Set(magic, "safeSourcePosition", hand);
                Set(magic, "failAudio", new ClipTuple { clip = fizzle, settings = new AProps() });
                more?.Invoke(magic);
            });
        }

        // A spell of two elements on binding 0.
        private SpellTuple Tuple(string primary, string secondary) =>
            new SpellTuple(SpellDefinitions.LoadDefinition(primary), SpellDefinitions.LoadDefinition(secondary), bindings[0]);

        /// <summary>
        /// Casts binding 0 straight along +z, toward the wall or target the tests place on that
        /// axis.
        /// </summary>
        private void CastForward(Magic magic) => magic.CastBeginDirection(bindings[0], () => Vector3.forward);

        private bool Ready(Magic magic) => magic.SpellIsReadyToCast(bindings[0], false);

        /// <summary>
        /// Saves Fire/Null, Ice/Null and Fire/Ice on slots 0, 1 and 2. The builder test then has
        /// more saved spells than HUD slots, and the load test drops slot 1.
        /// </summary>
        private void SaveThreeSpells()
        {
            profile.SetSpell(0, new SpellNameTuple("Fire", "Null"));
            profile.SetSpell(1, new SpellNameTuple("Ice", "Null"));
            profile.SetSpell(2, new SpellNameTuple("Fire", "Ice"));
        }

        // A mouse move for one frame.
        private static void Point(Vector2 look)
        {
            MainControls.GameplayActions gameplay = MainControlsHolder.Controls.gameplay;
            // The value is tagged with a mouse control path so the input counts as the mouse
            // scheme. It is cleared after one frame so the look lasts a single step.
            gameplay.Look.SetValue(look, "<Mouse>/delta");
            EngineLoop.Step(Frame);
            gameplay.Look.SetValue(Vector2.zero);
        }

        /// <summary>
        /// The mage's slot for the shared mana; tests read and charge mana through it.
        /// </summary>
        private ResourceSlot Mana(Magic magic) => magic.GetComponent<ConsumableResourceManager>().GetSlot(mana);

        // A HUD entry: button glyph, label and two element slots.
        private static SpellBindingEntry Entry(SpellBinding binding) => Spawn<SpellBindingEntry>("Entry " + binding.Id, e =>
        {
            Set(e, "binding", binding);
            Set(e, "buttonIcon", Child("Button", e.transform).gameObject.AddComponent<Image>());
            Set(e, "buttonText", Child("Label", e.transform).gameObject.AddComponent<Text>());
            Set(e, "spellReadyLerpSpeed", 10f);
            // Both element slots get an icon and a backing image child; the HUD test later checks
            // that SetSpell(null) hides the primary slot's object.
            foreach (string slot in new[] { "primarySlot", "secondarySlot" })
            {
                var element = Child(slot, e.transform).gameObject.AddComponent<SpellElementEntry>();
                element.icon = element.gameObject.AddComponent<Image>();
                element.backing = Child("Backing", element.transform).gameObject.AddComponent<Image>();
                Set(e, slot, element);
            }
        });

        // The spell builder: a radial element menu and two HUD slots.
        private SpellBuilder Builder(Magic player, out RadialMenu menu)
        {
            // Template for each element in the radial menu: an ElementSlot whose primary image is
            // the prefab's own Image, plus a RadialItem so the menu can highlight it.
            var slotPrefab = EngineLoop.CreatePrefab("Element Slot");
            Set(slotPrefab.AddComponent<ElementSlot>(), "primary", slotPrefab.AddComponent<Image>());
            slotPrefab.AddComponent<RadialItem>();
            RadialMenu radial = menu = Spawn<RadialMenu>("Element Menu");
            // Only two HUD entries are made for three saved spells, so the builder logs that it
            // lacks spell slots.
            SpellBindingEntry[] entries = bindings.Take(2).Select(Entry).ToArray();
            // Announces the player before the builder spawns, so the builder and entries can find
            // its magic.
            EventManager.Trigger(new PlayerLoaded(player.gameObject));
            SpellBuilder builder = Spawn<SpellBuilder>("Spell Builder", b =>
            {
                Set(b, "elementSlotPrefab", slotPrefab);
                Set(b, "spellSlots", entries);
                Set(b, "elementMenu", radial);
            });
            // One frame lets the builder and menu finish setting up before any input arrives.
            EngineLoop.Step(Frame);
            return builder;
        }

        // J41: a cast begins, recoils, cools a quarter (its end fully); cover or short mana refuse it.
        [Fact]
        public void CastBeginsWithRecoilAndQuarterCooldownAndEndingStartsTheFullCooldown()
        {
            Spawn<Camera>("Main Camera", c => c.gameObject.tag = "MainCamera");
            Transform head = null;
            Magic magic = Caster(m =>
            {
                m.gameObject.AddComponent<MotionAnalyzer>();
                var recoil = m.gameObject.AddComponent<BoneHeadRecoil>();
                // The head starts at z 0. A z below −0.9 after one frame shows the recoil pushed
                // it back, away from the forward cast.
                head = Child("Head", m.transform);
                head.position = new Vector3(0, 1.6f, 0);
                Set(recoil, "head", head);
                Set(recoil, "speed", 5f);
                Set(m, "headRecoil", recoil);
            });
            magic.AddSpell(Tuple("Fire", "Null"));
            EngineLoop.Step(Frame);
            var heard = new List<string>();
            magic.OnSpellCast += (spell, binding) => heard.Add("cast " + binding.Id);
            magic.OnSpellEnded += (spell, binding) => heard.Add("ended " + binding.Id);

            // This cast takes Fire's solo cost of 10, leaving 90 mana.
            CastForward(magic);
            Spell fire = magic.Spells.Single();
            Assert.True(fire.Casting && fire.Primary.subSpell.IsActive());
            EngineLoop.Step(Frame);
            Assert.True(head.position.z < -0.9f, $"head at {head.position}");

            // Beginning a cast imposes a quarter of the 2 s cooldown, which is 0.5 s. The spell is
            // not ready after 0.45 s plus the first frame, and is ready after 0.55 s.
            EngineLoop.Run(0.45f);
            Assert.False(Ready(magic));
            EngineLoop.Run(0.1f);
            Assert.True(Ready(magic));

            // Ending the cast starts the full 2 s cooldown: the spell is still waiting after 1.9 s
            // and ready by 2.05 s.
            magic.CastEnd(bindings[0]);
            Assert.Equal(new[] { "cast 0", "ended 0" }, heard);
            EngineLoop.Run(1.9f);
            Assert.False(Ready(magic));
            EngineLoop.Run(0.15f);
            Assert.True(Ready(magic));

            // A fighter 1.5 u ahead blocks the forward cast, so both casts below are refused.
            CharacterHitBox wall = Fighter("Wall", c => c.transform.position = new Vector3(0, 1.5f, 1.5f));
            var twoD = GameObject.Find("2D Audio Player");
            // An automated refusal plays no sound, so the 2D audio player still has no
            // AudioSource. The player's refusal then adds one, playing the fizzle clip.
            magic.CastBeginDirection(bindings[0], () => Vector3.forward, automated: true);
            Assert.Null(twoD.GetComponent<AudioSource>());
            CastForward(magic);
            Assert.Same(fizzle, twoD.GetComponent<AudioSource>().clip);

            // Moving the wall aside leaves a lack of mana as the only reason to refuse.
            wall.transform.parent.position = new Vector3(20, 0, 0);
            int alerts = 0;
            Mana(magic).OnFailed += () => alerts++;
            // The one successful cast left 90 mana, so using 85 leaves 5, below the 10 a cast
            // needs. The refusal raises OnFailed once and takes no mana.
            Mana(magic).UseResource(85);
            CastForward(magic);
            Assert.Equal((1, 5f), (alerts, Mana(magic).CurrentAmount));
            // None of the refused casts added cast or ended events.
            Assert.Equal(new[] { "cast 0", "ended 0" }, heard);
            // Only binding 0 holds a spell, so asking for binding 1's properties throws.
            Assert.Throws<KeyNotFoundException>(() => magic.GetSpellProperties(bindings[1]));
        }

        // J42: profile spells load as element copies, skipping unbound ones; a second registry is refused.
        [Fact]
        public void ProfileSpellsLoadAsElementCopiesOnTheirBindings()
        {
            Caster();
            // Binding 1 is dropped from the registry, so the Ice/Null spell saved on slot 1 cannot
            // be placed.
            definitions.bindings = new[] { bindings[0], bindings[2] };
            SaveThreeSpells();

            List<SpellTuple> loaded = SpellDefinitions.LoadSelectDefinitions();
            Assert.Contains("Unable to find spell binding for Spell 1", Log);
            Assert.Equal(new[] { bindings[0], bindings[2] }, loaded.Select(t => t.Binding));
            SpellTuple tuple = loaded[0];
            Assert.Equal(("Fire", "Null"), (tuple.PrimaryElement.elementName, tuple.SecondaryElement.elementName));
            // A loaded spell holds copies of the element assets, but the copy's main primary is
            // still the original's solo part, so the parts themselves are shared.
            Assert.NotSame(elements[1], tuple.PrimaryElement);
            Assert.Same(elements[1].solo.subSpell, tuple.GetMainPrimary().subSpell);
            profile.SetSpell(0, new SpellNameTuple("Fire", "Storm")); // no such element: logged and skipped
            // Only slot 2 still loads: slot 0 names a missing element and slot 1 has no binding.
            Assert.Equal(new[] { bindings[2] }, SpellDefinitions.LoadSelectDefinitions().Select(t => t.Binding));

            // Spawning a second registry logs an error, because only one may exist.
            Spawn<SpellDefinitions>("Second Definitions");
            Assert.Contains(Log, line => line.Contains("You can't have multiple instances of SpellDefinition!"));
        }

        // J43: slots 0-2 are the gameplay cast actions; a fourth has none.
        [Fact]
        public void SpellSlotsAreTheGameplayCastActions()
        {
            Caster();
            MainControls.GameplayActions gameplay = MainControlsHolder.Controls.gameplay;

            // Ids 0, 1 and 2 map in order to SpellCast0, SpellCast1 and Spellcast2. Id 3 has no
            // action and throws InvalidEnumArgumentException.
            Assert.Equal(new[] { gameplay.SpellCast0, gameplay.SpellCast1, gameplay.Spellcast2 }, bindings.Select(b => b.GetAction()));
            var fourth = Set(ScriptableObject.CreateInstance<SpellBinding>(), "id", 3);
            Assert.Throws<InvalidEnumArgumentException>(() => fourth.GetAction());
        }

        // J44: a cast pays both costs, its hit casts the secondary (normal or aimed), a hold drains and ends.
        [Fact]
        public void PrimaryHitCastsTheSecondaryThereAndTheCastPaysBothCosts()
        {
            Magic magic = Caster();
            magic.AddSpell(Tuple("Fire", "Ice"));
            // A fighter 6 u ahead gives the primary ray something to hit.
            Fighter("Target", c => c.transform.position = new Vector3(0, 1.5f, 6));
            EngineLoop.Step(Frame);
            Spell spell = magic.Spells.Single();
            int cast = 0;
            spell.OnCast += () => cast++;

            CastForward(magic);
            // One cast charges the primary's 10 and the secondary's 5: 100 − 15 = 85.
            Assert.Equal((1, 85f), (cast, Mana(magic).CurrentAmount));
            // The secondary fires at the hit and is not left active afterwards.
            Assert.False(spell.Secondary.subSpell.IsActive());
            var ray = (LineRenderer)Get(spell.Secondary.subSpell, "rayLine");
            // The secondary's ray starts at the hit point, z 5.5, and runs its 10 u range back
            // along −z to z −4.5.
            Near(new Vector3(0, 1.5f, 5.5f), ray.GetPosition(0));
            Near(new Vector3(0, 1.5f, -4.5f), ray.GetPosition(1));

            magic.CastEnd(bindings[0]);
            // 2.1 s outlasts the full 2 s cooldown that ending the cast started.
            EngineLoop.Run(2.1f);
            spell.Secondary.userAimsSecondary = true;
            // With userAimsSecondary set, the secondary keeps the aimed direction. The primary
            // misses and stops at its 10 u range at x 10, and the secondary runs another 10 u to x
            // 20.
            magic.CastBeginDirection(bindings[0], () => Vector3.right);
            Near(new Vector3(10, 1.5f, 1), ray.GetPosition(0));
            Near(new Vector3(20, 1.5f, 1), ray.GetPosition(1));
            // The second cast charges another 15: 85 − 15 = 70.
            Assert.Equal((2, 70f), (cast, Mana(magic).CurrentAmount));
            // 45 frames is 0.75 s, longer than the 0.5 s maxContinuousTime, so the held spell ends
            // by itself. The continuing cost drains about 5 more, leaving about 65.
            for (int frame = 0; frame < 45; frame++)
            {
                EngineLoop.Step(Frame);
                magic.CastContinuous(bindings[0]);
            }

            Assert.False(spell.Casting);
            Assert.InRange(Mana(magic).CurrentAmount, 64.9f, 65.2f);
        }

        // J45: CONTINUOUS holds its time, FRAME_DELAY ends a frame later, an inactive mount casts nothing.
        [Fact]
        public void ContinuousSecondaryHoldsForItsTimeThenEnds()
        {
            Magic magic = Caster();
            magic.AddSpell(Tuple("Fire", "Ice"));
            EngineLoop.Step(Frame);
            Spell spell = magic.Spells.Single();
            SubSpell secondary = spell.Secondary.subSpell;
            // In CONTINUOUS mode the secondary's caster keeps it active for 0.5 s.
            spell.Secondary.caster.mode = CastContinueMode.CONTINUOUS;
            spell.Secondary.caster.continuousTime = 0.5f;

            CastForward(magic);
            EngineLoop.Run(0.4f);
            Assert.True(secondary.IsActive());
            // The secondary is still active at 0.4 s and has ended by 0.6 s, past its 0.5 s.
            EngineLoop.Run(0.2f);
            Assert.False(secondary.IsActive());

            // 0.6 s is past the 0.5 s quarter cooldown, so the next cast is accepted. In
            // FRAME_DELAY mode the secondary stays active only until the next frame.
            spell.Secondary.caster.mode = CastContinueMode.FRAME_DELAY;
            CastForward(magic);
            Assert.True(secondary.IsActive());
            EngineLoop.Step(Frame);
            Assert.False(secondary.IsActive());

            // With the mage inactive, Cast must not try to start a coroutine on it; the test
            // checks the engine's coroutine error is never logged.
            magic.gameObject.SetActive(false);
            spell.Secondary.caster.Cast(magic, secondary, new Vector3(5, 0, 0), Vector3.up);
            Assert.DoesNotContain(Log, line => line.Contains("Coroutine couldn't be started"));
        }

        // J46: an AI's spells load on wake, and its flow graph casts them when it is struck.
        [Fact]
        public void AiSpellsLoadOnWakeAndItsGraphCastsThemWhenStruck()
        {
            Magic magic = Caster(m =>
            {
                // SpellAI loads its spells on wake, placing Fire/Null on binding 0 without any
                // profile.
                m.gameObject.AddComponent<SpellAI>().spells = new[] { Tuple("Fire", "Null") };
                var graph = ScriptableObject.CreateInstance<FlowScript>();
                var struck = graph.AddNode(new DamagedEvent());
                var cast = graph.AddNode(new CastInDirection());
                // The graph wires the damaged event to a cast along +z on binding 0 of this mage.
                FlowScript.Connect(struck, "Out", cast, "In");
                FlowScript.SetInput(cast, "magic", m);
                FlowScript.SetInput(cast, "direction", Vector3.forward);
                FlowScript.SetInput(cast, "binding", bindings[0]);
                m.gameObject.AddComponent<FlowScriptController>().graph = graph;
            });
            EngineLoop.Step(Frame);

            var blow = new StrikeInfo(null, CharacterFilter.Player, 10, Vector3.zero, Vector3.back, DamageType.GetDefaultType(), 0, 0);
            // The strike counts as landing, and the cast it triggers takes Fire's cost of 10: 100
            // → 90.
            Assert.True(magic.GetComponentInChildren<CharacterHitBox>().Strike(blow));
            Assert.Equal(90f, Mana(magic).CurrentAmount);
        }

        // J47: the open builder builds Fire then Ice on slot 1, saves, reloads; closed or unowned picks do nothing.
        [Fact]
        public void BuildingFireThenIceOnASlotSavesAndReloadsThePlayersSpells()
        {
            Magic magic = Caster(m =>
            {
                // MagicControl gets a float option for camera impulse amplitude; SpellLoader loads
                // the profile's spells into the mage.
                m.gameObject.AddComponent<MagicControl>().cameraImpulseAmplitudeOption = ScriptableObject.CreateInstance<FloatOption>();
                m.gameObject.AddComponent<SpellLoader>();
            });
            SaveThreeSpells();
            SpellBuilder builder = Builder(magic, out RadialMenu menu);
            MainControls.GameplayActions gameplay = MainControlsHolder.Controls.gameplay;
            Assert.Contains("Not enough spell slots!", Log);
            ElementSlot[] slots = menu.GetComponentsInChildren<ElementSlot>();
            // An element the profile does not own is drawn clear and without a sprite.
            Assert.Equal((Color.clear, (Sprite)null), (slots[2].GetComponent<Image>().color, slots[2].GetComponent<Image>().sprite));

            // The builder is still disabled, so pointing and pressing slot 1's action leaves the
            // saved spell unchanged.
            Point(new Vector2(60, 0));
            gameplay.SpellCast1.Press();
            gameplay.SpellCast1.Release();
            Assert.Equal(("Ice", "Null"), (profile.Spells[1].PrimaryElement, profile.Spells[1].SecondaryElement));

            builder.enabled = true;
            // Enabling the builder pauses the game but keeps the mouse hidden, since elements are
            // picked by look input.
            Assert.True(Pause.IsPaused && !Pause.ShowingMouse);
            // The two looks pick Fire and then Ice for slot 1, making it Fire/Ice.
            foreach (Vector2 look in new[] { new Vector2(60, 0), new Vector2(-60, -60) })
            {
                Point(look);
                gameplay.SpellCast1.Press();
                gameplay.SpellCast1.Release();
            }

            // The profile is written to its save file right away, and the mage reloads binding 1
            // with the new spell.
            Assert.Contains("\"Ice\"", File.ReadAllText(Path.Combine(DataFolder, "saves", "0-Tester.gak")));
            Spell built = magic.Spells.Single(s => s.Definition.Binding == bindings[1]);
            Assert.Equal(("Fire", "Ice"), (built.Definition.PrimaryElement.elementName, built.Definition.SecondaryElement.elementName));

            // A long look left highlights the unowned third slot. Pressing slot 0's action then
            // leaves spell 0 as Fire/Null.
            Point(new Vector2(-200, 0));
            Assert.Same(slots[2].GetComponent<RadialItem>(), menu.CurrentHighlight);
            gameplay.SpellCast0.Press();
            Assert.Equal(("Fire", "Null"), (profile.Spells[0].PrimaryElement, profile.Spells[0].SecondaryElement));

            builder.enabled = false;
            // Disabling the builder lifts the pause.
            Assert.False(Pause.IsPaused);
        }

        // J213: the HUD entry shows the elements, readiness and the scheme's glyph; empty elements hide.
        [Fact]
        public void HudEntryShowsElementsReadinessAndTheGlyphOfTheSchemeInUse()
        {
            Magic magic = Caster();
            SpellTuple spell = Tuple("Fire", "Ice");
            magic.AddSpell(spell);
            SpellBindingEntry entry = Entry(bindings[0]);
            var button = (Image)Get(entry, "buttonIcon");
            var label = (Text)Get(entry, "buttonText");
            var primary = (SpellElementEntry)Get(entry, "primarySlot");
            var secondary = (SpellElementEntry)Get(entry, "secondarySlot");
            EngineLoop.Step(Frame);
            // Once the player is announced, the entry takes the mouse entry of the glyph table.
            EventManager.Trigger(new PlayerLoaded(magic.gameObject));
            Assert.Equal(("LMB", mouseGlyph), (label.text, button.sprite));

            entry.SetSpell(spell);
            // The two slots show Fire's and Ice's icons.
            Assert.Equal((elements[1].icon, elements[2].icon), (primary.icon.sprite, secondary.icon.sprite));
            CastForward(magic);
            magic.CastEnd(bindings[0]);
            // Half a second into the 2 s cooldown the button's red channel is near zero. Two
            // seconds later the spell is ready again and red is near full; the lerp speed of 10
            // lets the colour settle within these times.
            EngineLoop.Run(0.5f);
            Assert.True(button.color.r < 0.05f, $"{button.color}");
            EngineLoop.Run(2);
            Assert.True(button.color.r > 0.95f, $"{button.color}");

            // Moving the left stick switches the entry to the gamepad label and glyph.
            MainControlsHolder.Controls.gameplay.Move.SetValue(new Vector2(0, 1), "<Gamepad>/leftStick");
            Assert.Equal(("RT", triggerGlyph), (label.text, button.sprite));

            entry.SetSpell(null);
            Assert.False(primary.gameObject.activeSelf);
            // A scheme name with no mapping makes the entry log that the binding has no map.
            entry.UpdateButtonDisplay("Touch");
            Assert.Contains("Unable to find map for binding Spell 0", Log);
        }

        // J214: the HUD mana bar follows the loaded player's mana.
        [Fact]
        public void ManaBarFollowsTheLoadedPlayersMana()
        {
            Magic magic = Caster();
            Image fill = null;
            // The bar is set up with the shared mana and its fill image.
            Spawn<PlayerConsumableResourceBar>("Mana Bar", b =>
            {
                var bar = b.gameObject.AddComponent<ConsumableResourceBar>();
                Set(bar, "resource", mana);
                Set(bar, "fill", fill = b.gameObject.AddComponent<Image>());
            });
            EngineLoop.Step(Frame);

            EventManager.Trigger(new PlayerLoaded(magic.gameObject));
            Mana(magic).UseResource(10);
            // Spending 10 of 100 mana gives a fill of 0.9.
            Assert.Equal(0.9f, fill.fillAmount, 4);
        }

        // J217: a link opens its URL now; on-quit links share one loader opening the first at quit.
        [Fact]
        public void OnQuitLinksShareOneLoaderThatOpensTheFirstUrlAtQuit()
        {
            var empty = Spawn<OpenURL>("Empty", l => l.URL = "");
            var first = Spawn<OpenURL>("First", l => l.URL = "https://example.org/survey");
            var second = Spawn<OpenURL>("Second", l => l.URL = "https://example.org/other");

            // The empty link opens nothing, and the second link opens at once.
            empty.OpenURLNow();
            second.OpenURLNow();
            // Both on-close requests share one OpenURLOnQuit. At quit it opens only the first link
            // registered, so the log lists the immediate link and then that one.
            first.OpenURLOnClose();
            second.OpenURLOnClose();
            Assert.Single(UnityEngine.Object.FindObjectsOfType<OpenURLOnQuit>());

            UnityEngine.Application.Quit();
            string[] opened = { "Application.OpenURL: https://example.org/other", "Application.OpenURL: https://example.org/survey" };
            Assert.Equal(opened, Log.Where(l => l.StartsWith("Application.OpenURL")));
        }
    }
}
