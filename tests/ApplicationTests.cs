/*
 * Runs the application layer inside the engine test harness and checks each part through its
 * visible effects. It covers reading the XML config, routing Unity log output into the in-game
 * logger and its observers, and the clickable stack frame in the logger GUI. It also covers event
 * dispatch filtered by context, named sub-parents under the global parent, cursor state that
 * follows pausing, and how GlobalRequirements finds the shared scene parts. Each fact spawns only
 * the components it needs. Results are read from the captured Log lines, static accessors and
 * Unity's own Cursor state.
 */
using System.Collections.Generic;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Application.Logging;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameTime;
using Assets.Scripts.GameTime.Events;
using UnityEngine;
using Xunit;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Tests
{
    public class ApplicationTests : EngineTest
    {
        /// <summary>
        /// Implements both the pause-event listener and the logger observer, so one instance can
        /// collect either kind of notification into Seen in arrival order, and a test can tell what
        /// arrived and when.
        /// </summary>
        private class Recorder : EventListener<GamePaused>, LoggerObserver
        {
            public readonly List<object> Seen = new List<object>();

            public void HandleEvent(GamePaused evt) => Seen.Add(evt);

            public void OnNewLine(Line line) => Seen.Add(line);
        }

        [Fact]
        public void ConfigReadsTheShippedXml()
        {
            // The expected values are the ones in the config XML this test reads, so editing that
            // file changes what these asserts must expect. open_file_at_line_command must keep its
            // [FILE] placeholder.
            Assert.Equal(0, Config.GetInt("application/extra_prepending_stack_frames"));
            Assert.False(Config.GetBool("application/developer_mode"));
            Assert.Contains("[FILE]", Config.GetString("application/open_file_at_line_command"));
        }

        [Fact]
        public void ConfigPathThatMatchesNothingGivesNullAndFallbacks()
        {
            Assert.Null(Config.GetString("application/missing"));
            // The logged message shows that a lookup is prefixed with "config/" before the xPath
            // is evaluated, so callers pass paths relative to the root element.
            Assert.Contains("Invalid xPath to XML config file: 'config/application/missing'", Log);
            // A value that cannot be parsed as an integer yields -1 plus a log line rather than an
            // exception, so callers must treat -1 as "not set".
            Assert.Equal(-1, Config.GetInt("application/script_editor"));
            Assert.Contains(Log, l => l.StartsWith("Unable to parse integer from given XML path"));
        }

        [Fact]
        public void UnityLogIsCaughtIntoTheInGameLogger()
        {
            Spawn<UnityDebugCatcher>("Logger");
            var recorder = new Recorder();
            Logger.AddObserver(recorder);
            // Inside a group the warning is held back: the observer sees nothing until EndGroup
            // flushes it, which is why Seen is still empty before EndGroup.
            Logger.BeginGroup();
            Logger.Warning("x");
            Assert.Empty(recorder.Seen);
            Logger.EndGroup();
            // The observer is removed before the asserts so that later log lines cannot reach
            // Seen. The grouped warning arrives as exactly one Line whose message carries the "> "
            // group prefix.
            Logger.RemoveObserver(recorder);

            var line = Assert.IsType<Line>(Assert.Single(recorder.Seen));
            Assert.Equal("> x", line.GetMessage());
            Assert.Equal(LogSeverity.WARNING, line.GetSeverity());
            Assert.Equal(new Color(0.949f, 0.737f, 0.039f), line.GetSeverity().GetColor());
        }

        [Fact]
        public void ClickedFrameOfALoggedWarningOpensTheScriptEditor()
        {
            Spawn<LoggerGUI>("Log");
            // The stack text follows Unity's "(at path:line)" frame format. The GUI turns it into
            // a label of path and line, and clicking that label tries to start the script editor,
            // whose failure is written to Log one frame later.
            LoggerSingleton.GetInstance().Log("y", LogSeverity.WARNING, "Foo:Bar () (at Assets/Scripts/Foo.cs:12)", 0);
            GUILayout.Click("at Assets/Scripts/Foo.cs -- Line 12");
            EngineLoop.Step(0.1f);
            Assert.Contains(Log, l => l.StartsWith("Unable to open script editor: code"));
        }

        [Fact]
        public void EventsReachListenersByContext()
        {
            Spawn<EventManager>("Events");
            var anyContext = new Recorder();
            var contextA = new Recorder();
            EventManager.RegisterListener(anyContext);
            EventManager.RegisterListener(contextA, "A");

            // anyContext has no context, so it gets the plain, "B" and "A" triggers, giving a
            // count of 3. contextA only gets the "A" trigger, giving 1. The last trigger skips
            // anyContext through dontCallSelf, and contextA ignores it because it has no context.
            EventManager.Trigger(new GamePaused());
            EventManager.Trigger(new GamePaused(), (object)"B");
            EventManager.Trigger(new GamePaused(), (object)"A");
            EventManager.Trigger(new GamePaused(), dontCallSelf: anyContext);

            Assert.Equal(3, anyContext.Seen.Count);
            Assert.Single(contextA.Seen);
            // After unregistering, a plain trigger leaves the count at 3, so removal takes effect
            // at once.
            EventManager.UnregisterListener(anyContext);
            EventManager.Trigger(new GamePaused());
            Assert.Equal(3, anyContext.Seen.Count);
        }

        [Fact]
        public void UnregisteringAnUnseenEventTypeIsHarmless()
        {
            Spawn<EventManager>("Events");
            // Unregistering from an event type and then triggering that type must complete without
            // any exception reaching the log.
            EventManager.UnregisterListener<GameResumed>(Spawn<SetMouse>("Mouse"));
            EventManager.Trigger(new GameResumed());
            Assert.DoesNotContain(Log, l => l.Contains("Exception"));
        }

        [Fact]
        public void GlobalParentHandsOutOneSubParentPerName()
        {
            var parent = Spawn<GlobalParent>("Global");
            // The first call creates the named child and later calls return that same Transform,
            // so the parent ends up with one child, placed at its origin.
            Transform ragdolls = GlobalParent.GetSubParent("Ragdolls");
            Assert.Same(ragdolls, GlobalParent.GetSubParent("Ragdolls"));
            Assert.Same(parent.transform, ragdolls.parent);
            Assert.Equal(1, parent.transform.childCount);
            Assert.Equal(Vector3.zero, ragdolls.localPosition);
        }

        [Fact]
        public void CursorFollowsPauseState()
        {
            Spawn<EventManager>("Events");
            // The lock mode and visibility set here are applied to Cursor on spawn, before any
            // pause happens.
            Spawn<SetMouse>("Mouse", m =>
            {
                m.mode = CursorLockMode.Locked;
                m.visible = false;
            });
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);

            // Pausing frees and shows the cursor. Resuming brings back the Locked, hidden state
            // set on SetMouse rather than a default.
            Pause.PauseGame(true);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            Pause.ResumeGame();
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);
        }

        [Fact]
        public void GlobalRequirementsFindTheSharedPartsOrSayWhatIsMissing()
        {
            var camera = new GameObject("Main Camera");
            var shake = camera.AddComponent<CameraShake>();
            // The shake component is looked up on the assigned main camera and the audio manager
            // on the object's own GameObject. With all parts present, nothing is logged.
            var global = Spawn<GlobalRequirements>("Global", g =>
            {
                g.mainCamera = camera;
                g.playerHUD = new GameObject("HUD").transform;
                g.gameObject.AddComponent<AudioClipManager>();
            });
            Assert.Same(global, GlobalRequirements.Instance);
            Assert.Same(shake, global.CameraShake);
            Assert.Same(global.GetComponent<AudioClipManager>(), global.AudioManager);
            Assert.Empty(Log);

            // A second instance leaves Instance pointing at the first. Because it has no parts, it
            // logs one line per missing part, in the order camera shake, HUD, audio manager.
            Spawn<GlobalRequirements>("Second");
            Assert.Same(global, GlobalRequirements.Instance);
            Assert.Equal(new[] { "No CameraShake component on main camera", "No player HUD set", "No AudioClipManager found" }, Log);
        }
    }
}
