/*
 * Strikes character hit boxes inside a forward cone. It gathers colliders within a stat-driven
 * range, keeps those whose direction from this object is close enough to its forward axis, and
 * checks line of sight with a raycast. It then scales each strike by a falloff curve over the
 * fraction of range covered.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.StatLoading;
using Assets.Scripts.GameCharacter.Vitals;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Attacking
{
    public class ConeStriker : HorseBehaviour
    {
        public LayerMask layerMask;
        public Stat rangeStat;
        /// <summary>
        /// Minimum dot product between forward and the direction to a target; 0.8 keeps targets
        /// within about 37 degrees of forward.
        /// </summary>
        public float spreadDot = 0.8f;
        public AnimationCurve falloff;
        public StrikeInfoDefinition strikeInfo;
        public Stats stats;
        public UnityEngine.Events.UnityEvent onStrike;

        private StatValue range;

        private void Start()
        {
            range = stats.Get(rangeStat);
        }

        public void StrikeForward()
        {
            Vector3 position = transform.position;
            Vector3 forward = transform.forward;

            foreach (Collider potential in Physics.OverlapSphere(position, range, layerMask))
            {
                // Measured to the collider's transform position, not its nearest surface point.
                Vector3 offset = potential.transform.position - position;
                Vector3 direction = offset.normalized;
                if (Vector3.Dot(direction, forward) < spreadDot)
                {
                    continue;
                }

                if (Physics.Raycast(position, direction, out RaycastHit hit, range, layerMask))
                {
                    // The ray's first hit must be this same collider; anything else in the mask in
                    // front of it blocks the strike.
                    if (hit.collider != potential)
                    {
                        continue;
                    }

                    CharacterHitBox target = potential.GetComponent<CharacterHitBox>();
                    if (target != null)
                    {
                        StrikeInfo strike = strikeInfo.CreateStrike(stats, hit.point, forward,
                            falloff.Evaluate(offset.magnitude / range));
                        target.Strike(strike);
                    }
                }
            }
            // Invoked once per call, whether or not anything was struck.
            onStrike.Invoke();
        }
    }
}
