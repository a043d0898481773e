/*
 * Moves the caster to a ground point along its aim while an atomizer effect dissolves its body,
 * then reveals it with area damage and a ring of child casts. CastBegin refuses while a teleport
 * runs, when the caster hasn't touched ground since the last one and isn't on walkable ground, or
 * while its velocity is limited. Otherwise it picks the destination, disables movement behaviours,
 * hides the tagged renderers and starts TeleportCharacter. The warp's early callback,
 * ShowCharacter, handles the reveal and damage; TeleportCharacter re-enables the behaviours and
 * clears the teleporting flag when the move ends.
 */
using Assets.Scripts.Effects;
using Assets.Scripts.Effects.Atomizer;
using Assets.Scripts.Effects.Atomizer.ParticleEffects;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Melee;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.Inspector;
using Assets.Scripts.Player.Movement;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.HorseTags;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells.Teleport
{
    public class Teleport : SubSpell
    {
        [Header("Prefabs")]
        public GameObject effectBasePrefab;
        public GameObject animationEffectsPrefab;

        [Header("Warp Effect Settings")]
        public Vector3 particleOffset;
        public Vector3 characterOffset;
        public VacuumWarp vacuumWarpData;
        public float characterMoveDelay;

        public float maxAngle = 35f;
        public AnimationCurve damageOverDistance = AnimationCurve.Linear(0, 1, 1, 0);
        [Space(15)]
        public float damageRadius;
        public float surfaceOffset = 1f;
        public ClipTuple arriveAudio;
        public float cameraShake;
        public HorseTag atomizableTag;

        public float heightRangeMultiplier;
        public int vertexRate;
        public LayerMask damageMask;

        [Tooltip("If the player is melee attacking during the teleport, transition into this special melee attack")]
        public MeleeAttackProperties meleeAttack;

        private IEnumerable<Renderer> characterRenderers;
        private AnimationEffects animationEffects;
        private List<Behaviour> enableOnComplete;

        private bool teleporting;

        /// <summary>
        /// Only these component types are paused during the move; DisableBehaviours records which
        /// of them were actually on.
        /// </summary>
        private static readonly Type[] disableDuringTeleport = new Type[]
        {
            typeof(CharacterMover),
            typeof(PlayerLocomotion),
            typeof(AdjustAudioToMovement)
        };

        #region Ground Check

        private FlatGroundTester groundTester;
        private bool touchedGround;

        #endregion

        public override void SpellStart()
        {
            base.SpellStart();
            enableOnComplete = new List<Behaviour>();
            // Where is deferred: the renderer array is fetched once here, but the null and tag
            // checks rerun each time the sequence is enumerated.
            characterRenderers = Dependencies.CharacterBase.GetComponentsInChildren<Renderer>().Where(r => r != null && r.gameObject.HasHorseTag(atomizableTag));

            //Create anim/effect system
            animationEffects = animationEffectsPrefab.CreateInstance<AnimationEffects>(false);
            animationEffects.AddToEffectParent();

            //Start ground check
            groundTester = Dependencies.Character.GetComponent<FlatGroundTester>();
            // Latches true on landing and is cleared by each cast, so a cast made off walkable
            // ground needs a landing since the last teleport.
            groundTester.OnTouchedGround += () => { touchedGround = true; };
        }

        protected override bool CastBegin()
        {
            if (teleporting)
            {
                return false;
            }

            if (!touchedGround && !groundTester.OnWalkable)
            {
                return false;
            }

            PhysicalEffects effects = Dependencies.Character.GetComponent<PhysicalEffects>();
            if (effects.VelocityIsLimited())
            {
                return false;
            }

            // Every refusal above returns before any state changes; from here on the cast always
            // proceeds.
            touchedGround = false;

            Vector3 point = AttemptGroundHit(Position, Direction, heightRangeMultiplier, maxAngle) + particleOffset;

            teleporting = true;
            base.CastBegin();

            //Reenable melee so the player can smoothly transition out of a melee attack
            MeleeSystem meleeSystem = Dependencies.Character.GetComponent<MeleeSystem>();
            // An open combo is carried into meleeAttack rather than cut off by the teleport.
            if (meleeSystem.ComboOpen)
            {
                meleeSystem.StartAttackSequence(meleeAttack, true);
            }

            DisableBehaviours();
            Dependencies.Events.Flash();
            Debug.DrawRay(point, Vector3.up, Color.red, 10f);

            // Instantiate clones the warp asset, so the per-cast point, speed and callback are
            // written to the copy.
            VacuumWarp warp = Instantiate(vacuumWarpData);
            warp.vacuumPoint = point;
            warp.moveSpeed = properties.speed;
            warp.EarlyCallback = ShowCharacter;
            AtomizerEffect chainedEffect = GetBaseEffect().Chain(warp);

            Effects.Atomizer.Atomizer.Atomize(Dependencies.Character, chainedEffect, null, point, vertexRate);

            foreach (Renderer renderer in characterRenderers)
            {
                renderer.enabled = false;
            }

            Dependencies.CoroutineStarter.StartCoroutine(TeleportCharacter(point));

            return true;
        }

        protected Vector3 AttemptGroundHit(Vector3 position, Vector3 direction, float heightRangeMultiplier, float maxAngle)
        {
            RaycastHit hit;
            Vector3 endPoint;
            if (Physics.Raycast(position, direction, out hit, properties.range, properties.layerMask))
            {
                // A dot above 0.5 means the surface is tilted less than 60° from flat.
                if (Vector3.Dot(hit.normal, Vector3.up) > 0.5f)
                {
                    // The direct hit is clamped relative to the character's position, the sampled
                    // one below relative to the ray start.
                    hit = ConstrainHeightRange(hit, Dependencies.Character.transform.position, heightRangeMultiplier * properties.range);
                    Debug.DrawLine(position, hit.point, Color.red, 10f);
                    return hit.point;
                }
                endPoint = hit.point;
            }
            else
            {
                endPoint = position + direction.normalized * properties.range;
            }

            Vector3 origin = position;
            int divisions = 8;
            int waitDivisions = 1;
            // With 8 divisions the samples sit at 100%, 87.5%, down to 12.5% of the way to
            // endPoint, farthest first, and each drops a ray half the range long.
            float percent = 1f / divisions;

            for (int x = divisions; x > 0; x--)
            {
                Vector3 point = Vector3.Lerp(origin, endPoint, percent * x);
                if (Physics.Raycast(point, Vector3.down, out hit, properties.range / 2f, properties.layerMask))
                {
                    // Floor hits more than maxAngle off the aim direction, seen from the start
                    // position, are skipped.
                    if (Vector3.Angle(hit.point - position, direction) > maxAngle)
                    {
                        continue;
                    }

                    // waitDivisions skips the first qualifying sample, so the second one, nearer
                    // the caster, is returned; with fewer than two, endPoint is used.
                    if (waitDivisions == 0)
                    {
                        hit = ConstrainHeightRange(hit, position, heightRangeMultiplier * properties.range);
                        Debug.DrawLine(position, hit.point, Color.blue, 10f);
                        return hit.point;
                    }
                    waitDivisions--;
                }
            }

            return endPoint;
        }

        private RaycastHit ConstrainHeightRange(RaycastHit hit, Vector3 from, float height)
        {
            // Clamps only the vertical gap: with from.y 0 and height 5, a hit at y 8 moves to 5
            // and one at -7 to -5, while x and z are kept.
            float delta = hit.point.y - from.y;
            if (Mathf.Abs(delta) > height)
            {
                hit.point = new Vector3(hit.point.x, from.y + Mathf.Sign(delta) * height, hit.point.z);
            }
            return hit;
        }

        private void DisableBehaviours()
        {
            // Cleared first so the list holds only this cast's behaviours.
            enableOnComplete.Clear();

            foreach (var type in disableDuringTeleport)
            {
                var component = Dependencies.Character.GetComponent(type);
                if (component == null)
                    continue;

                Behaviour behaviour = component as Behaviour;
                if (behaviour == null)
                    continue;

                // Behaviours already off are not recorded, so they stay off after the teleport.
                if (!behaviour.enabled)
                    continue;

                behaviour.enabled = false;
                enableOnComplete.Add(behaviour);
            }
        }

        private AtomizerEffect GetBaseEffect()
        {
            // A new effect instance per cast, initialized before Chain links the warp after it.
            var effect = effectBasePrefab.CreateInstance<AtomizerEffect>(true);
            effect.Initialize();
            return effect;
        }

        private void ShowCharacter()
        {
            //Renderers
            foreach (Renderer renderer in characterRenderers)
            {
                renderer.enabled = true;
            }

            //Animation
            animationEffects.Trigger(Dependencies.Character.transform.position + particleOffset);

            //Sound
            beginAudio.Stop();
            // The cast sound stops as the arrival sound plays at the character.
            arriveAudio.Use3DWithSurrogate(Dependencies.Character.transform.position);

            //Damage
            Vector3 position = Dependencies.Character.transform.position;
            // The character's up is the direction that lifts the child-cast origin off the
            // surface.
            TeleportDamage(position, Dependencies.Character.transform.up);

            //Camera Shake
            Dependencies.CameraShake.Shake(position, cameraShake);
        }

        private IEnumerator TeleportCharacter(Vector3 point)
        {
            Transform transform = Dependencies.Character.transform;
            CharacterController controller = Dependencies.Character.GetComponent<CharacterController>();

            yield return new WaitForSeconds(characterMoveDelay);

            Vector3 teleportLocation = point + characterOffset;

            Vector3 direction = (teleportLocation - transform.position).normalized;
            // Travel time is distance over speed, e.g. 12 units at speed 24 gives 0.5 s; the
            // direction is fixed here and the CharacterController moves the body in per-frame
            // steps.
            float time = Vector3.Distance(teleportLocation, transform.position) / properties.speed;
            while (time > 0)
            {
                time -= Time.deltaTime;
                controller.Move(direction * Time.deltaTime * properties.speed);
                yield return null;
            }

            foreach (Behaviour behaviour in enableOnComplete)
            {
                behaviour.enabled = true;
            }

            CharacterMover mover = Dependencies.Character.GetComponent<CharacterMover>();
            // Keeps the speed the mover had but points it along the teleport direction.
            mover.Velocity = direction * mover.Velocity.magnitude;

            Dependencies.Character.transform.rotation = Quaternion.LookRotation(direction, Dependencies.Character.transform.up);

            // Cleared last, so a new teleport can begin only after the move and the behaviour
            // restore finish.
            teleporting = false;
        }

        #region CULL HITBOXES OF TARGET COLLIDERS

        private bool TeleportShouldHitCollider(Collider collider)
        {
            return CanStrikeObject.Invoke(collider);
        }

        #endregion

        private void TeleportDamage(Vector3 position, Vector3 direction)
        {
            // Guards the callback-driven damage against a spell that has already been destroyed.
            if (Destroyed)
            {
                return;
            }

            Collider[] hits = Physics.OverlapSphere(position, damageRadius, damageMask);
            hits = GameObjectUtilities.CullRedundantColliders(hits, TeleportShouldHitCollider);
            foreach (Collider collider in hits)
            {
                Vector3 delta = collider.transform.position - position;
                // With the default linear curve from 1 to 0, a collider at half the radius takes a
                // 0.5 multiplier.
                float damageMultiplier = damageOverDistance.Evaluate(delta.magnitude / damageRadius);
                // Strikes at the arrival point itself, with the unnormalized offset to the
                // collider as the direction.
                SubSpellStrikeEntity(collider, position, delta, damageMultiplier);
            }

            Vector3 baseDirection = Vector3.ProjectOnPlane(Direction, Dependencies.Character.transform.up).normalized;
            position += direction * surfaceOffset;

            // Child casts fan evenly around world up, starting from the aim direction flattened
            // onto the character's ground plane: a childCastCount of 4 gives 0°, 90°, 180° and
            // 270°.
            float angleStep = 360f / properties.childCastCount;
            for (var i = 0; i < properties.childCastCount; i++)
            {
                Vector3 castDirection = (Quaternion.AngleAxis(angleStep * i, Vector3.up) * baseDirection);

                //DEBUG:
                Debug.DrawRay(position, castDirection, Color.blue, 5f);


                CastChildSpell(position, castDirection);
            }
        }

        protected override object GetEditorPropertyFilter()
        {
            return new {
                properties.layerMask,
                properties.range, properties.speed, properties.damage, properties.childCastCount, properties.knockback, properties.stun
                };
        }
    }
}
