// Stand-in for UnityEngine.Object: names, Unity's null semantics for destroyed objects, Instantiate, Destroy and Find.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private readonly int instanceId = ++nextId;
        internal bool destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() => instanceId;

        public override string ToString() => (destroyed ? "null" : name) + " (" + GetType().FullName + ")";

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => instanceId;

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, position, rotation);

        public static Object Instantiate(Object original) => Cloner.Clone(original, null);

        public static void Destroy(Object obj) => Destroy(obj, 0);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                EngineLoop.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                EngineLoop.DestroyNow(obj);
            }
        }

        /// <summary>
        /// For a child object this stub marks the whole root hierarchy, whereas Unity accepts only
        /// root objects and warns for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            if (typeof(GameObject) == typeof(T))
            {
                return EngineLoop.SceneObjects().Where(g => g.activeInHierarchy).Cast<T>().ToArray();
            }

            // As in Unity, components on active objects are found whether or not they are enabled.
            return EngineLoop.Live<Component>().Where(c => c is T).Cast<T>().ToArray();
        }

        /// <summary>
        /// Only live components are searched here, so a type such as GameObject gives null in this
        /// stub, whereas Unity's FindObjectOfType(Type) returns a GameObject too.
        /// </summary>
        public static Object FindObjectOfType(Type type) => EngineLoop.Live<Component>().FirstOrDefault(c => type.IsInstanceOfType(c));
    }
}
