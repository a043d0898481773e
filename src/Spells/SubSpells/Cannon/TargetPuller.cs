/*
 * Bends a moving object's heading toward a nearby target. A coroutine started on enable picks a
 * target every checkFrequency seconds, and Update turns the subclass's Velocity toward that target
 * each frame at a capped angular rate. Subclasses decide what Velocity means, such as a Rigidbody
 * velocity or a transform's forward axis. LayerMask limits the search to chosen layers, and filter
 * limits it to chosen characters.
 */
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Cannon
{
    public abstract class TargetPuller: HorseBehaviour
    {
        public LayerMask LayerMask { private get; set; }

        [SerializeField] private float findRadius;
        /// <summary>
        /// This is the minimum alignment between the heading and the direction to a candidate.
        /// Candidates whose dot product is at or below it are ignored; for example, 0.5 accepts
        /// only candidates within about 60° of the heading.
        /// </summary>
        [SerializeField] private float findDot;

        [SerializeField] private float targetPullDegreesPerSecond;
        [SerializeField] private float checkFrequency;

        [SerializeField] private bool ignoreVerticalVelocity;

        [SerializeField] private CharacterFilter filter;

        private Transform currentTarget;

        protected abstract Vector3 Velocity { get; set; }

        private void OnEnable()
        {
            StartCoroutine(UpdateTargetLoop());
        }

        private IEnumerator UpdateTargetLoop()
        {
            // The loop ends once the component is inactive, and OnEnable starts a fresh one, so a
            // pooled object re-targets on each reuse.
            while (isActiveAndEnabled)
            {
                currentTarget = FindTarget();                
                yield return new WaitForSeconds(checkFrequency);
            }
        }

        private Transform FindTarget()
        {
            var overlaps = Physics.OverlapSphere(transform.position, findRadius, LayerMask);
            Collider closestCollider = null;
            // Because closestDot starts at findDot, findDot works as a threshold, and the
            // best-aligned candidate wins rather than the nearest one.
            float closestDot = findDot;
            
            foreach (var col in overlaps)
            {
                if (filter.Matches(col))
                {
                    Vector3 to = (col.transform.position - transform.position).normalized;
                    Vector3 from = Velocity.normalized;


                    if (ignoreVerticalVelocity)
                    {
                        // After flattening, the vectors are not renormalized, so the dot product
                        // is also scaled by their horizontal lengths.
                        to = to.SetY(0);
                        from = from.SetY(0);
                    }

                    float dot = Vector3.Dot(from, to);


                    if (dot > closestDot)
                    {
                        closestDot = dot;
                        closestCollider = col;
                    }
                }
               
            }

            if (closestCollider == null)
            {
                return null;
            }

            return closestCollider.transform;
        }

        private void Update()
        {
            // With no target, the velocity is left untouched and the object flies straight.
            if (currentTarget == null)
            {
                return;
            }

            Vector3 toTarget = (currentTarget.position - transform.position).normalized;
            float currentY = Velocity.y;

            // A maxMagnitudeDelta of 0 keeps the speed unchanged, so only the direction turns; for
            // example, 90°/s at 60 fps turns the heading 1.5° per frame.
            Vector3 result = Vector3.RotateTowards(Velocity, toTarget, targetPullDegreesPerSecond * Mathf.Deg2Rad * Time.deltaTime, 0);

            if (ignoreVerticalVelocity)
            {
                // The original vertical speed is restored, so only the horizontal heading bends.
                result = result.SetY(currentY);
            }

            Velocity = result;
        }
    }
}
