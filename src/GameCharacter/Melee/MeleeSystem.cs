/*
 * Turns attack input into melee attacks: steps of an ordered combo, or a jump attack when the
 * character has been airborne long enough. Attack filters input through a lockout, early-input
 * punishment and a minimum gap between presses, then picks the combo step. StartAttackSequence
 * wraps the AttackSequence coroutine so a later sequence can wait on it or cancel it. Each
 * sequence fires the animation trigger, effects, audio and weapon, then applies a velocity freeze
 * and records the times that later input is judged against. Weapon strikes add to a consumable
 * resource, and the weapon's end callback raises the end events.
 */
using System.Collections;
using Assets.Scripts.Application.Logging;
using Assets.Scripts.Coroutine;
using Assets.Scripts.Coroutine.Returns;
using Assets.Scripts.Environment.Interaction.Actions;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Transformation.MotionCurves;
using Assets.Scripts.Inspector;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Player.Movement;
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.Events;
using Logger = Assets.Scripts.Application.Logging.Logger;
using Motion = Assets.Scripts.GameCharacter.Transformation.MotionCurves.Motion;

namespace Assets.Scripts.GameCharacter.Melee
{
    [MonoDoc("Manages various attacks of a melee weapon. Attacks consist of effects, character/weapon animation, and events that may trigger other actions")]
    [RequireComponent(typeof(MeleeEffects))]
    [RequireComponent(typeof(MidairTester))]
    [RequireComponent(typeof(PhysicalEffects))]
    public class MeleeSystem : HorseBehaviour
    {
        public Animator animator;
        public Transform weaponObject;
        /// <summary>
        /// The ordered combo steps. It needs at least one entry, because Attack uses element 0
        /// whenever the combo restarts.
        /// </summary>
        public MeleeAttackProperties[] attackProperties;
        /// <summary>
        /// AttackSequence compares this by reference, so any sequence started with this exact asset
        /// takes the jump attack path.
        /// </summary>
        public MeleeAttackProperties jumpAttackProperties;
        public Motion jumpAttackMotion;
        [Tooltip("Time not touching the ground to be considered 'midair'")]
        public float jumpAttackAirTime;
        /// <summary>
        /// Time after landing that the item can be used again
        /// </summary>
        public float jumpAttackMeleeTime;
        /// <summary>
        /// Minimum amount of time to allow between attacks from input.
        /// It prevents attacks from being skipped because the wind-up time is too short.
        /// </summary>
        public float minTimeBetweenInput;
        /// <summary>
        /// Allowed to enqueue attacks for no more than this long after the sword is unwielded.
        /// </summary>
        public float maxEnqueuedTime;
        /// <summary>
        /// On inputting an attack while another attack is going on, 
        /// input is basically ignored for this amount of time
        /// after the current attack is over
        /// </summary>
        public float earlyInputPunishmentTime;
        /// <summary>
        /// Delay after the weapon's end callback before onAttackEnd, and after a jump attack
        /// onJumpAttackEnd, are invoked.
        /// </summary>
        public float attackEndDelay;
        public ConsumableResource resourceOnStrike;
        public float resourceIncreaseOnStrike;
        public PlayAudioAction audio;
        public UnityEvent onAttackStart;
        public UnityEvent onAttackEnd;
        public UnityEvent onJumpAttackEnd;
        
        [CompRef]
        private MidairTester midairTester;
        [CompRef]
        private MeleeEffects effects;
        [CompRef]
        private CharacterMover mover;
        [CompRef]
        private PhysicalEffects physicalEffects;
        [CompRef]
        private ConsumableResourceManager resources;
        private MeleeWeapon weapon;
        /// <summary>
        /// Index of the next combo step. Attack sets it to one past the step just started, or to 0
        /// when it punishes an early press.
        /// </summary>
        private int attackIndex;
        /// <summary>
        /// Time the running attack's animation trigger was consumed, or the time of the last
        /// punished press. Combo windows and punishment are both measured from it.
        /// </summary>
        private float previousAttackTime;
        private MeleeAttackProperties attack;
        /// <summary>
        /// Time of the last press that started an attack. Punished and ignored presses leave it
        /// unchanged.
        /// </summary>
        private float previousInputTime;
        private bool previousAttackWasJump;
        /// <summary>
        /// The most recently started sequence. Each new sequence captures this value before it is
        /// replaced, so sequences form a chain that each waits on its predecessor.
        /// </summary>
        private RadicalRoutine currentAttackSequence;
        /// <summary>
        /// Time the last sequence finished its freeze. It starts at 0, so until an attack ends, a
        /// queued attack's expiry is timed from its own press.
        /// </summary>
        public float previousEndTime;
        /// <summary>
        /// Earliest time Attack accepts input. It is set at the end of each sequence's freeze from
        /// swordAttackDisableDuration.
        /// </summary>
        private float soonestAttackTime;
        /// <summary>
        /// Set by a press that came too soon after the previous one. While set, Attack ignores
        /// presses within earlyInputPunishmentTime of previousAttackTime.
        /// </summary>
        private bool earlyInputPunishment;

