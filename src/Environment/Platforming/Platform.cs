/*
 * Carries tagged colliders along with a moving object by reparenting them under movingParent while
 * they occupy it. Enter records each occupant's original parent and exit callback once. When the
 * occupant leaves the separate leave trigger, the parent is restored, the record is removed, and
 * the platform's average world velocity is passed to the callback. ExitSurface only raises an
 * event, so an occupant stays parented until the trigger reports it gone.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.HorseTags;
using Assets.Scripts.Utilities.MessageProxies;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Platforming
{
    [MonoDoc("Used to make objects move with a moving platform.")]
    [RequireComponent(typeof(Collider))]
    [RequireComponent(typeof(MotionAnalyzer))]
    public class Platform : HorseBehaviour
    {
        [SerializeField] private Transform movingParent;
        [SerializeField] private PhysicsProxy leaveTrigger;
        [SerializeField] private HorseTag[] tags;
        private MotionAnalyzer motion;

        /// <summary>
        /// Empty default handlers let these events be invoked without null checks.
        /// </summary>
        public event Action<GameObject> OnTouchSurface = g => { };
        public event Action<GameObject> OnExitSurface = g => { };
        public event Action<GameObject> OnExited = g => { };

        /// <summary>
        /// Keyed by collider; each entry holds what is needed to undo that collider's reparenting.
        /// </summary>
        private Dictionary<Collider, PlatformOccupant> occupants;

        protected override void Awake()
        {
            this.motion = GetComponent<MotionAnalyzer>();
            this.occupants = new Dictionary<Collider, PlatformOccupant>();
            this.leaveTrigger.TriggerExit += this.TriggerExit;
        }

        public void Enter(Collider other, Action<Vector3> onExit)
        {
            if(!HorseTagManager.Instance.ObjectHasAnyTag(other.gameObject, this.tags))
            {
                // Colliders without an accepted tag are rejected with an exception, not ignored.
                throw new Exception("Object does not have an acceptable tag!");
            }
            // Repeated Enter calls keep the first recorded parent and never record movingParent
            // itself as the parent.
            if(!this.occupants.ContainsKey(other))
            {
                this.occupants[other] = new PlatformOccupant(other.transform.parent, onExit);
                other.transform.parent = this.movingParent;
            }
            // Fires on every Enter, including repeated ones.
            OnTouchSurface(other.gameObject);
        }

        public void ExitSurface(Collider other)
        {
            OnExitSurface(other.gameObject);
        }

        private void TriggerExit(Collider other)
        {
            // Other colliders passing through the trigger are ignored.
            if(!HorseTagManager.Instance.ObjectHasAnyTag(other.gameObject, this.tags))
            {
                return;
            }
            if(!this.occupants.ContainsKey(other))
            {
                return;
            }
            var occupant = this.occupants[other];
            // The parent is restored and the entry removed before the exit callback and OnExited
            // run.
            other.transform.parent = occupant.OriginalParent;
            this.occupants.Remove(other);

            // The velocity is the MotionAnalyzer's average movement per second in world space.
            occupant.OnExit(this.motion.World.AverageMovePerSecond);
            this.OnExited.Invoke(other.gameObject);
        }

        private class PlatformOccupant
        {
            public readonly Transform OriginalParent;
            public readonly Action<Vector3> OnExit;

            public PlatformOccupant(Transform originalParent, Action<Vector3> onExit)
            {
                this.OriginalParent = originalParent;
                this.OnExit = onExit;
            }
        }
    }
}
