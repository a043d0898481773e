/*
 * Runs one combat wave and decides when it is over. Activate starts a coroutine that spawns each
 * enemy entry's count through its spawner, one at a time with a random pause after each, passing
 * this object's SpawnConfigurator components as extra configuration. Once an entry's spawns are
 * done, its spawner's count changes are watched; whenever the spawners' live total falls to
 * enemiesRemainingToComplete or below, Deactivate unhooks those spawners and raises onDeactivate,
 * which WaveSpawner uses to end the wave.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Spawning.SpawnSystems.Waves {
    public class SpawnWave : HorseBehaviour {
        [SerializeField] private SpawnWaveEnemy[] enemies;
        [SerializeField] private int enemiesRemainingToComplete;
        [SerializeField] private bool checkpoint;

        [SerializeField] private float minDelay;
        [SerializeField] private float maxDelay;

        [SerializeField] private UnityEvent onPrepare;
        [SerializeField] private UnityEvent onActivate;
        [SerializeField] private UnityEvent onDeactivate;

        public int TotalEnemies => enemies.Sum(e => e.count);
        /// <summary>
        /// Sums each spawner's CurrentlyAlive, which counts every live object that spawner made,
        /// not only those from this wave.
        /// </summary>
        public int RemainingEnemies => enemies.Sum(e => e.Spawner.CurrentlyAlive);
        public bool Checkpoint => checkpoint;
        public int Index { get; set; }

        public event Action OnCountsChanged;

        public event UnityAction OnDeactivate {
            add { onDeactivate.AddListener(value); }
            remove { onDeactivate.RemoveListener(value); }
        }

        public void Prepare() {
            onPrepare.Invoke();
        }

        public void Activate() {
            StartCoroutine(ActivateSequence());
        }

        private IEnumerator ActivateSequence() {
            onActivate.Invoke();
            SpawnConfigurator[] configs = GetComponents<SpawnConfigurator>();
            foreach (SpawnWaveEnemy waveEnemy in enemies) {
                for (int i = 0; i < waveEnemy.count; i++) {
                    waveEnemy.Spawner.Spawn(configs);
                    OnCountsChanged?.Invoke();
                    // The pause also follows the last spawn of each entry, so entries run back to
                    // back with one pause between them.
                    yield return new WaitForSeconds(UnityEngine.Random.Range(minDelay, maxDelay));
                }
                // Hooking only after an entry's spawns finish means deaths from that spawner are
                // not checked against the threshold while it is still spawning.
                waveEnemy.Spawner.OnCountsChanged += CountsChanged;
            }
        }

        private void CountsChanged() {
            OnCountsChanged.Fire();
            // Example: threshold 2 and three enemies alive; the death that leaves two alive ends
            // the wave.
            if (RemainingEnemies <= enemiesRemainingToComplete) {
                Deactivate();
            }
        }

        public void Deactivate() {
            foreach (SpawnWaveEnemy enemy in enemies) {
                enemy.Spawner.OnCountsChanged -= CountsChanged;
            }
            onDeactivate.Invoke();
        }
    }
    [Serializable]
    public class SpawnWaveEnemy {
        public Behaviour spawner;
        public int count;

        public Spawner Spawner => spawner.GetComponent<Spawner>();
    }
}