        /// <summary>
        /// Refers only to the latest sequence, so it is true while that sequence is either waiting
        /// in the queue or running.
        /// </summary>
        public bool Attacking => currentAttackSequence != null && !currentAttackSequence.IsFinished;
        public bool ComboOpen
        {
            get
            {
                if (attack == null) return false; // attack has yet to fire.
                // For example, with maximumTimeToContinue 0.6 and an attack timed from 10.0, the
                // combo is open at 10.5 and closed from 10.6.
                return Time.time - previousAttackTime < attack.character.maximumTimeToContinue;
            }
        }

        private void Start()
        {
            // Compared with Unity's ==, so an unassigned (a fake null in the editor) or destroyed
            // animator also falls back here.
            if (animator == null) animator = GetComponent<Animator>();
            weapon = weaponObject.GetComponent<MeleeWeapon>();
            if (weapon == null)
            {
                Logger.Error("No MeleeWeapon found on weapon");
            }
            weapon.onStrike.AddListener(OnStrike);
            soonestAttackTime = 0f;
        }

        private void OnStrike(Vitals.StrikeInfo strike)
        {
            // Each strike the weapon reports adds the fixed resourceIncreaseOnStrike to
            // resourceOnStrike.
            resources.AddResource(resourceOnStrike, resourceIncreaseOnStrike, true);
        }

        private void OnDestroy()
        {
            if (weaponObject)
            {
                // Destroys the weapon's whole GameObject along with this component. The check uses
                // Unity's object truth test, so a weapon that is already destroyed is skipped.
                Destroy(weaponObject.gameObject);
            }
        }

        public void Attack()
        {
            if (Time.time < soonestAttackTime) return;
            // The first press after the punishment time clears the flag and is then judged
            // normally.
            if (earlyInputPunishment)
            {
                if (Time.time - previousAttackTime < earlyInputPunishmentTime)
                {
                    return;
                }
                earlyInputPunishment = false;
            }
            // Example with minTimeBetweenInput 0.3 and earlyInputPunishmentTime 0.5: after an
            // accepted press at 1.0, a press at 1.2 starts nothing, resets the combo and punishes.
            // A press at 1.5 is then ignored, and a press at 1.7 proceeds. A running sequence can
            // move previousAttackTime when its trigger is consumed, which shifts this window.
            if (Time.time - previousInputTime < minTimeBetweenInput)
            {
                attackIndex = 0;
                earlyInputPunishment = true;
                previousAttackTime = Time.time;
                return;
            }
            earlyInputPunishment = false;
            previousInputTime = Time.time;
            // The jump attack replaces the combo step and leaves attackIndex unchanged.
            if (midairTester.AirTime > jumpAttackAirTime)
            {
                StartAttackSequence(jumpAttackProperties);
                return;
            }
            // Example with three combo steps: after the second step starts, attackIndex is 2. A
            // timely press starts step index 2 and sets attackIndex to 3. The next press finds the
            // index out of range and restarts at 0.
            var idx = ShouldContinueAttack(attackIndex) ? attackIndex : 0;
            StartAttackSequence(attackProperties[idx]);
            attackIndex = idx + 1;
        }

        public void StartAttackSequence(MeleeAttackProperties attackEvent, bool forceStart=false)
        {
            // The previous sequence is read as an argument before the field is overwritten, so the
            // new sequence can wait on it or cancel it.
            currentAttackSequence = RadicalRoutine.Create(AttackSequence(attackEvent, currentAttackSequence, forceStart));
            StartCoroutine(currentAttackSequence.enumerator);
        }

