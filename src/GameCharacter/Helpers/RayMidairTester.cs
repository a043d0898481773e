/*
 * Decides each frame whether the character is off the ground, using a capsule overlap check below
 * it, and publishes IsMidair with running air and ground times. Contact clears IsMidair at once.
 * Losing contact sets it only after timeToBeConsideredMidair of continuous air time. SetMidair
 * forces the midair state and pauses checking for the given time.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Helpers
{
    [MonoDoc("Checks if a character is midair using raycast, allows other scripts to see the result")]
    public class RayMidairTester : HorseBehaviour
    {
        public float raycastDistance = 1f;
        public float characterRadius = 1f;
        [Tooltip("The character must be not touching the ground for this long to be considered midair")]
        public float timeToBeConsideredMidair;

        public float upOffsetDistance;
        public LayerMask layerMask;
        public bool IsMidair { get; private set; }
        public float AirTime { get; private set; }
        public float GroundTime { get; private set; }

        private float setMidairTime;

        private void OnDrawGizmosSelected()
        {
            // The gizmo draws the same capsule that Update tests.
            Vector3 point1 = transform.position - Vector3.up * upOffsetDistance;
            Vector3 point2 = point1 + Vector3.down * raycastDistance;

            Gizmos.color = Color.red;
            Gizmos.DrawLine(point1, point2);
            Gizmos.DrawWireSphere(point1, characterRadius);
            Gizmos.DrawWireSphere(point2, characterRadius);
        }


        // Update is called once per frame
        private void Update()
        {
            // While the forced-midair timer is positive, the check is skipped and the state stays
            // as SetMidair left it.
            setMidairTime -= Time.deltaTime;
            if (setMidairTime > 0)
                return;

            Vector3 point1 = transform.position - Vector3.up * upOffsetDistance;
            Vector3 point2 = point1 + Vector3.down * raycastDistance;

            // The capsule runs from upOffsetDistance below the position to raycastDistance further
            // down, with radius characterRadius.
            bool touching = Physics.CheckCapsule(point1, point2, characterRadius, layerMask);
            if (touching)
            {
                AirTime = 0;
                GroundTime += Time.deltaTime;

                IsMidair = false;
            }
            else
            {
                AirTime += Time.deltaTime;
                GroundTime = 0;

                if (AirTime > timeToBeConsideredMidair)
                    IsMidair = true;
            }
        }

        public void SetMidair(float time)
        {
            IsMidair = true;
            setMidairTime = time;
            // AirTime starts at the threshold, so when checks resume the first airborne frame
            // exceeds it and keeps the midair state unless ground is found.
            AirTime = timeToBeConsideredMidair;
        }
    }
}
