/*
 * Fires a cone blast that strikes the colliders passing a cone, line-of-sight and strikeability
 * test, then draws a fan of spray lines and particles. SpellStart creates the effect object and
 * its line buffer once. Each CastBegin restarts those effects, strikes targets, pads the target
 * offsets with random filler rays and writes them into the lines. Damage falls off through a curve
 * sampled at distance over range, and the strike offsets double as line end points so each hit
 * target gets a visible line.
 */
using Assets.Scripts.Application;
using Assets.Scripts.Effects;
using Assets.Scripts.Effects.MeshManipulation;
using Assets.Scripts.Effects.Post;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using Line = Assets.Scripts.Effects.MeshManipulation.Line;

namespace Assets.Scripts.Spells.SubSpells.Shotgun
{
    [MonoDoc("Strikes entities in a cone.")]
    public class Shotgun : SubSpell
    {
        public string fireTrigger = "Fire";

        [Header("Line Effect")]
        public GameObject effectsPrefab;
        public LayerMask effectsLayermask;

        [Space(15)]
        public AnimationCurve damageOverDistance;

        [Tooltip("Pulls the cone back from the origin, effectively making the cone start with a wider area. This allows the player to hit close objects more easilly")]
        public float coneOffset = -1f;

        public float cameraShake;
        public int particleCount;
        public float screenFlash;

        [Header("Lines")]
        public int maxLines;
        public float startWidth;
        public float endWidth;
        public float randomness;

        private GameObject effects;
        private Animator sprayAnimator;
        private LineGenerator sprayLines;
        private ParticleSystem[] particles;

        public override void SpellStart()
        {
            base.SpellStart();

            //Create effects
            effects = effectsPrefab.CreateInstance();
            sprayAnimator = effects.GetComponent<Animator>();
            sprayLines = effects.GetComponent<LineGenerator>();
            particles = effects.GetComponentsInChildren<ParticleSystem>();

            //Create lines
            sprayLines.lines = new Line[maxLines];
            for (var i = 0; i < sprayLines.lines.Length; i++)
            {
                sprayLines.lines[i] = new Line();
            }
            effects.transform.SetParent(GlobalParent.GetSubParent("Shotgun Effects"));
            effects.SetActive(false);
        }

        protected override bool CastBegin()
        {
            base.CastBegin();

            // Turning the effects off and on restarts them even when the previous shot's object is
            // still active.
            effects.SetActive(false);
            effects.SetActive(true);

            Dependencies.Events.Flash();

            // Offsets come back unnormalized, so each line ends on the struck collider's pivot.
            List<Vector3> sprayVectors = StrikeCollidersInCone(Position, RawDirection.normalized);
            sprayVectors = CalculateAdditionalSprayLines(Position, sprayVectors);
            SetSprayLines(Position, sprayVectors);

            sprayAnimator.SetTrigger(fireTrigger);
            Dependencies.CameraShake.Shake(Position, cameraShake);

            GlobalRequirements.Instance.mainCamera.GetComponent<CameraFlash>().Flash(screenFlash);
            return true;
        }

        #region Collider Culling

        private bool ShotgunShouldHitCollider(Collider collider)
        {
            Vector3 origin = Position;
            Vector3 direction = RawDirection.normalized;

            Debug.DrawLine(origin, collider.transform.position, Color.green, 2f);

            // With the default coneOffset of -1 the apex sits one unit behind the muzzle: a
            // collider one unit straight to the side is 90° off from the muzzle but 45° from the
            // apex, so near targets pass more easily.
            Vector3 sprayOrigin = origin + direction * coneOffset;
            Debug.DrawLine(origin, sprayOrigin, Color.yellow, 2f);

            Vector3 delta = collider.transform.position - origin;
            Vector3 deltaDirection = delta.normalized;

            float angle = Mathf.Acos(Vector3.Dot((collider.transform.position - sprayOrigin).normalized, direction)) * Mathf.Rad2Deg;

            // accuracyAngle.x acts as the cone's half-angle in degrees.
            if (angle > properties.accuracyAngle.x)
            {
                return false;
            }

            //Can the weapon see the entity
            if (!Physics.Raycast(origin, deltaDirection, out RaycastHit hit, properties.range, properties.layerMask))
            {
                return false;
            }

            //Can the weapon see the entity
            if (hit.collider != collider)
            {
                //Do they share the same entity
                var otherHitbox = collider.GetComponent<CharacterHitBox>();

                // The ray struck something else first; that only counts if both colliders are
                // hitboxes of one entity, such as a limb hitbox in front of the torso hitbox.
                if (otherHitbox == null)
                {
                    return false;
                }

                var hitboxEntity = hit.collider.GetComponent<CharacterHitBox>();
                if (hitboxEntity == null)
                {
                    return false;
                }

                if (hitboxEntity.GetEntity() != otherHitbox.GetEntity())
                {
                    return false;
                }
            }

            if (!CanStrikeObject.Invoke(collider))
            {
                return false;
            }

            return true;
        }

