/*
 * Runs one melee attack from the animation trigger to the damage. StartAttack starts
 * StartAttackSequence, which fires onAttack, triggers the animator, optionally starts infinite
 * following, waits for the strike window to open and then runs Collide until the window closes.
 * Collide polls the sibling MeleeCollider every frame, filters the reported hits and strikes each
 * remaining hit box, raising MeleeStrikeEvent and onStrike on success. When the window closes,
 * EndVisuals and End fire the AttackEvents whose Filter contains the current attack, stop the
 * follow and call the callback passed to StartAttack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;
using UnityEngine.Events;
using AnimationEvent = UnityEngine.AnimationEvent;
using Random = UnityEngine.Random;

namespace Assets.Scripts.GameCharacter.Melee {
	[MonoDoc("Core script of a melee weapon. Manages collision and events")]
	[RequireComponent(typeof(MeleeCollider))]
	[RequireComponent(typeof(Animator))]
	[RequireComponent(typeof(FollowTransform))]
	public class MeleeWeapon : HorseLibs.HorseBehaviour {

        public AttackEvents[] events;

		[Tooltip("The gameObject that 'causes' these melee attacks. Should normally be the character that executes melee attacks.")]
		public GameObject causeGameObject;

		[Tooltip("Defines what entities can be hit")]
		public CharacterFilter offensiveFilter;
		public DamageType damageType;

		public HorseTag neverStrikeTag;
		public LayerMask obstacleMask;

		public UnityEvent_StrikeInfo onStrike;
		public UnityEvent onAttack;

		private Animator animator;
		private MeleeSummoner summoner;
		private MeleeCollider _meleeCollider;
		private FollowTransform follow;

		private UnityEngine.Coroutine currentAttack;
		private Action currentCallback;
		private List<CharacterHitBox> hitThisAttack;
		private List<ICharacter> charactersHitThisAttack;
		private Transform causeCenter;
        private MeleeAttackProperties currentAttackProperties;

        private void Start() {
			hitThisAttack = new List<CharacterHitBox>();
			charactersHitThisAttack = new List<ICharacter>();
			_meleeCollider = GetComponent<MeleeCollider>();
			summoner = GetComponent<MeleeSummoner>();
            animator = GetComponent<Animator>();
			follow = GetComponent<FollowTransform>();
			// Needs an AimTarget under causeGameObject, whose position is the origin of the
			// obstacle linecast; WeaponLoader sets causeGameObject in Awake, before this runs.
			causeCenter = causeGameObject.GetComponentInChildren<AimTarget>().transform;
        }

        private IEnumerator Collide(MeleeAttackProperties attack) {
			hitThisAttack.Clear();
			charactersHitThisAttack.Clear();
            _meleeCollider.StartAttack(attack);
			// Skipping a frame leaves the positions recorded by the collider's StartAttack as the
			// baseline for the first GetCollisions call.
			yield return 0;
			while (isActiveAndEnabled) {
				foreach (MeleeCollision collision in _meleeCollider.GetCollisions()) {
					CharacterHitBox hitBox = collision.Hit.collider.GetComponent<CharacterHitBox>();
					// A hit box is ignored if it has no CharacterHitBox, carries the never-strike
					// tag, falls outside offensiveFilter or was already struck in this attack.
					if (hitBox == null || hitBox.gameObject.HasHorseTag(neverStrikeTag) ||
					    !hitBox.MatchesFilter(offensiveFilter) || hitThisAttack.Contains(hitBox)) {
						continue;
					}
					Debug.DrawLine(hitBox.transform.position, causeCenter.position, Color.black, 5f);
					RaycastHit obstacle;
					// A hit box behind an obstacle on obstacleMask, as seen from the cause's aim
					// target, is skipped without being recorded, so it can still be struck later
					// in the window.
					if (Physics.Linecast(causeCenter.position, hitBox.transform.position, out obstacle, obstacleMask)) {
                        continue;
					}
					// A hit box with an entity strikes that entity at most once per attack, even
					// when several of its hit boxes are touched; hit boxes without an entity are
					// limited only by hitThisAttack.
					if(hitBox.GetComponent<CharacterHitBox>() != null && hitBox.GetComponent<CharacterHitBox>().GetEntity() != null) {
						if (charactersHitThisAttack.Contains(hitBox.GetComponent<CharacterHitBox>().GetEntity())) {
							continue;
						}
						charactersHitThisAttack.Add(hitBox.GetComponent<CharacterHitBox>().GetEntity());
					}
					hitThisAttack.Add(hitBox);

					StrikeInfo strikeInfo = new StrikeInfo(causeGameObject, offensiveFilter,
						attack.character.damage, collision.Hit.point, collision.Direction, damageType,
						attack.weapon.knockback, attack.weapon.stun);
					// The hit box is recorded before Strike, so a refused strike is not retried in
					// this attack; only an accepted strike raises the event and onStrike.
					if (hitBox.Strike(strikeInfo)) {
						EventManager.Trigger(new MeleeStrikeEvent(hitBox, strikeInfo), gameObject);
						onStrike.Invoke(strikeInfo);
					}
				}
                yield return 0;
			}
		}

		public void StartAttack(MeleeAttackProperties attack, Action onEnd) {
            currentAttackProperties = attack;
			// Only one coroutine handle is kept. Starting a second attack before the first ends
			// overwrites it.
			currentAttack = StartCoroutine(StartAttackSequence(attack, onEnd));
        }

		public void EndAttackEarly() {
			if(currentAttack != null) {
				// StopAllCoroutines also ends Collide. End runs but EndVisuals does not, so OnEnd
				// events do not fire on an early end.
				StopAllCoroutines();
				End();
			}
		}

        public void EndVisuals() {
            foreach (var eventsFilter in events) {
                if (eventsFilter.Filter.Contains(currentAttackProperties)) {
                    eventsFilter.OnEnd.Invoke();
                }
            }
        }        
        
		///Used to reset animation, in case it takes longer or shorter than the length of the attack animation
		public void ResetAnimation(string trigger) {
			animator.ResetTrigger(trigger);
        }

		private IEnumerator StartAttackSequence(MeleeAttackProperties meleeAttack, Action onEnd) {
			MeleeWeaponProperties attack = meleeAttack.weapon;
			onAttack.Invoke();
			currentCallback = onEnd;
			if(summoner) {
				summoner.UseSword();
			}
			animator.SetTrigger(attack.mecanim);
			if(attack.infiniteWeaponFollow) {
				follow.StartInfiniteFollow();
			}

			// Example: a strike window of 0.2 to 0.5 seconds waits 0.2 seconds and then polls
			// collisions for 0.3 seconds; a minimum under 0.001 starts polling at once.
			if(attack.strikeWindow.minValue > 0.001f) {
				yield return new WaitForSeconds(attack.strikeWindow.minValue);	
			}
            UnityEngine.Coroutine collision = StartCoroutine(Collide(meleeAttack));

            yield return new WaitForSeconds(attack.strikeWindow.maxValue - attack.strikeWindow.minValue);

            StopCoroutine(collision);

            EndVisuals();
            End();
		}
		/// <summary>
		/// EndAttackEarly stops all coroutines before calling End; a window that closes normally
		/// leaves a next attack running. The callback must be set, which only StartAttackSequence does.
		/// </summary>
		private void End() {
			currentCallback();
			currentAttack = null;
			follow.EndInfiniteFollow();
			foreach (var eventsFilter in events) {
                if (eventsFilter.Filter.Contains(currentAttackProperties)) {
                    eventsFilter.OnEndCollisions.Invoke();
                }
            }
		}
	}

    [Serializable]
    public class AttackEvents {
        public MeleeAttackProperties[] Filter;
        public UnityEvent OnEnd;
        public UnityEvent OnEndCollisions;
    }
}
