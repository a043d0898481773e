/*
 * Collects per-frame movement requests, adds its own gravity-driven Velocity, and applies the
 * total with one CharacterController.Move call in Update. Other components queue frame
 * displacements through AddMove or change Velocity directly. Update resets, clamps and accelerates
 * Velocity, then bends it on steep ground. It then sums the queue, constrains the sum against
 * slope normals from FlatGroundTester, and clears the queue. OnSlope is set inside
 * ConstrainSlopeMovement, so the slope damping in Update reads the value from the previous frame.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.Inspector;
using UnityEngine;

using Assets.Scripts.GameCharacter.Helpers;

namespace Assets.Scripts.GameCharacter.Transformation
{
    [MonoDoc("Combines moves every frame so CharacterController.Move() is only called once per frame")]
    [RequireComponent(typeof(CharacterController))]
    [RequireComponent(typeof(FlatGroundTester))]
    public class CharacterMover : Assets.Scripts.HorseLibs.HorseBehaviour
    {
        public float gravityLimit = -30;
        [Header("Gravity")]
        public float startGravity = 0; // How fallen will it be after 1 second, in terms of gravity
        public float slopeFriction; // How quickly it accelerates down hills

        public float MaximumSlopeAngle { get { return characterController.slopeLimit; } }

        public bool OnSlope { get; private set; }
        public bool Gravity { get; private set; }
        public bool JumpGravity { get; private set; }

        CharacterController characterController;
        FlatGroundTester groundTester;
        List<Vector3> moves;

        public Vector3 Velocity;

        void Start()
        {
            characterController = GetComponent<CharacterController>();
            groundTester = GetComponent<FlatGroundTester>();
            // Gives the ground tester its flatness threshold as the cosine of the controller's
            // slope limit; a 45 degree limit gives about 0.707.
            groundTester.ignoreSlopesWhenFlatDot = Mathf.Cos(MaximumSlopeAngle * Mathf.Deg2Rad);
            moves = new List<Vector3>();
            Gravity = true;
            JumpGravity = true;
        }

        /// <summary>
        /// Time.deltaTime not included, but these moves WILL be multiplied by deltaTime every frame. So 1m would be 1m/sec.
        /// </summary>
        public void AddMove(Vector3 move)
        {
            // moves is created in Start, so requests made before Start, or while the component is
            // disabled, are dropped.
            if (moves == null || !enabled)
                return;
            moves.Add(move);
        }

        public void AddVelocity(Vector3 add)
        {
            Velocity += add;
        }

        public void NegateHorizontalVelocity()
        {
            Velocity.x = 0;
            Velocity.z = 0;
        }

        public void SetGravity(bool gravity)
        {
            Gravity = gravity;
            if (gravity)
            {
                // Overwrites all of Velocity, horizontal part included, with a starting fall. With
                // gravity (0,-9.81,0) and startGravity 0.5 the result is (0,-4.905,0); the default
                // startGravity of 0 leaves it at zero.
                Velocity = Physics.gravity * startGravity;
            }
            else
                Velocity = Vector3.zero;
        }

        public void SetJumpGravity(bool gravity)
        {
            JumpGravity = gravity;
        }

        bool ShouldFall()
        {
            return JumpGravity && Gravity;
        }

        void Update()
        {
            var angle = groundTester.SlopeAngle;
            // Landing on walkable, non-slippery ground while moving down, or a SlopeAngle above
            // 100, restarts gravity, which resets Velocity.
            if ((characterController.isGrounded && angle < MaximumSlopeAngle && !groundTester.OnSlippery && Velocity.y < 0) || (angle > 100))
                SetGravity(true);

            // The clamp runs before this frame's gravity is added, so the value used this frame
            // can be up to one frame of gravity below gravityLimit.
            if (Velocity.y < gravityLimit)
                Velocity.y = gravityLimit;

            if (ShouldFall())
                Velocity += Physics.gravity * Time.deltaTime;

            if (OnSlope)
            {
                foreach (var normal in groundTester.SlopeNormals)
                {
                    // planeAxis is horizontal and lies in the slope. By the triple-product
                    // identity, downhill equals world up minus (up·normal)·normal. That is the
                    // projection of up onto the slope, and its length is the sine of the slope
                    // angle.
                    var planeAxis = Vector3.Cross(normal, Vector3.down);
                    var downhill = Vector3.Cross(normal, planeAxis);
                    if (Vector3.Dot(Velocity, downhill) > -0.8)
                    {
                        // Projecting onto the plane whose normal is -downhill removes Velocity's
                        // component along that fall line. Only x and z are eased toward the
                        // result, at a rate of slopeFriction per second, and Mathf.Lerp clamps the
                        // factor at 1.
                        var adjusted = Vector3.ProjectOnPlane(Velocity, Vector3.Cross(planeAxis, normal));
                        Velocity.x = Mathf.Lerp(Velocity.x, adjusted.x, Time.deltaTime * slopeFriction);
                        Velocity.z = Mathf.Lerp(Velocity.z, adjusted.z, Time.deltaTime * slopeFriction);
                    }
                }
            }

            // Velocity is turned into this frame's displacement here. Every other queued entry is
            // summed as it was added, so callers scale by Time.deltaTime themselves.
            AddMove(Velocity * Time.deltaTime);
            var aggregateMove = moves.Aggregate(Vector3.zero, (current, move) => current + move);
            aggregateMove = ConstrainSlopeMovement(aggregateMove);
            characterController.Move(aggregateMove);
            // Clearing after Move keeps each request to exactly one frame.
            moves.Clear();

        }

        Vector3 ConstrainSlopeMovement(Vector3 move)
        {
            var angle = groundTester.SlopeAngle;
            // Surfaces steeper than the controller's limit but under 89 degrees, or any slippery
            // ground, count as a slope.
            OnSlope = ((angle > MaximumSlopeAngle) && (angle < 89)) || groundTester.OnSlippery;
            if (OnSlope)
            {
                foreach (var normal in groundTester.SlopeNormals)
                {
                    // Moves leaving a surface are kept. Moves into it lose the component along its
                    // normal, so the character slides along the face.
                    if (Vector3.Dot(move, normal) > 0)
                        continue;
                    move = Vector3.ProjectOnPlane(move, normal);
                }
                // Turns the move at most 0.1 radians, about 5.7 degrees, toward straight down
                // without changing its length, pulling the character down the slope each frame.
                move = Vector3.RotateTowards(move, Vector3.down, maxRadiansDelta:0.1f, maxMagnitudeDelta:0f);
            }
            return move;
        }
    }
}
