using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Effects;
using Assets.Scripts.Environment.ObjectUsage;
using Assets.Scripts.Environment.ObjectUsage.Events;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Melee;
using Assets.Scripts.GameCharacter.Melee.MeleeColliders;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.GameTime;
using Assets.Scripts.Inspector.Properties;
using Assets.Scripts.Options.Definitions;
using Assets.Scripts.Player;
using Assets.Scripts.Player.CharacterSelection;
using Assets.Scripts.Player.Death;
using Assets.Scripts.Player.Effects;
using Assets.Scripts.Player.Input;
using Assets.Scripts.Player.Mechanics;
using Assets.Scripts.Player.Pickups;
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Building;
using Assets.Scripts.Spells.SubSpells;
using Assets.Scripts.Spells.Tuples;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class PlayerExtrasTests : EngineTest
    {
        private const float Frame = 1 / 60f;
        private const int Interest = 9;

        // The level's event bus, and a profile manager that will read this test's empty saves folder, as at a first start.
        public PlayerExtrasTests()
        {
            Spawn<EventManager>("Events");
            NewSession();
        }

        private string Saves => Path.Combine(DataFolder, "saves");

        private static PlayerProfile Selected(string name, params string[] elements)
        {
            PlayerProfile profile = PlayerProfileManager.Instance.CreateNewProfile(name, "");
            profile.AcquiredElements.AddRange(elements);
            PlayerProfileManager.Instance.SelectCurrentProfile(profile);
            return profile;
        }

        private static IEnumerable<string> Spells(PlayerProfile profile) => profile.Spells.Select(s => s.PrimaryElement + "/" + s.SecondaryElement);

        private static Element NewElement(string name)
        {
            var element = ScriptableObject.CreateInstance<Element>();
            element.name = element.elementName = name;
            return element;
        }

        // The spell menus' part: they hear the reload events.
        private sealed class Reloads : EventListener<ReloadElements>, EventListener<ReloadSpells>
        {
            public readonly List<string> Heard = new List<string>();

            public Reloads()
            {
                EventManager.RegisterListener<ReloadElements>(this);
                EventManager.RegisterListener<ReloadSpells>(this);
            }

            public void HandleEvent(ReloadElements evt) => Heard.Add("elements");

            public void HandleEvent(ReloadSpells evt) => Heard.Add("spells");
        }

        // The player with its object user: a trigger reaching 3 around it, the "Press F" prompt and the link line.
        private static ObjectUser User(Vector3 at, Action<ObjectUser> more = null) =>
            Spawn<ObjectUser>("Player", u =>
            {
                u.transform.position = at;
                u.gameObject.AddComponent<SphereCollider>().isTrigger = true;
                u.GetComponent<SphereCollider>().radius = 3;
                u.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                u.characterObject = u.gameObject;
                u.messageObject = Child("Prompt", u.transform).gameObject;
                u.usageText = u.messageObject.AddComponent<Text>();
                u.lineStart = u.transform;
                GameObject link = Child("Link", u.transform).gameObject;
                link.AddComponent<LineRenderer>();
                u.lineLinker = link.AddComponent<LineLinker>();
                Set(u.lineLinker, "subdivisions", 2);
                Set(u.lineLinker, "perlinWeightOverLine", AnimationCurve.Linear(0, 0, 1, 1));
                more?.Invoke(u);
            });

        // The player walks up to what it will use, once the level has run its first frame.
        private static void WalkUp(ObjectUser user)
        {
            EngineLoop.Step(Frame);
            user.transform.position = Vector3.zero;
            EngineLoop.Run(0.05f);
        }

        private static void Lifter(Component player, HorseTag liftable)
        {
            Telekinesis telekinesis = player.gameObject.AddComponent<Telekinesis>();
            telekinesis.positioner = Child("Hold Point", player.transform);
            telekinesis.positioner.localPosition = new Vector3(0, 0.5f, 2);
            telekinesis.lerpSpeed = 10;
            telekinesis.minHeight = 1.5f;
            telekinesis.pickupTag = liftable;
        }

        // A weightless usable crate, tagged as a scene file would tag it.
        private static Rigidbody Crate(string name, HorseTag tag)
        {
            return Spawn<UseableObject>(name, u =>
            {
                u.transform.position = new Vector3(0, 0, 1.5f);
                u.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
                u.gameObject.AddComponent<Rigidbody>().useGravity = false;
                u.gameObject.AddComponent<CustomTag>().tags = new[] { tag };
            }).GetComponent<Rigidbody>();
        }

        // J100: using a tagged crate makes it kinematic and floats it to the hold point, at least minHeight over the
        // player; using it again drops it back to physics.
        [Fact]
        public void UsedTaggedCrateFloatsAtTheHoldPointAndASecondUseDropsIt()
        {
            var liftable = ScriptableObject.CreateInstance<HorseTag>();
            ObjectUser user = User(new Vector3(0, 0, -10), u => Lifter(u, liftable));
            Rigidbody crate = Crate("Crate", liftable);
            WalkUp(user);

            user.Use();
            Assert.True(crate.isKinematic);
            EngineLoop.Run(1);
            Near(new Vector3(0, 1.5f, 2), crate.transform.position, 0.01f);
            user.transform.position = new Vector3(0, 1, 0);
            EngineLoop.Run(1);
            Near(new Vector3(0, 2.5f, 2), crate.transform.position, 0.01f);

            user.Use();
            Assert.False(crate.isKinematic);
            EngineLoop.Run(0.5f);
            Near(new Vector3(0, 2.5f, 2), crate.transform.position, 0.01f);
        }

        [Fact]
        public void UntaggedCratesAndOtherCharactersUsesAreIgnoredAndUsingAnotherTaggedCrateDropsTheCarriedOne()
        {
            var liftable = ScriptableObject.CreateInstance<HorseTag>();
            GameObject player = new GameObject("Player");
            Lifter(player.transform, liftable);
            GameObject other = new GameObject("Other");
            Rigidbody crate = Crate("Crate", liftable), barrel = Crate("Barrel", liftable), rock = Crate("Rock", null);
            EngineLoop.Step(Frame);
            void Use(GameObject by, Rigidbody what) => EventManager.Trigger(new UseObject(by, what.gameObject), by);

            Use(player, rock);
            Use(other, crate);
            Assert.False(rock.isKinematic || crate.isKinematic);
            Use(player, crate);
            Assert.True(crate.isKinematic);
            Use(player, barrel);
            Assert.False(crate.isKinematic || barrel.isKinematic);
        }

        private static ElementPickup Pickup(Element element) =>
            Spawn<ElementPickup>("Fire Pickup", p =>
            {
                p.transform.position = new Vector3(0, 0, 1.5f);
                p.element = element;
                p.gameObject.AddComponent<BoxCollider>();
                Child("Icon", p.transform).gameObject.AddComponent<Image>();
                p.GetComponent<UseableObject>().events.onUse.AddListener(_ => p.Trigger());
            });

        // J101: the pickup prompts to grab its element; using it adds the element to the profile, reloads the elements and
        // saves, and in the next session the pickup is gone.
        [Fact]
        public void GrabbedElementIsSavedToTheProfileAndItsPickupIsGoneNextSession()
        {
            PlayerProfile profile = Selected("Ana");
            var reloads = new Reloads();
            Element fire = NewElement("Fire");
            fire.icon = new Sprite();
            ObjectUser user = User(new Vector3(0, 0, -10));
            ElementPickup pickup = Pickup(fire);
            WalkUp(user);
            Assert.Equal("Press F to grab the Fire Element", user.usageText.text);
            Assert.Same(fire.icon, pickup.GetComponentInChildren<Image>().sprite);

            user.Use();
            Assert.Equal(new[] { "Fire" }, profile.AcquiredElements);
            Assert.Equal(new[] { "elements" }, reloads.Heard);
            Assert.Contains("\"Fire\"", File.ReadAllText(Path.Combine(Saves, "0-Ana.gak")));

            NewSession();
            Assert.False(Pickup(fire).gameObject.activeSelf);
        }

        [Fact]
        public void TemporaryElementIsNotImplementedAndGrantsNothing()
        {
            PlayerProfile profile = Selected("Ana");
            ElementPickup pickup = Pickup(NewElement("Ice"));
            pickup.temporaryElement = true;

            Assert.Throws<NotImplementedException>(() => pickup.Trigger());
            Assert.Empty(profile.AcquiredElements);
        }

        // J102: using the tape plays the folder's image frames, in name order, on the screen at the tape's framerate.
        [Fact]
        public void UsedTapePlaysTheFolderFramesInOrderOnTheScreen()
        {
            string folder = Directory.CreateDirectory(Path.Combine(DataFolder, "Intro")).FullName;
            foreach (string file in new[] { "b.png", "notes.txt", "c.jpg", "a.png" })
            {
                File.WriteAllBytes(Path.Combine(folder, file), new byte[0]);
            }

            VideoPlayer screen = Spawn<VideoPlayer>("Screen", s => s.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture")));
            UseableObject tape = Spawn<VideoPickup>("Tape", v =>
            {
                v.folderPath = folder;
                v.framerate = 10;
                v.player = screen;
                v.GetComponent<UseableObject>().events.onUse.AddListener(_ => v.Trigger());
            }).GetComponent<UseableObject>();
            EngineLoop.Step(Frame);
            Material material = screen.GetComponent<Renderer>().material;

            tape.Use(new GameObject("Player"));
            var shown = new List<string> { material.mainTexture.name };
            for (int i = 0; i < 4; i++)
            {
                EngineLoop.Step(0.12f);
                shown.Add(material.mainTexture.name);
            }

            Assert.Equal(new[] { "a.png", "b.png", "c.jpg", "c.jpg", "c.jpg" }, shown);
        }

        // J103: a new profile is written as indented JSON named by its ID and name, and the next session reads it back as
        // the current profile, padded spell slots included.
        [Fact]
        public void NewProfileIsSavedAsJsonAndTheNextSessionSelectsIt()
        {
            PlayerProfile ana = PlayerProfileManager.Instance.CreateNewProfile("Ana", "Brave");
            Assert.Contains("{\n  \"ID\": 0,\n  \"Name\": \"Ana\"", File.ReadAllText(Path.Combine(Saves, "0-Ana.gak")).Replace("\r", ""));
            ana.AcquiredElements.Add("Fire");
            ana.SetSpell(2, new SpellNameTuple("Fire", "Null"));
            PlayerProfileManager.Instance.SaveProfilesToDisk();

            NewSession();
            PlayerProfile read = PlayerProfileManager.Instance.CurrentProfile;
            Assert.Equal("0 - Ana (Brave)", read.ToString());
            Assert.True(read.HasElement("Fire"));
            Assert.Equal(new[] { "Null/Null", "Null/Null", "Fire/Null" }, Spells(read));
        }

        [Fact]
        public void DeletedProfileLosesItsFileAndTheNextNewProfileTakesTheLowestFreeId()
        {
            PlayerProfileManager manager = PlayerProfileManager.Instance;
            PlayerProfile bo = new[] { "Ana", "Bo", "Cy" }.Select(n => manager.CreateNewProfile(n, "")).ToArray()[1];
            Assert.Equal(new[] { 0, 1, 2 }, manager.AllProfiles.Select(p => p.ID));

            manager.DeleteProfile(bo);
            Assert.False(File.Exists(Path.Combine(Saves, "1-Bo.gak")));
            Assert.Equal(new[] { "Ana", "Cy" }, manager.AllProfiles.Select(p => p.Name));
            Assert.Equal(1, manager.CreateNewProfile("Di", "").ID);
            Assert.True(File.Exists(Path.Combine(Saves, "1-Di.gak")));
            Assert.Equal("Profile is not in the manager's list!", Assert.Throws<Exception>(() => manager.DeleteProfile(bo)).Message);
        }

        private static SetProfile Preset(params string[] elements) =>
            Spawn<SetProfile>("Level Preset", s => Set(s, "acquired", elements.Select(NewElement).ToArray()));

        // J104: the level's preset element set replaces the profile's, clears the spells that use a lost element, and
        // reloads the elements, then the spells.
        [Fact]
        public void PresetElementsReplaceTheProfilesAndClearSpellsOfLostElements()
        {
            PlayerProfile profile = Selected("Ana", "Fire", "Ice");
            profile.SetSpell(0, new SpellNameTuple("Ice", "Null"));
            profile.SetSpell(1, new SpellNameTuple("Fire", "Ice"));
            profile.SetSpell(2, new SpellNameTuple("Fire", "Null"));
            var reloads = new Reloads();

            Preset("Fire").Set();
            Assert.Equal(new[] { "Fire" }, profile.AcquiredElements);
            Assert.Equal(new[] { "Null/Null", "Null/Null", "Fire/Null" }, Spells(profile));
            Assert.Equal(new[] { "elements", "spells" }, reloads.Heard);
        }

        [Fact]
        public void SameElementSetOrADisabledPresetChangesNothing()
        {
            PlayerProfile profile = Selected("Ana", "Ice", "Fire");
            var reloads = new Reloads();

            Preset("Fire", "Ice").Set();
            SetProfile off = Preset("Wind");
            off.enabled = false;
            off.Set();
            Assert.Equal(new[] { "Ice", "Fire" }, profile.AcquiredElements);
            Assert.Empty(reloads.Heard);
        }

        // The selection screen as its scene holds it: a sliding character / empty-slot preview, a card typing the name and
        // description, the two arrows, and the slot events noted in order.
        private static CharacterSelectionWindow SelectionScreen(List<string> slots)
        {
            CharacterVisualPreview visual = Spawn<CharacterVisualPreview>("Preview", v =>
            {
                v.gameObject.AddComponent<Animator>();
                v.character = Child("Character", v.transform).gameObject;
                v.emptySlot = Child("Empty Slot", v.transform).gameObject;
            });
            CharacterTextPreview card = Spawn<CharacterTextPreview>("Card", t =>
            {
                t.nameText = Child("Name", t.transform).gameObject.AddComponent<Text>();
                t.descriptionText = Child("Description", t.transform).gameObject.AddComponent<Text>();
                t.transitionAway = AnimationCurve.Linear(0, 1, 1, 0);
                t.transitionBack = AnimationCurve.Linear(0, 0, 1, 1);
            });
            return Spawn<CharacterSelectionWindow>("Selection", w =>
            {
                w.visualPreview = visual;
                w.textPreview = card;
                w.selectLeftButton = Child("Left", w.transform).gameObject.AddComponent<Button>();
                w.selectRightButton = Child("Right", w.transform).gameObject.AddComponent<Button>();
                w.onEmptySlot.AddListener(() => slots.Add("empty"));
                w.onFilledSlot.AddListener(() => slots.Add("filled"));
                w.defaultName = "Hero";
                w.defaultDescription = "A new face";
            });
        }

        // What the preview's animator controller does: it takes the trigger and plays the state of that name through; the
        // card then has time to finish typing.
        private static void Play(CharacterSelectionWindow window, string trigger)
        {
            Animator animator = window.visualPreview.GetComponent<Animator>();
            Assert.True(animator.GetBool(trigger), trigger + " was not set");
            animator.ResetTrigger(trigger);
            animator.SetState(0, trigger);
            EngineLoop.Step(Frame);
            animator.SetState(0, "Idle");
            EngineLoop.Run(2.2f, 0.1f);
        }

        private static (string, string) Card(CharacterSelectionWindow window) =>
            (window.textPreview.nameText.text, window.textPreview.descriptionText.text);

        // J105: with two characters the screen opens on the first; right slides to the second, makes it current and retypes
        // the card; right again reaches the empty slot, whose right arrow is off.
        [Fact]
        public void ArrowsWalkTheCharactersAndEndOnTheEmptySlot()
        {
            PlayerProfileManager.Instance.CreateNewProfile("Ana", "Archer");
            PlayerProfileManager.Instance.CreateNewProfile("Bo", "Bard");
            var slots = new List<string>();
            CharacterSelectionWindow window = SelectionScreen(slots);
            EngineLoop.Step(Frame);
            Play(window, "Slide Left");
            Assert.Equal(("Ana", "Archer"), Card(window));
            Assert.True(window.visualPreview.character.activeSelf);
            Assert.Equal((false, true), (window.selectLeftButton.interactable, window.selectRightButton.interactable));

            window.SelectFromRight();
            Assert.Equal("Bo", PlayerProfileManager.Instance.CurrentProfile.Name);
            Play(window, "Slide Left");
            Assert.Equal(("Bo", "Bard"), Card(window));
            Assert.Equal((true, true), (window.selectLeftButton.interactable, window.selectRightButton.interactable));

            window.SelectFromRight();
            Play(window, "Slide Left");
            Assert.Equal(("", ""), Card(window));
            Assert.Equal((false, true), (window.visualPreview.character.activeSelf, window.visualPreview.emptySlot.activeSelf));
            Assert.False(window.selectRightButton.interactable);
            Assert.Equal("Bo", PlayerProfileManager.Instance.CurrentProfile.Name);
            Assert.Equal(new[] { "filled", "filled", "empty" }, slots);
        }

        [Fact]
        public void FirstStartCreatesTheDefaultCharacterAndDeletingItLeavesTheEmptySlot()
        {
            var slots = new List<string>();
            CharacterSelectionWindow window = SelectionScreen(slots);
            EngineLoop.Step(Frame);
            PlayerProfile hero = PlayerProfileManager.Instance.AllProfiles.Single();
            Assert.Equal("0 - Hero (A new face)", hero.ToString());
            Assert.Same(hero, PlayerProfileManager.Instance.CurrentProfile);
            Assert.True(File.Exists(Path.Combine(Saves, "0-Hero.gak")));
            Play(window, "Remove");
            Assert.True(window.visualPreview.GetComponent<Animator>().GetBool("Add"));
            Assert.Equal((true, false), (window.visualPreview.character.activeSelf, window.visualPreview.emptySlot.activeSelf));
            Assert.Equal(("Hero", "A new face"), Card(window));

            window.DeleteCharacter();
            Assert.Empty(PlayerProfileManager.Instance.AllProfiles);
            Assert.False(File.Exists(Path.Combine(Saves, "0-Hero.gak")));
            Play(window, "Remove");
            Assert.Equal((false, true), (window.visualPreview.character.activeSelf, window.visualPreview.emptySlot.activeSelf));
            Assert.Equal(("", ""), Card(window));
            Assert.False(window.selectLeftButton.interactable || window.selectRightButton.interactable);
            Assert.Equal(new[] { "filled", "empty" }, slots);
        }

        // The level's camera 5 behind the player, known to the requirements, and the controls the selfie button is read from.
        private static Transform LookLevel()
        {
            Spawn<MainControlsHolder>("Controls");
            Transform camera = new GameObject("Main Camera").transform;
            camera.position = new Vector3(0, 2, -5);
            Spawn<GlobalRequirements>("Global", g =>
            {
                g.mainCamera = camera.gameObject;
                g.checkForErrors = false;
            });
            return camera;
        }

        // The player's look: its head at 1.7, driven by PlayerLook.
        private static LookManager Looker(Action<PlayerLook> more = null) =>
            Spawn<PlayerLook>("Player", p =>
            {
                LookManager look = p.GetComponent<LookManager>();
                look.headPosition = Child("Head", p.transform);
                look.headPosition.localPosition = new Vector3(0, 1.7f, 0);
                look.SetDirectionTarget(Vector3.forward);
                p.lookAtCameraDot = -0.5f;
                p.reEnableLookTime = 0.5f;
                more?.Invoke(p);
            }).GetComponent<LookManager>();

        private static Transform Prop(string name, Vector3 at)
        {
            var prop = new GameObject(name) { layer = Interest }.AddComponent<SphereCollider>();
            prop.transform.position = at;
            return prop.transform;
        }

        // J106: the head looks along the camera; standing still it turns to the most interesting object in reach, and
        // moving again gives the look back to the camera.
        [Fact]
        public void StillPlayerTurnsToTheBestInterestAndMovingGivesTheLookBackToTheCamera()
        {
            LookLevel();
            LookManager look = Looker(p =>
            {
                PlayerIdleLook idle = p.gameObject.AddComponent<PlayerIdleLook>();
                Set(idle.GetComponent<MotionAnalyzer>(), "samplePeriod", 0.1f);
                idle.timeStillToBeIdle = 0.5f;
                idle.layersOfInterest = 1 << Interest;
            });
            Transform lamp = Prop("Lamp", new Vector3(2, 1, 5));
            Prop("Tree", new Vector3(0, 0, 9.5f));
            Prop("Pebble", new Vector3(0, 0, 2));
            EngineLoop.Step(Frame);
            Near(Vector3.forward, look.directionTarget);

            EngineLoop.Run(0.6f);
            Near(lamp.position - look.transform.position, look.directionTarget);

            for (int i = 0; i < 20; i++)
            {
                look.transform.position += new Vector3(0.1f, 0, 0);
                EngineLoop.Step(Frame);
            }

            Near(Vector3.forward, look.directionTarget);
        }

        [Fact]
        public void CameraInFrontOrAHeldSelfieTurnsTheHeadToTheCameraUnlessCameraLookIsOff()
        {
            Transform camera = LookLevel();
            LookManager look = Looker();
            PlayerLook player = look.GetComponent<PlayerLook>();
            var head = new Vector3(0, 1.7f, 0);
            EngineLoop.Step(Frame);

            MainControlsHolder.Controls.gameplay.Selfie.Press();
            EngineLoop.Step(Frame);
            Near((camera.position - head).normalized, look.directionTarget);
            player.SetCameraLook(false);
            EngineLoop.Step(Frame);
            Near(Vector3.forward, look.directionTarget);
            MainControlsHolder.Controls.gameplay.Selfie.Release();

            camera.position = new Vector3(0, 2, 5);
            camera.rotation = Quaternion.Euler(0, 180, 0);
            player.SetCameraLook(true);
            EngineLoop.Step(Frame);
            Near(Vector3.back, look.directionTarget);
            EngineLoop.Run(0.6f);
            Near((camera.position - head).normalized, look.directionTarget);
        }

        // J107: dust emission is the speed times the multiplier, kept between emissionMin and emissionMax.
        [Fact]
        public void DustEmissionFollowsTheSpeedWithinItsLimits()
        {
            DustControl dust = Spawn<DustControl>("Dust");
            ParticleSystem.EmissionModule emission = dust.GetComponent<ParticleSystem>().emission;
            float Rate(float step)
            {
                dust.transform.position += new Vector3(step, 0, 0);
                EngineLoop.Step(0.02f);
                return emission.rateOverTimeMultiplier;
            }

            Assert.Equal(new[] { 10f, 20f, 35f, 10f }, new[] { 0, 0.1f, 1, 0 }.Select(Rate).Select(r => (float)Math.Round(r, 3)));
        }

        private static ResourcePickupGlow Glow(Character player)
        {
            GameObject aura = Child("Glow", player.transform).gameObject;
            aura.SetActive(false);
            ResourcePickupGlow glow = player.gameObject.AddComponent<ResourcePickupGlow>();
            Set(glow, "resource", player.healthResourceId);
            Set(glow, "flareCurve", AnimationCurve.Linear(0, 2, 0.5f, 0));
            Set(glow, "flare", aura.AddComponent<LensFlare>());
            Set(glow, "particles", aura.AddComponent<ParticleSystem>());
            Set(glow, "parent", aura);
            return glow;
        }

        private static StrikeInfo Blow(int damage) =>
            new StrikeInfo(new GameObject("Spike"), CharacterFilter.Player, damage, Vector3.zero, Vector3.forward, DamageType.GetDefaultType(), 0, 0);

        // J108: health gained shows the glow, plays its particles and drives the flare along its curve, then hides it.
        [Fact]
        public void GainedHealthGlowsAlongTheFlareCurveThenHides()
        {
            Character player = Fighter("Player", c => Glow(c)).GetComponentInParent<Character>();
            GameObject aura = player.transform.Find("Glow").gameObject;
            EngineLoop.Run(0.3f);
            player.Damage(Blow(30));
            Assert.False(aura.activeSelf);

            player.Heal(10);
            Assert.True(aura.activeSelf && aura.GetComponent<ParticleSystem>().isPlaying);
            EngineLoop.Step(0.1f);
            EngineLoop.Step(0.1f);
            Assert.Equal(1.6f, aura.GetComponent<LensFlare>().brightness, 4);
            EngineLoop.Run(0.4f, 0.1f);
            Assert.False(aura.activeSelf);
            Assert.Equal(80, player.Health.CurrentAmount);
        }

        [Fact]
        public void HealingAtFullHealthShowsNoGlow()
        {
            Character player = Fighter("Player", c => Glow(c)).GetComponentInParent<Character>();
            EngineLoop.Step(Frame);

            player.Heal(10);
            Assert.False(player.transform.Find("Glow").gameObject.activeSelf);
        }

        private static DeathEffects SlowMotion(List<string> heard)
        {
            Spawn<GlobalRequirements>("Global", g => g.checkForErrors = false);
            DeathEffects effects = Spawn<DeathEffects>("Death Effects", d =>
            {
                Set(d, "timeSlowCurve", AnimationCurve.Linear(0, 1, 1, 0.25f));
                ((UnityEvent)Get(d, "onDeath")).AddListener(() => heard.Add("death"));
            });
            Fighter("Player", c => c.gameObject.AddComponent<PlayerLoadedEventCaller>());
            EngineLoop.Step(0.1f);
            return effects;
        }

        // J109: the loaded player's death fires onDeath and slows time along the curve on real time, down to a stop.
        [Fact]
        public void PlayersDeathSlowsTimeAlongTheCurveToAStop()
        {
            var heard = new List<string>();
            DeathEffects effects = SlowMotion(heard);

            GlobalRequirements.Instance.Player.GetComponent<Character>().KillSelf();
            Assert.Equal(new[] { "death" }, heard);
            EngineLoop.Run(0.5f, 0.1f);
            Assert.Equal(0.7f, Time.timeScale, 4);
            EngineLoop.Run(0.6f, 0.1f);
            Assert.Equal(0, Time.timeScale);
            Assert.False(effects.enabled);
        }

        [Fact]
        public void PauseHoldsTheSlowMotionAndRemovingTheEffectsRestoresTime()
        {
            DeathEffects effects = SlowMotion(new List<string>());
            GlobalRequirements.Instance.Player.GetComponent<Character>().KillSelf();
            EngineLoop.Run(0.3f, 0.1f);
            Assert.Equal(0.85f, Time.timeScale, 4);

            Pause.PauseGame(false);
            EngineLoop.Run(0.5f, 0.1f);
            Assert.Equal((0f, false), (Time.timeScale, effects.enabled));
            Pause.ResumeGame();
            Assert.True(effects.enabled);
            EngineLoop.Step(0.1f);
            Assert.Equal(0.775f, Time.timeScale, 4);

            Object.Destroy(effects.gameObject);
            EngineLoop.Step(0.1f);
            Assert.Equal(1, Time.timeScale);
        }

        // J110: the player's death is reported with the time alive since enabling, the cause and the position.
        [Fact]
        public void PlayersDeathIsReportedWithTimeAliveCauseAndPosition()
        {
            Character player = Fighter("Player", c =>
            {
                c.transform.position = new Vector3(1, 0, 2);
                c.gameObject.AddComponent<DeathAnalytics>();
            }).GetComponentInParent<Character>();
            EngineLoop.Run(12, 0.25f);

            player.Damage(Blow(150));
            Assert.Contains("Analytics: PlayerDeath {TimeAlive=12, KilledBy=Spike, Position=(1.00, 0.00, 2.00)}", Log);
        }

        // J110: a sword that swung twice through two enemies reports its uses, damage and enemies when destroyed.
        [Fact]
        public void DestroyedSwordReportsItsSwingsDamageAndEnemiesHit()
        {
            foreach (float x in new[] { -1.5f, 0.5f })
            {
                Fighter("Grunt", c =>
                {
                    c.transform.position = new Vector3(x, 1, 1.5f);
                    c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                });
            }

            var attack = ScriptableObject.CreateInstance<MeleeAttackProperties>();
            attack.character = new MeleeCharacterProperties { damage = 10 };
            attack.weapon = new MeleeWeaponProperties { mecanim = "Swing", strikeWindow = new MinMaxSlider(0, 0.3f, 0, 10) };
            var knight = new GameObject("Knight");
            Child("Chest", knight.transform).gameObject.AddComponent<AimTarget>().transform.localPosition = new Vector3(0, 1.5f, 0);
            Transform hand = Child("Hand", knight.transform);
            hand.position = new Vector3(-3, 1, 0.5f);
            MeleeWeapon sword = Spawn<MeleeWeapon>("Sword", w =>
            {
                FollowTransform follow = w.GetComponent<FollowTransform>();
                follow.target = hand;
                follow.positionSpeed = follow.rotationSpeed = 1000;
                PointsMeleeCollider edge = w.gameObject.AddComponent<PointsMeleeCollider>();
                edge.raycasterParent = Child("Edge", w.transform);
                Child("Middle", edge.raycasterParent).localPosition = new Vector3(0, 0, 0.5f);
                Child("Tip", edge.raycasterParent).localPosition = new Vector3(0, 0, 1);
                edge.castRadius = 0.2f;
                edge.layerMask = 1;
                w.causeGameObject = knight;
                w.offensiveFilter.teams = new[] { CharacterTeam.AI_ENEMY };
                w.damageType = DamageType.GetDefaultType();
                w.transform.position = hand.position;
                w.gameObject.AddComponent<MeleeAnalytics>();
            });
            EngineLoop.Run(0.3f);

            for (int swing = 0; swing < 2; swing++)
            {
                hand.position = new Vector3(-3, 1, 0.5f);
                EngineLoop.Step(Frame);
                sword.StartAttack(attack, () => { });
                for (int i = 0; i < 18; i++)
                {
                    hand.position += new Vector3(0.25f, 0, 0);
                    EngineLoop.Step(Frame);
                }
            }

            Object.Destroy(sword.gameObject);
            EngineLoop.Step(Frame);
            Assert.Contains("Analytics: MeleeUsage {Weapon=Sword, Uses=2, DamageDealt=40, UniqueEnemiesHit=2, DamagePerEnemy=20}", Log);
        }

        // The level's spell data: elements Null, Fire and Ice whose sub-spells are empty casts, and bindings 0 and 1; and a
        // mage whose spells load from the current profile, tracked by SpellAnalytics.
        private static Magic Mage(out SpellBinding[] bindings)
        {
            Spawn<GlobalRequirements>("Global", g => g.checkForErrors = false);
            SubSpell Empty() => ScriptableObject.CreateInstance<NullSpell>();
            SpellBinding[] ids = bindings = Enumerable.Range(0, 2).Select(i => Set(ScriptableObject.CreateInstance<SpellBinding>(), "id", i)).ToArray();
            Spawn<SpellDefinitions>("Spell Definitions", d =>
            {
                d.bindings = ids;
                d.elementFiles = new[] { "Null", "Fire", "Ice" }.Select(name =>
                {
                    Element element = NewElement(name);
                    element.solo = new PrimarySlot { subSpell = Empty() };
                    element.primary = new PrimarySlot { subSpell = Empty() };
                    element.secondary = new SecondarySlot { subSpell = Empty(), caster = ScriptableObject.CreateInstance<AutoSpellCaster>() };
                    return element;
                }).ToArray();
            });

            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            Magic magic = null;
            Fighter("Mage", c =>
            {
                var resources = c.GetComponent<ConsumableResourceManager>();
                resources.resources = resources.resources
                    .Append(new ResourceSlot { resource = mana, startingAmountStat = Fixed(100), maxAmountStat = Fixed(100) }).ToArray();
                magic = c.gameObject.AddComponent<Magic>();
                Set(magic, "spellSourcePosition", Child("Hand", c.transform));
                Set(magic, "resource", mana);
                c.gameObject.AddComponent<MagicControl>().cameraImpulseAmplitudeOption = ScriptableObject.CreateInstance<FloatOption>();
                c.gameObject.AddComponent<SpellLoader>();
                c.gameObject.AddComponent<SpellAnalytics>();
            });
            EngineLoop.Step(0.25f);
            return magic;
        }

        // J110: a cast spell that the profile then replaces is reported with its elements, uses and time when the reload
        // destroys it.
        [Fact]
        public void ReplacedSpellReportsItsElementsUsesAndTime()
        {
            PlayerProfile profile = Selected("Ana", "Fire", "Ice");
            profile.SetSpell(0, new SpellNameTuple("Fire", "Null"));
            Magic magic = Mage(out SpellBinding[] bindings);

            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            EngineLoop.Run(2, 0.25f);
            profile.SetSpell(0, new SpellNameTuple("Ice", "Null"));
            EventManager.Trigger(new ReloadSpells());

            Assert.Equal("Ice", magic.Spells.Single().Definition.PrimaryElement.elementName);
            Assert.Contains("Analytics: SpellUsage {Primary=Fire, Secondary=Null, Uses=2, TimeUsed=2, DamageDealt=0, UniqueEnemiesHit=0, "
                + "DamagePerEnemy=0, WaveCreated=0, WaveDestroyed=0}", Log);
        }

        [Fact]
        public void ReportedSpellIsNotSentAgainWhenThePlayerGoesAndUncastSpellsNeverAre()
        {
            PlayerProfile profile = Selected("Ana", "Fire", "Ice");
            profile.SetSpell(0, new SpellNameTuple("Fire", "Null"));
            profile.SetSpell(1, new SpellNameTuple("Ice", "Null"));
            Magic magic = Mage(out SpellBinding[] bindings);

            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            EventManager.Trigger(new ReloadSpells());
            Object.Destroy(magic.gameObject);
            EngineLoop.Step(Frame);
            Assert.Contains("Primary=Fire", Log.Single(l => l.StartsWith("Analytics: SpellUsage")));
        }
    }
}
