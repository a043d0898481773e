using System.Linq;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.Utilities.Behaviours.Particles
{
    /// <summary>
    /// One instance of a particle prefab as a pool item: loading plays it, and it is in use while
    /// any of its particles live.
    /// </summary>
    public class ParticleHolder : Poolable
    {
        private readonly GameObject instance;
        private readonly ParticleSystem[] systems;

        public ParticleHolder(GameObject prefab)
        {
            instance = Object.Instantiate(prefab);
            systems = instance.GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Activate()
        {
            instance.SetActive(true);
            foreach (ParticleSystem system in systems)
            {
                system.Play(false);
            }
        }

        public void Deactivate()
        {
            foreach (ParticleSystem system in systems)
            {
                system.Stop(false);
            }
            instance.SetActive(false);
        }

        public bool IsActive()
        {
            return instance != null && instance.activeSelf && systems.Any(s => s.IsAlive(false));
        }

        public Transform GetTransform()
        {
            return instance.transform;
        }
    }
}
