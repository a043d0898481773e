/*
 * Puts a ragdoll to sleep once it has been still for a while, then deactivates it. Update adds up
 * time while the local average speed is low, makes the tracked bodies kinematic after
 * sleepAfterStill, and deactivates the GameObject destroyAfterSleep seconds later. WakeUp cancels
 * all of this and returns the bodies to simulation. It can run before Start, because SetBodies
 * fills the body list on demand.
 */
using System.Linq;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Ragdoll
{
    [MonoDoc("Sleeps a ragdoll after it has been still for x time. Sleeping is done by setting all rigidbodies to kinematic.")]
    [RequireComponent(typeof(MotionAnalyzer))]
    public class StopRagdollWhenStill : HorseLibs.HorseBehaviour
    {
        [Tooltip("Once this much time has passed since the ragdoll has stopped moving, stop simulating the ragdoll")]
        public float sleepAfterStill = 5;
        public float destroyAfterSleep = 5;
        private MotionAnalyzer motion;
        private float stillTime;
        /// <summary>
        /// Infinity means no countdown is running, since subtracting frame time leaves it infinite.
        /// </summary>
        private float destroyTimer = Mathf.Infinity;
        private bool waitingToDestroy;
        private Rigidbody[] bodies;

        private void Start()
        {
            if (bodies != null) return;
            motion = GetComponent<MotionAnalyzer>();
            // Only bodies that are non-kinematic at first are tracked, so sleeping and waking
            // toggle exactly those.
            bodies = GetComponentsInChildren<Rigidbody>()
                .Where(r => !r.isKinematic)
                .ToArray();
        }

        public void WakeUp()
        {
            stillTime = 0f;
            destroyTimer = Mathf.Infinity;
            waitingToDestroy = false;
            SetBodies(true);
        }

        private void Update()
        {
            destroyTimer -= Time.deltaTime;
            if (destroyTimer <= 0)
            {
                gameObject.SetActive(false);
                return;
            }
            // A squared threshold of 0.1 means a speed below about 0.316 units per second counts
            // as still.
            if (motion.Local.AverageMovePerSecond.sqrMagnitude < .1f)
            {
                stillTime += Time.deltaTime;
            }
            else
            {
                stillTime = 0f;
            }
            // waitingToDestroy keeps the countdown from restarting every frame once the ragdoll is
            // asleep.
            if (stillTime > sleepAfterStill && !waitingToDestroy)
            {
	            SetBodies(false);
                destroyTimer = destroyAfterSleep;
                waitingToDestroy = true;
            }
        }

        private void SetBodies(bool setTo)
        {
            if (bodies == null) Start();
            foreach (var body in bodies)
            {
                if (setTo)
                {
                    // Velocity is zeroed in both directions. Bodies become dynamic before the
                    // zeroing and kinematic after it.
                    body.isKinematic = false;
                }
                body.velocity = Vector3.zero;
	            if (!setTo)
	            {
		            body.isKinematic = true;
	            }
            }
        }
    }
}
