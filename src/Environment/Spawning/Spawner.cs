/*
 * Spawns objects from a shared object pool and keeps counts of spawned, killed and currently alive
 * objects. SpawnNow loads an object, bumps the counts, hooks the pooled object's deactivation so
 * it counts as a kill, then runs this object's SpawnConfigurator components, any extra
 * configurators and finally OnSpawn subscribers. Spawn does the same inside a coroutine and, when
 * the pool's prefab carries a SpawnEffect, also places a scaled effect from another pool at the
 * spawn point. OnCountsChanged is raised on every spawn and every kill.
 */
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.Pools;
using Assets.Scripts.Pools.Types;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using Assets.Scripts.Utilities.SceneReferences;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Spawning {
    public class Spawner : HorseLibs.HorseBehaviour {
        [SerializeField] private GenericObjectPool centralPool;
        [SerializeField] private SceneReference centralPoolReference;

        private GenericObjectPool pool;
        private GenericObjectPool Pool {
            get {
                if (pool == null) {
                    // The pool is found once on first use, preferring the directly assigned pool
                    // over the scene reference.
                    pool = centralPool != null ? centralPool : SceneReferenceManager.Get(centralPoolReference).GetComponent<GenericObjectPool>();
                }
                return pool;
            }
        }

        public event Action<GameObject> OnSpawn;
        public int TotalSpawned { get; private set; }
        public int TotalKilled { get; private set; }
        public int CurrentlyAlive { get; private set; }

        public event Action OnCountsChanged;

        public void Spawn(params SpawnConfigurator[] extraConfigs) {
            Spawn(transform.position, transform.forward, extraConfigs);
        }

        public void Spawn(Vector3 position, Vector3 direction, params SpawnConfigurator[] extraConfigs) {
            // A coroutine runs up to its first yield at once, so the object exists when Spawn
            // returns; only the effect delay is deferred.
            StartCoroutine(SpawnSequence(position, direction, extraConfigs));
        }

        private IEnumerator SpawnSequence(Vector3 position, Vector3 direction, params SpawnConfigurator[] extraConfigs) {
            GameObject spawned = SpawnNow(position, direction, true, extraConfigs);

            // Spawn effect
            SpawnEffect effectSettings = Prefab.GetComponent<SpawnEffect>();
            if (effectSettings != null) {

                // The effect sits at the spawned object's position plus the configured offset and
                // faces the spawner's forward.
                GameObject spawnEffect = SceneReferenceManager.Get(effectSettings.SpawnEffectPool).GetComponent<GameObjectPool>()
                    .LoadGameObject(spawned.transform.position + effectSettings.Offset, true, transform.forward);
                spawnEffect.transform.localScale = Vector3.one * effectSettings.SpawnEffectScale;

                yield return new WaitForSeconds(effectSettings.SpawnEffectDelay);
            }
        }

        public GameObject SpawnNow(Vector3 position, Vector3 direction, bool active = true, params SpawnConfigurator[] extraConfigs) {
            // Spawn
            GameObject spawned = Pool.LoadGameObject(position, active, direction);

            // Counts go up before configurators run, so listeners already see the new object as
            // alive.
            TotalSpawned++;
            CurrentlyAlive++;
            OnCountsChanged.Fire();

            // Despawn
            PoolableGameObject poolable = spawned.GetComponent<PoolableGameObject>();

            UnityAction evt = null;
            // evt is declared first so the handler can remove itself; each spawn then counts one
            // kill on its next deactivation, and the reused pooled object does not report it again
            // later.
            evt = delegate {
                Despawn();
                poolable.onPoolDeactivate.RemoveListener(evt);
                if (evt == null) {
                    Debug.LogError("Didn't deregister properly!");
                }
                return;
            };
            poolable.onPoolDeactivate.AddListener(evt);

            // Configure
            foreach (SpawnConfigurator config in GetComponents<SpawnConfigurator>()) {
                config.Setup(spawned);
            }
            foreach (SpawnConfigurator config in extraConfigs) {
                config.Setup(spawned);
            }
            if (OnSpawn != null) {
                OnSpawn(spawned);
            }
            return spawned;
        }

        public GameObject Prefab {
            get {
                if (Pool == null) {
                    return null;
                }

                return Pool.Prefab;
            }
        }

        /// <summary>
        /// Runs once per spawned object, when the pool deactivates it.
        /// </summary>
        private void Despawn() {
            TotalKilled++;
            CurrentlyAlive--;
            OnCountsChanged.Fire();
        }

        private void OnDrawGizmosSelected() {
        }
    }

    [Serializable]
    public class SpawnPooledEvent : UnityEvent<GameObject> { }
}
