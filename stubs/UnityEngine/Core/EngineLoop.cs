// The stand-in's own host: the scene registry, the lifecycle messages and the frame loop that the engine would run.
// Used by the example and the tests: build objects, then EngineLoop.Step(deltaTime) or Run(seconds).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal enum Phase
        {
            Fixed,
            Update,
            EndOfFrame
        }

        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        private static readonly List<Invocation> invocations = new List<Invocation>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static int fixedSteps;
        internal static float levelLoadTime;
        internal static Action pendingSceneLoad;

        internal static event Action FixedStepped;

        internal static event Action FrameUpdated;

        internal static event Action Resetting;

        public static GameObject CreatePrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.prefabRoot = true;
            return prefab;
        }

        public static void Run(float seconds, float deltaTime = 1f / 60)
        {
            for (float t = 0; t < seconds - deltaTime * 0.5f; t += deltaTime)
            {
                Step(deltaTime);
            }
        }

        // The editor's pause button (Debug.Break presses it): while paused, Step runs no frame; the host clears it to resume.
        public static bool EditorPaused { get; set; }

        public static void Step(float deltaTime)
        {
            if (EditorPaused)
            {
                return;
            }

            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            // In Unity, realtimeSinceStartup follows the wall clock, but here it moves only by the
            // deltaTime given to each Step, so a WaitForSecondsRealtime ends after enough
            // simulated time rather than after real seconds.
            Time.realtimeSinceStartup += deltaTime;
            float scaled = Mathf.Min(deltaTime, Time.maximumDeltaTime) * Time.timeScale;
            float frameEnd = Time.time + scaled;
            // As in the engine, what woke since the last frame starts, at this frame's time, before this frame's physics.
            Time.time = frameEnd;
            Time.deltaTime = scaled;
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= frameEnd + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.time = Time.fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                fixedSteps++;
                foreach (MonoBehaviour behaviour in Running())
                {
                    Message(behaviour, "FixedUpdate", null);
                }

                FixedStepped?.Invoke();
                ResumeCoroutines(Phase.Fixed);
            }

            Time.time = frameEnd;
            Time.deltaTime = scaled;
            RunStarts();
            foreach (MonoBehaviour behaviour in Running())
            {
                Message(behaviour, "Update", null);
            }

            RunInvocations();
            ResumeCoroutines(Phase.Update);
            FrameUpdated?.Invoke();
            foreach (MonoBehaviour behaviour in Running())
            {
                Message(behaviour, "LateUpdate", null);
            }

            // OnGUI is called once a frame here, with no GUI event, while Unity may call it
            // several times a frame, once for each GUI event.
            foreach (MonoBehaviour behaviour in Running())
            {
                Message(behaviour, "OnGUI", null);
            }

            ResumeCoroutines(Phase.EndOfFrame);
            foreach (var pending in pendingDestroys.Where(p => p.time <= Time.time).ToList())
            {
                pendingDestroys.Remove(pending);
                DestroyNow(pending.target);
            }

            Action load = pendingSceneLoad;
            pendingSceneLoad = null;
            load?.Invoke();
        }

        // Clears the scene, the clocks and every stand-in's static state; for tests.
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList())
            {
                DestroyNow(go);
            }

            objects.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            invocations.Clear();
            pendingSceneLoad = null;
            fixedSteps = 0;
            levelLoadTime = 0;
            EditorPaused = false;
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.fixedTime = 0;
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
            Resetting?.Invoke();
        }

        internal static void Register(GameObject go) => objects.Add(go);

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.destroyed && !g.IsPrefab).ToList();

        internal static IEnumerable<T> Live<T>() =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>().ToList();

        private static List<MonoBehaviour> Running() =>
            Live<MonoBehaviour>().Where(b => b.started && b.enableCalled && b.enabledFlag).ToList();

        private static void RunStarts()
        {
            List<MonoBehaviour> waiting;
            while ((waiting = Live<MonoBehaviour>().Where(b => !b.started && b.enableCalled).ToList()).Count > 0)
            {
                foreach (MonoBehaviour behaviour in waiting.Where(b => !b.started && b.enableCalled && !b.destroyed))
                {
                    behaviour.started = true;
                    if (Call(behaviour, "Start", null) is IEnumerator routine)
                    {
                        StartCoroutine(behaviour, routine);
                    }
                }
            }
        }

        internal static void ActivationChanged(GameObject root, bool active)
        {
            foreach (GameObject go in root.Walk(true).Where(g => g == root || g.activeSelf).ToList())
            {
                if (go != root && go.transform.parent.gameObject.activeInHierarchy != active)
                {
                    continue;
                }

                foreach (Component component in go.components.ToList())
                {
                    if (active)
                    {
                        Activate(component);
                    }
                    else
                    {
                        Deactivate(component);
                    }
                }
            }
        }

        internal static void Activate(Component component)
        {
            if (component.destroyed || component is Transform)
            {
                return;
            }

            if (!component.awoken)
            {
                component.awoken = true;
                Message(component, "Awake", null);
            }

            if (component is Behaviour behaviour && behaviour.enabledFlag && !behaviour.enableCalled && component.gameObject.activeInHierarchy)
            {
                Enable(behaviour);
            }
        }

        internal static void Deactivate(Component component)
        {
            if (component is Behaviour behaviour && behaviour.enableCalled)
            {
                Disable(behaviour);
            }

            if (component is MonoBehaviour mono)
            {
                Coroutines(mono).ForEach(c => c.Stop());
            }
        }

        internal static void Enable(Behaviour behaviour)
        {
            behaviour.enableCalled = true;
            Message(behaviour, "OnEnable", null);
        }

        internal static void Disable(Behaviour behaviour)
        {
            behaviour.enableCalled = false;
            Message(behaviour, "OnDisable", null);
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (!pendingDestroys.Any(p => ReferenceEquals(p.target, target)))
            {
                pendingDestroys.Add((target, Time.time + delay));
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed)
            {
                return;
            }

            switch (target)
            {
                case GameObject go:
                    foreach (GameObject part in go.Walk(true).Reverse().ToList())
                    {
                        part.components.ToList().ForEach(Retire);
                        part.destroyed = true;
                    }

                    go.transform.SetParent(null, false);
                    objects.RemoveAll(g => g.destroyed);
                    break;
                case Transform transform:
                    Debug.LogError("Can't destroy Transform component of '" + transform.name + "'.");
                    break;
                case Component component:
                    Retire(component);
                    component.gameObject.components.Remove(component);
                    break;
                default:
                    Message(target, "OnDisable", null);
                    Message(target, "OnDestroy", null);
                    target.destroyed = true;
                    break;
            }
        }

        private static void Retire(Component component)
        {
            if (component.destroyed)
            {
                return;
            }

            Deactivate(component);
            if (component.awoken)
            {
                Message(component, "OnDestroy", null);
            }

            component.destroyed = true;
            invocations.RemoveAll(i => i.Owner == component);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        internal static List<Coroutine> Coroutines(MonoBehaviour owner) => coroutines.Where(c => c.owner == owner && !c.Done).ToList();

        private static void ResumeCoroutines(Phase phase)
        {
            coroutines.RemoveAll(c => c.Done || c.owner.destroyed);
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (!coroutine.Done && coroutine.Ready(phase))
                {
                    coroutine.Advance();
                }
            }
        }

        private sealed class Invocation
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat) =>
            invocations.Add(new Invocation { Owner = owner, Method = method, Time = Time.time + delay, Repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invocations.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) => invocations.Any(i => i.Owner == owner && i.Method == method);

        private static void RunInvocations()
        {
            foreach (Invocation invocation in invocations.Where(i => i.Time <= Time.time).ToList())
            {
                if (invocation.Repeat > 0)
                {
                    invocation.Time += invocation.Repeat;
                }
                else
                {
                    invocations.Remove(invocation);
                }

                if (invocation.Owner.gameObject.activeInHierarchy)
                {
                    Message(invocation.Owner, invocation.Method, null);
                }
            }
        }

        // Calls the named message on the target, if its class declares it (any visibility); true when it did.
        internal static bool Message(object target, string name, object argument)
        {
            MethodInfo method = Find(target.GetType(), name, argument == null ? 0 : 1) ?? (argument == null ? null : Find(target.GetType(), name, 0));
            if (method == null)
            {
                return false;
            }

            Invoke(target, method, method.GetParameters().Length == 0 ? null : new[] { argument });
            return true;
        }

        private static object Call(object target, string name, object argument)
        {
            MethodInfo method = Find(target.GetType(), name, 0);
            return method == null ? null : Invoke(target, method, null);
        }

        private static object Invoke(object target, MethodInfo method, object[] arguments)
        {
            try
            {
                return method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        private static MethodInfo Find(Type type, string name, int parameters)
        {
            if (!methods.TryGetValue((type, name, parameters), out MethodInfo found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethod);
                }

                methods[(type, name, parameters)] = found;
            }

            return found;
        }
    }
}
