using UnityEngine;

namespace Assets.Scripts.Environment.Spawning {
    /// <summary>
    /// Per-spawn setup hook that a Spawner runs on every object it spawns.
    /// </summary>
    public interface SpawnConfigurator {
        void Setup(GameObject target);
    }
}
