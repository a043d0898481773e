using System.Collections;
using Assets.Scripts.Application;
using Assets.Scripts.Developer;
using Assets.Scripts.GameCharacter;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Player.Movement
{
	[MonoDoc("Controls player character jumping.")]
	[RequireComponent(typeof(CharacterController))]
	[RequireComponent(typeof(PhysicalEffects))]
	[RequireComponent(typeof(FlatGroundTester))]
	[RequireComponent(typeof(ConsumableResourceManager))]
	[RequireComponent(typeof(MidairTester))]
	[RequireComponent(typeof(CharacterMover))]
	public class Jumps : HorseBehaviour
	{
		public float fallTriggerDistance = 3;

		/// <summary>
		/// How fast the player recovers jump velocity, per second, after landing from a jump.
		/// </summary>
		[Tooltip("How fast the player recovers jump velocity, per second, after landing from a jump.")]
		public float jumpRecoveryRate = 0.1f;

		public Animator animator;

		[Header("Actions")]
		public JumpAction longJumpAction;
		public JumpAction highJumpAction;
		public JumpAction fallAction;

		[Header("Resource Consumption")]
		public ConsumableResource resource;
		public int amountToConsume;

		[Space(15), Tooltip("Player's Midair property will be forced to true for this long when a jump starts")]
		public float setMidairTime;

		public AnimationCurve powerOverSpeed;

		public PlayerLocomotion motion;

		public float uphillBoost;

		/// <summary>
		/// Cancel a jupm (stop moving horizontally) when there is a collision that coincides with this dot product value.
		/// </summary>
		public float headbuttCancelDot;

		/// <summary>
		/// Cancel a jump when the player's horizontal movement is higher than this while colliding with something that
		/// leads to satisfying <see cref="headbuttCancelDot"/>.
		/// </summary>
		public float headbuttCancelMinimumSpeed;

		public bool IsInJump { get; private set; }

		private PhysicalEffects pEffects;
		private CharacterController characterController;
		private FlatGroundTester flatGroundTester;
		private ConsumableResourceManager resources;
		private MidairTester midair;
		private CharacterMover characterMover;
		private TiltByVerticalVelocity tilter;
		private MotionAnalyzer motionAnalyzer;
		private PlayerLocomotion locomotion;

		private bool powered;
		private bool jumpCanceled = false;
		private float lastLandingTime;
		private float jumpPenaltyPercent;

		private void Start()
		{
			this.motionAnalyzer = this.GetComponent<MotionAnalyzer>();
			this.animator = animator != null ? animator : this.GetComponent<Animator>();
			this.pEffects = this.GetComponent<PhysicalEffects>();
			this.characterController = this.GetComponent<CharacterController>();
			this.flatGroundTester = this.GetComponent<FlatGroundTester>();
			this.resources = this.GetComponent<ConsumableResourceManager>();
			this.midair = this.GetComponent<MidairTester>();
			this.characterMover = this.GetComponent<CharacterMover>();
			this.tilter = this.GetComponentInChildren<TiltByVerticalVelocity>();
			this.locomotion = this.GetComponent<PlayerLocomotion>();
			this.lastLandingTime = 0;
			this.jumpPenaltyPercent = 0;
		}

		private void Update()
		{
			// If the player isn't touching the ground, and a jump isn't started and they aren't directly above
			// a walkable surface that they can't walk down, then start a fall
			if (this.characterController.isGrounded == false &&
			    IsInJump == false &&
			    !Physics.Raycast(new Ray(transform.position + this.characterController.center, Vector3.down), fallTriggerDistance))
			{
				StartCustomCoroutine(JumpSequence(fallAction));
			}

			if (this.characterController.isGrounded == true)
			{
				// The headbutt cancel lasts until the player touches ground again.
				this.jumpCanceled = false;
			}
		}

		/// <summary>
		/// Initiates a jump that propels the player in front of them if the <see cref="DodgeJump"/> action is triggered.
		/// </summary>
		public void DodgeJump()
		{
			// If the player can jump and they have sufficient resources...
			if (this.CanJump() &&
			    (resource == null || resources.TryUseResource(resource, amountToConsume)))
			{
				StartCustomCoroutine(JumpSequence(longJumpAction));
			}
		}

		/// <summary>
		/// Initiates a jump that propels the player up if the <see cref="HighJump"/> action is triggered.
		/// </summary>
		/// <seealso cref="DodgeJump"/>
		public void HighJump()
		{
			// Trigger a high jump
			if (this.CanJump())
			{
				StartCustomCoroutine(JumpSequence(highJumpAction));
			}
		}

		/// <summary>
		/// Ends an ongoing jump or fall by flagging for the end of the current action in the timer loop.
		/// </summary>
		public void EndJumpPower()
		{
			powered = false;
		}

		private IEnumerator JumpSequence(JumpAction action)
		{
			// Guards against overlapping sequences; a fall started from Update while jumping is
			// dropped here.
			if (this.IsInJump)
				yield break;

			// Lower jump velocity if the player has jumped multiple times in quick succession without landing between them.
			// The more jumps in quick succession, the lower the velocity of the jump.
			float jumpPenaltyReduction = (Time.time - this.lastLandingTime) * jumpRecoveryRate;
			this.jumpPenaltyPercent = Mathf.Clamp(this.jumpPenaltyPercent - jumpPenaltyReduction, 0, 1);
			float jumpPenalty = action.jumpVelocityDecay.Evaluate(this.jumpPenaltyPercent);

			this.IsInJump = true;
			bool isInRiseJump = false;
			powered = true;
			tilter.SetActive(true);

			float power = this.powerOverSpeed.Evaluate(this.motion.currentTargetMoveSpeed);
			Vector3 moveVelocity = transform.forward * action.velocity.x * power * jumpPenalty;
			Vector3 additiveMove = transform.forward * action.velocityMultiply.x;
			// Adds a share of the current flat ground speed on top of the base forward velocity.
			moveVelocity += additiveMove * this.motionAnalyzer.Local.AverageFlatMovePerSecond.magnitude;

			moveVelocity.y = action.velocity.y + (this.motionAnalyzer.Local.AverageMovePerSecond.y * action.velocityMultiply.y);

			// Only boost jump cloesr to normal speed, since boosting at very low speeds also boosts too much.
			float normalizedSpeed = this.motionAnalyzer.Local.AverageFlatMovePerSecond.magnitude / this.locomotion.normalMoveSpeed;
			normalizedSpeed = Mathf.Clamp01(normalizedSpeed);

			// Uphill boost.
			moveVelocity.y *= Mathf.Max(1.0f, this.flatGroundTester.ForwardSlopeAngle * uphillBoost * normalizedSpeed + 1.0f);

			this.characterMover.AddVelocity(moveVelocity);

			animator.SetTrigger(action.jumpMecanimName);
			midair.ForceMidairForTime(setMidairTime);

			action.Start();
			float jumpTime = 0;

			if (action.maxFloatTime > 0)
			{
				isInRiseJump = true;
				// While floating, jump gravity is off; it is turned back on when power ends, the
				// jump is cancelled, or maxFloatTime passes.
				this.characterMover.SetJumpGravity(false);
			}

			while (this.IsInJump)
			{
				yield return 0;
				jumpTime += Time.deltaTime;

				// minimumTime keeps the ground test from ending the jump on its first frames,
				// before the player has left the ground.
				if (jumpTime > action.minimumTime && this.flatGroundTester.OnWalkable)
				{
					break;
				}

				if (isInRiseJump == true)
				{
					// Jump "float"
					if (!powered || this.jumpCanceled == true || jumpTime >= action.maxFloatTime)
					{
						isInRiseJump = false;
						this.characterMover.SetJumpGravity(true);
					}
				}
			}

			// Gravity is restored here as well, in case the loop ended while still floating.
			isInRiseJump = false;
			this.characterMover.SetJumpGravity(true);
			this.lastLandingTime = Time.time;
			// Every landed jump, including falls, raises the penalty for the next one; it may
			// exceed 1 until clamped on the next jump.
			this.jumpPenaltyPercent += action.decayPerJump;

			animator.SetTrigger(action.landMecanimName);
			action.End();
			this.IsInJump = false;
			tilter.SetActive(false);
			
		}

		private void OnControllerColliderHit(ControllerColliderHit hit)
		{
			if (!this.IsInJump)
			{
				return;
			}

			// A negative dot means moving into the surface; a low threshold means only head-on
			// hits cancel.
			if (Vector3.Dot(hit.moveDirection, hit.normal) < this.headbuttCancelDot)
			{
				if (this.motionAnalyzer.Local.AverageFlatMovePerSecond.magnitude > this.headbuttCancelMinimumSpeed)
				{
					this.jumpCanceled = true;
					this.characterMover.NegateHorizontalVelocity();
				}
			}
		}

		private bool CanJump()
		{
			// Ensure the player is on the ground
			if (!this.flatGroundTester.OnWalkable)
			{
				return false;
			}
			// Ensure the player isn't in the air
			if (midair.IsMidair)
			{
				return false;
			}

			// Ensure that the player is aiming in the direction of the slope if they are on a slope -- can't jump up an
			// incline they aren't looking at (facing).
			if (this.characterMover.OnSlope &&
			    Vector3.Dot(transform.forward, flatGroundTester.SlopeDirection) < 0f)
			{
				return false;
			}

			// Ensure the player has sufficient energy
			if (pEffects.VelocityMultiplier <= 0.2f)
			{
				return false;
			}

			return true;
		}
	}
}
