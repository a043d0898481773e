/*
 * Swaps an object's intact look for a fractured copy from a pool when it is struck, and fires a
 * particle effect just past the impact point. Start calls ResetFracture, so the object begins
 * intact with particles hidden. Trigger hides normalObject and asks fracturePool for a fractured
 * copy placed at this transform and pushed from the strike point. It keeps the returned copy so a
 * later ResetFracture can deactivate it.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.GameCharacter.Vitals;
using UnityEngine;

namespace Assets.Scripts.Environment.Fracture
{
    [MonoDoc("Fractures an object when its entity component is destroyed")]
    [RequireComponent(typeof(Character))]
    public class Fracture : HorseBehaviour
    {
        [Tooltip("Child transform with the normal intented look of this object")]
        public GameObject normalObject;
        public FracturePool fracturePool;
        public GameObject particles;

        [Tooltip("Distance forward from the impact to fire particles")]
        public float particleEmitDistance = 1f;
        public float force = 10f;

        /// <summary>
        /// Latest copy handed back by the pool. It stays null until the first Trigger, which is why
        /// ResetFracture checks it before deactivating.
        /// </summary>
        private FracturedObject fracturedObject;

        public void ResetFracture()
        {
            particles.SetActive(false);
            normalObject.SetActive(true);
            if (fracturedObject != null) fracturedObject.Deactivate();
        }

        void Start()
        {
            ResetFracture();
        }

        public void Trigger(StrikeInfo evt)
        {
            Vector3 point = evt.Point;
            Vector3 direction = evt.Direction;

            normalObject.SetActive(false);
            // The vector passed on is the strike direction normalized and then scaled by force, so
            // its size ignores how long the direction was: (0,0,5) with force 10 gives (0,0,10).
            fracturedObject = fracturePool.FractureAt(transform.position, transform.rotation, 
                point, direction.normalized * force);

            FireParticles(point, direction);
        }

        private void FireParticles(Vector3 position, Vector3 direction)
        {
            particles.transform.forward = direction;
            // The emitter sits particleEmitDistance along the strike direction from the impact:
            // impact (0,0,0), direction (0,0,4) and distance 1 give (0,0,1).
            particles.transform.position = (position + (direction.normalized * particleEmitDistance));
            particles.SetActive(true);
        }
    }
}