        private bool ShouldContinueAttack(int index)
        {
            // Any attack that follows a jump attack restarts the combo.
            if (previousAttackWasJump)
            {
                return false;
            }

            if (index == 0)
            {
                return true;
            }

            if (index >= attackProperties.Length)
            {
                return false;
            }

            var timeSinceAttack = Time.time - previousAttackTime;

            // ComboOpen returns false while attack is still null. That happens when attackIndex
            // has advanced but the queued sequence has not yet assigned attack, so this check also
            // guards the dereference below.
            if (!ComboOpen)
            {
                return false;
            }
            // Example with minimum 0.2 and maximum 0.6: only presses strictly between 0.2 and 0.6
            // after the previous attack continue the combo.
            if (timeSinceAttack <= attack.character.minimumTimeToContinue)
            {
                return false;
            }

            return true;
        }

        private IEnumerator AttackSequence(MeleeAttackProperties attackEvent, RadicalRoutine current, bool forceStart)
        {
            // A forced start cancels any running sequence instead of queuing behind it.
            if (forceStart)
            {
                if (current != null && !current.IsFinished)
                {
                    current.Cancel();
                }
            }
            else
            {
                // The queued attack waits for the current one. It is dropped if it waits more than
                // maxEnqueuedTime past the last attack's end, or past its own press when no attack
                // has ended since.
                float queuedTime = Time.time;
                while (current != null && !current.IsFinished)
                {
                    // Example: previousEndTime 5.0, pressed at 5.2, maxEnqueuedTime 0.5: the
                    // attack is dropped if it is still waiting after 5.7.
                    if (Time.time > Mathf.Max(previousEndTime, queuedTime) + maxEnqueuedTime)
                    {
                        yield break;
                    }
                    yield return null;
                }
            }
            // Assigned only after the wait, so combo checks and AudioDelay use the attack that is
            // actually running.
            attack = attackEvent;
            if (attackEvent == jumpAttackProperties)
            {
                // The jump attack turns gravity on, starts its motion curve and ends any gallop
                // before animating.
                mover.SetGravity(true);
                jumpAttackMotion.BeginMotion();
                previousAttackWasJump = true;
                GetComponent<Gallop>().EndGallop();
            }
            else
            {
                previousAttackWasJump = false;
            }

            var mecanim = attack.character.mecanim;
            if (!string.IsNullOrEmpty(mecanim))
            {
                animator.SetTrigger(mecanim);
                // A trigger reads false once the Animator consumes it, so the timings below start
                // when the state machine takes up the attack.
                yield return new WaitForTrue(() => !animator.GetBool(mecanim));
            }
            previousAttackTime = Time.time;
            effects.Attack(attack.character);
            onAttackStart.Invoke();
            StartCoroutine(AudioDelay());
            // AttackEnd is the weapon's callback for when its attack is over.
            weapon.StartAttack(attack, AttackEnd);
            // A jump attack waits 0.2 s, then polls each frame until the character stands on
            // walkable ground. It then ends the motion and the weapon visuals, and ends the
            // weapon's attack after jumpAttackMeleeTime. Only after landing does the freeze below
            // begin.
            if (previousAttackWasJump)
            {
                yield return new WaitForSeconds(.2f);
                while (!GetComponent<FlatGroundTester>().OnWalkable)
                {
                    yield return null;
                }
                jumpAttackMotion.EndMotionEarly();
                weapon.ResetAnimation(attack.weapon.mecanim);
                weapon.EndVisuals();
                PermaTime.StartTimer(jumpAttackMeleeTime, weapon.EndAttackEarly);
            }
            // Velocity and rotation speed are both scaled for freezeDuration, then restored to 1.
            physicalEffects.VelocityMultiplier = attack.character.freezeMultiply;
            physicalEffects.RotationSpeedMultiplier = attack.character.freezeMultiply;
            yield return new WaitForSeconds(attack.character.freezeDuration);
            physicalEffects.VelocityMultiplier = 1f;
            physicalEffects.RotationSpeedMultiplier = 1f;
            // These two times close the sequence: queued attacks expire relative to
            // previousEndTime, and input is locked until soonestAttackTime.
            previousEndTime = Time.time;
            soonestAttackTime = Time.time + attack.character.swordAttackDisableDuration;
        }

        IEnumerator AudioDelay()
        {
            // The delay and the clip both come from the weapon half of the current attack.
            yield return new WaitForSeconds(attack.weapon.clipDelay);
            audio.Trigger(attack.weapon.clip);
        }

        void AttackEnd()
        {
            // Both events fire attackEndDelay after the callback. onJumpAttackEnd fires only when
            // the latest started attack was a jump attack.
            PermaTime.StartTimer(attackEndDelay, onAttackEnd.Invoke);
            if (previousAttackWasJump)
            {
                PermaTime.StartTimer(attackEndDelay, onJumpAttackEnd.Invoke);
            }

        }

    }
}
