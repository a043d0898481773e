/*
 * Pushes its own transform away from nearby colliders each frame. The push from each collider
 * grows as it nears the centre and is zero at the radius. The summed push is scaled by the
 * strength vector and frame time. The overlap sphere is centred on the position plus the offset
 * field, but distances are measured from the unshifted position.
 */
using System.Linq;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.CharacterPhysics
{
    [DisallowMultipleComponent]
    public class Repeller : HorseBehaviour
    {
        [SerializeField] private LayerMask layerMask;
        [SerializeField] private Vector3 strength;
        [SerializeField] private float radius;
        [SerializeField] private Vector3 offset;
        [SerializeField] private Collider ignoreCollider = null;

        private float radiusSq;

        private void Start()
        {
            // Cached once in Start, so later radius changes are ignored.
            radiusSq = Mathf.Pow(radius, 2);
        }

        private void Update()
        {
            Collider[] colliders =
                Physics.OverlapSphere(transform.position + offset, radius, layerMask)
                    .Where(c => c != ignoreCollider).ToArray();

            if (!colliders.Any())
            {
                return;
            }

            Vector3 totalForce = Vector3.zero;
            foreach (Collider c in colliders)
            {
                // This local shadows the offset field and points from this object toward the
                // collider.
                Vector3 offset = c.transform.position - transform.position;
                float sqrMag = offset.sqrMagnitude;

                // Skips near-coincident colliders, which would divide by nearly zero, and those
                // beyond the radius measured from the unshifted position.
                if (sqrMag <= 0.001f || sqrMag > radiusSq)
                {
                    continue;
                }

                // Equals radiusSq over sqrMag; with radius 2 and distance 1 it is 4, so the push
                // is the offset reversed times 3, and at distance 2 it is 1, giving no push.
                float multiplicative = 1f/(sqrMag/radiusSq);
                totalForce += -offset * (multiplicative - 1);
            }

            transform.position += totalForce.MultiplyValues(strength) * Time.deltaTime;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(transform.position + offset, radius);
        }
    }
}
