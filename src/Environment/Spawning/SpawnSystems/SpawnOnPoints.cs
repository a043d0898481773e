/*
 * Spawns one character through the sibling Spawner at each marker object below this one, using the
 * marker's position and facing.
 */
using Assets.Scripts.HorseLibs;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Environment.Spawning.SpawnSystems {
    [ExecuteInEditMode]
    public class SpawnOnPoints : HorseBehaviour {
        [SerializeField] private bool onStart;
        private Spawner spawner;
        [System.NonSerialized] private Transform[] points;

        protected override void Awake() {
            // The component also runs in edit mode, so Awake and Start skip all work unless the
            // game is playing.
            if (!UnityEngine.Application.isPlaying) {
                return;
            }

            spawner = GetComponent<Spawner>();
            FindPoints();
        }

        private void Start() {
            if (!UnityEngine.Application.isPlaying) {
                return;
            }

            if (onStart) {
                Spawn();
            }
        }

        public void Spawn() {
            foreach (Transform point in points) {
                spawner.Spawn(point.position, point.forward);
            }
        }

        private void FindPoints() {
            if (points == null || points.Length != transform.childCount) {
                // GetComponentsInChildren searches all depths and skips inactive objects, so
                // nested descendants count as points, while inactive ones and this object itself
                // are left out.
                points = GetComponentsInChildren<Transform>().Where(p => p != transform).ToArray();
            }
        }
    }
}
