/*
 * Runs coroutine wrappers on a test host with a hand-stepped engine loop. Each test spawns a Host,
 * wraps or starts an enumerator, advances EngineLoop by frames or seconds, and then checks the
 * lists and event logs that the coroutines fill. The wait objects are exercised only from inside a
 * custom coroutine. That coroutine is started with StartCustomCoroutine, not StartCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Coroutine;
using Assets.Scripts.Coroutine.Returns;
using Assets.Scripts.HorseLibs;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CoroutineTests : EngineTest
    {
        /// <summary>
        /// An empty subclass, so the tests have a behaviour to start coroutines on.
        /// </summary>
        private class Host : HorseBehaviour
        {
        }

        /// <summary>
        /// Adds each index before yielding null, so seen shows exactly how many times the routine
        /// has been resumed.
        /// </summary>
        private static IEnumerator Frames(int count, List<int> seen)
        {
            for (int i = 0; i < count; i++)
            {
                seen.Add(i);
                yield return null;
            }
        }

        [Fact]
        public void WrappedRoutineRaisesFinishedAfterItsFrames()
        {
            var host = Spawn<Host>("Host");
            var seen = new List<int>();
            var events = new List<string>();
            RadicalRoutine routine = RadicalRoutine.Create(Frames(3, seen));
            routine.Finished += () => events.Add("Finished");
            host.StartCoroutine(routine.enumerator);

            // Frames(3) needs several resumes, so after only 2/60 s of loop time the wrapper must
            // still report unfinished.
            EngineLoop.Run(2 / 60f);
            Assert.False(routine.IsFinished);
            EngineLoop.Run(2 / 60f);
            Assert.True(routine.IsFinished);
            Assert.Equal(new[] { 0, 1, 2 }, seen);
            Assert.Equal(new[] { "Finished" }, events);
        }

        [Fact]
        public void CancelRaisesCancelledThenFinishedAndLaterRunsAreUnaffected()
        {
            var host = Spawn<Host>("Host");
            var seen = new List<int>();
            var events = new List<string>();
            // Ten frames is far more than the test lets run, so anything recorded past index 1
            // would mean Cancel did not stop it.
            RadicalRoutine routine = RadicalRoutine.Create(Frames(10, seen));
            routine.Cancelled += () => events.Add("Cancelled");
            routine.Finished += () => events.Add("Finished");
            host.StartCoroutine(routine.enumerator);
            // Starting runs the body up to its first yield (seen gets 0), and this single step
            // records 1, so seen is {0, 1} when Cancel is called.
            EngineLoop.Step(1 / 60f);
            routine.Cancel();
            EngineLoop.Run(0.1f);
            Assert.Equal(new[] { "Cancelled", "Finished" }, events);
            Assert.Equal(new[] { 0, 1 }, seen);

            // Starting a second routine on the same host checks that the earlier cancel left no
            // lingering state behind.
            var later = new List<int>();
            host.StartCoroutine(RadicalRoutine.Run(Frames(3, later)));
            EngineLoop.Run(0.1f);
            Assert.Equal(new[] { 0, 1, 2 }, later);
        }

        [Fact]
        public void CustomCoroutineWaitsForConditions()
        {
            var host = Spawn<Host>("Host");
            int x = 0;
            var enemies = new List<bool> { true, true, true };
            var done = new List<string>();
            var animator = host.gameObject.AddComponent<Animator>();

            IEnumerator Script()
            {
                yield return new WaitForTrue(() => x > 5);
                done.Add("x");
                yield return enemies.WaitForLessThan(alive => alive, 2);
                done.Add("enemies");
                yield return new WaitForAnimation(animator, "Explode");
                done.Add("animation");
            }

            host.StartCustomCoroutine(Script());
            // x counts from 0 to 4 over the five steps and ends at 5, and the predicate x > 5 is
            // false every time, so nothing may complete yet.
            for (; x < 5; x++)
            {
                EngineLoop.Step(1 / 60f);
            }

            Assert.Empty(done);
            x = 6;
            EngineLoop.Step(1 / 60f);
            Assert.Equal(new[] { "x" }, done);

            // One dead enemy leaves two alive, which is not less than 2. The wait holds until the
            // second one dies and alive drops to 1.
            enemies[0] = false;
            EngineLoop.Run(0.1f);
            Assert.Single(done);
            enemies[1] = false;
            EngineLoop.Step(1 / 60f);
            EngineLoop.Step(1 / 60f);
            Assert.Equal(2, done.Count);

            // The animation wait has to sit through the whole time Explode is playing, and resumes
            // only once the state changes away from it.
            animator.SetState(0, "Explode");
            EngineLoop.Run(0.1f);
            Assert.Equal(2, done.Count);
            animator.SetState(0, "Idle");
            EngineLoop.Run(0.1f);
            Assert.Equal(new[] { "x", "enemies", "animation" }, done);
        }

        [Fact]
        public void WaitForAllDoneCountsRoutinesThatAlreadyFinished()
        {
            var host = Spawn<Host>("Host");
            // Quick has a single frame and completes during the 0.05 s run. It is already finished
            // when WaitForAllDone is built, and the wait must still count it.
            RadicalRoutine quick = RadicalRoutine.Create(Frames(1, new List<int>()));
            RadicalRoutine slow = RadicalRoutine.Create(Frames(5, new List<int>()));
            host.StartCoroutine(quick.enumerator);
            host.StartCoroutine(slow.enumerator);
            EngineLoop.Run(0.05f);
            Assert.True(quick.IsFinished);
            bool resumed = false;

            IEnumerator Wait()
            {
                yield return new WaitForAllDone(quick, slow);
                resumed = true;
            }

            host.StartCustomCoroutine(Wait());
            EngineLoop.Run(0.2f);
            Assert.True(resumed);
        }
    }
}
