using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Utilities.Pool
{
    /// <summary>
    /// Fixed set of reusable objects. Every updateTime seconds (scaled) the objects in use whose
    /// IsActive() turned false are deactivated and become free again. When none is free, a load
    /// takes back the object in use for the longest time.
    /// </summary>
    public class Pool<T> where T : Poolable
    {
        private readonly List<T> free = new List<T>();
        private readonly List<T> used = new List<T>();
        private readonly List<T> pending = new List<T>();
        private readonly float updateTime;
        private readonly Transform container;
        private bool destroyed;

        /// <param name="parented">Keep the objects under a container object named name.</param>
        public Pool(float updateTime, bool parented = false, string name = "Pool")
        {
            this.updateTime = updateTime;
            if (parented)
            {
                container = new GameObject(name).transform;
            }
            CoroutineCreator.CreateCoroutine(Poll());
        }

        /// <summary>
        /// Objects loaded and not yet taken back.
        /// </summary>
        public int ActiveCount => used.Count + pending.Count;

        public bool HasAvailableObjects => free.Count > 0;

        public void AddObject(T obj)
        {
            if (container != null)
            {
                obj.GetTransform().SetParent(container, true);
            }
            obj.Deactivate();
            free.Add(obj);
        }

        public T LoadActiveObject()
        {
            T obj = Take();
            if (obj != null)
            {
                ActivateObject(obj);
            }
            return obj;
        }

        public T LoadActiveObject(Vector3 position, Vector3 direction)
        {
            T obj = LoadInactiveObject(position, direction);
            if (obj != null)
            {
                ActivateObject(obj);
            }
            return obj;
        }

        /// <summary>
        /// Places an object and keeps it for a later ActivateObject.
        /// </summary>
        public T LoadInactiveObject(Vector3 position, Vector3 direction)
        {
            T obj = Take();
            if (obj == null)
            {
                return obj;
            }

            Transform target = obj.GetTransform();
            target.position = position;
            if (direction.sqrMagnitude > 0)
            {
                target.rotation = Quaternion.LookRotation(direction);
            }
            pending.Add(obj);
            return obj;
        }

        public void ActivateObject(T obj)
        {
            pending.Remove(obj);
            free.Remove(obj);
            used.Remove(obj);
            used.Add(obj);
            obj.Activate();
        }

        /// <summary>
        /// Stops polling and destroys every object of the pool.
        /// </summary>
        public void Destroy()
        {
            destroyed = true;
            var all = new List<T>(free);
            all.AddRange(used);
            all.AddRange(pending);
            foreach (T obj in all)
            {
                if (Alive(obj) && obj.GetTransform() != null)
                {
                    Object.Destroy(obj.GetTransform().gameObject);
                }
            }
            free.Clear();
            used.Clear();
            pending.Clear();
            if (container != null)
            {
                Object.Destroy(container.gameObject);
            }
        }

        private T Take()
        {
            Forget();
            List<T> from = free.Count > 0 ? free : used;
            if (from.Count == 0)
            {
                return default;
            }

            T obj = from[0];
            from.RemoveAt(0);
            if (from == used)
            {
                obj.Deactivate();
            }
            return obj;
        }

        private IEnumerator Poll()
        {
            while (!destroyed)
            {
                yield return new WaitForSeconds(updateTime);
                if (destroyed)
                {
                    yield break;
                }

                Forget();
                // Deactivate may load from this pool again, so a copy is walked.
                foreach (T obj in used.ToArray())
                {
                    if (used.Contains(obj) && !obj.IsActive())
                    {
                        used.Remove(obj);
                        obj.Deactivate();
                        free.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Drops objects destroyed from outside the pool.
        /// </summary>
        private void Forget()
        {
            free.RemoveAll(obj => !Alive(obj));
            used.RemoveAll(obj => !Alive(obj));
            pending.RemoveAll(obj => !Alive(obj));
        }

        private static bool Alive(T obj)
        {
            return !(obj is Object unityObject) || unityObject != null;
        }
    }
}
