// Stand-in for UnityEngine.GameObject: components, activation, tags, layers, messages and scene look-ups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        internal bool prefabRoot;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            EngineLoop.Register(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is kept here, but Unity accepts only layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here, and the tag look-ups below simply find nothing for an
        /// unknown tag, but Unity throws when a tag that is not defined in its tag manager is set
        /// or searched for.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get; private set; } = true;

        internal bool IsPrefab => transform.root.gameObject.prefabRoot;

        // Active by its own flag and all its parents', whether or not it is in the running scene.
        internal bool ActiveInTree => activeSelf && (transform.parent == null || transform.parent.gameObject.ActiveInTree);

        public bool activeInHierarchy => !destroyed && !IsPrefab && ActiveInTree;

        public Scene scene => IsPrefab ? default : keepOnLoad ? new Scene("DontDestroyOnLoad", -1) : SceneManager.GetActiveScene();

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }

            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
            {
                EngineLoop.ActivationChanged(this, !was);
            }
        }

        // Sets the flag without messages, while a copy is being put together.
        internal void SetActiveQuietly(bool value) => activeSelf = value;

        public bool CompareTag(string value) => tag == value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Unity refuses a second Transform, or a second copy of a DisallowMultipleComponent type,
        /// but this stub adds any type without those checks.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && !needed.IsAbstract && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }

            var component = (Component)Activator.CreateInstance(type, true);
            Cloner.InitSerialized(component);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy)
            {
                EngineLoop.Activate(component);
            }

            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(g => g.components).FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null && t.gameObject.ActiveInTree)
                {
                    return found;
                }
            }

            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.ActiveInTree)
                {
                    found.AddRange(t.gameObject.GetComponents<T>());
                }
            }

            return found.ToArray();
        }

        // Depth-first, the object itself first; inactive objects are skipped unless asked for.
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !ActiveInTree)
            {
                yield break;
            }

            yield return this;
            foreach (Transform child in transform.children.ToArray())
            {
                foreach (GameObject go in child.gameObject.Walk(includeInactive))
                {
                    yield return go;
                }
            }
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                received |= EngineLoop.Message(behaviour, methodName, value);
            }

            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>
        /// The options argument is ignored here, so a missing receiver never logs, while Unity logs
        /// an error under RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (GameObject go in Walk(false))
            {
                go.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// This matches the exact name only, while Unity also accepts a hierarchy path with '/'
        /// separators.
        /// </summary>
        public static GameObject Find(string name) => EngineLoop.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        /// <summary>
        /// Cylinder, Plane and Quad get a BoxCollider here, while Unity gives Cylinder a
        /// CapsuleCollider and Plane and Quad a MeshCollider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere)
            {
                go.AddComponent<SphereCollider>();
            }
            else if (type == PrimitiveType.Capsule)
            {
                go.AddComponent<CapsuleCollider>();
            }
            else
            {
                go.AddComponent<BoxCollider>();
            }

            return go;
        }
    }
}
