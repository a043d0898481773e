/*
 * Switches background music between calm and fight commands as waves start and finish. Each
 * configured entry applies from its WaveStart index upward until a later entry takes over, and
 * calm music for wave 0 is set at Start.
 */
using System.Linq;
using UnityEngine;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.GameAudio;

namespace Assets.Scripts.Environment.Spawning.SpawnSystems.Waves {
    public class WaveMusic : HorseBehaviour {
        [SerializeField] private MusicMixer mixer;
        [SerializeField] private WaveIndexMusic[] waves;
        [SerializeField] private WaveSpawner spawner;

        [System.Serializable]
        private class WaveIndexMusic {
            public int WaveStart;
            public MusicMixer.Command CalmMusic;
            public MusicMixer.Command FightMusic;
        }

        private void Start() {
            spawner.OnWaveStarted.AddListener(FightStart);
            spawner.OnWaveFinished.AddListener(CalmStart);

            // Sets calm music for before the first wave; after each finished wave, the calm music
            // comes from that wave's entry.
            mixer.SwitchTo(GetMusic(0).CalmMusic);
        }

        private void CalmStart(SpawnWave wave) {
            mixer.SwitchTo(GetMusic(wave.Index).CalmMusic);
        }

        private void FightStart(SpawnWave wave) {
            mixer.SwitchTo(GetMusic(wave.Index).FightMusic);
        }

        private WaveIndexMusic GetMusic(int wave) {
            // Picks the entry with the largest WaveStart not above the index: with entries
            // starting at 0, 3 and 6, wave 4 gets the entry for 3.
            foreach (WaveIndexMusic music in waves.OrderByDescending(w => w.WaveStart)) {
                if (wave >= music.WaveStart) {
                    return music;
                }
            }
            LogError("No wave music found for wave index " + wave);
            return null;
        }
    }
}
