/*
 * Rotates this transform about its local Y axis in proportion to vertical velocity, clamped to
 * maxTilt either side of the yaw captured on activation. It disables itself in Start.
 * SetActive(true) records the current yaw and enables LateUpdate. SetActive(false) keeps it
 * running until the smoothed angle is within 0.1 degrees of the current target, then disables it.
 */
using System;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects
{
    public class TiltByVerticalVelocity : HorseBehaviour
    {
        [SerializeField]
        private MotionAnalyzer motion;

        [SerializeField]
        private Transform forward;

        [SerializeField]
        private float factor;

        [SerializeField]
        private float factorLerp;

        [SerializeField]
        private float maxTilt;

        private float currentAngle;
        private float baseAngle;
        private bool disabling;

        private void Start()
        {
            enabled = false;
        }

        private void LateUpdate()
        {
            float verticalFall = motion.World.AverageMovePerSecond.y;
            // E.g. factor 2 and a fall of -5 units per second give -10 degrees, then clamped to
            // ±maxTilt.
            float targetAngle = verticalFall * factor;
            targetAngle = Mathf.Clamp(targetAngle, -maxTilt, maxTilt);

            // Target is relative to the yaw at activation, so the lean stays within maxTilt of it.
            float angle = baseAngle + targetAngle;
            // LerpAngle takes the shorter way around 360 degrees, so crossing 0/360 does not spin
            // the transform.
            currentAngle = Mathf.LerpAngle(currentAngle, angle, factorLerp * Time.deltaTime);
            transform.localEulerAngles = transform.localEulerAngles.SetY(currentAngle);
            
            if (disabling && Math.Abs(currentAngle - angle) < 1e-1f)
                enabled = false;
        }

        public void SetActive(bool active)
        {
            if (active)
            {
                currentAngle = baseAngle = transform.localEulerAngles.y;
                enabled = true;
                disabling = false;
            }
            else
            {
                disabling = true;
            }
        }
    }
}
