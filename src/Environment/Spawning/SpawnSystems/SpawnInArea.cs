/*
 * Spawns characters through the sibling Spawner at random spots inside a circle around this
 * object, either on demand or once at Start.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace Assets.Scripts.Environment.Spawning.SpawnSystems {
    public class SpawnInArea : HorseBehaviour {
        [SerializeField] private bool onStart;
        [SerializeField] private int defaultCount;
        [SerializeField] private float radius;

        private Spawner spawner;

        protected override void Awake() {
            spawner = GetComponent<Spawner>();
        }

        private void Start() {
            if (onStart) {
                Spawn();
            }
        }

        public void Spawn() {
            Spawn(defaultCount);
        }

        public void Spawn(int count) {
            for (int i = 0; i < count; i++) {
                // Each position is a random point within the unit circle, scaled by radius; every
                // spawn faces this object's forward. A count of zero or less spawns nothing.
                Vector3 position = transform.position + Random.insideUnitCircle.x0y() * radius;
                spawner.Spawn(position, this.transform.forward);
            }
        }

        private void OnDrawGizmos() {
            Gizmos.color = Color.red;
            // The flat square has side twice the radius, so it encloses the spawn circle; radius 3
            // draws a 6 by 6 square.
            Gizmos.DrawCube(transform.position, new Vector3(radius * 2, 0.1f, radius * 2));
        }
    }
}
