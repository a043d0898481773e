/*
 * Pool whose instances are each created from a weighted random choice among several prefab
 * entries.
 */
using System;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;
using Random = System.Random;
using Assets.Scripts.Spells;

namespace Assets.Scripts.Pools.Types
{
    class RandomGameObjectPool : ObjectPool<PoolableGameObject>
    {
        public PrefabEntry[] prefabs;

        private void Start()
        {
            // Unlike the single-prefab pool, setup here happens in Start rather than Awake.
            SetupPool("Generic GameObject Pool", CreateInstance);
        }


        private PoolableGameObject CreateInstance()
        {
            // Each new instance draws its prefab independently, using the entry weights.
            return prefabs.Random(p => p.weight).prefab.CreateInstance<PoolableGameObject>();
        }

        protected override GameObject LoadAsGameObject(PoolableGameObject obj)
        {
            return obj.gameObject;
        }

        /// <summary>
        /// No single prefab applies, so this reports null.
        /// </summary>
        public override GameObject Prefab => null;
    }
}
