/*
 * Exercises pausing, pause-driven script disabling, the GUI scene manager, timed freezes and
 * reference-counted enabling against a stepped engine loop whose captured output is read through
 * Log. Each test builds its objects with Spawn or plain GameObjects, drives frames with
 * EngineLoop.Step or Run, and checks the global Pause state and Time values.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameTime;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Mechanics;
using Assets.Scripts.Utilities.Enabling;
using Assets.Scripts.Utilities.Enabling.Enableables;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class TimeTests : EngineTest
    {
        /// <summary>
        /// Empty HorseBehaviour whose enabled flag is the only thing the tests toggle and inspect.
        /// </summary>
        private class Locomotion : HorseBehaviour
        {
        }

        /// <summary>
        /// Every test starts with an EventManager on an object named Events already spawned.
        /// </summary>
        public TimeTests()
        {
            Spawn<EventManager>("Events");
        }

        [Fact]
        public void PauseStopsTimeAndResumeRestoresTheScale()
        {
            // A non-default scale shows that resuming restores the previous value rather than 1.
            Time.timeScale = 0.5f;
            Pause.PauseGame(true);
            Assert.Equal(0, Time.timeScale);
            // Pausing with true also shows the mouse.
            Assert.True(Pause.IsPaused && Pause.ShowingMouse);
            float before = Time.time;
            // With timeScale 0, running a second of frames leaves Time.time unchanged.
            EngineLoop.Run(1);
            Assert.Equal(before, Time.time);

            // Pausing again while paused only logs a warning, and one ResumeGame still fully
            // unpauses.
            Pause.PauseGame(false);
            Assert.Contains("Game paused while already paused", Log);
            Pause.ResumeGame();
            Assert.Equal(0.5f, Time.timeScale);
            Assert.False(Pause.IsPaused);
        }

        [Fact]
        public void ChosenScriptsAreDisabledWhilePaused()
        {
            var walk = Spawn<Locomotion>("Player");
            // The null entry checks that a missing script is reported in the log instead of
            // stopping the loop over the list.
            Spawn<DisableScriptsOnPause>("Pauser", d => d.scripts = new HorseBehaviour[] { walk, null });
            // One 60 Hz frame runs before pausing.
            EngineLoop.Step(1 / 60f);

            Pause.PauseGame(false);
            Assert.False(walk.enabled);
            Assert.Contains("Script was null!", Log);
            Pause.ResumeGame();
            Assert.True(walk.enabled);
        }

        [Fact]
        public void GuiSceneOpensOnItsButtonAndClosesOnRelease()
        {
            var main = new GameObject("Main menu");
            var map = new GameObject("Map");
            map.SetActive(false);
            Spawn<PauseGUIManager>("GUI", m =>
            {
                m.defaultScene = main;
                // HOLD mode with the same button for opening and closing keeps the map open only
                // while Map is held.
                m.scenes = new[]
                {
                    new GUIScene { name = "map", openButtons = new[] { "Map" }, closeButtons = new[] { "Map" }, switchMode = SwitchMode.HOLD, sceneObject = map }
                };
            });
            EngineLoop.Step(1 / 60f);

            Input.SetButton("Map", true);
            EngineLoop.Step(1 / 60f);
            Assert.True(Pause.IsPaused);
            Assert.True(map.activeSelf);
            Assert.False(main.activeSelf);

            // A further frame with the button still down keeps the scene open.
            EngineLoop.Step(1 / 60f);
            Assert.True(Pause.IsPaused);
            Input.SetButton("Map", false);
            EngineLoop.Step(1 / 60f);
            Assert.False(Pause.IsPaused);
            Assert.False(map.activeSelf);
            Assert.True(main.activeSelf);
        }

        [Fact]
        public void TimedFreezeRestoresTargetsAfterItsTime()
        {
            var frozenPart = Spawn<EnableableGameObject>("Part");
            var walk = Spawn<Locomotion>("Walker");
            int froze = 0;
            int thawed = 0;
            var freezer = Spawn<TimeFreezer>("Freezer", f =>
            {
                Set(f, "disableOnFreeze", new Object[] { frozenPart, walk });
                Set(f, "onFreeze", new UnityEvent());
                Set(f, "onUnFreeze", new UnityEvent());
            });
            ((UnityEvent)Get(freezer, "onFreeze")).AddListener(() => froze++);
            ((UnityEvent)Get(freezer, "onUnFreeze")).AddListener(() => thawed++);

            // A freeze lasting 2 seconds starts here, so it would end at 2.0.
            freezer.Freeze(2);
            Assert.False(frozenPart.gameObject.activeSelf);
            Assert.False(walk.enabled);
            Assert.Equal("[Enableable]-Part", frozenPart.ToString());
            EngineLoop.Run(1.9f);
            // At 1.9 a 1-second freeze ends at 2.9, after the current 2.0, so the end moves to
            // 2.9; at 2.1 nothing has thawed, and by 3.0 it has.
            freezer.Freeze(1); // the later end wins
            EngineLoop.Run(0.2f);
            Assert.Equal(0, thawed);
            EngineLoop.Run(0.9f);
            Assert.True(frozenPart.gameObject.activeSelf);
            Assert.True(walk.enabled);
            // The second Freeze call moved the end time without firing onFreeze again, so each
            // event fired once.
            Assert.Equal((1, 1), (froze, thawed));
        }

        [Fact]
        public void EnablerRestoresOnlyWhenTheLastClaimEnds()
        {
            var target = Spawn<Locomotion>("Target");
            var first = new GameObject("A");
            var second = new GameObject("B");
            // Passing false disables the target and records a claim held by this GameObject.
            first.Enable(new Object[] { target }, false);
            second.Enable(new Object[] { target }, false);
            first.EndEnable(new Object[] { target });
            // A second EndEnable from the same object releases nothing more, so B's claim still
            // keeps the target disabled.
            first.EndEnable(new Object[] { target });
            Assert.False(target.enabled);
            second.EndEnable(new Object[] { target });
            Assert.True(target.enabled);
        }
    }
}
