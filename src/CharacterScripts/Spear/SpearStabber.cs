/*
 * Drives a spear stab at the SpearHandler's target in stages that callers invoke in order.
 * StartNewStab places the held spear near the target and starts aiming, LockAim freezes it, and
 * Stab schedules the attack. While aiming, Update eases the spear toward a random offset around
 * the target and keeps it pointed at the target. Stab starts PermaTime timers that enable the
 * striker at stabAttackTime, disable it at stabTime and disable this component at
 * stopTrackingTime, raising a UnityEvent at each step.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.CharacterScripts.Spear {
    [RequireComponent(typeof(SpearHandler))]
    /// <summary>
    /// Used for stabbing enemies with a spear.
    /// </summary>
    public class SpearStabber : HorseBehaviour {

        #region fields
        [SerializeField] private Transform heldSpear;
        [SerializeField] private float stabTime;
        [SerializeField] private float stabAttackTime;
        [SerializeField] private float startHoldRadius;
        [SerializeField] private float holdLerpSpeed;
        [SerializeField] private float holdRadius;
        [SerializeField] private float holdAngle;
        [SerializeField] private float stopTrackingTime;

        // events
        [Header("Events")]
        [SerializeField] private UnityEvent onStabDraw;
        [SerializeField] private UnityEvent onStab;
        [SerializeField] private UnityEvent onStabAttack;
        [SerializeField] private UnityEvent onStabEnd;

        [SerializeField] private Assets.Scripts.GameCharacter.Attacking.SphereCastStriker striker;

        private SpearHandler handler;
        private Vector3 targetOffset;
        private bool aiming;
        #endregion

        protected override void Awake(){
            this.handler = GetComponent <SpearHandler> ();
            aiming = false;
        }

        /// <summary>
        /// Starts a new stabbing sequence.
        /// </summary>
        public void StartNewStab(){
            // A random horizontal direction from the unit circle is tilted toward straight up by
            // holdAngle degrees; with holdAngle 30, the spear hangs 30° above horizontal around
            // the target.
            Vector3 startOffset = Vector3.RotateTowards(Random.insideUnitCircle.normalized.x0y(), Vector3.up, holdAngle * Mathf.Deg2Rad, 0f);
            // The spear appears at startHoldRadius and Update then lerps it out to this offset at
            // holdRadius.
            targetOffset = startOffset * holdRadius;
            heldSpear.position = this.handler.Target.transform.position + startOffset * startHoldRadius;
            onStabDraw.Invoke();
            aiming = true;
        }

        /// <summary>
        /// Stabs with a spear
        /// </summary>
        public void Stab(){
            onStab.Invoke();
            // start timers for active colliders.
            PermaTime.StartTimer(stabTime, AttackEnd);
            PermaTime.StartTimer(stabAttackTime, AttackStart);
            // stop tracking the enemy
            PermaTime.StartTimer(stopTrackingTime, () => {
                // Disabling stops Update, so the spear stays where it is while the timers
                // continue.
                enabled = false;
            });
        }

        // enables spear stab attack for a period of time
        private void AttackStart(){
            // If stopTrackingTime passed before stabAttackTime, the component is already disabled
            // and the attack never turns on. AttackEnd has no such check, so onStabEnd still
            // fires.
            if (!isActiveAndEnabled) return;
            onStabAttack.Invoke();
            striker.enabled = true;
        }
        // end spear attack
        private void AttackEnd(){
            onStabEnd.Invoke();
            this.striker.enabled = false;
        }

        /// <summary>
        /// Locks aiming of the stab attack.
        /// </summary>
        public void LockAim(){
            aiming = false;
        }

        private void Update(){
            // A null target or locked aim leaves the spear untouched.
            if (handler.Target == null || !aiming){
                return;
            }

            Vector3 targetPos = handler.Target.transform.position;
            // The lerp closes a fixed share of the gap each frame: at 60 fps with holdLerpSpeed 6,
            // about 10% of the remaining distance.
            heldSpear.position = Vector3.Lerp(heldSpear.position, targetPos + this.targetOffset, Time.deltaTime * holdLerpSpeed);

            Vector3 direction = (targetPos - heldSpear.position).normalized;
            heldSpear.forward = direction;
        }
    }
}
