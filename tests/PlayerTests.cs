/*
 * Drives the player's input, movement, jumping, gallop, camera, melee, checkpoint spawning and
 * spell casting through the engine loop, then checks the results on components. The helpers build
 * the scene in layers. Level makes the ground, events, controls and camera. Horse adds a
 * configured player on top of that. Mage builds elements, a saved profile and a caster on its own
 * Level. Tests press buttons or set stick values on the shared gameplay actions, advance time with
 * EngineLoop.Step or Run, then assert. Every event made by Note appends its name to heard, so a
 * test can check both which events fired and in what order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.GameCharacter.Checkpoints;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Melee;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameTime;
using Assets.Scripts.Options;
using Assets.Scripts.Options.Definitions;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Input;
using Assets.Scripts.Player.Mechanics;
using Assets.Scripts.Player.Movement;
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Building;
using Assets.Scripts.Spells.Building.Displays;
using Assets.Scripts.Spells.SubSpells;
using Assets.Scripts.Spells.Tuples;
using Assets.Scripts.StatLoading;
using Assets.Scripts.UGUI.PlayerHUD;
using Assets.Scripts.UGUI.Radial;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PlayerTests : EngineTest
    {
        /// <summary>
        /// One frame at 60 frames per second: Step(Dt) advances a single frame, and Run(n * Dt)
        /// advances about n frames.
        /// </summary>
        private const float Dt = 1 / 60f;
        /// <summary>
        /// Filled in firing order by the events Note builds. It starts empty for each test because
        /// xUnit creates a new instance of the class per test.
        /// </summary>
        private readonly List<string> heard = new List<string>();
        /// <summary>
        /// Set by Mage to two bindings with ids 0 and 1, in that order; the profile's spell slots
        /// and the SpellCast0 and SpellCast1 buttons map onto them.
        /// </summary>
        private SpellBinding[] bindings;
        private PlayerProfile profile;

        /// <summary>
        /// Reads the controls of whichever MainControlsHolder exists at the moment, so it can only
        /// be used after one has been spawned, as Level and the look test do.
        /// </summary>
        private static MainControls.GameplayActions Gameplay => MainControlsHolder.Controls.gameplay;

        private UnityEvent Note(string what)
        {
            var note = new UnityEvent();
            // The closure captures what, so each event adds its own name. Duplicates are kept: a
            // jump followed by its landing adds "jump" and then "land".
            note.AddListener(() => heard.Add(what));
            return note;
        }

        // Records each cast's aim, its continues and its ends.
        private class Probe : SubSpell
        {
            public List<Vector3> Aims;
            public int Continues, Ends;

            public override void SpellStart()
            {
                // Each spell start resets the recorded aims and sets a continuous-cast limit of
                // 10, far longer than any hold in these tests.
                Aims = new List<Vector3>();
                properties.maxContinuousTime = 10;
            }

            protected override bool CastBegin()
            {
                // Records Direction after the base begin has run; the cast test compares this
                // entry against the aim it computes.
                base.CastBegin();
                Aims.Add(Direction);
                return true;
            }

            /// <summary>
            /// The cast test expects three continues after three held frames, so this counts one
            /// per frame.
            /// </summary>
            public override void CastContinue() => Continues++;

            public override void CastEnd()
            {
                base.CastEnd();
                Ends++;
            }

            protected override object GetEditorPropertyFilter() => null;
        }

        // Ground, events, controls and the main camera at (0, 2, -5) facing north, with field of view 60 and shake.
        private static Camera Level()
        {
            // A 40 by 40 slab, 1 thick, centred at y = -0.5, so its top face is the y = 0 plane
            // that every helper places things on.
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            ground.size = new Vector3(40, 1, 40);
            ground.transform.position = new Vector3(0, -0.5f, 0);
            Spawn<EventManager>("Events");
            Spawn<MainControlsHolder>("Controls");
            // The field-of-view option defaults to 60, the value the gallop test expects the
            // camera to return to after release.
            var fov = Set(ScriptableObject.CreateInstance<FloatOption>(), "defaultValue", 60f);
            Camera camera = Spawn<Camera>("Main Camera", c =>
            {
                // Camera.main finds the camera by this tag, and the camera kick test reads its
                // position through Camera.main.
                c.gameObject.tag = "MainCamera";
                c.transform.position = new Vector3(0, 2, -5);
                c.gameObject.AddComponent<FieldOfViewManager>().option = fov;
                c.gameObject.AddComponent<CameraShake>();
            });
            Spawn<GlobalRequirements>("Global", g =>
            {
                g.mainCamera = camera.gameObject;
                g.checkForErrors = false;
            });
            return camera;
        }

        // The player prefab: 7 u/s, gallop to twice that, dodge (6, 3) for 20 of 50 stamina, high jump 4 up floating 0.3 s.
        private Jumps Horse(Vector3 at, Action<Jumps> more = null)
        {
            // Each horse gets its own stamina resource, starting at 50 and capped at 50; dodges
            // spend from it.
            var stamina = ScriptableObject.CreateInstance<ConsumableResource>();
            Jumps jumps = Spawn<Jumps>("Player", j =>
            {
                j.transform.position = at + new Vector3(0, 1.08f, 0);
                // Keeps the time before the horse counts as midair short, well inside the ledge
                // test's 0.4 s run.
                j.GetComponent<MidairTester>().timeToBeConsideredMidair = 0.1f;
                var analyzer = j.gameObject.AddComponent<MotionAnalyzer>();
                j.gameObject.AddComponent<Animator>();
                j.gameObject.AddComponent<Stats>();
                j.GetComponent<ConsumableResourceManager>().resources = new[]
                {
                    new ResourceSlot { resource = stamina, startingAmountStat = Fixed(50), maxAmountStat = Fixed(50) }
                };
                j.resource = stamina;
                // Each dodge costs 20, so one dodge from the full 50 leaves 30, as the stick test
                // checks.
                j.amountToConsume = 20;
                j.motion = j.gameObject.AddComponent<PlayerLocomotion>();
                j.motion.moveSpeedLerp = 60;
                // A flat curve whose factor is 1 at every speed from 0 to 20.
                j.powerOverSpeed = AnimationCurve.Linear(0, 1, 20, 1);
                // The dodge goes 6 forward and 3 up and floats for at most 0.5 s. Its decay
                // settings make a second dodge weaker, which the jump test measures.
                j.longJumpAction = new JumpAction
                {
                    jumpMecanimName = "Dodge", landMecanimName = "Land", minimumTime = 0.2f, maxFloatTime = 0.5f, velocity = new Vector2(6, 3),
                    jumpVelocityDecay = AnimationCurve.Linear(0, 1, 1, 0.5f), decayPerJump = 0.5f, onActivate = Note("dodge"), onLand = Note("land")
                };
                // The high jump goes straight up at 4. Its 0.3 s float limit is why gravity is
                // still off at 0.2 s but back on by 0.35 s in the jump test.
                j.highJumpAction = new JumpAction
                {
                    jumpMecanimName = "Jump", landMecanimName = "Land", minimumTime = 0.2f, maxFloatTime = 0.3f, velocity = new Vector2(0, 4),
                    onActivate = Note("jump"), onLand = Note("land")
                };
                // The fall action has no velocity; the ledge test expects it to fire on its own
                // when the ground drops away.
                j.fallAction = new JumpAction { jumpMecanimName = "Fall", landMecanimName = "Land", onActivate = Note("fall"), onLand = Note("land") };
                Set(Child("Body", j.transform).gameObject.AddComponent<TiltByVerticalVelocity>(), "motion", analyzer);

                var gallop = j.gameObject.AddComponent<Gallop>();
                j.GetComponent<LookManager>().headPosition = Child("Head", j.transform);
                gallop.mover = j.GetComponent<CharacterMover>();
                // Gallop speed scales from 1 times to 2 times as progress goes from 0 to 1, so the
                // 7 u/s base becomes 14 at full progress.
                gallop.speedOverProgress = AnimationCurve.Linear(0, 1, 1, 2);
                gallop.progressSpeed = 2;
                gallop.accelerateSpeedLerp = 60;
                // The view widens by up to a quarter at a speed delta of 1, so 60 becomes 60 ×
                // 1.25 = 75, the value the gallop test checks.
                gallop.fovOverSpeedDelta = AnimationCurve.Linear(0, 0, 1, 0.25f);
                gallop.accelerationOverSlope = AnimationCurve.Linear(0, 1, 90, 1);
                gallop.windAudio = j.gameObject.AddComponent<AudioSource>();
                // Wind volume follows the speed delta one to one, so a full gallop gives volume 1.
                gallop.windVoluemOverSpeedDelta = AnimationCurve.Linear(0, 0, 1, 1);
                // One event at speed delta 0.5. It adds "fast" when that delta is reached and
                // "slow" when it ends, which is heard after "gallop end" on release.
                var fast = Set(new GallopEvent(), "speedDelta", 0.5f);
                Set(fast, "onReachSpeed", Note("fast"));
                Set(fast, "onEnded", Note("slow"));
                gallop.gallopEvents = new[] { fast };
                gallop.onStart = Note("gallop");
                gallop.onEnd = Note("gallop end");

                j.gameObject.AddComponent<UserInput>();
                // Runs after all the defaults are set, so a test can override them or add
                // components before the horse starts.
                more?.Invoke(j);
            });
            // A tenth of a second lets the new horse settle before a test starts giving input.
            EngineLoop.Run(0.1f);
            return jumps;
        }

        // Elements of probes, a save with slots (Fire, Ice) and (Ice, Null), and a mage casting from a hand at (0, 1.5, 1).
        private Magic Mage()
        {
            Level();
            var mana = ScriptableObject.CreateInstance<ConsumableResource>();
            // Null uses a NullSpell in every slot, while Fire and Ice use a Probe. Part is called
            // once per slot, so no two slots share a sub-spell instance.
            Element[] elements = new[] { "Null", "Fire", "Ice" }.Select(name =>
            {
                SubSpell Part() => name == "Null" ? ScriptableObject.CreateInstance<NullSpell>() : ScriptableObject.CreateInstance<Probe>();
                var element = ScriptableObject.CreateInstance<Element>();
                element.name = element.elementName = name;
                element.solo = new PrimarySlot { subSpell = Part() };
                element.primary = new PrimarySlot { subSpell = Part() };
                element.secondary = new SecondarySlot { subSpell = Part(), caster = ScriptableObject.CreateInstance<AutoSpellCaster>() };
                return element;
            }).ToArray();
            // Two bindings whose ids, 0 and 1, are written through Set.
            bindings = Enumerable.Range(0, 2).Select(i => Set(ScriptableObject.CreateInstance<SpellBinding>(), "id", i)).ToArray();
            Spawn<SpellDefinitions>("Spell Definitions", d =>
            {
                d.elementFiles = elements;
                d.bindings = bindings;
            });

            NewSession();
            profile = PlayerProfileManager.Instance.CreateNewProfile("Tester", "");
            PlayerProfileManager.Instance.SelectCurrentProfile(profile);
            // Binding 0 gets Fire as primary with Ice as secondary, and binding 1 gets Ice with
            // Null. Both primaries are Probes, which Cast relies on.
            profile.SetSpell(0, new SpellNameTuple("Fire", "Ice"));
            profile.SetSpell(1, new SpellNameTuple("Ice", "Null"));

            // The element slot prefab holds an Image, used as its primary, and a RadialItem.
            var slotPrefab = EngineLoop.CreatePrefab("Element Slot");
            Set(slotPrefab.AddComponent<ElementSlot>(), "primary", slotPrefab.AddComponent<Image>());
            slotPrefab.AddComponent<RadialItem>();
            Spawn<SpellBuilder>("Spell Builder", b =>
            {
                Set(b, "elementSlotPrefab", slotPrefab);
                // No spell slot entries are given; only the element menu is set up.
                Set(b, "spellSlots", new SpellBindingEntry[0]);
                Set(b, "elementMenu", Spawn<RadialMenu>("Element Menu"));
            });

            Magic magic = Mage(mana, (m, hand) =>
            {
                // The camera impulse option defaults to 0.5, the factor the kick test multiplies
                // by the spell's camera pulse.
                var pulse = Set(ScriptableObject.CreateInstance<FloatOption>(), "defaultValue", 0.5f);
                var control = m.gameObject.AddComponent<MagicControl>();
                control.cameraImpulseAmplitudeOption = pulse;
                control.speed = 60;
                m.gameObject.AddComponent<SpellLoader>();
                var input = m.gameObject.AddComponent<MagicUserInput>();
                input.spellBindings = bindings;
                input.castPosition = hand;
            });
            // One frame lets the loader build the spells from the saved profile before Spells or
            // Cast is used.
            EngineLoop.Step(Dt);
            return magic;
        }

        /// <summary>
        /// Single throws unless exactly one spell carries the binding, and the cast throws if that
        /// spell's primary is not a Probe, such as a NullSpell.
        /// </summary>
        private static Probe Cast(Magic magic, SpellBinding binding) =>
            (Probe)magic.Spells.Single(s => s.Definition.Binding == binding).Primary.subSpell;

        // J91: the player spawns at the saved checkpoint, then becomes the global player the camera follows.
        [Fact]
        public void PlayerSpawnsAtTheSavedCheckpointAndIsAnnounced()
        {
            // The checkpoint is stored in PlayerPrefs as JSON under current-checkpoint before the
            // loader spawns: position (10, 0, 5), facing 90 degrees.
            PlayerPrefs.SetString("current-checkpoint", JsonUtility.ToJson(new CheckpointDetails(2, new Vector3(10, 0, 5), Quaternion.Euler(0, 90, 0))));
            Spawn<EventManager>("Events");
            Spawn<GlobalRequirements>("Global", g => g.checkForErrors = false);
            var orbit = Spawn<CameraOrbit>("Main Camera");
            var checkpoints = Spawn<CheckpointSystem>("Checkpoints");
            Spawn<PlayerLoader>("Player Loader", l => Set(Set(l, "prefab", PlayerPrefab()), "checkpoints", checkpoints));

            // The test reads the position from the prefab root, which is the horse's parent, and
            // the rotation from the horse itself.
            Transform horse = UnityEngine.Object.FindObjectOfType<Character>().transform;
            Transform player = horse.parent;
            Near(new Vector3(10, 0, 5), player.position);
            // Compared by angle with a small tolerance, because equal rotations can differ in
            // their quaternion components.
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), horse.rotation) < 0.01f);

            // The player is only expected to be announced after one frame, not at spawn.
            EngineLoop.Step(Dt);
            Assert.Same(player.gameObject, GlobalRequirements.Instance.Player);
            Assert.Same(player, orbit.target);
        }

        // A player prefab: a root that announces itself, holding the horse's Character.
        private static GameObject PlayerPrefab()
        {
            // The root carries the announcing component, while Character and health sit on the
            // child. That is why FindObjectOfType finds the horse, and the horse's parent is the
            // player.
            GameObject prefab = EngineLoop.CreatePrefab("Player");
            prefab.AddComponent<PlayerLoadedEventCaller>();
            GameObject horse = Child("Horse", prefab.transform).gameObject;
            var health = ScriptableObject.CreateInstance<ConsumableResource>();
            horse.AddComponent<Stats>();
            horse.AddComponent<ConsumableResourceManager>().resources = new[]
            {
                new ResourceSlot { resource = health, startingAmountStat = Fixed(100), maxAmountStat = Fixed(100) }
            };
            var character = horse.AddComponent<Character>();
            character.healthResourceId = health;
            character.invincibilityAfterStruckStat = Fixed(0);
            return prefab;
        }

        // J92: the holder shares enabled controls, disabling mutes them and destroying disposes them.
        [Fact]
        public void HolderSharesEnabledControlsMutesThemWhenDisabledAndDropsThemWhenDestroyed()
        {
            var glyphs = ScriptableObject.CreateInstance<InputActionDisplays>();
            var holder = Spawn<MainControlsHolder>("Controls", h => Set(h, "displays", glyphs));
            MainControls controls = MainControlsHolder.Controls;
            Assert.Same(glyphs, MainControlsHolder.Displays);
            var jump = controls.gameplay.Jump;
            int presses = 0, releases = 0;
            jump.performed += _ => presses++;
            jump.canceled += _ => releases++;

            // A press with no release, followed by disabling the holder, cancels the action:
            // releases becomes 1 even though Release is never called.
            jump.Press();
            holder.enabled = false;
            Assert.Equal(1, releases);
            // While the holder is disabled, a press is not performed, so presses stays at 1.
            jump.Press();
            Assert.Equal(1, presses);
            holder.enabled = true;
            jump.Press();
            Assert.Equal(2, presses);

            // Destroy takes effect at the end of the frame, so two frames are run before checking.
            UnityEngine.Object.Destroy(holder.gameObject);
            EngineLoop.Run(2 * Dt);
            Assert.Null(MainControlsHolder.Controls);
            // Unity's == treats a destroyed object as null while the reference is still set, so
            // this uses == rather than Assert.Null.
            Assert.True(controls.asset == null);
        }

        // J93: the stick steers; Gallop gallops, Jump with Gallop held dodges for 20 stamina, releasing Jump ends the float.
        [Fact]
        public void StickSteersAndButtonsGallopDodgeAndEndTheFloat()
        {
            Level();
            Jumps player = Horse(Vector3.zero);
            var locomotion = player.GetComponent<PlayerLocomotion>();
            var mover = player.GetComponent<CharacterMover>();

            // With the camera facing north, the stick maps straight onto world axes and is not
            // normalised: (0.5, 1) becomes (0.5, 0, 1).
            Gameplay.Move.SetValue(new Vector2(0.5f, 1));
            EngineLoop.Step(Dt);
            Assert.Equal(new Vector3(0.5f, 0, 1), locomotion.InputDirection);
            Gameplay.Move.SetValue(Vector2.zero);
            EngineLoop.Run(0.1f);
            Assert.False(player.GetComponent<MotionInfo>().InMotion);

            // Jump pressed while Gallop is held dodges instead of high-jumping. The dodge floats
            // while Jump is held, and releasing Jump brings jump gravity back.
            Gameplay.Gallop.Press();
            Gameplay.Jump.Press();
            EngineLoop.Run(2 * Dt);
            Assert.False(mover.JumpGravity);
            Gameplay.Jump.Release();
            EngineLoop.Step(Dt);
            Assert.True(mover.JumpGravity);
            // Stamina: 50 - 20 = 30 after the one dodge.
            Assert.Equal(30, player.GetComponent<ConsumableResourceManager>().resources[0].CurrentAmount);
            Gameplay.Gallop.Release();
            // The list holds no "land" at this point, only the gallop start, the dodge and the
            // gallop end, in that order.
            Assert.Equal(new[] { "gallop", "dodge", "gallop end" }, heard);
        }

        // J93: melee needs a closed HUD menu, and a disabled input ignores every button.
        [Fact]
        public void MeleeNeedsAClosedHudMenuAndDisabledInputIgnoresButtons()
        {
            Level();
            var hud = Spawn<HudMenu>("HUD");
            var slash = ScriptableObject.CreateInstance<MeleeAttackProperties>();
            slash.character = new MeleeCharacterProperties { mecanim = "Slash" };
            // With no weapon the melee system stays asleep; its animator trigger shows each attack.
            Jumps player = Horse(Vector3.zero, j =>
            {
                j.gameObject.AddComponent<MeleeEffects>().enabled = false;
                var melee = j.gameObject.AddComponent<MeleeSystem>();
                melee.enabled = false;
                melee.animator = j.GetComponent<Animator>();
                melee.attackProperties = new[] { slash };
                melee.jumpAttackAirTime = 0.5f;
            });
            Animator animator = player.GetComponent<Animator>();

            // An open HUD menu blocks melee: a press and release leave the Slash bool unset.
            hud.SetState(true);
            Gameplay.Melee.Press();
            Gameplay.Melee.Release();
            Assert.False(animator.GetBool("Slash"));

            hud.SetState(false);
            Gameplay.Melee.Press();
            // Once the menu is closed, a press alone sets Slash.
            Assert.True(animator.GetBool("Slash"));

            // With UserInput disabled, Gallop and Jump fire no events, so heard stays empty.
            player.GetComponent<UserInput>().enabled = false;
            Gameplay.Gallop.Press();
            Gameplay.Jump.Press();
            Assert.Empty(heard);
        }

        // J94: look input (2, 1) at sensitivity (0.5, 0.5) turns the orbit by (1, 0.5) a frame; a pause sends none.
        [Fact]
        public void LookInputTurnsTheOrbitByTheSensitivity()
        {
            Spawn<EventManager>("Events");
            Spawn<MainControlsHolder>("Controls");
            var input = Spawn<UserCameraInput>("Camera Rig", i =>
            {
                i.sensitivity = new Vector2(0.5f, 0.5f);
                var orbiting = i.gameObject.AddComponent<CameraOrbit>();
                orbiting.target = new GameObject("Player").transform;
                orbiting.enableDragBehind = false;
            });
            CameraOrbit orbit = input.GetComponent<CameraOrbit>();
            // One frame runs first, so start holds the orbit's settled look before any input.
            EngineLoop.Step(Dt);
            Vector2 start = orbit.look;

            Gameplay.Look.SetValue(new Vector2(2, 1));
            EngineLoop.Run(2 * Dt);
            // Two frames at (2, 1) × 0.5 give (1, 0.5) each. So x grows by 2 and y moves the
            // opposite way, down by 1.
            Assert.Equal(start.x + 2, orbit.look.x, 3);
            Assert.Equal(start.y - 1, orbit.look.y, 3);
            // Pausing clears the pending look input held in inputLook.
            Pause.PauseGame(false);
            Assert.Equal(Vector2.zero, Get(orbit, "inputLook"));
        }

        // J95: SpellCast0 aims from the hand at the crosshair's wall point; holding continues, releasing or disabling ends.
        [Fact]
        public void CastButtonAimsAtTheCrosshairPointHoldsAndEnds()
        {
            Magic magic = Mage();
            // A 20 by 20 wall, 1 thick, centred at z = 15.5, so its near face is at z = 15.
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.size = new Vector3(20, 20, 1);
            wall.transform.position = new Vector3(0, 2, 15.5f);
            magic.GetComponentInChildren<BoxCollider>().size = new Vector3(1, 5, 1); // own hit box on the aim ray, nearer than the wall
            Probe first = Cast(magic, bindings[0]), second = Cast(magic, bindings[1]);

            Gameplay.SpellCast0.Press();
            // The camera at (0, 2, -5) looking north hits the wall face at (0, 2, 15). From the
            // hand at (0, 1.5, 1), that point lies along (0, 0.5, 14), normalised.
            Near(new Vector3(0, 0.5f, 14).normalized, first.Aims.Single());
            EngineLoop.Run(3 * Dt);
            // Three held frames give three continues.
            Assert.Equal(3, first.Continues);
            // A second button pressed while the first is casting starts nothing.
            Gameplay.SpellCast1.Press();
            Assert.Empty(second.Aims);

            Gameplay.SpellCast0.Release();
            Assert.Equal(1, first.Ends);
            // After release the count stays at 3, so nothing goes on continuing.
            EngineLoop.Run(3 * Dt);
            Assert.Equal(3, first.Continues);
            Gameplay.SpellCast0.Press();
            // Disabling input while the button is held ends the cast; this is the second end.
            magic.GetComponent<MagicUserInput>().enabled = false;
            Assert.Equal(2, first.Ends);
            Gameplay.SpellCast0.Release(); // while disabled: re-enabled, nothing goes on casting and a press casts
            magic.GetComponent<MagicUserInput>().enabled = true;
            EngineLoop.Run(3 * Dt);
            Gameplay.SpellCast0.Press();
            // The third aim comes only from this final press, and continues stayed at 3 through
            // the re-enabled frames.
            Assert.Equal((3, 3), (first.Aims.Count, first.Continues));
        }

        // J96: stick up with the camera facing east turns the player east at 300°/s and runs it there at 7 u/s.
        [Fact]
        public void StickTurnsThePlayerRelativeToTheCameraAndRunsItAtItsSpeed()
        {
            // A camera yawed to 90 degrees faces east, so stick up means east.
            Level().transform.rotation = Quaternion.Euler(0, 90, 0);
            Jumps player = Horse(Vector3.zero);

            Gameplay.Move.SetValue(new Vector2(0, 1));
            EngineLoop.Step(Dt);
            float yaw = player.transform.eulerAngles.y;
            EngineLoop.Run(0.1f);
            // At 300 degrees per second, 0.1 s turns 30 degrees.
            Assert.Equal(yaw + 30, player.transform.eulerAngles.y, 1);
            EngineLoop.Run(0.3f);
            // 0.4 s at 300 degrees per second could turn 120 degrees, so the turn has finished and
            // stopped at the camera's 90.
            Assert.Equal(90, player.transform.eulerAngles.y, 1);
            Vector3 was = player.transform.position;
            EngineLoop.Run(0.5f);
            // 7 u/s for 0.5 s moves 3.5 along x, checked within 0.05.
            Near(new Vector3(3.5f, 0, 0), player.transform.position - was, 0.05f);
        }

        // J97: holding Gallop with a full stick doubles the speed, widens the view and raises the wind; releasing undoes it.
        [Fact]
        public void GallopDoublesTheSpeedWidensTheViewAndReleasingBringsItBack()
        {
            Camera camera = Level();
            Jumps player = Horse(Vector3.zero);
            var locomotion = player.GetComponent<PlayerLocomotion>();
            var look = player.GetComponent<LookManager>();

            var gallop = player.GetComponent<Gallop>();
            // Any gallop left over from setup is ended, so the test starts from idle.
            gallop.EndGallop();
            Gameplay.Move.SetValue(new Vector2(0, 0.4f));
            Gameplay.Gallop.Press();
            EngineLoop.Run(0.3f);
            // At 0.4 stick the gallop leaves the target at the base 7.
            Assert.Equal(7, locomotion.currentTargetMoveSpeed, 2);
            Gameplay.Move.SetValue(new Vector2(0, 1));
            EngineLoop.Run(0.6f);
            Assert.Equal(14, locomotion.currentTargetMoveSpeed, 2);
            Assert.Equal(75, camera.fieldOfView, 1);
            Assert.Equal(1, player.GetComponent<AudioSource>().volume, 2);
            // The look manager is disabled once while galloping.
            Assert.Equal(1, Get(look, "disableStack"));

            Gameplay.Gallop.Release();
            EngineLoop.Step(Dt);
            Assert.Equal(7, locomotion.currentTargetMoveSpeed, 2);
            Assert.Equal(60, camera.fieldOfView, 1);
            Assert.Equal(new[] { "gallop", "fast", "gallop end", "slow" }, heard);
            // Release puts the gallop back to Idle at once, but the look manager's disable is only
            // cleared after another 0.25 s.
            Assert.Equal(GallopState.Idle, Get(gallop, "state"));
            EngineLoop.Run(0.25f);
            Assert.Equal(0, Get(look, "disableStack"));
        }

        // J98: a standing jump rises at 4 u/s, floats while held up to 0.3 s, then lands.
        [Fact]
        public void HighJumpFloatsWhileHeldThenFallsAndLands()
        {
            Level();
            // The animator assigned on a child is destroyed at once; the test then expects the
            // jump and land bools on the root's own Animator.
            Jumps player = Horse(Vector3.zero, j => UnityEngine.Object.DestroyImmediate(j.animator = Child("Lost Rig", j.transform).gameObject.AddComponent<Animator>()));
            var mover = player.GetComponent<CharacterMover>();
            Animator animator = player.GetComponent<Animator>();

            Gameplay.Jump.Press();
            // Read right after the press, the rise is between 3.8 and 4 against the 4 that was
            // set.
            float rise = mover.Velocity.y;
            Assert.InRange(rise, 3.8f, 4);
            Assert.True(animator.GetBool("Jump"));
            EngineLoop.Run(0.2f);
            Assert.False(mover.JumpGravity);
            // The velocity is exactly the same after 0.2 s, so no gravity acts while floating.
            Assert.Equal(rise, mover.Velocity.y);
            EngineLoop.Run(0.15f);
            // By 0.35 s the 0.3 s float limit has passed and gravity is back, but the horse has
            // not landed yet.
            Assert.True(mover.JumpGravity);
            Assert.False(animator.GetBool("Land"));

            EngineLoop.Run(1.2f);
            Assert.True(animator.GetBool("Land"));
            Assert.Equal(new[] { "jump", "land" }, heard);

            // Each dodge soon after a landing is weaker.
            var forward = new List<float>();
            // Each dodge is cut short with EndJumpPower, and then 1 s passes before the next one.
            for (int i = 0; i < 2; i++)
            {
                player.DodgeJump();
                player.EndJumpPower();
                forward.Add(mover.Velocity.z);
                EngineLoop.Run(1);
            }

            Assert.InRange(forward[0], 5.3f, 5.5f);
            Assert.InRange(forward[1], 3.8f, 4.2f);
        }

        // J98: walking off a 5 u ledge starts the fall; a 1 u step down does not.
        [Fact]
        public void WalkingOffAHighLedgeFallsButAStepDownDoesNot()
        {
            Level();
            // A 5 tall ledge at x = 5 and a 1 tall ledge at x = 1, each 2 wide and 2 deep with its
            // base on the ground, so their tops are at y = 5 and y = 1.
            foreach (float top in new[] { 5f, 1f })
            {
                var ledge = new GameObject("Ledge").AddComponent<BoxCollider>();
                ledge.size = new Vector3(2, top, 2);
                ledge.transform.position = new Vector3(top, top / 2, 0);
            }

            // Each horse starts on a ledge top; both read the same stick, so both walk north.
            Jumps high = Horse(new Vector3(5, 5, 0));
            Jumps low = Horse(new Vector3(1, 1, 0));
            Gameplay.Move.SetValue(new Vector2(0, 1));
            // At 7 u/s, 0.4 s covers 2.8, which passes each ledge's edge 1 from its centre.
            EngineLoop.Run(0.4f);

            Assert.True(high.GetComponent<Animator>().GetBool("Fall"));
            Assert.False(low.GetComponent<Animator>().GetBool("Fall"));
            // Only one fall is heard, because the step down stays grounded.
            Assert.Equal(new[] { "fall" }, heard);
        }

        // J99: saved spells load and reload, and a cast kicks the camera back by pulse times option.
        [Fact]
        public void SavedSpellsLoadReloadAndACastKicksTheCameraBack()
        {
            Magic magic = Mage();
            Spell spell = magic.Spells.Single(s => s.Definition.Binding == bindings[0]);
            Assert.Equal(("Fire", "Ice"), (spell.Definition.PrimaryElement.elementName, spell.Definition.SecondaryElement.elementName));

            // Rebinding slot 0 and triggering ReloadSpells rebuilds the spell within one frame.
            profile.SetSpell(0, new SpellNameTuple("Ice", "Null"));
            EventManager.Trigger(new ReloadSpells());
            EngineLoop.Step(Dt);
            Spell reloaded = magic.Spells.Single(s => s.Definition.Binding == bindings[0]);
            Assert.Equal(("Ice", "Null"), (reloaded.Definition.PrimaryElement.elementName, reloaded.Definition.SecondaryElement.elementName));
            // The old spell's sub-spell compares as null under Unity's ==, the same way a
            // destroyed object does.
            Assert.True(spell.Primary.subSpell == null);

            // Camera kick: a camera pulse of 2 × option 0.5 = 1 unit back, so the camera's z goes
            // from -5 to -6.
            reloaded.Primary.subSpell.properties.cameraPulse = 2;
            magic.CastBeginDirection(bindings[0], () => Vector3.forward);
            EngineLoop.Step(Dt);
            Assert.Equal(-6, Camera.main.transform.position.z, 2);
            magic.CastEnd(bindings[0]);
            // The log must show no exception anywhere in the cast.
            Assert.DoesNotContain(Log, l => l.Contains("Exception"));
        }
    }
}
