/*
 * Moves one pooled projectile, finds hits along the path it covered each frame, and ends it on a
 * hit, when it passes its range, or when EndEarly or Strike is called from outside. The owning
 * spell assigns Properties and the callbacks before use. Each frame, Update calls Move, which
 * subclasses can override, then sweeps a sphere against Properties.layerMask and a plain ray
 * against thinMask, and accepts a hit only if CanStrike allows it. Every ending runs EndStrike,
 * which hands the trail to Surrogator so it can finish fading, then deactivates the projectile.
 * Activate resets the origin and previous position, so range and sweeps restart at the spawn
 * point.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Pool;
using System;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Projectile
{
    
    public class ProjectileController : HorseBehaviour, Poolable
    {
        public delegate void StrikeAction(Collider victim, Vector3 position, Vector3 direction);

        [SerializeField] private float radius = .5f;
        [SerializeField] private bool clearParticles;
        [SerializeField] private float extraDeathTime;

        [SerializeField] private GameObject trailOverride;
        [SerializeField] private LayerMask thinMask;

        /// <summary>
        /// The getter is protected so subclasses can read speed and other values in Move.
        /// </summary>
        public GenericSpellProperties Properties { protected get; set; }
        public SubSpell.CanStrikeAction CanStrike { private get; set; }
        public StrikeAction StrikeObject { private get; set; }
        public Action<Vector3, Vector3> Expire { private get; set; }
        public Action<Vector3, Vector3> CastChild { private get; set; }

        private Vector3 origin;
        private Vector3 previousPos;
        private float rangeSquared;

        private ParticleSystem[] particles;
        private TrailRenderer trail;

        private void Start()
        {
            previousPos = transform.position;
            origin = transform.position;

            particles = GetComponentsInChildren<ParticleSystem>();
            trail = GetComponentInChildren<TrailRenderer>();

            // The squared range is computed only in Start, which runs once per object, so a pooled
            // projectile keeps the range it first started with.
            if (Properties != null)
            {
                rangeSquared = Mathf.Pow(Properties.range, 2);
            }
        }

        private void Update()
        {
            Move();

            // dV is this frame's movement; sweeping along it catches colliders that a fast
            // projectile would otherwise jump past.
            Vector3 dV = transform.position - previousPos;
            Debug.DrawRay(previousPos, dV, Color.red, 1);
            // A hit that CanStrike rejects falls through to the ray test below and then to the
            // range check.
            if (Physics.SphereCast(previousPos, radius, dV, out RaycastHit hit, dV.magnitude, Properties.layerMask))
            {
                if (CanStrike == null || CanStrike(hit.collider))
                {
                    Hit(hit);
                    return;
                }                
            }

            if (Physics.Raycast(previousPos, dV, out hit, dV.magnitude, thinMask))
            {
                if (CanStrike == null || CanStrike(hit.collider))
                {
                    Hit(hit);
                    return;
                }
            }

            // Squared lengths avoid a square root; for example, range 30 gives 900, and the
            // projectile ends once it is 30 units in a straight line from its origin.
            if ( (origin - transform.position).sqrMagnitude >= rangeSquared)
            {
                EndEarly();
                return;
            }

            // The previous position is only advanced while the projectile keeps flying.
            previousPos = transform.position;
        }

        private void Hit(RaycastHit hit)
        {
            if (StrikeObject != null) StrikeObject(hit.collider, hit.point, transform.forward);
            // The child spawns 0.4 units off the surface along the normal, heading in the
            // reflected direction, so it starts outside the hit collider.
            if (CastChild != null) CastChild(hit.point + hit.normal * .4f, GameMath.Reflect(transform.forward, hit.normal));

            EndStrike();
        }

        public void EndEarly()
        {
            if (Expire != null) Expire(transform.position, transform.forward);
            // On expiry, the child spawns 2.5 units behind the projectile's current position and
            // continues forward.
            if (CastChild != null) CastChild(transform.position - transform.forward * 2.5f, transform.forward);

            EndStrike();
        }

        protected virtual void Move()
        {
            transform.position += transform.forward * Properties.speed * Time.deltaTime;
        }

        public void Strike(Collider target)
        {
            // Unlike Update, this path calls CanStrike, StrikeObject and CastChild without null
            // checks, so all three must be assigned.
            if (!CanStrike(target))
            {
                return;
            }

            StrikeObject(target, transform.position, transform.forward);
            CastChild(transform.position, transform.forward);            

            EndStrike();
        }

        private void EndStrike()
        {
            // Keeps the trail alive long enough to fade; for example, at time 10 with trail.time
            // 0.5 and extraDeathTime 0.2, it is done at 10.7.
            float doneTime = Time.time + (trail != null ? trail.time : 0) + extraDeathTime;

            SurrogateTuple tuple = new SurrogateTuple
            {
                DoneCheck = () => Time.time > doneTime,
                Done = t =>
                {
                    // If the projectile object has been destroyed meanwhile, the trail has no
                    // parent to return to, so it is destroyed as well.
                    if (this == null || gameObject == null)
                    {
                        Destroy(t.Target);
                        return;
                    }

                    if (t == null || t.Target == null || t.Target.transform == null) return;

                    // The trail is returned under the projectile at zero local position, ready for
                    // the next activation.
                    t.Target.transform.parent = transform;
                    t.Target.transform.localPosition = Vector3.zero;
                },
                Target = trailOverride == null ? (trail == null ? null : trail.gameObject) : trailOverride
            };

            // The trail is chosen as trailOverride first, then the child TrailRenderer's object;
            // with neither, no surrogate is requested.
            if (tuple.Target != null) Surrogator.Instance.GiveSurrogate(tuple);

            Deactivate();
        }

        public bool IsActive()
        {
            return gameObject.activeInHierarchy;
        }

        public Transform GetTransform()
        {
            return transform;
        }

        public virtual void Deactivate()
        {
            gameObject.SetActive(false);

            // The particle array is filled in Start, so it stays null if the projectile is
            // deactivated before it ever started.
            if (clearParticles && particles != null)
            {
                foreach (ParticleSystem system in particles)
                {
                    system.Clear();
                }
            }
        }

        public virtual void Activate()
        {
            previousPos = transform.position;
            origin = transform.position;

            gameObject.SetActive(true);
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, radius);
        }

    }
}
