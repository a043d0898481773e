/*
 * Raises the player's target move speed while a gallop is held. StartGallop sets Accelerating and
 * pushes a disable onto the LookManager. Update then advances a 0–1 progress that
 * speedOverProgress maps to a multiple of the base speed. EndGallop switches to Decelerating,
 * which eases back to the base speed and then goes Idle. Sharp turns and head-on collisions pull
 * progress back, and the resulting speed also drives field of view, turn rate, wind volume and the
 * threshold events.
 */
using Assets.Scripts.Application;
using Assets.Scripts.Developer;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Player.Movement
{
	[MonoDoc("Increases the player's locomotion speed when a button is held.")]
	[RequireComponent(typeof(PlayerLocomotion))]
	[RequireComponent(typeof(LookManager))]
	[RequireComponent(typeof(ConsumableResourceManager))]
	[RequireComponent(typeof(FlatGroundTester))]
	public class Gallop : HorseBehaviour
	{
		[Space(15), Tooltip("headLook will stay inactive for this long after gallop ends")]
		public float enablePersistence = 0.2f;

		public CharacterMover mover;

		[Header("Speeds")] public AnimationCurve speedOverProgress;
		public float progressSpeed;
		public float accelerateSpeedLerp;
		public float decelerateSpeedLerp;
		public float rotationSpeedEffect;

		[Header("Rotation Penalty")] public float rotationPenaltyEffect;
		public float rotationPenaltyTrigger;
		public float rotationPenaltyTarget;

		[Header("Collision Penalty")] public float collisionPenaltyEffect;
		public float collisionPenaltyTrigger;

		public AnimationCurve fovOverSpeedDelta;
		public AnimationCurve accelerationOverSlope;

		public GallopEvent[] gallopEvents;
		public UnityEvent onStart;
		public UnityEvent onEnd;

		public AudioSource windAudio;
		public AnimationCurve windVoluemOverSpeedDelta;

		private PlayerLocomotion locomotion;
		private LookManager look;
		private FieldOfViewManager fov;
		private FlatGroundTester ground;

		private float normalSpeed;
		private float progress;
		private GallopState state;
		private bool prevAxisDown;
		private float prevRotation;

		private GallopDebug debug;

		// Use this for initialization
		private void Start()
		{
			locomotion = GetComponent<PlayerLocomotion>();
			fov = GlobalRequirements.Instance.mainCamera.GetComponent<FieldOfViewManager>();
			look = GetComponent<LookManager>();
			ground = GetComponent<FlatGroundTester>();
			// Cached once at Start; every later speed and delta is measured against this snapshot,
			// not the live value.
			normalSpeed = locomotion.normalMoveSpeed;
			state = GallopState.Idle;
			debug = FindObjectOfType<GallopDebug>();
			prevRotation = transform.eulerAngles.y;
		}

		private void OnControllerColliderHit(ControllerColliderHit hit)
		{
			// Acos of moveDirection.y is the angle from straight up, so subtracting 90 gives the
			// move's elevation; for example, a flat move (y = 0) gives 0, while moves steeper than
			// MaximumSlopeAngle are ignored.
			if (Mathf.Abs(Mathf.Rad2Deg * Mathf.Acos(hit.moveDirection.y) - 90) > mover.MaximumSlopeAngle)
			{
				return;
			}

			Vector2 playerVector = hit.moveDirection.xz().normalized;
			Vector2 wallVector = hit.normal.xz().normalized;
			// Maps the angle between the move and the wall normal to the range -1..1: a head-on
			// hit (dot -1, acos π) gives 1, a glancing hit (dot 0) gives 0.
			float angle = (Mathf.Acos(Vector2.Dot(playerVector, wallVector)) - Mathf.PI / 2) / (Mathf.PI / 2);

			if (angle > collisionPenaltyTrigger)
			{
				angle -= collisionPenaltyTrigger;
				// Only the excess over the trigger counts; with trigger 0.5 a head-on hit lerps
				// progress toward 0 by 0.5 × effect × deltaTime.
				progress = Mathf.Lerp(progress, 0, angle * collisionPenaltyEffect * Time.deltaTime);
			}
		}

		// Update is called once per frame
		private void Update()
		{
			// If inactive, sync up debug and clear local variables
			if (state == GallopState.Idle)
			{
				if (debug != null)
				{
					debug.Target = normalSpeed * 2;
					debug.Speed = locomotion.currentTargetMoveSpeed;
					debug.Progress = 0;
					debug.RotationMultiplier = 1;
				}

				return;
			}

			// Determine rotation penalty
			float rotDelta = Mathf.Abs(Mathf.DeltaAngle(prevRotation, transform.eulerAngles.y) / Time.deltaTime);
			prevRotation = transform.eulerAngles.y;
			if (rotDelta > rotationPenaltyTrigger)
			{
				rotDelta -= rotationPenaltyTrigger;
				progress = Mathf.Lerp(progress, rotationPenaltyTarget, Time.deltaTime * rotDelta * rotationPenaltyEffect);
			}

			// Update the progress variable
			// Get the speed from the curve
			float speedTarget;
			if (state == GallopState.Accelerating)
			{
				// A squared magnitude above 0.25 means a stick deflection above 0.5; anything
				// smaller drops progress to 0 and the target to base speed.
				if (locomotion.InputDirection.sqrMagnitude > 0.25f)
				{
					if (ground.OnWalkable)
					{
						float currentSlopeDegree = ground.ForwardSlopeAngle;
						float accelerationMultiplier = accelerationOverSlope.Evaluate(currentSlopeDegree);
						// Progress grows only on walkable ground, at a rate scaled by the slope
						// curve, and MoveTowards stops it at 1.
						progress = Mathf.MoveTowards(progress, 1.0f, (progressSpeed * Time.deltaTime) * accelerationMultiplier);
					}
					speedTarget = speedOverProgress.Evaluate(progress);
				}
				else
				{
					progress = 0;
					speedTarget = 1;
				}
			}
			else if (state == GallopState.Decelerating)
			{
				speedTarget = 1;
				if (debug != null)
				{
					debug.Progress = 0;
				}
			}
			else
			{
				// Idle already returned above, so only a state outside the three handled ones
				// reaches this line.
				throw new System.NotImplementedException();
			}

			// Lerp to the target speed
			locomotion.currentTargetMoveSpeed = Mathf.Lerp(locomotion.currentTargetMoveSpeed, normalSpeed * speedTarget, accelerateSpeedLerp * Time.deltaTime);

			// Get normalized version of the target speed
			float speedDelta = locomotion.currentTargetMoveSpeed / normalSpeed;
			// At double speed (speedDelta 2) with rotationSpeedEffect 0.5 the multiplier is 0.5,
			// so faster running turns more slowly; below base speed it goes above 1.
			locomotion.rotateMultiplier = 1 + (1 - speedDelta) * rotationSpeedEffect;

			// A released gallop goes Idle once its speed multiplier is back within 0.05 of the target.
			if (state == GallopState.Decelerating && Mathf.Abs(speedDelta - speedTarget) < 0.05f)
			{
				state = GallopState.Idle;
			}

			// Get target speed in terms of how much it's above the base speed
			float delta = ((locomotion.currentTargetMoveSpeed / normalSpeed) - 1);

			// Set the fov based on this delta value
			fov.DeltaChange(fovOverSpeedDelta.Evaluate(delta));

			// Update and start/end appropriate events for the delta if applicable
			CheckGallopEvents(delta);

			// The state can have turned Idle earlier in this same frame, which mutes the wind
			// right away.
			if (state == GallopState.Idle)
			{
				windAudio.volume = 0;
			}
			else
			{
				windAudio.volume = windVoluemOverSpeedDelta.Evaluate(delta);
			}

			// Sync up debug
			if (debug != null)
			{
				debug.Target = normalSpeed * 2;
				debug.Progress = progress;
				debug.Speed = locomotion.currentTargetMoveSpeed;
				debug.RotationMultiplier = locomotion.rotateMultiplier;
			}
		}

		private void CheckGallopEvents(float delta)
		{
			// Reached latches each event so it fires once per crossing; a delta exactly equal to
			// the threshold changes nothing.
			foreach (GallopEvent galopEvent in gallopEvents)
			{
				if ((delta > galopEvent.SpeedDelta) && !galopEvent.Reached)
				{
					galopEvent.Reach();
				}
				else if (delta < galopEvent.SpeedDelta && galopEvent.Reached)
				{
					galopEvent.End();
				}
			}
		}

		public void StartGallop()
		{
			// Only a repeat call while already accelerating is ignored; calling during
			// Decelerating restarts acceleration and pushes another disable while the earlier
			// timer's pop is still pending.
			if (state == GallopState.Accelerating)
			{
				return;
			}

			state = GallopState.Accelerating;
			progress = 0;
			look.PushDisableStack();
			onStart.Invoke();
		}

		public void EndGallop()
		{
			// Only an accelerating gallop ends, so each EndGallop schedules one pop to match its
			// StartGallop push.
			if (state != GallopState.Accelerating)
			{
				return;
			}

			state = GallopState.Decelerating;
			// Look stays disabled for enablePersistence seconds after release rather than
			// returning immediately.
			StartCoroutine(PersistenceTimer());
			locomotion.rotateMultiplier = 1;
			if (debug != null)
			{
				debug.RotationMultiplier = 1;
			}
			onEnd.Invoke();
		}

		private IEnumerator PersistenceTimer()
		{
			yield return new WaitForSeconds(enablePersistence);
			look.PopDisableStack();
		}
	}
}
