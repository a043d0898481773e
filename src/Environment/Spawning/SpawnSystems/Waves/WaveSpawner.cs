/*
 * Drives the sequence of waves: Start gathers the active SpawnWave children into a queue, numbers
 * them and hides them, then skips ahead to a saved checkpoint or chosen start wave. AdvanceWave
 * dequeues and plays the next wave and ReplayWave plays the previous one again; only one wave runs
 * at a time. When the running wave raises its deactivate event, the wave is hidden, an analytics
 * event with its duration is sent, the next queued wave is prepared, and the started and finished
 * events let other components follow along.
 */
using Assets.Scripts.HorseLibs;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Spawning.SpawnSystems.Waves {
    public class WaveSpawner : HorseBehaviour {
        private const string Key = "wave-checkpoint";

        [SerializeField] private Transform wavesParent;
        [SerializeField] private GameObject startWave;
        [SerializeField] private Transform buttons;

        public int LatestIndex { get; private set; }

        public UnityEvent_Wave OnWaveStarted;
        public UnityEvent_Wave OnWaveFinished;
        /// <summary>
        /// Static, so it is shared by every WaveSpawner and read without a reference to one.
        /// </summary>
        public static bool WaveActive;

        private void Start() {
            waves = new Queue<SpawnWave>();

            int waveIndex = 0;
            foreach (Transform child in wavesParent) {
                // Only waves active at Start are queued; Index counts queued waves only, so it can
                // differ from sibling position.
                if (child.gameObject.activeInHierarchy) {
                    SpawnWave wave = child.GetComponent<SpawnWave>();
                    waves.Enqueue(wave);
                    wave.gameObject.SetActive(false);

                    wave.Index = waveIndex++;
                }
            }

            if (PlayerPrefs.HasKey(Key)) {
                // Indices start at 0 and nothing has been dequeued yet, so the saved Index is also
                // the wave's position in the queue array.
                startWave = waves.ToArray()[PlayerPrefs.GetInt(Key)].gameObject;
            }
            if (startWave != null) {
                // Drops the waves before the start wave so that it becomes the next to be played.
                while (waves.Peek().gameObject != startWave) {
                    waves.Dequeue();
                }
            }

            PrepareNextWave();
        }

        private void PrepareNextWave() {
            if (waves.Count == 0) {
                return;
            }
            SpawnWave next = waves.Peek();
            buttons.transform.position = next.transform.position;
            next.Prepare();

            // Saving when a checkpoint wave is prepared, not when it finishes, makes a restart
            // begin at that wave.
            if (next.Checkpoint) {
                PlayerPrefs.SetInt(Key, next.Index);
            }
        }

        public void ResetWaveCheckpoint() {
            PlayerPrefs.DeleteKey(Key);
        }

        public void ReplayWave() {
            // As in AdvanceWave, only one wave runs at a time; nothing is replayed before a wave
            // has finished.
            if (current == null && previous != null) {
                PlayWave(previous);
            }
        }

        public void AdvanceWave() {
            if (current != null) {
                Debug.LogError("Already in wave " + current.name);
                return;
            }

            SpawnWave next = waves.Dequeue();
            PlayWave(next);
        }

        SpawnWave previous;
        private void PlayWave(SpawnWave wave) {
            current = wave;
            current.gameObject.SetActive(true);
            current.Activate();
            LatestIndex = wave.Index;

            current.OnDeactivate += OnReadyToDeactivate;

            OnWaveStarted.Invoke(current);
            waveStartTime = Time.time;
            WaveActive = true;
        }

        private void OnReadyToDeactivate() {
            // FinishWave unhooks through current, so it has to run before current is cleared;
            // previous is set afterwards so ReplayWave can play this wave again.
            FinishWave(current);
            OnWaveFinished.Invoke(current);
            previous = current;
            current = null;
            WaveActive = false;
        }

        public void FinishWave(SpawnWave wave) {
            wave.gameObject.SetActive(false);
            current.OnDeactivate -= OnReadyToDeactivate;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("Wave", "Wave" + wave.Index);
            // Duration is in seconds of game time since PlayWave recorded the start.
            parameters.Add("Duration", Time.time - waveStartTime);
            Analytics.CustomEvent("WaveFinished", parameters);

            PrepareNextWave();
        }

        private Queue<SpawnWave> waves;
        private SpawnWave current;
        private float waveStartTime;

        private void OnDrawGizmos() {
            if (wavesParent != null) {
                for (int i = 0; i < wavesParent.childCount; i++) {
                    GameObject child = wavesParent.GetChild(i).gameObject;
                    string id = "Wave " + i;
                    // Names follow sibling position and include inactive children: with children 0
                    // to 2 and child 1 inactive, the names are Wave 0, 1 and 2, but the queued
                    // indices are 0 and 1.
                    if (child.name != id) {
                        child.name = id;
                    }
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent_Wave : UnityEvent<SpawnWave> { }
}
