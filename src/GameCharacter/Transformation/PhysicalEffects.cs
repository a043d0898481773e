/*
 * Holds shared movement modifiers that other scripts may set and read: an aim difference limit, a
 * velocity multiplier and a rotation speed multiplier.
 */
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Transformation
{
    [MonoDoc("An interface for things to affect physical properties of a character. In order to work, the scripts that control these physical properties must take this into account. Each effect must only be used by ONE source, or conflicts will arise with 'previousValues'.")]
    public class PhysicalEffects : Assets.Scripts.HorseLibs.HorseBehaviour
    {
        public float AimMaxDifference { get; set; }
        public float VelocityMultiplier { get; set; }
        public float RotationSpeedMultiplier { get; set; }

        void Start()
        {
            // Infinity means no aim limit and 1 means unchanged; values set before Start runs are
            // overwritten here.
            AimMaxDifference = Mathf.Infinity;
            VelocityMultiplier = 1f;
            RotationSpeedMultiplier = 1f;
        }

        public bool VelocityIsLimited()
        {
            // The 0.99 threshold lets values just under 1, such as 0.995, count as unlimited.
            return VelocityMultiplier < 0.99f;
        }
    }
}
