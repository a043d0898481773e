using Assets.Scripts.Application;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Pool;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Effects
{
    /// <summary>
    /// One-shot effect (animation plus particles) that restarts each time it is played, from a pool
    /// at the loaded pose or by Trigger at a point. It stays in use for duration seconds and while
    /// any of its particles live.
    /// </summary>
    public class AnimationEffects : HorseBehaviour, Poolable
    {
        [Tooltip("Seconds the effect counts as playing even without live particles")]
        public float duration;

        private ParticleSystem[] particles;
        private float playTime = float.NegativeInfinity;

        protected override void Awake()
        {
            base.Awake();
            particles = GetComponentsInChildren<ParticleSystem>(true);
            // Hidden until first played.
            if (playTime < 0)
            {
                gameObject.SetActive(false);
            }
        }

        public void Trigger(Vector3 position)
        {
            transform.position = position;
            Activate();
        }

        public void AddToEffectParent()
        {
            transform.SetParent(GlobalParent.GetSubParent("Effects"));
        }

        public void Activate()
        {
            playTime = Time.time;
            // Re-enabling restarts the animator; the particles restart from empty.
            gameObject.SetActive(false);
            gameObject.SetActive(true);
            foreach (ParticleSystem system in particles)
            {
                system.Clear();
                system.Play();
            }
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        public bool IsActive()
        {
            return gameObject.activeSelf && (Time.time < playTime + duration || particles.Any(p => p.IsAlive()));
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
