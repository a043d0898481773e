/*
 * Checks player-side features against a stepped engine loop: telekinetic carrying of tagged
 * rigidbodies, element and video pickups, profile files, level presets, the character selection
 * window, head-look targets, dust emission, the health glow, death time-slowing, and analytics
 * lines for death, melee and spells. Each test builds its scene with Spawn, Child, Fighter or
 * Mage, then advances time with EngineLoop.Step or Run. It then asserts on component state, files
 * under the saves folder, or the captured Log. Tests that call NewSession check what persists into
 * the next session by reading it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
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
    /// <summary>
    /// Every test gets a fresh EngineTest world, so scene objects, profiles and Log entries do not
    /// carry over between facts.
    /// </summary>
    public class PlayerExtrasTests : EngineTest
    {
        /// <summary>
        /// One sixtieth of a second, so each Step with it advances exactly one update; it is also
        /// the step used where only one frame must pass.
        /// </summary>
        private const float Frame = 1 / 60f;
        /// <summary>
        /// Layer index given to the props in the head-look test; shifted into the mask 1 &lt;&lt;
        /// Interest, it restricts the idle search to those colliders.
        /// </summary>
        private const int Interest = 9;

        public PlayerExtrasTests()
        {
            // The manager must exist before any Reloads listener registers or any event is
            // triggered, so it is spawned ahead of every test body.
            Spawn<EventManager>("Events");
        }

        /// <summary>
        /// Profiles are written here as "&lt;ID&gt;-&lt;Name&gt;.gak", for example 0-Ana.gak for
        /// the first profile.
        /// </summary>
        private string Saves => Path.Combine(DataFolder, "saves");

        /// <summary>
        /// The profile gets an empty description, and its elements are added before it is selected,
        /// so listeners of the selection already see them.
        /// </summary>
        private static PlayerProfile Selected(string name, params string[] elements)
        {
            PlayerProfile profile = PlayerProfileManager.Instance.CreateNewProfile(name, "");
            profile.AcquiredElements.AddRange(elements);
            PlayerProfileManager.Instance.SelectCurrentProfile(profile);
            return profile;
        }

        /// <summary>
        /// Gives one "Primary/Secondary" string per spell slot; an unset slot reads "Null/Null" in
        /// the assertions below.
        /// </summary>
        private static IEnumerable<string> Spells(PlayerProfile profile) => profile.Spells.Select(s => s.PrimaryElement + "/" + s.SecondaryElement);

        /// <summary>
        /// Sets both the asset name and elementName to the same string; the pickup test then
        /// changes only the asset name to show which one the code reads.
        /// </summary>
        private static Element NewElement(string name)
        {
            var element = ScriptableObject.CreateInstance<Element>();
            element.name = element.elementName = name;
            return element;
        }

        // As the spell menus: they hear the reload events.
        private sealed class Reloads : EventListener<ReloadElements>, EventListener<ReloadSpells>
        {
            /// <summary>
            /// Keeps arrival order, so assertions can check both which reloads fired and in what
            /// sequence.
            /// </summary>
            public readonly List<string> Heard = new List<string>();

            /// <summary>
            /// Registration happens here, so events triggered before construction are not recorded;
            /// the preset test relies on this by creating it after its SetSpell calls.
            /// </summary>
            public Reloads()
            {
                EventManager.RegisterListener<ReloadElements>(this);
                EventManager.RegisterListener<ReloadSpells>(this);
            }

            public void HandleEvent(ReloadElements evt) => Heard.Add("elements");

            public void HandleEvent(ReloadSpells evt) => Heard.Add("spells");
        }

        // A weightless tagged crate.
        private static Rigidbody Crate(string name, HorseTag tag) =>
            Spawn<CustomTag>(name, t =>
            {
                // A null tag still yields a one-entry array, which gives the untagged rock a
                // CustomTag that matches nothing.
                t.tags = new[] { tag };
                // Gravity is off so the crate only moves where telekinesis puts it and does not
                // fall during Run.
                t.gameObject.AddComponent<Rigidbody>().useGravity = false;
            }).GetComponent<Rigidbody>();

        // J100: a used tagged crate floats at the hold point, minHeight over the player, till the next use.
        [Fact]
        public void UsedTaggedCrateFloatsAtTheHoldPointAndASecondUseDropsIt()
        {
            var liftable = ScriptableObject.CreateInstance<HorseTag>();
            GameObject player = new GameObject("Player");
            Telekinesis telekinesis = player.AddComponent<Telekinesis>();
            // The hold point sits 0.5 up and 2 ahead of the player, in the player's local space.
            telekinesis.positioner = Child("Hold Point", player.transform);
            telekinesis.positioner.localPosition = new Vector3(0, 0.5f, 2);
            telekinesis.lerpSpeed = 10;
            // Traced: with the player at (0, 1, 0), the hold point is at world height 1.5, below 1
            // + minHeight = 2.5, so the expected spot is (0, 2.5, 2).
            telekinesis.minHeight = 1.5f;
            telekinesis.pickupTag = liftable;
            Rigidbody crate = Crate("Crate", liftable), barrel = Crate("Barrel", liftable), rock = Crate("Rock", null);
            // One frame lets the components initialise before any UseObject event arrives.
            EngineLoop.Step(Frame);
            // The user is both the event's first argument and its source.
            void Use(GameObject by, Rigidbody what) => EventManager.Trigger(new UseObject(by, what.gameObject), by);

            // Neither use grabs: the rock has no matching tag, and the crate is used by an object
            // that has no Telekinesis.
            Use(player, rock);
            Use(new GameObject("Other"), crate);
            Assert.False(rock.isKinematic || crate.isKinematic);
            Use(player, crate);
            Assert.True(crate.isKinematic);
            player.transform.position = new Vector3(0, 1, 0);
            // One second at lerpSpeed 10 is enough for the crate to settle within 0.01 of the
            // target.
            EngineLoop.Run(1);
            Near(new Vector3(0, 2.5f, 2), crate.transform.position, 0.01f);

            // A use while something is held releases it and does not pick up the new object, so
            // both bodies end non-kinematic.
            Use(player, barrel);
            Assert.False(crate.isKinematic || barrel.isKinematic);
        }

        // J101: a used pickup adds its element to the profile, reloads and saves; next session it is gone.
        [Fact]
        public void GrabbedElementIsSavedToTheProfileAndItsPickupIsGoneNextSession()
        {
            PlayerProfile profile = Selected("Ana");
            var reloads = new Reloads();
            Element fire = NewElement("Fire");
            // The renamed asset ("Element_Fire") differs from elementName ("Fire"); the verb text
            // and the saved entry both use "Fire".
            fire.icon = new Sprite();
            fire.name = "Element_Fire";
            ElementPickup pickup = Spawn<ElementPickup>("Fire Pickup", p =>
            {
                p.element = fire;
                Child("Icon", p.transform).gameObject.AddComponent<Image>();
                // The test wires onUse to Trigger itself, so using the object is what runs the
                // pickup.
                p.GetComponent<UseableObject>().events.onUse.AddListener(_ => p.Trigger());
            });
            // After one frame the pickup has filled in its use verb and copied the element icon to
            // its child Image.
            EngineLoop.Step(Frame);
            UseableObject useable = pickup.GetComponent<UseableObject>();
            Assert.Equal("to grab the Fire Element", useable.useVerb);
            Assert.Same(fire.icon, pickup.GetComponentInChildren<Image>().sprite);

            // One use adds the element, raises only ReloadElements (no spell reload), and rewrites
            // Ana's save file with it.
            useable.Use(new GameObject("Player"));
            Assert.Equal(new[] { "Fire" }, profile.AcquiredElements);
            Assert.Equal(new[] { "elements" }, reloads.Heard);
            Assert.Contains("\"Fire\"", File.ReadAllText(Path.Combine(Saves, "0-Ana.gak")));

            NewSession();
            // In the next session, a new pickup for an element the profile already owns
            // deactivates itself.
            Assert.False(Spawn<ElementPickup>("Fire Pickup", p => p.element = fire).gameObject.activeSelf);
            pickup.temporaryElement = true;
            Assert.Throws<NotImplementedException>(() => pickup.Trigger());
        }

        // J102: a used tape plays the folder's images in name order at its framerate.
        [Fact]
        public void UsedTapePlaysTheFolderFramesInOrderOnTheScreen()
        {
            // The folder holds two PNGs, a JPG and a text file; each file's single byte is the
            // first letter of its name, so a loaded texture's data identifies its source file.
            string folder = Directory.CreateDirectory(Path.Combine(DataFolder, "Intro")).FullName;
            foreach (string file in new[] { "b.png", "notes.txt", "c.jpg", "a.png" })
            {
                File.WriteAllBytes(Path.Combine(folder, file), new[] { (byte)file[0] });
            }

            // The screen needs a renderer whose material has a main texture slot for the player to
            // replace.
            VideoPlayer screen = Spawn<VideoPlayer>("Screen", s => s.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture")));
            UseableObject tape = Spawn<VideoPickup>("Tape", v =>
            {
                v.folderPath = folder;
                v.framerate = 10;
                v.player = screen;
                v.GetComponent<UseableObject>().events.onUse.AddListener(_ => v.Trigger());
            }).GetComponent<UseableObject>();
            EngineLoop.Step(Frame);
            // Read after the first frame so the renderer's material is the one the player writes
            // to.
            Material material = screen.GetComponent<Renderer>().material;

            tape.Use(new GameObject("Player"));
            // Expected order: the images sorted by name regardless of extension, with notes.txt
            // skipped; at framerate 10 each 0.12 s step moves on one image, and once c.jpg is
            // reached it stays on screen.
            foreach (string frame in new[] { "a.png", "b.png", "c.jpg", "c.jpg", "c.jpg" })
            {
                Assert.Equal(frame, material.mainTexture.name);
                // Reads the texture's private data field to confirm its bytes came from the named
                // file.
                Assert.Equal(new[] { (byte)frame[0] }, (byte[])Get(material.mainTexture, "data"));
                EngineLoop.Step(0.12f);
            }
        }

        // J103: a new profile is saved as JSON and read back next session; a deleted one frees its ID.
        [Fact]
        public void NewProfileIsSavedAsJsonAndTheNextSessionSelectsIt()
        {
            PlayerProfile ana = PlayerProfileManager.Instance.CreateNewProfile("Ana", "Brave");
            // Carriage returns are stripped so the check holds with either line ending; it fixes
            // ID before Name and two-space indentation.
            Assert.Contains("{\n  \"ID\": 0,\n  \"Name\": \"Ana\"", File.ReadAllText(Path.Combine(Saves, "0-Ana.gak")).Replace("\r", ""));
            ana.AcquiredElements.Add("Fire");
            // Only slot 2 is set; slots 0 and 1 keep their "Null/Null" default, as the read-back
            // shows.
            ana.SetSpell(2, new SpellNameTuple("Fire", "Null"));
            // Saved again so the element and spell added after creation are on disk before the
            // session ends.
            PlayerProfileManager.Instance.SaveProfilesToDisk();

            NewSession();
            PlayerProfile read = PlayerProfileManager.Instance.CurrentProfile;
            // ToString is "ID - Name (Description)".
            Assert.Equal("0 - Ana (Brave)", read.ToString());
            Assert.True(read.HasElement("Fire"));
            Assert.Equal(new[] { "Null/Null", "Null/Null", "Fire/Null" }, Spells(read));

            PlayerProfileManager manager = PlayerProfileManager.Instance;
            manager.CreateNewProfile("Bo", "");
            manager.CreateNewProfile("AC/DC", "");
            // Bo takes ID 1 and AC/DC ID 2; the slash in the name becomes an underscore in the
            // file name.
            Assert.True(File.Exists(Path.Combine(Saves, "2-AC_DC.gak")));
            manager.DeleteProfile(read);
            Assert.False(File.Exists(Path.Combine(Saves, "0-Ana.gak")));
            // Deleting ID 0 frees it, and the next new profile takes that lowest free ID rather
            // than 3.
            Assert.Equal(0, manager.CreateNewProfile("Di", "").ID);
            // Deleting a profile that is no longer listed throws a plain Exception with this
            // message.
            Assert.Equal("Profile is not in the manager's list!", Assert.Throws<Exception>(() => manager.DeleteProfile(read)).Message);
        }

        /// <summary>
        /// Fills the private "acquired" field with fresh Element assets made from the given names.
        /// </summary>
        private static SetProfile Preset(params string[] elements) =>
            Spawn<SetProfile>("Level Preset", s => Set(s, "acquired", elements.Select(NewElement).ToArray()));

        // J104: a preset replaces the profile's elements, clears spells of lost ones and reloads.
        [Fact]
        public void PresetElementsReplaceTheProfilesAndClearSpellsOfLostElements()
        {
            PlayerProfile profile = Selected("Ana", "Fire", "Ice");
            profile.SetSpell(0, new SpellNameTuple("Ice", "Null"));
            profile.SetSpell(1, new SpellNameTuple("Fire", "Ice"));
            profile.SetSpell(2, new SpellNameTuple("Fire", "Null"));
            // Created after the SetSpell calls, so only events raised by presets are recorded.
            var reloads = new Reloads();
            // Same elements in another order: the heard list shows this raises no reload.
            Preset("Ice", "Fire").Set();
            SetProfile off = Preset("Wind");
            off.enabled = false;
            // A disabled preset's Set changes nothing and raises nothing; Wind never reaches the
            // profile.
            off.Set();

            Preset("Fire").Set();
            Assert.Equal(new[] { "Fire" }, profile.AcquiredElements);
            // Losing Ice clears slot 0 (Ice/Null) and slot 1 (Fire/Ice), because either element
            // counts; slot 2 (Fire/Null) survives.
            Assert.Equal(new[] { "Null/Null", "Null/Null", "Fire/Null" }, Spells(profile));
            // One elements reload followed by one spells reload, both from the last preset only.
            Assert.Equal(new[] { "elements", "spells" }, reloads.Heard);
        }

        // As the preview's animator controller: it plays the trigger's state through.
        private static void Play(CharacterSelectionWindow window, string trigger)
        {
            // The preview's Animator must have the trigger raised; it is reset so it cannot fire
            // again later.
            Animator animator = window.visualPreview.GetComponent<Animator>();
            Assert.True(animator.GetBool(trigger), trigger + " was not set");
            animator.ResetTrigger(trigger);
            // Forces the animator into the trigger's state for one frame, then back to Idle, then
            // runs 2.2 s in 0.1 s steps so the card transitions finish.
            animator.SetState(0, trigger);
            EngineLoop.Step(Frame);
            animator.SetState(0, "Idle");
            EngineLoop.Run(2.2f, 0.1f);
        }

        /// <summary>
        /// Returns the card's (name, description) texts for tuple comparison.
        /// </summary>
        private static (string, string) Card(CharacterSelectionWindow window) =>
            (window.textPreview.nameText.text, window.textPreview.descriptionText.text);

        // J105: first start makes the default character; right selects the next, then the empty slot.
        [Fact]
        public void ArrowsWalkTheCharactersAndEndOnTheEmptySlot()
        {
            // Records slot events in order, including the one from the window's first start.
            var slots = new List<string>();
            CharacterTextPreview card = Spawn<CharacterTextPreview>("Card", t =>
            {
                t.nameText = Child("Name", t.transform).gameObject.AddComponent<Text>();
                t.descriptionText = Child("Description", t.transform).gameObject.AddComponent<Text>();
                // The card fades out along transitionAway (1 to 0) and back along transitionBack
                // (0 to 1), each over one second.
                t.transitionAway = AnimationCurve.Linear(0, 1, 1, 0);
                t.transitionBack = AnimationCurve.Linear(0, 0, 1, 1);
            });
            CharacterSelectionWindow window = Spawn<CharacterSelectionWindow>("Selection", w =>
            {
                w.textPreview = card;
                w.selectLeftButton = Child("Left", w.transform).gameObject.AddComponent<Button>();
                w.selectRightButton = Child("Right", w.transform).gameObject.AddComponent<Button>();
                w.onEmptySlot.AddListener(() => slots.Add("empty"));
                w.onFilledSlot.AddListener(() => slots.Add("filled"));
                w.defaultName = "Hero";
                w.defaultDescription = "A new face";
            });
            CharacterVisualPreview visual = Spawn<CharacterVisualPreview>("Preview", v =>
            {
                v.gameObject.AddComponent<Animator>();
                v.character = Child("Character", v.transform).gameObject;
                v.emptySlot = Child("Empty Slot", v.transform).gameObject;
            });
            window.visualPreview = visual; // the window starts first
            EngineLoop.Step(Frame);
            // With no profiles yet, the first start creates ID 0 from defaultName and
            // defaultDescription and selects it.
            Assert.Equal("0 - Hero (A new face)", PlayerProfileManager.Instance.CurrentProfile.ToString());
            Play(window, "Remove");
            Assert.Equal(("Hero", "A new face"), Card(window));

            PlayerProfileManager.Instance.CreateNewProfile("Bo", "Bard");
            // Right moves to the next profile by ID, making Bo current before the animation is
            // played.
            window.SelectFromRight();
            Assert.Equal("Bo", PlayerProfileManager.Instance.CurrentProfile.Name);
            Play(window, "Slide Left");
            Assert.Equal(("Bo", "Bard"), Card(window));

            // Right from the last profile lands on the empty slot: blank card, character hidden,
            // empty-slot object shown, right button disabled.
            window.SelectFromRight();
            Play(window, "Slide Left");
            Assert.Equal(("", ""), Card(window));
            Assert.Equal((false, true), (visual.character.activeSelf, visual.emptySlot.activeSelf));
            Assert.False(window.selectRightButton.interactable);
            // Two filled events (start and Bo) precede the single empty event.
            Assert.Equal(new[] { "filled", "filled", "empty" }, slots);
        }

        private static Transform Prop(string name, Vector3 at)
        {
            // A sphere collider on the Interest layer, so the idle search can find it.
            var prop = new GameObject(name) { layer = Interest }.AddComponent<SphereCollider>();
            prop.transform.position = at;
            return prop.transform;
        }

        // J106: the head looks along the camera, at the best interest when still, at the camera for a selfie.
        [Fact]
        public void StillPlayerTurnsToTheBestInterestAndMovingGivesTheLookBackToTheCamera()
        {
            Spawn<MainControlsHolder>("Controls");
            Transform camera = new GameObject("Main Camera").transform;
            // The camera stands behind and above the player with default rotation, so its forward
            // is Vector3.forward.
            camera.position = new Vector3(0, 2, -5);
            Spawn<GlobalRequirements>("Global", g =>
            {
                g.mainCamera = camera.gameObject;
                g.checkForErrors = false;
            });
            PlayerLook player = Spawn<PlayerLook>("Player", p =>
            {
                LookManager lookManager = p.GetComponent<LookManager>();
                lookManager.headPosition = Child("Head", p.transform);
                lookManager.headPosition.localPosition = new Vector3(0, 1.7f, 0);
                // lookAtCameraDot and reEnableLookTime steer the camera look; the later checks
                // show both at work.
                p.lookAtCameraDot = -0.5f;
                p.reEnableLookTime = 0.5f;
                PlayerIdleLook idle = p.gameObject.AddComponent<PlayerIdleLook>();
                // Motion is sampled every 0.1 s through the private samplePeriod field.
                Set(idle.GetComponent<MotionAnalyzer>(), "samplePeriod", 0.1f);
                idle.timeStillToBeIdle = 0.5f;
                // Min and max both 2 make the search interval exactly 2 s.
                idle.searchInterval = new MinMaxSlider(2, 2, 0, 10);
                idle.layersOfInterest = 1 << Interest;
            });
            LookManager look = player.GetComponent<LookManager>();
            Transform lamp = Prop("Lamp", new Vector3(2, 1, 5));
            // The tree and pebble are alternatives the idle search must pass over in favour of the
            // lamp.
            Prop("Tree", new Vector3(0, 0, 9.5f));
            Prop("Pebble", new Vector3(0, 0, 2));
            // 0.6 s is past timeStillToBeIdle 0.5, so the player counts as idle and the lamp is
            // the target.
            EngineLoop.Run(0.6f);
            // The expected target is the unnormalised vector from the player's root to the lamp.
            Near(lamp.position - look.transform.position, look.directionTarget);

            // Moving 0.1 per frame (6 units per second) for 20 frames ends idling.
            for (int i = 0; i < 20; i++)
            {
                look.transform.position += new Vector3(0.1f, 0, 0);
                EngineLoop.Step(Frame);
            }

            Near(Vector3.forward, look.directionTarget);

            // Holding Selfie makes the head look straight at the camera, measured from the head
            // position.
            MainControlsHolder.Controls.gameplay.Selfie.Press();
            EngineLoop.Step(Frame);
            Near((camera.position - look.headPosition.position).normalized, look.directionTarget);
            MainControlsHolder.Controls.gameplay.Selfie.Release();

            // The camera now stands in front facing the player, so its forward is Vector3.back.
            camera.position = new Vector3(0, 2, 5);
            camera.rotation = Quaternion.Euler(0, 180, 0);
            player.SetCameraLook(false);
            player.SetCameraLook(true);
            EngineLoop.Step(Frame);
            // Right after re-enabling, the target is the camera's forward; after more than
            // reEnableLookTime 0.5 s, with the camera facing the player, it becomes the direction
            // to the camera.
            Near(Vector3.back, look.directionTarget);
            EngineLoop.Run(0.6f);
            Near((camera.position - look.headPosition.position).normalized, look.directionTarget);
            player.SetCameraLook(true);
            // Turning camera look off hands the head back to the idle search, which picks the lamp
            // again within 1.5 s.
            player.SetCameraLook(false);
            EngineLoop.Run(1.5f);
            Near(lamp.position - look.transform.position, look.directionTarget);
            Assert.Single((Queue<Collider>)Get(player.GetComponent<PlayerIdleLook>(), "recentColliders")); // one search loop after idling again
        }

        // J107: dust emission follows the speed between emissionMin and emissionMax.
        [Fact]
        public void DustEmissionFollowsTheSpeedWithinItsLimits()
        {
            // Default DustControl settings are used; the assertion shows its limits are 10 and 35.
            DustControl dust = Spawn<DustControl>("Dust");
            ParticleSystem.EmissionModule emission = dust.GetComponent<ParticleSystem>().emission;
            float Rate(float step)
            {
                // Each step moves the emitter, so speed is step / 0.02 s: 0, 5, 50, then 0 units
                // per second.
                dust.transform.position += new Vector3(step, 0, 0);
                EngineLoop.Step(0.02f);
                return emission.rateOverTimeMultiplier;
            }

            // At rest the rate is 10, at 5 units per second 20, at 50 it is held at 35, and it
            // returns to 10 when still; rounding removes float noise.
            Assert.Equal(new[] { 10f, 20f, 35f, 10f }, new[] { 0, 0.1f, 1, 0 }.Select(Rate).Select(r => (float)Math.Round(r, 3)));
        }

        /// <summary>
        /// The striking object is named "Spike", which is what the death report shows as KilledBy.
        /// </summary>
        private static StrikeInfo Blow(int damage) =>
            new StrikeInfo(new GameObject("Spike"), CharacterFilter.Player, damage, Vector3.zero, Vector3.forward, DamageType.GetDefaultType(), 0, 0);

        // J108: health gained shows the glow and drives the flare along its curve, then hides it.
        [Fact]
        public void GainedHealthGlowsAlongTheFlareCurveThenHides()
        {
            GameObject aura = null;
            // Fighter returns an object whose parent holds the Character.
            Character player = Fighter("Player", c =>
            {
                aura = Child("Glow", c.transform).gameObject;
                aura.SetActive(false);
                ResourcePickupGlow glow = c.gameObject.AddComponent<ResourcePickupGlow>();
                // The glow watches the health resource, so only health gains light it.
                Set(glow, "resource", c.healthResourceId);
                Set(glow, "flareCurve", AnimationCurve.Linear(0, 2, 0.5f, 0));
                Set(glow, "flare", aura.AddComponent<LensFlare>());
                Set(glow, "particles", aura.AddComponent<ParticleSystem>());
                Set(glow, "parent", aura);
            }).GetComponentInParent<Character>();
            EngineLoop.Run(0.3f);
            player.Heal(10);
            // Healing at full health and then taking damage both leave the glow off.
            player.Damage(Blow(30));
            Assert.False(aura.activeSelf);

            player.Heal(10);
            Assert.True(aura.activeSelf && aura.GetComponent<ParticleSystem>().isPlaying);
            EngineLoop.Run(0.2f, 0.1f);
            // 1.6 lies on the flare curve at 0.1 s, since it falls from 2 by 4 per second.
            Assert.Equal(1.6f, aura.GetComponent<LensFlare>().brightness, 4);
            EngineLoop.Run(0.4f, 0.1f);
            // Once the 0.5 s curve is over, the glow object is hidden again.
            Assert.False(aura.activeSelf);
            // 100 − 30 + 10 = 80, so the first Heal at full health added nothing.
            Assert.Equal(80, player.Health.CurrentAmount);
        }

        // J109: the player's death fires onDeath and slows time along the curve to a stop.
        [Fact]
        public void PlayersDeathSlowsTimeAlongTheCurveToAStop()
        {
            int deaths = 0;
            Spawn<GlobalRequirements>("Global", g => g.checkForErrors = false);
            DeathEffects effects = Spawn<DeathEffects>("Death Effects", d =>
            {
                // Time scale follows a curve from 1 down to 0.25 over one second.
                Set(d, "timeSlowCurve", AnimationCurve.Linear(0, 1, 1, 0.25f));
                ((UnityEvent)Get(d, "onDeath")).AddListener(() => deaths++);
            });
            // The loaded-event caller is what lets GlobalRequirements hand back this player for
            // the kill below.
            Fighter("Player", c => c.gameObject.AddComponent<PlayerLoadedEventCaller>());
            EngineLoop.Step(0.1f);

            GlobalRequirements.Instance.Player.GetComponent<Character>().KillSelf();
            Assert.Equal(1, deaths);
            EngineLoop.Run(0.3f, 0.1f);
            // While the game is paused, time scale is 0 and the effect is disabled.
            Pause.PauseGame(false);
            EngineLoop.Run(0.5f, 0.1f);
            Assert.Equal((0f, false), (Time.timeScale, effects.enabled));
            Pause.ResumeGame();
            EngineLoop.Run(0.2f, 0.1f);
            // 0.7 lies on the curve at 0.4 s (1 − 0.75 × 0.4), so the effect resumes slowing after
            // the pause.
            Assert.Equal(0.7f, Time.timeScale, 4);
            EngineLoop.Run(0.6f, 0.1f);
            // When the curve ends, time scale drops to 0 and the effect disables itself.
            Assert.Equal((0f, false), (Time.timeScale, effects.enabled));

            Object.Destroy(effects.gameObject);
            EngineLoop.Step(0.1f);
            // Destroying the effect puts time scale back to 1.
            Assert.Equal(1, Time.timeScale);
        }

        // J110: the player's death is reported with time alive, cause and position.
        [Fact]
        public void PlayersDeathIsReportedWithTimeAliveCauseAndPosition()
        {
            Character player = Fighter("Player", c =>
            {
                c.transform.position = new Vector3(1, 0, 2);
                c.gameObject.AddComponent<DeathAnalytics>();
            }).GetComponentInParent<Character>();
            // Twelve seconds alive in 0.25 s steps gives TimeAlive=12.
            EngineLoop.Run(12, 0.25f);

            // 150 damage is enough to kill; the report gives position with two decimals.
            player.Damage(Blow(150));
            Assert.Contains("Analytics: PlayerDeath {TimeAlive=12, KilledBy=Spike, Position=(1.00, 0.00, 2.00)}", Log);
        }

        // J110: a sword that hit two enemies twice reports its uses, damage and enemies.
        [Fact]
        public void DestroyedSwordReportsItsSwingsDamageAndEnemiesHit()
        {
            foreach (float x in new[] { -1.5f, 0.5f })
            {
                Fighter("Grunt", c =>
                {
                    // The grunts stand at x −1.5 and 0.5, in the band the sword tip sweeps
                    // through.
                    c.transform.position = new Vector3(x, 1, 1.5f);
                    // The sword only damages characters defending AI_ENEMY.
                    c.deffensiveTeams = new[] { CharacterTeam.AI_ENEMY };
                });
            }

            var attack = ScriptableObject.CreateInstance<MeleeAttackProperties>();
            attack.character = new MeleeCharacterProperties { damage = 10 };
            // Strikes count only between 0 and 0.3 s into the attack, which the 18-frame sweep
            // fills.
            attack.weapon = new MeleeWeaponProperties { mecanim = "Swing", strikeWindow = new MinMaxSlider(0, 0.3f, 0, 10) };
            var knight = new GameObject("Knight");
            Child("Chest", knight.transform).gameObject.AddComponent<AimTarget>();
            Transform hand = Child("Hand", knight.transform);
            MeleeWeapon sword = Spawn<MeleeWeapon>("Sword", w =>
            {
                FollowTransform follow = w.GetComponent<FollowTransform>();
                follow.target = hand;
                // High follow speeds make the sword track the hand almost exactly each frame.
                follow.positionSpeed = follow.rotationSpeed = 1000;
                PointsMeleeCollider edge = w.gameObject.AddComponent<PointsMeleeCollider>();
                // Casts run from Edge to a Tip one unit ahead, radius 0.2, on layer 1 only.
                edge.raycasterParent = Child("Edge", w.transform);
                Child("Tip", edge.raycasterParent).localPosition = new Vector3(0, 0, 1);
                edge.castRadius = 0.2f;
                edge.layerMask = 1;
                w.causeGameObject = knight;
                w.offensiveFilter.teams = new[] { CharacterTeam.AI_ENEMY };
                w.damageType = DamageType.GetDefaultType();
                w.gameObject.AddComponent<MeleeAnalytics>();
            });
            EngineLoop.Run(0.3f);

            for (int swing = 0; swing < 2; swing++)
            {
                // Each swing sweeps the hand from x −3 by 18 × 0.25 = 4.5 to x 1.5, passing both
                // grunts.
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
            // Two swings × two grunts × 10 damage = 40, which is 20 per enemy.
            Assert.Contains("Analytics: MeleeUsage {Weapon=Sword, Uses=2, DamageDealt=40, UniqueEnemiesHit=2, DamagePerEnemy=20}", Log);
        }

        // J110: a cast spell the profile replaces is reported, and only once.
        [Fact]
        public void ReplacedSpellReportsItsElementsUsesAndTime()
        {
            PlayerProfile profile = Selected("Ana", "Fire", "Ice");
            profile.SetSpell(0, new SpellNameTuple("Fire", "Null"));
            Spawn<GlobalRequirements>("Global", g => g.checkForErrors = false);
            SubSpell Empty() => ScriptableObject.CreateInstance<NullSpell>();
            // Binding 0 refers to spell slot 0, which holds Fire/Null.
            SpellBinding binding = Set(ScriptableObject.CreateInstance<SpellBinding>(), "id", 0);
            Spawn<SpellDefinitions>("Spell Definitions", d =>
            {
                d.bindings = new[] { binding };
                d.elementFiles = new[] { "Null", "Fire", "Ice" }.Select(name =>
                {
                    Element element = NewElement(name);
                    // Every slot uses a NullSpell, so casting deals no damage and creates no
                    // waves.
                    element.solo = new PrimarySlot { subSpell = Empty() };
                    element.primary = new PrimarySlot { subSpell = Empty() };
                    element.secondary = new SecondarySlot { subSpell = Empty(), caster = ScriptableObject.CreateInstance<AutoSpellCaster>() };
                    return element;
                }).ToArray();
            });
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            Magic magic = Mage(mana, (m, hand) =>
            {
                m.gameObject.AddComponent<MagicControl>().cameraImpulseAmplitudeOption = ScriptableObject.CreateInstance<FloatOption>();
                m.gameObject.AddComponent<SpellLoader>();
                m.gameObject.AddComponent<SpellAnalytics>();
            });
            // A quarter second lets the loader read the profile's spells before casting.
            EngineLoop.Step(0.25f);

            magic.CastBeginDirection(binding, () => Vector3.forward);
            magic.CastBeginDirection(binding, () => Vector3.forward);
            // Two casts, then 2 s in 0.25 s steps, give Uses=2 and TimeUsed=2.
            EngineLoop.Run(2, 0.25f);
            profile.SetSpell(0, new SpellNameTuple("Ice", "Null"));
            // The reload after replacing slot 0 writes the Fire/Null report.
            EventManager.Trigger(new ReloadSpells());

            Assert.Contains("Analytics: SpellUsage {Primary=Fire, Secondary=Null, Uses=2, TimeUsed=2, DamageDealt=0, UniqueEnemiesHit=0, "
                + "DamagePerEnemy=0, WaveCreated=0, WaveDestroyed=0}", Log);
            Object.Destroy(magic.gameObject);
            EngineLoop.Step(Frame);
            // Destroying the caster afterwards adds no second SpellUsage line.
            Assert.Single(Log, l => l.StartsWith("Analytics: SpellUsage"));
        }
    }
}
