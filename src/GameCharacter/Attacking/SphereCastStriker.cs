/*
 * Sweeps a sphere each frame from the previous frame's position to the current one and strikes the
 * nearest hit box that accepts the strike. A successful strike starts a hit delay on this striker
 * and on every SphereCastStriker under the optional co-strikers root, so linked strikers pause
 * together. The previous position advances every frame, even while the delay runs, so the sweep
 * never spans the paused interval. The radius comes from a stat unless an override is set.
 */
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.StatLoading;
using UnityEngine;
using System.Linq;

namespace Assets.Scripts.GameCharacter.Attacking
{
    public class SphereCastStriker : HorseBehaviour
    {
        public StrikeInfoDefinition strike;
        public Stat sphereCastRadiusStat;
        public float hitDelay;
        public Vector3 offset;
        public bool overrideRadius;
        public float overridenRadius;
        public Stats stats;
        [Tooltip("If other strikers should share a common hit delay, select their root object (which should include this one)")]
        public Transform coStrikersRoot;

        public UnityEngine.Events.UnityEvent onStrike;
        
        private float sphereCastRadius;
        private float hitDelayRemaining;
        /// <summary>
        /// The offset is added in world space, so it does not rotate with the object.
        /// </summary>
        private Vector3 Position => transform.position + offset;
        private Vector3 previousPosition;
        private SphereCastStriker[] coStrikers;

        private void Start()
        {
            if (overrideRadius)
            {
                sphereCastRadius = overridenRadius;
            }
            else
            {
                sphereCastRadius = stats.Get(sphereCastRadiusStat);
            }
            // The array is gathered once in Start and includes this striker whenever it sits under
            // the root.
            if(coStrikersRoot != null) coStrikers = coStrikersRoot.GetComponentsInChildren<SphereCastStriker>();
            else coStrikers = new SphereCastStriker[]{  };
        }

        private void OnEnable()
        {
            // Resets the sweep origin on enable so the first sweep does not stretch from a stale
            // position.
            previousPosition = Position;
            hitDelayRemaining = 0f;
        }

        private void Update()
        {
            // Captured before previousPosition is overwritten; it is both the sweep direction and
            // its length.
            var trueDisplacement = Position - previousPosition;
            var sweepStart = previousPosition;
            previousPosition = Position;
            // While the delay runs, frames only count down; a negative remainder after the last
            // decrement lets striking resume on the next frame.
            if (hitDelayRemaining > 0f)
            {
                hitDelayRemaining -= Time.deltaTime;
                return;
            }

            // No layer mask; hits are taken nearest first along the sweep, so the first contact is
            // struck.
            foreach (var hit in Physics.SphereCastAll(sweepStart, sphereCastRadius, trueDisplacement, trueDisplacement.magnitude).OrderBy(
                         h => 
                             h.distance
                         )
                    )
            {
                CharacterHitBox target = hit.collider.GetComponent<CharacterHitBox>();
                if (target == null) continue;
                // Unity reports a zero point for colliders already overlapping the sphere at the
                // sweep start, so a point this close to the origin falls back to the collider's
                // position.
                Vector3 hitPoint = hit.point.magnitude < 0.01 ? hit.collider.transform.position : hit.point;
                StrikeInfo strike = this.strike.CreateStrike(stats, hitPoint, trueDisplacement, 1f);
                // A strike the target rejects does not stop the loop; the next hit along the sweep
                // is tried.
                if (target.Strike(strike))
                {
                    onStrike.Invoke();
                    hitDelayRemaining = hitDelay;
                    foreach (var coStriker in coStrikers)
                    {
                        // Sets the shared delay on every co-striker, this one included when it is
                        // under the root.
                        coStriker.hitDelayRemaining = hitDelay;
                    }
                    return;
                }
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawWireSphere(previousPosition, sphereCastRadius);
            if (overrideRadius) Gizmos.DrawWireSphere(Position, overridenRadius);
        }
    }
}
