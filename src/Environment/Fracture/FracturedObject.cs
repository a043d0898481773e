/*
 * Breaks an object into physics shards and fades them out. Awake wraps each child Rigidbody in a
 * FractureShard. ApplyForce passes a hit to every shard, and Hide steps all shards through a
 * shared time running from 0 to 1 until the object switches itself off. Activate resets the shards
 * before showing the object again for reuse from a pool.
 */
using System.Collections;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.Environment.Fracture {
    public class FracturedObject : HorseBehaviour, Poolable {
        public float forceDistance;
        public float forceMax;

        [Space(15)]
        public float hideSpeed;
        public float hideDistance;

        private FractureShard[] shards;

        /// <summary>
        /// Activating first lets GetComponentsInChildren find the rigidbodies even when the object
        /// starts inactive; the shard list and the settings passed to each shard are captured only
        /// here.
        /// </summary>
        protected override void Awake() {
            gameObject.SetActive(true);
            Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();
            shards = new FractureShard[rbs.Length];

            for (int i = 0; i < shards.Length; i++)
                shards[i] = new FractureShard(rbs[i], forceMax, forceDistance, hideDistance);
        }

        public void Hide() {
            if (IsActive())
                StartCoroutine(HideShards());
        }

        private IEnumerator HideShards() {
            foreach (var shard in shards)
                shard.StartHide();

            float time = 0;
            while(IsActive()) {
                foreach (var shard in shards)
                    shard.UpdateHide(time);

                // With hideSpeed 2 at 60 frames per second, time grows by about 0.033 per frame
                // and reaches 1 after roughly half a second.
                time += Time.deltaTime * hideSpeed;

                if(time >= 1) {
                    gameObject.SetActive(false);
                }

                yield return 0;
            }

        }

        public void Deactivate() {
            gameObject.SetActive(false);
        }

        public void Activate() {
            foreach (var shard in shards)
                shard.Reset();

            gameObject.SetActive(true);
        }

        public void ApplyForce(Vector3 point, Vector3 force) {
            foreach (var shard in shards)
                shard.Force(point, force);
        }

        public void ApplyForce(StrikeInfo strike) {
            foreach (var shard in shards)
                shard.Force(strike.Point, strike.Direction);
        }

        public bool IsActive() {
            return gameObject.activeInHierarchy;
        }

        public Transform GetTransform() {
            return transform;
        }
    }
}
