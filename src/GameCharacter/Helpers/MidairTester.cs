/*
 * Tracks whether a character with a CharacterController counts as midair, ignoring ground loss
 * shorter than a set threshold, and lets other code force the midair state for a duration. Update
 * recomputes the state each frame and sets one-frame flags for leaving and touching the ground.
 */
using Assets.Scripts.Inspector;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Helpers
{
    [MonoDoc("Used to centralize testing of a character being midair.")]
    [RequireComponent(typeof(CharacterController))]
    public class MidairTester : HorseBehaviour
    {
        [Tooltip("The character must be not touching the ground for this long to be considered midair. Helps to prevent 3.")]
        public float timeToBeConsideredMidair;

        // CONTROLLERS
        private CharacterController characterController;

        // STATE
        public bool IsMidair { get; private set; }
        public bool JustWentMidair { get; private set; }
        public bool JustLanded { get; private set; }
        public float AirTime { get; private set; }
        private float forcedMidairTime;
        private bool wasMidairPrev;

        private void Start()
        {
            characterController = GetComponent<CharacterController>();
        }

        /// <summary>
        /// Repeated calls add up, so two calls of 0.5 force about one second.
        /// </summary>
        public void ForceMidairForTime(float time)
        {
            wasMidairPrev = IsMidair;
            IsMidair = true;
            forcedMidairTime += time;
        }

        private void Update()
        {
            // While forced time remains, grounding is not checked and the edge flags keep their
            // previous values.
            if (forcedMidairTime > 0)
            {
                forcedMidairTime -= Time.deltaTime;
                IsMidair = true;
                AirTime += Time.deltaTime;
            }
            else
            {
                wasMidairPrev = IsMidair;
                if (!characterController.isGrounded)
                {
                    AirTime += Time.deltaTime;
                    // At 60 fps with a 0.1 threshold, this becomes midair on roughly the seventh
                    // airborne frame.
                    if (AirTime > timeToBeConsideredMidair)
                    {
                        IsMidair = true;
                    }
                }
                else
                {
                    AirTime = 0;
                    IsMidair = false;
                    forcedMidairTime = 0;
                }

                // Both flags compare against the state captured before this frame's check.
                JustWentMidair = IsMidair && !wasMidairPrev;
                JustLanded = !IsMidair && wasMidairPrev;
            }
        }
    }
}
