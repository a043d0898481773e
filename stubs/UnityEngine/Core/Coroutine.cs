// Stand-in for UnityEngine.Coroutine and the yield instructions the engine's scheduler understands.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal object waitingFor;
        internal int resumeFrame;
        internal float resumeTime;
        internal int resumeFixedStep;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        internal IEnumerator Root { get; }

        internal bool Done { get; private set; }

        internal void Stop() => Done = true;

        // Runs the routine until it yields something to wait for, or ends.
        internal void Advance()
        {
            while (!Done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    Done = true;
                    return;
                }

                if (!more)
                {
                    stack.Pop();
                    Done = stack.Count == 0;
                    continue;
                }

                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }

                waitingFor = current;
                resumeFrame = Time.frameCount + 1;
                resumeFixedStep = EngineLoop.fixedSteps + 1;
                if (current is WaitForSeconds wait)
                {
                    resumeTime = Time.time + wait.seconds;
                }

                return;
            }
        }

        // Whether the thing yielded is over, at the given point of the frame.
        internal bool Ready(EngineLoop.Phase phase)
        {
            switch (waitingFor)
            {
                case WaitForEndOfFrame _:
                    return phase == EngineLoop.Phase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == EngineLoop.Phase.Fixed && EngineLoop.fixedSteps >= resumeFixedStep;
                case var _ when phase != EngineLoop.Phase.Update:
                    return false;
                case WaitForSeconds _:
                    return Time.time >= resumeTime;
                case Coroutine other:
                    return other.Done;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                default:
                    return Time.frameCount >= resumeFrame;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly System.Func<bool> predicate;

        public WaitUntil(System.Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly System.Func<bool> predicate;

        public WaitWhile(System.Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }
}
