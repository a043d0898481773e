using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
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
        private readonly ConsumableResource mana = ScriptableObject.CreateInstance<ConsumableResource>();
        private readonly AudioClip fizzle = AudioClip.Create("fizzle", 500, 1, 1000, false);
        private readonly AudioClip whoosh = AudioClip.Create("whoosh", 3000, 1, 1000, false);
        private readonly Sprite mouseGlyph = new Sprite(), triggerGlyph = new Sprite();
        private Element[] elements;
        private SpellBinding[] bindings;
        private SpellDefinitions definitions;
        private PlayerProfile profile;
        private string saves;

        // The level's global objects: events, stray parent, requirements with audio, and the controls with their glyphs.
        public MagicTests()
        {
            Spawn<EventManager>("Events");
            Spawn<GlobalParent>("Global Parent");
            Spawn<AudioClipManager>("Global", m =>
            {
                m.globalClipSettings = new GlobalClipSettings[0];
                m.gameObject.AddComponent<GlobalRequirements>().checkForErrors = false;
            });
            var glyphs = ScriptableObject.CreateInstance<InputActionDisplays>();
            Set(glyphs, "entries", new[]
            {
                new InputActionDisplays.Entry { controlPath = "<Mouse>/leftButton", text = "LMB", sprite = mouseGlyph },
                new InputActionDisplays.Entry { controlPath = "<Gamepad>/rightTrigger", text = "RT", sprite = triggerGlyph }
            });
            Spawn<MainControlsHolder>("Controls", c => Set(c, "displays", glyphs));
        }

        // The level's spell data (elements Null, Fire, Ice and Wind made of remote casts, bindings 0-2), a fresh save
        // owning Fire and Ice, and a mage: a Fighter with 100 mana whose Magic casts from a hand at (0, 1.5, 1).
        private Magic Caster(Action<Magic> more = null)
        {
            var ray = EngineLoop.CreatePrefab("Ray");
            ray.AddComponent<Animator>();
            ray.AddComponent<LineRenderer>();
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

            SubSpell Part(string name, float cost) => name == "Null" ? ScriptableObject.CreateInstance<NullSpell>() : Remote(cost);
            elements = new[] { "Null", "Fire", "Ice", "Wind" }.Select(name =>
            {
                var element = ScriptableObject.CreateInstance<Element>();
                element.name = element.elementName = name;
                element.icon = new Sprite();
                element.solo = new PrimarySlot { subSpell = Part(name, 10) };
                element.primary = new PrimarySlot { subSpell = Part(name, 10) };
                var caster = ScriptableObject.CreateInstance<AutoSpellCaster>();
                element.secondary = new SecondarySlot { subSpell = Part(name, 5), caster = caster };
                return element;
            }).ToArray();
            bindings = Enumerable.Range(0, 3).Select(i =>
            {
                var binding = Set(ScriptableObject.CreateInstance<SpellBinding>(), "id", i);
                binding.name = "Spell " + i;
                return binding;
            }).ToArray();
            definitions = Spawn<SpellDefinitions>("Spell Definitions", d =>
            {
                d.elementFiles = elements;
                d.bindings = bindings;
            });

            saves = Path.Combine(DataFolder, "saves");
            profile = PlayerProfileManager.Instance.CreateNewProfile("Tester", "");
            PlayerProfileManager.Instance.SelectCurrentProfile(profile);
            profile.AcquiredElements.AddRange(new[] { "Fire", "Ice" });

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
                Set(magic, "safeSourcePosition", hand);
                Set(magic, "resource", mana);
                Set(magic, "failAudio", new ClipTuple { clip = fizzle, settings = new AProps { Volume = 1, PanLevel = 0 } });
                more?.Invoke(magic);
            });
            return magic;
        }

        private SpellTuple Tuple(string primary, string secondary, int binding) =>
            new SpellTuple(SpellDefinitions.LoadDefinition(primary), SpellDefinitions.LoadDefinition(secondary), bindings[binding]);

        private ResourceSlot Mana(Magic magic) => magic.GetComponent<ConsumableResourceManager>().GetSlot(mana);

        private static LineRenderer Ray(SubSpell remote) => (LineRenderer)Get(remote, "rayLine");

        // A HUD entry for one binding: button glyph and label, and the two element slots with icon and backing.
        private static SpellBindingEntry Entry(SpellBinding binding) => Spawn<SpellBindingEntry>("Entry " + binding.Id, e =>
        {
            Set(e, "binding", binding);
            Set(e, "buttonIcon", Child("Button", e.transform).gameObject.AddComponent<Image>());
            Set(e, "buttonText", Child("Label", e.transform).gameObject.AddComponent<Text>());
            Set(e, "spellReadyLerpSpeed", 10f);
            foreach (string slot in new[] { "primarySlot", "secondarySlot" })
            {
                var element = Child(slot, e.transform).gameObject.AddComponent<SpellElementEntry>();
                element.icon = element.gameObject.AddComponent<Image>();
                element.backing = Child("Backing", element.transform).gameObject.AddComponent<Image>();
                Set(e, slot, element);
            }
        });

        // The spell builder menu: a radial menu of element slots and one HUD entry per slot, for the loaded player.
        private SpellBuilder Builder(Magic player, int slots, out RadialMenu menu)
        {
            var slotPrefab = EngineLoop.CreatePrefab("Element Slot");
            Set(slotPrefab.AddComponent<ElementSlot>(), "primary", slotPrefab.AddComponent<Image>());
            slotPrefab.AddComponent<RadialItem>();
            RadialMenu radial = menu = Spawn<RadialMenu>("Element Menu");
            SpellBindingEntry[] entries = bindings.Take(slots).Select(Entry).ToArray();
            EventManager.Trigger(new PlayerLoaded(player.gameObject));
            SpellBuilder builder = Spawn<SpellBuilder>("Spell Builder", b =>
            {
                Set(b, "elementSlotPrefab", slotPrefab);
                Set(b, "spellSlots", entries);
                Set(b, "elementMenu", radial);
            });
            EngineLoop.Step(1 / 60f);
            return builder;
        }

        // J41: a manual cast begins the spell, recoils the head and starts a quarter cooldown; ending it starts the full one.
        [Fact]
        public void CastBeginsWithRecoilAndQuarterCooldownAndEndingStartsTheFullCooldown()
        {
            Spawn<Camera>("Main Camera", c =>
            {
                c.gameObject.tag = "MainCamera";
                c.transform.position = new Vector3(0, 2, -5);
            });
            Transform head = null;
            Magic magic = Caster(m =>
            {
                Set(m.gameObject.AddComponent<MotionAnalyzer>(), "samplePeriod", 0.1f);
                var recoil = m.gameObject.AddComponent<BoneHeadRecoil>();
                head = Child("Head", m.transform);
                head.position = new Vector3(0, 1.6f, 0);
                Set(recoil, "head", head);
                Set(recoil, "speed", 5f);
                Set(m, "headRecoil", recoil);
            });
            magic.AddSpell(Tuple("Fire", "Null", 0));
            Fighter("Target", c => c.transform.position = new Vector3(0, 1.5f, 6));
            EngineLoop.Step(1 / 60f);
            var heard = new List<string>();
            magic.OnSpellCast += (spell, binding) => heard.Add("cast " + binding.Id);
            magic.OnSpellEnded += (spell, binding) => heard.Add("ended " + binding.Id);

            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            Spell fire = magic.Spells.Single();
            Assert.True(fire.Casting && fire.Primary.subSpell.IsActive());
            Assert.Equal(new[] { "cast 0" }, heard);
            Near(new Vector3(0, 1.5f, 1), Ray(fire.Primary.subSpell).GetPosition(0));
            Near(new Vector3(0, 1.5f, 5.5f), Ray(fire.Primary.subSpell).GetPosition(1));
            EngineLoop.Step(1 / 60f);
            Assert.True(head.position.z < -0.9f, $"head at {head.position}");

            EngineLoop.Run(0.45f);
            Assert.False(magic.SpellIsReadyToCast(bindings[0], false));
            EngineLoop.Run(0.1f);
            Assert.True(magic.SpellIsReadyToCast(bindings[0], false));

            magic.CastEnd(bindings[0]);
            Assert.Equal(new[] { "cast 0", "ended 0" }, heard);
            Assert.False(fire.Casting || fire.Primary.subSpell.IsActive());
            EngineLoop.Run(1.9f);
            Assert.False(magic.SpellIsReadyToCast(bindings[0], false));
            EngineLoop.Run(0.15f);
            Assert.True(magic.SpellIsReadyToCast(bindings[0], false));
        }

        // J41: a covered source fails the cast (audibly unless automated), short mana refuses it, an unloaded binding has no properties.
        [Fact]
        public void CastIsRefusedWhenTheSourceIsCoveredOrManaIsShort()
        {
            Magic magic = Caster();
            magic.AddSpell(Tuple("Fire", "Null", 0));
            EngineLoop.Step(1 / 60f);
            int casts = 0, alerts = 0;
            magic.OnSpellCast += (spell, binding) => casts++;
            Mana(magic).OnFailed += () => alerts++;
            var twoD = GameObject.Find("2D Audio Player");

            CharacterHitBox wall = Fighter("Wall", c => c.transform.position = new Vector3(0, 1.5f, 1.5f));
            magic.CastBeginDirection(bindings[0], () => Vector3.forward, automated: true);
            Assert.Null(twoD.GetComponent<AudioSource>());
            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            Assert.True(twoD.GetComponent<AudioSource>().isPlaying);
            Assert.Same(fizzle, twoD.GetComponent<AudioSource>().clip);
            Assert.Equal((0, 100f), (casts, Mana(magic).CurrentAmount));

            wall.transform.parent.position = new Vector3(20, 0, 0);
            Mana(magic).UseResource(90);
            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            Assert.Equal((0, 1, 10f), (casts, alerts, Mana(magic).CurrentAmount));
            Assert.False(magic.Spells.Single().Primary.subSpell.IsActive());

            Assert.Throws<KeyNotFoundException>(() => magic.GetSpellProperties(bindings[1]));
        }

        // J42: the profile's spells load as tuples of element copies on their bindings, and Magic takes them.
        [Fact]
        public void ProfileSpellsLoadAsElementCopiesOnTheirBindings()
        {
            Magic magic = Caster();
            profile.SetSpell(0, new SpellNameTuple("Fire", "Null"));

            List<SpellTuple> loaded = SpellDefinitions.LoadSelectDefinitions();
            SpellTuple tuple = Assert.Single(loaded);
            Assert.Same(bindings[0], tuple.Binding);
            Assert.Equal(("Fire", "Null"), (tuple.PrimaryElement.elementName, tuple.SecondaryElement.elementName));
            Assert.NotSame(elements[1], tuple.PrimaryElement);
            Assert.Same(elements[1].solo.subSpell, tuple.GetMainPrimary().subSpell);

            magic.LoadSpells(loaded);
            Spell spell = magic.Spells.Single();
            Assert.Same(tuple, spell.Definition);
            Assert.IsType<RemoteCast>(spell.Primary.subSpell);
            Assert.NotSame(elements[1].solo.subSpell, spell.Primary.subSpell);
            Assert.Equal(10f, magic.GetSpellProperties(bindings[0]).range);
        }

        // J42: a profile index with no binding is skipped with an error, and a second definitions object is refused.
        [Fact]
        public void UnboundSpellIsSkippedAndASecondDefinitionsIsRefused()
        {
            Caster();
            definitions.bindings = new[] { bindings[0], bindings[2] };
            profile.SetSpell(0, new SpellNameTuple("Fire", "Null"));
            profile.SetSpell(1, new SpellNameTuple("Ice", "Null"));
            profile.SetSpell(2, new SpellNameTuple("Fire", "Ice"));

            List<SpellTuple> loaded = SpellDefinitions.LoadSelectDefinitions();
            Assert.Contains("Unable to find spell binding for Spell 1", Log);
            Assert.Equal(new[] { bindings[0], bindings[2] }, loaded.Select(t => t.Binding));
            Assert.Equal("Ice", loaded[1].SecondaryElement.elementName);

            Spawn<SpellDefinitions>("Second Definitions", d => d.elementFiles = new Element[0]);
            Assert.Contains(Log, line => line.Contains("You can't have multiple instances of SpellDefinition!"));
            Assert.Same(elements, SpellDefinitions.GetAllDefinitions());
        }

        // J43: spell slots 0-2 are the gameplay cast actions (left and right mouse button, Q); a fourth slot has none.
        [Fact]
        public void SpellSlotsAreTheGameplayCastActions()
        {
            Caster();
            MainControls.GameplayActions gameplay = MainControlsHolder.Controls.gameplay;

            Assert.Equal(new[] { gameplay.SpellCast0, gameplay.SpellCast1, gameplay.Spellcast2 }, bindings.Select(b => b.GetAction()));
            Assert.Equal("/Mouse/rightButton", bindings[1].GetAction().controls[0].path);
            var fourth = Set(ScriptableObject.CreateInstance<SpellBinding>(), "id", 3);
            Assert.Throws<InvalidEnumArgumentException>(() => fourth.GetAction());
        }

        // J44: a spell pays both begin costs; the primary's hit casts the secondary there, along the normal or the user's aim.
        [Fact]
        public void PrimaryHitCastsTheSecondaryThereAndTheCastPaysBothCosts()
        {
            Magic magic = Caster();
            magic.AddSpell(Tuple("Fire", "Ice", 0));
            Fighter("Target", c => c.transform.position = new Vector3(0, 1.5f, 6));
            EngineLoop.Step(1 / 60f);
            Spell spell = magic.Spells.Single();
            int cast = 0;
            spell.OnCast += () => cast++;

            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            Assert.Equal((1, 85f), (cast, Mana(magic).CurrentAmount));
            Near(new Vector3(0, 1.5f, 5.5f), Ray(spell.Secondary.subSpell).GetPosition(0));
            Near(new Vector3(0, 1.5f, -4.5f), Ray(spell.Secondary.subSpell).GetPosition(1));
            Assert.Equal(2f, spell.SecondaryProperties.cooldown);

            magic.CastEnd(bindings[0]);
            EngineLoop.Run(2.1f);
            spell.Secondary.userAimsSecondary = true;
            magic.CastBeginDirection(bindings[0], () => Vector3.right);
            Near(new Vector3(10, 1.5f, 1), Ray(spell.Secondary.subSpell).GetPosition(0));
            Near(new Vector3(20, 1.5f, 1), Ray(spell.Secondary.subSpell).GetPosition(1));
            Assert.Equal((2, 70f), (cast, Mana(magic).CurrentAmount));
        }

        // J44: a held cast drains its continuous cost per second and ends itself after its longest hold.
        [Fact]
        public void HeldCastDrainsManaAndEndsAfterItsLongestHold()
        {
            Magic magic = Caster();
            magic.AddSpell(Tuple("Fire", "Null", 0));
            EngineLoop.Step(1 / 60f);
            int ended = 0;
            magic.OnSpellEnded += (spell, binding) => ended++;

            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            Assert.Equal(90f, Mana(magic).CurrentAmount);
            for (int frame = 0; frame < 15; frame++)
            {
                EngineLoop.Step(1 / 60f);
                magic.CastContinuous(bindings[0]);
            }

            Assert.Equal(87.5f, Mana(magic).CurrentAmount, 1);
            Assert.Equal(0, ended);
            for (int frame = 0; frame < 30; frame++)
            {
                EngineLoop.Step(1 / 60f);
                magic.CastContinuous(bindings[0]);
            }

            Assert.Equal(1, ended);
            Assert.False(magic.Spells.Single().Casting);
            Assert.InRange(Mana(magic).CurrentAmount, 84.9f, 85.2f);
        }

        // J45: a continuous secondary stays cast for its continuousTime, then ends.
        [Fact]
        public void ContinuousSecondaryHoldsForItsTimeThenEnds()
        {
            Magic magic = Caster();
            elements[2].secondary.caster.mode = CastContinueMode.CONTINUOUS;
            elements[2].secondary.caster.continuousTime = 0.5f;
            magic.AddSpell(Tuple("Fire", "Ice", 0));
            EngineLoop.Step(1 / 60f);

            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            SubSpell secondary = magic.Spells.Single().Secondary.subSpell;
            Assert.True(secondary.IsActive());
            Near(new Vector3(0, 1.5f, 11), Ray(secondary).GetPosition(0));
            EngineLoop.Run(0.4f);
            Assert.True(secondary.IsActive());
            EngineLoop.Run(0.2f);
            Assert.False(secondary.IsActive());
        }

        // J45: NOTHING ends in the casting frame, FRAME_DELAY one frame later, and an inactive mount casts nothing.
        [Fact]
        public void SecondaryEndsAtOnceOrAFrameLaterAndNotFromAnInactiveMount()
        {
            Magic magic = Caster();
            magic.AddSpell(Tuple("Fire", "Ice", 0));
            EngineLoop.Step(1 / 60f);
            Spell spell = magic.Spells.Single();

            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            Assert.False(spell.Secondary.subSpell.IsActive());
            Near(new Vector3(0, 1.5f, 11), Ray(spell.Secondary.subSpell).GetPosition(0));

            EngineLoop.Run(0.6f);
            spell.Secondary.caster.mode = CastContinueMode.FRAME_DELAY;
            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            Assert.True(spell.Secondary.subSpell.IsActive());
            EngineLoop.Step(1 / 60f);
            Assert.False(spell.Secondary.subSpell.IsActive());

            magic.gameObject.SetActive(false);
            spell.Secondary.caster.Cast(magic, spell.Secondary.subSpell, new Vector3(5, 0, 0), Vector3.up);
            Assert.False(spell.Secondary.subSpell.IsActive());
            Near(new Vector3(0, 1.5f, 11), Ray(spell.Secondary.subSpell).GetPosition(0));
            Assert.DoesNotContain(Log, line => line.Contains("Coroutine couldn't be started"));
        }

        // J46: an AI's inspector spells load into its Magic on wake, and its flow graph casts them when it is struck.
        [Fact]
        public void AiSpellsLoadOnWakeAndItsGraphCastsThemWhenStruck()
        {
            Magic magic = Caster(m =>
            {
                m.gameObject.AddComponent<SpellAI>().spells = new[] { Tuple("Fire", "Null", 0) };
                var graph = ScriptableObject.CreateInstance<FlowScript>();
                var struck = graph.AddNode(new DamagedEvent());
                var cast = graph.AddNode(new CastInDirection());
                FlowScript.Connect(struck, "Out", cast, "In");
                FlowScript.SetInput(cast, "magic", m);
                FlowScript.SetInput(cast, "direction", Vector3.forward);
                FlowScript.SetInput(cast, "binding", bindings[0]);
                m.gameObject.AddComponent<FlowScriptController>().graph = graph;
            });
            Assert.Same(bindings[0], magic.Spells.Single().Definition.Binding);
            EngineLoop.Step(1 / 60f);
            var heard = new List<string>();
            magic.OnSpellCast += (spell, binding) => heard.Add("cast " + binding.Id);
            magic.OnSpellEnded += (spell, binding) => heard.Add("ended " + binding.Id);

            var blow = new StrikeInfo(null, CharacterFilter.Player, 10, Vector3.zero, Vector3.back, DamageType.GetDefaultType(), 0, 0);
            Assert.True(magic.GetComponentInChildren<CharacterHitBox>().Strike(blow));
            Assert.Equal(new[] { "cast 0", "ended 0" }, heard);
            Assert.Equal(90f, Mana(magic).CurrentAmount);
        }

        // J47: in the open builder, highlighting Fire then Ice on slot 1 builds (Fire, Ice), saves it and reloads the player's spells.
        [Fact]
        public void BuildingFireThenIceOnASlotSavesAndReloadsThePlayersSpells()
        {
            Magic magic = Caster(m =>
            {
                m.gameObject.AddComponent<MagicControl>().cameraImpulseAmplitudeOption = ScriptableObject.CreateInstance<FloatOption>();
                m.gameObject.AddComponent<SpellLoader>();
            });
            SpellBuilder builder = Builder(magic, 3, out RadialMenu menu);
            MainControls.GameplayActions gameplay = MainControlsHolder.Controls.gameplay;
            void Point(Vector2 look)
            {
                gameplay.Look.SetValue(look, "<Mouse>/delta");
                EngineLoop.Step(1 / 60f);
                gameplay.Look.SetValue(Vector2.zero);
            }

            builder.enabled = true;
            Assert.True(Pause.IsPaused && !Pause.ShowingMouse);
            Assert.Equal(0f, Time.timeScale);
            Point(new Vector2(60, 0));
            Assert.Same(elements[1], menu.CurrentHighlight.GetComponent<ElementSlot>().Element);
            gameplay.SpellCast1.Press();
            gameplay.SpellCast1.Release();
            Point(new Vector2(-60, -60));
            gameplay.SpellCast1.Press();
            gameplay.SpellCast1.Release();

            Assert.Equal(("Fire", "Ice"), (profile.Spells[1].PrimaryElement, profile.Spells[1].SecondaryElement));
            Assert.Contains("\"Ice\"", File.ReadAllText(Path.Combine(saves, "0-Tester.gak")));
            Spell built = magic.Spells.Single(s => s.Definition.Binding == bindings[1]);
            Assert.Equal(("Fire", "Ice"), (built.Definition.PrimaryElement.elementName, built.Definition.SecondaryElement.elementName));
            var entry = ((SpellBindingEntry[])Get(builder, "spellSlots"))[1];
            Assert.Same(elements[2].icon, ((SpellElementEntry)Get(entry, "secondarySlot")).icon.sprite);

            builder.enabled = false;
            Assert.False(Pause.IsPaused);
        }

        // J47: more spells than slots warns, presses while closed and unowned elements are ignored, and unowned slots are clear.
        [Fact]
        public void BuilderWarnsOfMissingSlotsAndIgnoresClosedPressesAndUnownedElements()
        {
            Magic magic = Caster();
            profile.SetSpell(0, new SpellNameTuple("Fire", "Null"));
            profile.SetSpell(1, new SpellNameTuple("Ice", "Null"));
            profile.SetSpell(2, new SpellNameTuple("Fire", "Ice"));
            SpellBuilder builder = Builder(magic, 2, out RadialMenu menu);
            MainControls.GameplayActions gameplay = MainControlsHolder.Controls.gameplay;
            Assert.Contains("Not enough spell slots!", Log);
            ElementSlot[] slots = menu.GetComponentsInChildren<ElementSlot>();
            Assert.Equal((Color.white, elements[1].icon), (slots[0].GetComponent<Image>().color, slots[0].GetComponent<Image>().sprite));
            Assert.Equal((Color.clear, (Sprite)null), (slots[2].GetComponent<Image>().color, slots[2].GetComponent<Image>().sprite));

            gameplay.Look.SetValue(new Vector2(60, 0), "<Mouse>/delta");
            EngineLoop.Step(1 / 60f);
            gameplay.SpellCast1.Press();
            gameplay.SpellCast1.Release();
            Assert.Equal(("Ice", "Null"), (profile.Spells[1].PrimaryElement, profile.Spells[1].SecondaryElement));

            builder.enabled = true;
            gameplay.Look.SetValue(new Vector2(-200, 0), "<Mouse>/delta");
            EngineLoop.Step(1 / 60f);
            Assert.Same(slots[2].GetComponent<RadialItem>(), menu.CurrentHighlight);
            gameplay.SpellCast0.Press();
            Assert.Equal(("Fire", "Null"), (profile.Spells[0].PrimaryElement, profile.Spells[0].SecondaryElement));
        }

        // J213: the HUD entry shows the spell's elements, lit when ready and dark in cooldown, with the glyph of the scheme in use.
        [Fact]
        public void HudEntryShowsElementsReadinessAndTheGlyphOfTheSchemeInUse()
        {
            Magic magic = Caster();
            SpellTuple spell = Tuple("Fire", "Ice", 0);
            magic.AddSpell(spell);
            SpellBindingEntry entry = Entry(bindings[0]);
            var button = (Image)Get(entry, "buttonIcon");
            var label = (Text)Get(entry, "buttonText");
            EngineLoop.Step(1 / 60f);
            EventManager.Trigger(new PlayerLoaded(magic.gameObject));
            Assert.Equal(("LMB", mouseGlyph), (label.text, button.sprite));

            entry.SetSpell(spell);
            Assert.Same(elements[1].icon, ((SpellElementEntry)Get(entry, "primarySlot")).icon.sprite);
            Assert.Same(elements[2].icon, ((SpellElementEntry)Get(entry, "secondarySlot")).icon.sprite);
            EngineLoop.Run(0.5f);
            Assert.Equal(Color.white, button.color);

            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            magic.CastEnd(bindings[0]);
            EngineLoop.Run(0.5f);
            Assert.True(button.color.r < 0.05f, $"{button.color}");
            EngineLoop.Run(2);
            Assert.True(button.color.r > 0.95f, $"{button.color}");

            MainControlsHolder.Controls.gameplay.Move.SetValue(new Vector2(0, 1), "<Gamepad>/leftStick");
            Assert.Equal(("RT", triggerGlyph), (label.text, button.sprite));
        }

        // J213: an empty slot hides its element entries, and a scheme the binding lacks is reported.
        [Fact]
        public void HudEntryHidesEmptyElementsAndReportsAnUnmappedScheme()
        {
            Caster();
            SpellBindingEntry entry = Entry(bindings[1]);
            var primary = (SpellElementEntry)Get(entry, "primarySlot");
            var secondary = (SpellElementEntry)Get(entry, "secondarySlot");

            entry.SetSpell(Tuple("Ice", "Null", 1));
            Assert.True(primary.gameObject.activeSelf);
            Assert.False(secondary.gameObject.activeSelf);
            entry.SetSpell(null);
            Assert.False(primary.gameObject.activeSelf);

            entry.UpdateButtonDisplay("Touch");
            Assert.Contains("Unable to find map for binding Spell 1", Log);
        }

        // J214: once the player is loaded, the HUD mana bar shows the player's mana and follows its use.
        [Fact]
        public void ManaBarFollowsTheLoadedPlayersMana()
        {
            Magic magic = Caster();
            magic.AddSpell(Tuple("Fire", "Null", 0));
            Image fill = null;
            Spawn<PlayerConsumableResourceBar>("Mana Bar", b =>
            {
                var bar = b.gameObject.AddComponent<ConsumableResourceBar>();
                Set(bar, "resource", mana);
                Set(bar, "fill", fill = b.gameObject.AddComponent<Image>());
            });
            EngineLoop.Step(1 / 60f);

            EventManager.Trigger(new PlayerLoaded(magic.gameObject));
            Assert.Equal(1f, fill.fillAmount);
            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            Assert.Equal(0.9f, fill.fillAmount, 4);
        }

        // J217: a button opens its URL at once.
        [Fact]
        public void OpenNowOpensTheUrl()
        {
            var link = Spawn<OpenURL>("Link", l => l.URL = "https://example.org/game");

            link.OpenURLNow();
            Assert.Contains("Application.OpenURL: https://example.org/game", Log);
        }

        // J217: an empty URL opens nothing, and on-quit links make one lasting loader that opens the first URL at quit.
        [Fact]
        public void OnQuitLinksShareOneLoaderThatOpensTheFirstUrlAtQuit()
        {
            var empty = Spawn<OpenURL>("Empty", l => l.URL = "");
            var first = Spawn<OpenURL>("First", l => l.URL = "https://example.org/survey");
            var second = Spawn<OpenURL>("Second", l => l.URL = "https://example.org/other");

            empty.OpenURLNow();
            first.OpenURLOnClose();
            second.OpenURLOnClose();
            first.OpenURLOnClose();
            Assert.DoesNotContain(Log, line => line.StartsWith("Application.OpenURL"));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<OpenURLOnQuit>());

            UnityEngine.Application.Quit();
            Assert.Equal(new[] { "Application.OpenURL: https://example.org/survey" }, Log.Where(l => l.StartsWith("Application.OpenURL")));
        }
    }
}
