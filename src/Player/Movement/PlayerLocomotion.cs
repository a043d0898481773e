/*
 * Drives the player character from an input direction set by SetInputDirection. Each Update first
 * refreshes midair state, saving the forward direction at takeoff and choosing the rotation speed.
 * It then turns the body toward the camera-relative input, eases the travel speed toward a target,
 * and picks a grounded or midair move direction. That direction is bent along slope normals and
 * the frame's displacement goes to CharacterMover. The speed reached is stored and becomes the
 * starting point for the next frame's easing.
 */
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Player.Movement
{
    [MonoDoc("Controls movement of the player character.")]
    [RequireComponent(typeof(MidairTester))]
    [RequireComponent(typeof(PhysicalEffects))]
    [RequireComponent(typeof(CharacterMover))]
    [RequireComponent(typeof(MotionInfo))]
    [RequireComponent(typeof(FlatGroundTester))]
    [PublicAPI]
    public class PlayerLocomotion : HorseBehaviour
    {
        [Tooltip("Player rotation will be relative to this")]
        public GameObject directionObject;

        public Vector3 InputDirection { get; private set; }
        public AnimationCurve airRotateOverSpeed;

        public float groundedRotateSpeed = 300f;
        public float midairMoveSpeed = 10f;

        [Tooltip(
            "Ratio between transform.foreward and a direction saved before leaving the ground. The resulting direction is used to move the player.")]
        public float midairDirectionBleed = 0.9f;

        [Tooltip("The speed that the player is currently travelling")]
        public float currentTargetMoveSpeed = 7f;

        public float rotateMultiplier = 1f;

        [Tooltip("The speed that the player will normally be at. Used to calculate animation weights.")]
        public float normalMoveSpeed = 7f;

        public float moveSpeedLerp = 5f;
        /// <summary>
        /// With the default of zero, midair easing does not move speed toward the midair target;
        /// speed carries over from the previous frame.
        /// </summary>
        public float midairMoveSpeedLerp;

        private PhysicalEffects effects;
        private MidairTester midairTester;
        private CharacterMover mover;
        private FlatGroundTester groundTester;
        private MotionAnalyzer motion;
        private MotionInfo motionInfo;

        /// <summary>
        /// Speed actually moved last frame, after slope bending; the easing in UpdateMovement
        /// starts from it.
        /// </summary>
        private float currentLocomotionVelocity;
        private float rotateSpeed;

        private Vector3 midairDirection;
        private float currentAim;

        private void Start()
        {
            currentAim = transform.eulerAngles.y;

            if (directionObject == null)
            {
                directionObject = Camera.main.gameObject;
            }

            midairTester = GetComponent<MidairTester>();
            mover = GetComponent<CharacterMover>();
            effects = GetComponent<PhysicalEffects>();
            motionInfo = GetComponent<MotionInfo>();
            groundTester = GetComponent<FlatGroundTester>();
            motion = GetComponent<MotionAnalyzer>();

            rotateSpeed = groundedRotateSpeed;
        }

        private void Update()
        {
            // Midair state is refreshed first because UpdateMovement reads rotateSpeed and
            // midairDirection set here.
            UpdateMidairMovement();

            UpdateMovement();
        }

        private void UpdateMidairMovement()
        {
            if (midairTester.JustWentMidair)
            {
                midairDirection = transform.forward;
            }

            rotateSpeed = midairTester.IsMidair
                ? GetMidairRotateSpeed()
                : groundedRotateSpeed;
        }

        private float GetMidairRotateSpeed()
        {
            var speed = motion.Local.AverageFlatMovePerSecond.magnitude;
            // Midair turning speed comes from the curve evaluated at the average flat speed, so it
            // varies with how fast the player is travelling.
            return airRotateOverSpeed.Evaluate(speed);
        }

        private void UpdateMovement()
        {
            var currentMoveSpeed = 0f;
            // Inputs of magnitude 0.1 or less count as no input: the body does not turn and the
            // target speed is zero, so the player slows down.
            if (InputDirection.magnitude > 0.1)
            {
                Rotate(InputDirection, effects.RotationSpeedMultiplier);

                // Example: input magnitude 0.5, VelocityMultiplier 1 and currentTargetMoveSpeed 7
                // give a grounded target of 3.5; magnitudes over 1 are clamped to 1.
                var totalSpeedMultiplier = effects.VelocityMultiplier * Mathf.Clamp01(InputDirection.magnitude);
                
                if (midairTester.IsMidair)
                {
                    currentMoveSpeed = midairMoveSpeed * totalSpeedMultiplier;
                }
                else
                {
                    currentMoveSpeed = currentTargetMoveSpeed *
                                       totalSpeedMultiplier;
                }
            }

            var lerpFactor = midairTester.IsMidair ? midairMoveSpeedLerp : moveSpeedLerp;
            
            // Eases toward the target by lerpFactor × deltaTime; from 0 toward 7 with
            // moveSpeedLerp 5 and a 0.02 s frame, the speed becomes 0.7.
            var totalLocomotionVelocity = Mathf.Lerp(currentLocomotionVelocity, currentMoveSpeed,
                lerpFactor * Time.deltaTime);

            var actualMoveDirection = midairTester.IsMidair ? CalculateMidairMove() : CalculateGroundedMove();

            if (groundTester != null && groundTester.SlopeNormals != null)
            {
                foreach (var slopeNormal in groundTester.SlopeNormals)
                {
                    // For each slope normal, slopeRight lies across the slope and upSlopeDirection
                    // lies in the slope plane at right angles to it.
                    var slopeRight = Vector3.Cross(slopeNormal, Vector3.down);
                    var upSlopeDirection = Vector3.Cross(slopeNormal, slopeRight);
            
                    var slopeFactor = Vector3.Dot(actualMoveDirection, upSlopeDirection);
                    // A move pointing strongly against upSlopeDirection (dot ≤ -0.8) is left as is
                    // for that normal; otherwise its component along upSlopeDirection is removed,
                    // since Cross(slopeRight, slopeNormal) is upSlopeDirection negated.
                    if (slopeFactor <= -0.8)
                    {
                        continue;
                    }
                    actualMoveDirection = Vector3.ProjectOnPlane(actualMoveDirection, Vector3.Cross(slopeRight, slopeNormal));
                }
            }

            var move = actualMoveDirection * totalLocomotionVelocity;
            mover.AddMove(move * Time.deltaTime);

            // Projection can shorten the direction, so the stored speed may be lower than the
            // eased value.
            currentLocomotionVelocity = move.magnitude;

            motionInfo.InMotion = InputDirection.magnitude > 0.1f;
        }

        private Vector3 CalculateGroundedMove()
        {
            // player follows their body model forward vector while on ground
            var direction = transform.forward;

            if (groundTester.OnWalkable)
            {
                // Forward is flattened onto the ground plane and renormalized so the move follows
                // the ground at full length.
                direction = Vector3.ProjectOnPlane(direction, groundTester.SlopeNormal).normalized;

                // prevent moving upwards on slopes
                if (Vector3.Dot(direction, groundTester.SlopeDirection) < -0.01f)
                {
                    // Turns up to 0.1 radians (about 5.7°) toward straight down per frame, keeping
                    // the length since the magnitude delta is 0.
                    direction = Vector3.RotateTowards(direction, Vector3.down, 0.1f, 0f);
                }
            }

            return direction;
        }

        private Vector3 CalculateMidairMove()
        {
            // player tries to follow forward direction while preserving a bit of momentum gained over the course of the jump
            var dir = Vector3.Lerp(transform.forward.SetY(0).normalized, midairDirection, midairDirectionBleed);
            // Lerping two unit vectors gives a shorter vector, so it is renormalized.
            return dir.normalized;
        }

        private void Rotate(Vector3 directionVector, float rotateSpeedMultiplier)
        {
            // Worked through: camera yaw 0 and input (0,0,1) give cameraRot -π/2, inputRot π/2,
            // comboRot π and currentAim 0, while input (1,0,0) gives 90. With camera yaw 90, input
            // (0,0,1) gives 90, so the aim is camera-relative, in degrees.
            var cameraRot = -directionObject.transform.eulerAngles.y * Mathf.Deg2Rad - (Mathf.PI / 2);
            var inputRot = Mathf.Atan2(directionVector.z, directionVector.x);
            var comboRot = cameraRot + inputRot + Mathf.PI;

            currentAim = -comboRot * Mathf.Rad2Deg + 180;

            // A rotateSpeed of 300 with both multipliers at 1 turns at most 6° in a 0.02 s frame.
            var rotateStep = rotateSpeed * rotateSpeedMultiplier * Time.deltaTime * rotateMultiplier;

            // MoveTowardsAngle takes the shorter way around through 0/360, and the step is
            // measured in degrees.
            var newAngle =
                Mathf.MoveTowardsAngle(transform.eulerAngles.y, currentAim, rotateStep);

            var eulerAngles = transform.eulerAngles;
            transform.eulerAngles = new Vector3(eulerAngles.x, newAngle, eulerAngles.z);
        }

        /// <summary>
        /// Set the movement direction of the player. Right is X, up is Z. Values are usually normalized between -1 and 1.
        /// </summary>
        public void SetInputDirection(Vector3 input)
        {
            InputDirection = input;
        }
    }
}
