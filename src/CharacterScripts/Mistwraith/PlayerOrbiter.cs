/*
 * Flies the object around a target in repeated attack passes: an approach, then an orbit whose
 * radius shrinks, then a climb away, after which the pass restarts and AttacksFinished goes up by
 * one. Each frame, Update steers toward a point on a horizontal circle around a lagging copy of
 * the target position, while the state machine changes the radius, move speed and vertical offset.
 * Target has to be set before the component is enabled, since OnEnable initialises the pass only
 * when Target is non-null.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace CharacterScripts.Mistwraith
{
    public class PlayerOrbiter : HorseBehaviour
    {
        /// <summary>
        /// Added to the target position; copied into currentTargetOffset at the start of each pass.
        /// </summary>
        [SerializeField] Vector3 targetOffset;

        [SerializeField] float targetTrackingSpeed;
        
        //orbit variables
        [SerializeField] float moveTowardsOrbitSpeed;
        [SerializeField] float moveInOrbitSpeed;
        [SerializeField] float breakawaySpeed;
        [SerializeField] float orbitSpeed;
        [SerializeField] float initialRadius;
        [SerializeField] float radiusShrinkSpeed;
        [SerializeField] float breakawayRadius;
        [SerializeField] float breakawayDistance;
        [SerializeField] float breakawayDelay;

        /// <summary>
        /// Orbit centre that trails TargetPosition at targetTrackingSpeed, so a moving target is
        /// followed with a lag.
        /// </summary>
        private Vector3 trackedTargetPosition;
        
        public Transform Target { get; set; }
        public State CurrentState => state;
        public int AttacksFinished { get; private set; }

        //orbit variables
        private float radius;
        private float angle;
        private float angularVelocity;
        private float currentMoveSpeed;

        private State state;
        /// <summary>
        /// Starts each pass equal to targetOffset; its y rises during breakaway.
        /// </summary>
        private Vector3 currentTargetOffset;
        
        /// <summary>
        /// When the radius first drops below breakawayRadius, breakawayTime is set to Time.time
        /// plus breakawayDelay.
        /// </summary>
        bool breakawayDelayed;
        float breakawayTime;

        private Vector3 TargetPosition => Target.position + currentTargetOffset;

        private void OnEnable()
        {
            if (Target == null)
            {
                return;
            }
            
            // Resets the pass first, then the counter, so each enable starts counting from zero.
            RedoAttack();
            AttacksFinished = 0;
        }

        private void RedoAttack()
        {
            radius = initialRadius;
            state = State.MovingTowardsOrbit;
            angularVelocity = orbitSpeed;
            // A random start angle makes each pass begin from a different side of the circle.
            angle = Random.Range(0, Mathf.PI * 2);
            currentMoveSpeed = moveTowardsOrbitSpeed;
            currentTargetOffset = targetOffset;
            
            // Snaps the lagging centre to the current target, so a new pass doesn't start from a
            // stale centre.
            trackedTargetPosition = TargetPosition;
        }

        private void Update()
        {
            if (Target == null)
            {
                return;
            }

            trackedTargetPosition = Vector3.MoveTowards(trackedTargetPosition, TargetPosition, targetTrackingSpeed * Time.deltaTime);
            
            transform.LookAt(TargetPosition);
            
            //update orbit
            angle += angularVelocity * orbitSpeed * Time.deltaTime;
            // angularVelocity equals orbitSpeed after RedoAttack, so the angle grows by orbitSpeed
            // squared radians per second (4 for an orbitSpeed of 2). Sin on x and cos on z place
            // the point radius units out on the horizontal plane.
            Vector3 orbitPosition = trackedTargetPosition + new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle)) * radius;

            // The object chases the orbit point at a capped speed instead of jumping onto it.
            transform.position = Vector3.MoveTowards(transform.position, orbitPosition, currentMoveSpeed * Time.deltaTime);
            
            if(state == State.Orbiting)
            {
                // The radius shrinks until it falls below breakawayRadius, then the orbit holds
                // for breakawayDelay seconds before breaking away.
                if (radius < breakawayRadius)
                {
                    if (!breakawayDelayed)
                    {
                        breakawayDelayed = true;
                        breakawayTime = Time.time + breakawayDelay;
                    }
                    if (breakawayDelayed && Time.time > breakawayTime)
                    {
                        //set move speed;
                        currentMoveSpeed = breakawaySpeed;
                        state = State.BreakingAway;
                        breakawayDelayed = false;
                    }
                }
                else
                {
                    radius -= radiusShrinkSpeed * Time.deltaTime;
                }
            }

            if(state == State.MovingTowardsOrbit)
            {
                // With an initialRadius of 10, orbiting begins within 15 units of the offset
                // target position.
                if (Vector3.Distance(transform.position, TargetPosition) < initialRadius * 1.5f)
                {
                    state = State.Orbiting;
                    currentMoveSpeed = moveInOrbitSpeed;
                }
            }

            // The states are checked in sequence, so a switch to BreakingAway made above is
            // already handled in the same frame.
            if (state == State.BreakingAway)
            {
                // Raising the offset lifts the look target at once, and the orbit centre as fast
                // as targetTrackingSpeed allows.
                currentTargetOffset.y += breakawaySpeed * Time.deltaTime;

                // Distance is measured to the raw target position, without the offset.
                if (Vector3.Distance(transform.position, Target.position) > breakawayDistance)
                {
                    // RedoAttack resets the radius, offset and state for the next pass before the
                    // count goes up.
                    RedoAttack();
                    AttacksFinished++;
                }
            }
        }

        public enum State
        {
            MovingTowardsOrbit,
            Orbiting,
            BreakingAway
        }
    }
}
