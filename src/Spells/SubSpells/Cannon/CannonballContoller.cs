/*
 * Launch sets the ball's velocity and resets its clock and bounce count. FixedUpdate explodes it
 * on timeout, or when a strikable hitbox is within DetectionRadius. Collisions either explode it
 * or count a bounce and reflect it. Explode deactivates the ball first, then passes OnExplode the
 * ball's position and travel direction.
 */
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Pool;
using System;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Cannon
{
    /// <summary>
    /// Pooled cannon ball: bounces off the world up to MaxBounces times and explodes on a strikable
    /// character (touched or within DetectionRadius), on the bounce after the last, or after maxTime.
    /// </summary>
    public class CannonballContoller : HorseBehaviour, Poolable
    {
        /// <summary>
        /// Seconds after Launch before the ball explodes on its own, compared against Time.time
        /// each physics step.
        /// </summary>
        public float maxTime;

        /// <summary>
        /// Optional filter; when null, any collider with a CharacterHitBox counts as a target.
        /// </summary>
        public SubSpell.CanStrikeAction CanStrike { private get; set; }
        public Action<Vector3, Vector3> OnExplode { private get; set; }
        /// <summary>
        /// Counted before comparing: with 2, the first two non-target collisions bounce and the
        /// third explodes.
        /// </summary>
        public int MaxBounces { private get; set; }
        public float DetectionRadius { private get; set; }

        [CompRef] private Rigidbody body;

        private float launchTime;
        private int bounces;

        public void Launch(Vector3 force)
        {
            body.velocity = force;
            // The clock and bounce count reset only here, so a ball taken from the pool starts
            // fresh only once Launch is called.
            launchTime = Time.time;
            bounces = 0;
        }

        private void FixedUpdate()
        {
            if (Time.time - launchTime >= maxTime)
            {
                Explode();
                return;
            }

            // Checked every physics step, so a target inside DetectionRadius sets the ball off
            // without touching it.
            foreach (Collider col in Physics.OverlapSphere(transform.position, DetectionRadius))
            {
                if (IsTarget(col))
                {
                    Explode();
                    return;
                }
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Skips collisions once the ball has been deactivated, so it cannot explode twice.
            if (!gameObject.activeSelf)
            {
                return;
            }

            // On a target hit the || skips the increment, so the hit counts as no bounce.
            if (IsTarget(collision.collider) || ++bounces > MaxBounces)
            {
                Explode();
                return;
            }

            // Reflects only while still heading into the surface, so a solver's own bounce is kept.
            if (collision.contacts.Length > 0)
            {
                Vector3 normal = collision.contacts[0].normal;
                if (Vector3.Dot(body.velocity, normal) < 0)
                {
                    body.velocity = Vector3.Reflect(body.velocity, normal);
                }
            }
        }

        private bool IsTarget(Collider col)
        {
            return col != null && col.GetComponent<CharacterHitBox>() != null && (CanStrike == null || CanStrike(col));
        }

        private void Explode()
        {
            // Falls back to transform.forward when the ball is at rest, since a zero velocity has
            // no direction.
            Vector3 direction = body.velocity.sqrMagnitude > 0 ? body.velocity.normalized : transform.forward;
            Deactivate();
            // The position is read after deactivation; the transform still holds where the ball
            // was.
            OnExplode?.Invoke(transform.position, direction);
        }

        public void Activate()
        {
            gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        public bool IsActive()
        {
            return gameObject.activeSelf;
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
