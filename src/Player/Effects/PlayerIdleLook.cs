/*
 * Measures how long the player has been still, counting both body motion from MotionAnalyzer and
 * changes to the camera's look. Once that time passes timeStillToBeIdle, a coroutine periodically
 * picks a nearby collider for the player to look at. Each pick is announced with an IdleLookBegun
 * event on this GameObject, and IdleLookEnded is sent when movement or camera input resets the
 * timer. A short queue of recent picks scores them low, so the gaze moves between targets instead
 * of settling on one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Inspector.Properties;
using UnityEngine;

namespace Assets.Scripts.Player.Effects
{
    [MonoDoc("When the user is not controlling the player for x time, the player character will look around idly")]
    [RequireComponent(typeof(MotionAnalyzer))]
    public class PlayerIdleLook : HorseBehaviour
    {
        [UnityEngine.Tooltip("target will only be considered idle if it has been still for this long")]
        public float timeStillToBeIdle = 2;
        [UnityEngine.Tooltip("target will still be considered still if it moves less than this amount")]
        public float maxMovePerSecondToBeStill = 0.2f;
        /// <summary>
        /// The wait between searches, in seconds, is drawn at random from this range.
        /// </summary>
        public MinMaxSlider searchInterval = new MinMaxSlider(1, 5, 0.1f, 10);
        public MinMaxSlider interestRadius = new MinMaxSlider(3, 10, 1, 100);
        public float interestMinDot = -0.1f;
        public LayerMask layersOfInterest;
        /// <summary>
        /// Caps how many recent picks are kept in the queue that scores repeat targets low.
        /// </summary>
        public int minBetweenRepeat = 3;

        private CameraOrbit look;
        private MotionAnalyzer motion;

        private float timeStill;
        private bool idle;
        private Queue<Collider> recentColliders;
        private Vector2 previousLook;
        private UnityEngine.Coroutine search;
        
        void Start()
        {
            motion = GetComponent<MotionAnalyzer>();
            look = GlobalRequirements.Instance.mainCamera.GetComponent<CameraOrbit>();
            recentColliders = new Queue<Collider>();
        }

        void Update()
        {
            if ((motion.Local.AverageMovePerSecond).magnitude > maxMovePerSecondToBeStill)
            {
                timeStill = 0;
            }

            if (look != null)
            {
                // A change of more than 0.5 in the camera's look value counts as the user steering
                // the camera and restarts the timer.
                if ((previousLook - look.look).magnitude > 0.5f)
                {
                    timeStill = 0;
                }
                previousLook = look.look;
            }
            
            timeStill += UnityEngine.Time.deltaTime;
            
            // Idle begins once, which starts one search coroutine; it ends, stopping that coroutine,
            // when a reset brings the timer below the threshold again.
            if (!idle && timeStill > timeStillToBeIdle)
            {
                idle = true;
                search = StartCoroutine(IdleSearch());
            }
            else if (idle && timeStill < timeStillToBeIdle)
            {
                idle = false;
                StopCoroutine(search);
                EventManager.Trigger<IdleLookEnded>(new IdleLookEnded(), gameObject);
                recentColliders.Clear();
            }
        }

        private IEnumerator IdleSearch()
        {
            // Update stops the loop when idle turns false.
            while (idle)
            {
                // The sphere uses the largest interest radius; targets nearer than the minimum
                // radius are rejected later, in MeasureInterest.
                var hits = Physics.OverlapSphere(transform.position, interestRadius.maxValue, layersOfInterest);
                Collider best = null;
                // Starting at -1 means colliders scored -1 are never chosen, so when no target
                // qualifies nothing is announced.
                var bestInterest = -1;
                
                foreach (var collider in hits)
                {
                    var interest = MeasureInterest(collider);
                    if (interest > bestInterest)
                    {
                        best = collider;
                        bestInterest = interest;
                    }
                }
                
                if (best != null)
                {
                    recentColliders.Enqueue(best);
                    // Dropping the oldest entry keeps the queue at no more than minBetweenRepeat
                    // entries.
                    if (recentColliders.Count > minBetweenRepeat)
                    {
                        recentColliders.Dequeue();
                    }
                    
                    EventManager.Trigger<IdleLookBegun>(new IdleLookBegun(best.transform.position), gameObject);
                }

                yield return new WaitForSeconds(Random.Range(searchInterval.minValue, searchInterval.maxValue));
            }
        }
        
        private int MeasureInterest(Collider target)
        {
            if (target.gameObject == gameObject)
            {
                return -1;
            }

            // Targets well behind the player's facing are skipped. With interestMinDot at -0.1, a
            // target at right angles (dot 0) still passes.
            if (Vector3.Dot((target.transform.position - transform.position).normalized, transform.forward) < interestMinDot)
            {
                return -1;
            }

            // A recent target scores its queue position, 0 for the oldest, which is low against
            // fresh targets scored roughly maxValue minus distance. For example, with max 10, a
            // fresh collider 4 away scores 6 and beats a recent one at position 1. This test comes
            // before the minimum-distance check, so a recent target inside the minimum radius
            // still gets its queue-position score.
            if (recentColliders.Contains(target))
            {
                return recentColliders.ToList().IndexOf(target);
            }
            
            var distance = Vector3.Distance(target.transform.position, transform.position);
            if (distance < interestRadius.minValue)
            {
                return -1;
            }

            return Mathf.RoundToInt(interestRadius.maxValue - distance);
        }
    }

    public class IdleLookBegun : GameEvent
    {
        public Vector3 Target { get; private set; }
        
        public IdleLookBegun(Vector3 target)
        {
            Target = target;
        }
    }

    public class IdleLookEnded : GameEvent  
    {
    }
}
