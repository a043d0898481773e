/*
 * Shows the running wave's number and its remaining enemy count on a UI panel, updated from
 * WaveSpawner's start and finish events and the wave's own count changes.
 */
using UnityEngine.UI;
using UnityEngine;
using Assets.Scripts.HorseLibs;

namespace Assets.Scripts.Environment.Spawning.SpawnSystems.Waves {
    public class WaveCounter : HorseBehaviour {
        [SerializeField] private GameObject holder;
        [SerializeField] private Text waveCounter;
        [SerializeField] private Text enemyCounter;
        [SerializeField] private WaveSpawner spawner;

        private SpawnWave currentWave;

        private void Start() {
            spawner.OnWaveStarted.AddListener(WaveStarted);
            spawner.OnWaveFinished.AddListener(WaveFinished);
        }

        private void WaveStarted(SpawnWave wave) {
            holder.SetActive(true);
            // Index is zero-based, so the first wave shows as 1.
            waveCounter.text = (wave.Index + 1).ToString();
            currentWave = wave;
            // Refreshes once right away so the panel is correct before any count change arrives.
            CountsChanged();
            wave.OnCountsChanged += CountsChanged;
        }

        private void WaveFinished(SpawnWave wave) {
            wave.OnCountsChanged -= CountsChanged;
        }

        private void CountsChanged() {
            enemyCounter.text = currentWave.RemainingEnemies.ToString();
        }
    }
}
