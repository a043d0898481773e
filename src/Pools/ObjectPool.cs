using System;
using UnityEngine;
using Assets.Scripts.Utilities.Pool;

namespace Assets.Scripts.Pools
{
    /// <summary>
    /// Wraps a Pool of T; subclasses must call SetupPool before any load and say how a T becomes a
    /// GameObject.
    /// </summary>
    public abstract class ObjectPool<T> : GenericObjectPool where T : Poolable
    {
        /// <summary>
        /// Number of objects created up front; zero creates none in SetupPool.
        /// </summary>
        [SerializeField]
        private int poolSize;

        /// <summary>
        /// Interval passed to the underlying pool at construction.
        /// </summary>
        [SerializeField]
        private float updateTime = 0.5f;

        /// <summary>
        /// Pool of all objects
        /// </summary>
        private Pool<T> pool;

        /// <summary>
        /// Number of active objects currently out of the pool
        /// </summary>
        public int ActiveCount => pool.ActiveCount;

        /// <summary>
        /// Setup the underlying pool
        /// </summary>
        protected void SetupPool(string poolName, Func<T> instantiateObject)
        {
            // Name combines the given pool name and this object's name, so several pools of one
            // kind can be told apart.
            pool = new Pool<T>(updateTime, true, poolName + " - " + name);

            // Initialise all items
            for (int i = 0; i < poolSize; i++)
            {
                // The factory is called exactly poolSize times.
                pool.AddObject(instantiateObject.Invoke());
            }
        }

        /// <summary>
        /// Load a game object without a position.
        ///
        /// Remember that this method will return objects inside the pool.
        /// </summary>
        public override GameObject LoadGameObject()
        {
            // Returned object still belongs to the pool; callers must not destroy it.
            T obj = pool.LoadActiveObject();

            return LoadAsGameObject(obj);
        }

        /// <summary>
        /// Load a game object at a given position
        /// </summary>
        public override GameObject LoadGameObject(Vector3 position, bool active, Vector3 direction)
        {
            T obj;

            if (active)
            {
                // Active flag picks whether the object is returned already active or left for a
                // later ActivateObject call.
                obj = pool.LoadActiveObject(position, direction);
            }
            else
            {
                obj = pool.LoadInactiveObject(position, direction);
            }

            return LoadAsGameObject(obj);
        }

        /// <summary>
        /// Activate an object inside the pool
        /// </summary>
        public override void ActivateObject(GameObject target)
        {
            // Target must carry a T component from this pool.
            pool.ActivateObject(target.GetComponent<T>());
        }

        /// <summary>
        /// Load a poolable game object.
        ///
        /// This always returns an object inside the pool.
        /// </summary>
        public T Load()
        {
            return pool.LoadActiveObject();
        }

        /// <summary>
        /// Override Mono behaviour OnDestroy method
        /// </summary>
        private void OnDestroy()
        {
            pool?.Destroy();
        }

        /// <summary>
        /// Convert a object of type T into a GameObject
        /// </summary>
        protected abstract GameObject LoadAsGameObject(T obj);
    }
}
