/*
 * Pools instances of a single prefab, wrapping each one as a PoolableGameObject and handing out
 * its game object.
 */
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.Pools.Types
{
    /// <summary>
    /// Object pool for loading simple GameObjects
    /// </summary>
    public class GameObjectPool : ObjectPool<PoolableGameObject>
    {
        public GameObject prefab;

        protected override void Awake()
        {
            // Setup runs in Awake and reads prefab, so prefab must be assigned by then. The pool
            // name includes the prefab's name.
            SetupPool("GameObject Pool - " + prefab.name, () => prefab.CreateInstance<PoolableGameObject>());
        }

        protected override GameObject LoadAsGameObject(PoolableGameObject obj)
        {
            return obj.gameObject;
        }

        public override GameObject Prefab => prefab;
    }
}