        private List<Vector3> StrikeCollidersInCone(Vector3 position, Vector3 direction)
        {
            var sprayVectors = new List<Vector3>();

            // Broad phase takes everything in range on the layer mask; the cone and visibility
            // tests then run through CullRedundantColliders with ShotgunShouldHitCollider.
            Collider[] colliders = Physics.OverlapSphere(position, properties.range, properties.layerMask);
            colliders = GameObjectUtilities.CullRedundantColliders(colliders, ShotgunShouldHitCollider);

            foreach (Collider collider in colliders)
            {
                Vector3 delta = collider.transform.position - position;
                Vector3 deltaDirection = delta.normalized;

                //Closest distance to lob the particle at.
                Vector3 pointOnCollider = collider.ClosestPointOnBounds(position);

                // Distance as a fraction of range picks the curve point: a target 6 units away
                // with range 12 samples the curve at 0.5.
                float damageMultiplier = damageOverDistance.Evaluate(delta.magnitude / properties.range);

                // Strikes at the bounds point nearest the muzzle, along the unit direction toward
                // the collider's pivot.
                SubSpellStrikeEntity(collider, pointOnCollider, deltaDirection, damageMultiplier);

                sprayVectors.Add(delta);
            }
            return sprayVectors;
        }

        #endregion

        #region Spray the line

        private List<Vector3> CalculateAdditionalSprayLines(Vector3 position, List<Vector3> sprayVectors)
        {
            // With more hits than lines only the first maxLines offsets are kept for drawing;
            // every hit was already struck above.
            if (sprayVectors.Count > maxLines)
            {
                sprayVectors = sprayVectors.GetRange(0, maxLines);
            }

            // Filler rays pad the list until it holds maxLines + 1 entries; SetSprayLines reads
            // only the first maxLines.
            while (sprayVectors.Count <= maxLines)
            {
                Vector3 direction = Direction;
                // Each filler gets a random length between 30% and 100% of range, e.g. 3 to 10 for
                // range 10, and stops early at any effectsLayermask surface.
                float range = Random.Range(properties.range * 0.3f, properties.range * 1.0f);

                if (Physics.Raycast(position, direction, out var hit, range, effectsLayermask))
                {
                    direction = hit.point - position;
                }
                else
                {
                    direction *= range;
                }

                sprayVectors.Add(direction);
            }
            return sprayVectors;
        }

        private void SetSprayLines(Vector3 position, List<Vector3> sprayVectors)
        {
            sprayLines.transform.position = position;
            for (var i = 0; i < sprayLines.lines.Length; i++)
            {
                Vector3 point = position + sprayVectors[i];
                var line = sprayLines.lines[i];

                line.startPosition = position;
                line.endPosition = point;

                // One offset shifts both ends, so the taper is kept: widths 0.2 and 0.05 with an
                // offset of -0.03 become 0.17 and 0.02.
                float randomWidth = Random.Range(-randomness, randomness);

                line.startWidth = startWidth + randomWidth;
                line.endWidth = endWidth + randomWidth;

                ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
                {
                    position = point
                };

                foreach (var particle in particles)
                {
                    // Each particle system emits particleCount particles at every line end, so one
                    // shot emits lines × systems × particleCount particles.
                    particle.Emit(emitParams, particleCount);
                }
            }
            // Called once, after every line's fields are set.
            sprayLines.Recalculate();
        }

        #endregion

        public override void Destroy()
        {
            base.Destroy();
            Object.Destroy(effects);
        }

        protected override object GetEditorPropertyFilter()
        {
            return new {
                properties.range, properties.damage, properties.damageTypes, properties.layerMask, properties.knockback
                };
        }
    }
}
