/*
 * Chooses where a character looks and feeds that point to its eyes and head bone. The public
 * setters switch the TargetMode and store a direction, position or transform. Each Update,
 * CalculateTargetDirection turns that into a direction from headPosition, and forward replaces it
 * while the disable stack is above zero. PhysicalEffects, if found, limits how fast the direction
 * swings, and a point 10 units along it becomes the target of every child EyeController and the
 * BoneHead. PushDisableStack and PopDisableStack nest as a counter.
 */
using System;
using Assets.Scripts.GameCharacter.Effects.EyeLookControllers;
using Assets.Scripts.GameCharacter.Effects.HeadLookControllers;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Application.Logging;
using UnityEngine;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.GameCharacter.Effects
{
    [MonoDoc("Handles head and eye looking for a character")]
    public class LookManager : HorseBehaviour
    {
        [Tooltip("The transform that will be looking. This transform is not affected, it's only used in calculations.")]
        public Transform headPosition;

        /// <summary>
        /// A target closer than this to headPosition keeps the previous direction instead of
        /// producing a new one.
        /// </summary>
        public float minimumDistance;

        [Header("Targeting")]
        public TargetMode mode;

        /// <summary>
        /// Shared by Direction mode (world space) and RelativeDirection mode (rotated by this
        /// transform).
        /// </summary>
        public Vector3 directionTarget;
        public Vector3 positionTarget;
        public Transform transformTarget;

        private EyeController[] eyes;
        private BoneHead head;
        private PhysicalEffects physicalEffects;
        private Vector3 previousDirection;

        /// <summary>
        /// Nesting counter; the look follows transform.forward while it is above zero.
        /// </summary>
        private int disableStack;

        private void Start()
        {
            eyes = GetComponentsInChildren<EyeController>();
            head = GetComponentInChildren<BoneHead>();
            physicalEffects = GetComponentInChildren<PhysicalEffects>();
            // Seeds the smoothing so the first Update starts from the current target and not from
            // a zero vector.
            previousDirection = CalculateTargetDirection();
        }

        public void SetDirectionTarget(Vector3 direction)
        {
            mode = TargetMode.Direction;
            directionTarget = direction;
        }

        public void SetRelativeDirectionTarget(Vector3 direction)
        {
            mode = TargetMode.RelativeDirection;
            directionTarget = direction;
        }

        public void SetPositionTarget(Vector3 position)
        {
            mode = TargetMode.Position;
            positionTarget = position;
        }

        public void SetTransformTarget(Transform target)
        {
            if (target != null)
            {
                // A child AimTarget, if present, replaces the given transform as the point looked
                // at.
                var aimTarget = target.GetComponentInChildren<AimTarget>();
                if (aimTarget != null)
                {
                    target = aimTarget.transform;
                }
            }

            mode = TargetMode.Transform;
            // A null target is kept; CalculateTargetDirection then looks straight ahead.
            transformTarget = target;
        }

        private void Update()
        {
            if (GameTime.Pause.IsPaused)
                return;

            Vector3 targetDirection = CalculateTargetDirection();

            if (disableStack > 0)
                targetDirection = transform.forward;

            // MoveTowards caps the change at AimMaxDifference per second, measured as distance
            // between direction vectors.
            if (physicalEffects)
                targetDirection = Vector3.MoveTowards(previousDirection, targetDirection,
                    physicalEffects.AimMaxDifference * Time.deltaTime);

            // Normalizing follows the smoothing because MoveTowards between unit vectors passes
            // through shorter ones; Direction-mode input also arrives here unnormalized.
            targetDirection.Normalize();
            previousDirection = targetDirection;

            // The look point is placed 10 units out from headPosition along the smoothed
            // direction.
            Vector3 targetPosition = headPosition.position + targetDirection * 10;

            foreach (EyeController eye in eyes) 
                eye.target = targetPosition;
            
            if (head != null) 
                head.target = targetPosition;
        }

        private Vector3 CalculateTargetDirection()
        {
            Vector3 target;
            switch (mode)
            {
                case TargetMode.Direction:
                    return directionTarget;
                case TargetMode.RelativeDirection:
                    return transform.rotation * directionTarget;
                case TargetMode.Position:
                    target = positionTarget;
                    break;
                case TargetMode.Transform:
                    if (transformTarget == null)
                        return transform.forward;
                    target = transformTarget.position;
                    break;
                default:
                    // Any mode value outside the four handled cases throws.
                    throw new ArgumentOutOfRangeException();
            }

            // E.g. with minimumDistance 0.5, a target 0.3 units from the head returns
            // previousDirection unchanged.
            if (Vector3.Distance(target, headPosition.position) < minimumDistance)
                return previousDirection;

            return (target - headPosition.position).normalized;
        }

        public void PushDisableStack()
        {
            disableStack++;

            // Only a warning; the count is kept.
            if (disableStack > 10)
                Logger.Warning("Disable stack is unusually large");
        }

        public void PopDisableStack()
        {
            disableStack--;

            // Going below zero is logged but not clamped, so a later push only brings the count
            // back to zero and looking stays enabled.
            if (disableStack < 0)
                Logger.Error("Disable stack is less than zero!");
        }
    }
}
