/*
 * Spawns a pooled bubble scaled to Radius that freezes the first tagged object with a TimeFreezer
 * it touches and pulls that object toward the bubble centre plus an offset. Trigger events arrive
 * through physicsProxy and are passed to FreezeTarget. Activate resets the freeze flag, plays the
 * spawn trigger, records the spawn time and starts ExplodeTimer. ExplodeTimer waits out Lifetime,
 * plays the explode trigger, ends the pull by clearing freezing, and deactivates once the explode
 * animation finishes. Radius must be set before Activate, because Activate reads it immediately.
 */
using System.Collections;
using Assets.Scripts.Coroutine.Returns;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Mechanics;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.HorseTags;
using Assets.Scripts.Utilities.MessageProxies;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.TimeBubble
{
    [RequireComponent(typeof(Animator))]
    public class TimeBubbleController : HorseBehaviour, Poolable
    {
        public string mecanimSpawn = "Spawn";
        public string mecanimExplode = "Explode";

        public HorseTag[] freezable;

        [Header("Freeze Points")]
        public float freezeLerpSpeed;
        public float freezeLerpDampening;
        public Vector3 freezeOffset;

        public float Radius { private get; set; }
        public float Lifetime { private get; set; }

        public PhysicsProxy physicsProxy;

        private Animator animator;
        private float spawnTime;
        private bool freezing;

        protected override void Awake()
        {
            animator = GetComponent<Animator>();

            // The handler is subscribed once in Awake, so repeated pool activations do not add
            // more handlers.
            physicsProxy.TriggerEnter += OnTriggerEnter;
        }

        private IEnumerator ExplodeTimer()
        {
            yield return new WaitForSeconds(Lifetime);
            animator.SetTrigger(mecanimExplode);
            freezing = false; //cancel any order to stop freezing so that the effects cant be replaced after activation

            yield return new WaitForAnimation(animator, mecanimExplode, null);
            Deactivate();
        }

        private void OnTriggerEnter(Collider other)
        {
            FreezeTarget(other.gameObject);
        }

        public void FreezeTarget(GameObject target)
        {
            if (!target.HasHorseTag(freezable))  //not targeted by freeze
                return;

            // Only one target is held per activation, and the flag stays set until ExplodeTimer
            // clears it or Activate resets it.
            if (freezing) //already freezing
                return;

            TimeFreezer timeFreezer = target.GetComponent<TimeFreezer>();

            if (timeFreezer == null) //no freezer to give effect to
                return;


            freezing = true;
            // The freeze lasts for the bubble's remaining life; for example, Lifetime 5 with
            // contact 2 seconds after spawn gives a 3 second freeze.
            float time = Lifetime - (Time.time - spawnTime);
            timeFreezer.Freeze(time);


            StartCoroutine(AnimateFreeze(target.transform, freezeOffset));
        }

        /// <summary>
        /// The target starts with an upward velocity. Each frame it accelerates toward the anchor
        /// in proportion to its distance and has its velocity damped toward zero, which gives a
        /// springy pull.
        /// </summary>
        private IEnumerator AnimateFreeze(Transform target, Vector3 offset)
        {
            Vector3 velocity = Vector3.up;
            while (freezing)
            {
                // The anchor is recomputed every frame, so it follows the bubble if the bubble
                // moves.
                Vector3 position = transform.position + offset;
                velocity += (position - target.position) * freezeLerpSpeed * Time.deltaTime;
                target.transform.position += velocity * Time.deltaTime;
                velocity = Vector3.Lerp(velocity, Vector3.zero, freezeLerpDampening * Time.deltaTime);
                yield return 0;
            }
        }

        #region POOLABLE

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        public void Activate()
        {
            // This resets the flag from any earlier use so that FreezeTarget accepts a new target
            // during this activation.
            freezing = false;

            gameObject.SetActive(true);
            animator.SetTrigger(mecanimSpawn);
            // The scale is uniform, so Radius 2 gives a scale of (2, 2, 2).
            transform.localScale = Vector3.one * Radius;

            // FreezeTarget subtracts the time elapsed since this point from Lifetime to get the
            // remaining freeze time.
            spawnTime = Time.time;
            this.StartCustomCoroutine(ExplodeTimer());
        }

        public bool IsActive()
        {
            return gameObject.activeInHierarchy;
        }

        public Transform GetTransform()
        {
            return transform;
        }

        #endregion
    }
}
