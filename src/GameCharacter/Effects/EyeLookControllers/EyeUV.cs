/*
 * Steers an eye by sliding the main texture of one material instead of rotating a bone. Each
 * Update builds an eye frame from the mount transform: focal point, normal, and an up vector
 * turned upDirection degrees about the normal. It clamps the direction to target inside a cone
 * around constrainDirection and splits it into horizontal and vertical angles. Those angles become
 * a texture offset. The material is fetched once by materialID from MaterialSharer in Start, which
 * Update relies on.
 */
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects.EyeLookControllers
{
    [MonoDoc("Manages the look direction of a single eye")]
    [RequireComponent(typeof(MaterialSharer))]
    public class EyeUV : EyeController
    {
        #region Control Settings

        /// <summary>
        /// Written to the texture scale every frame; together with the offset it picks the part of
        /// the texture that shows.
        /// </summary>
        [Header("Control")]
        public Vector2 size;

        #endregion

        #region Material Settings

        [Header("Material Selection")]
        public int materialID;

        #endregion

        #region Position Settings

        [Header("Position Settings")]
        [Tooltip("All movement will be calculated relative to this. Generally the head bone should be used.")]
        public Transform mount;

        [Tooltip("Virtual center of the eye.")]
        public Vector3 focalPoint;

        [Tooltip("Direction heading directly from the focal point to the center of the pupil.")]
        public Vector3 normalDirection;

        [Tooltip("Angle perpendicular to normal that is the eye's up direction.")]
        public float upDirection;

        #endregion

        #region Mapping Settings

        /// <summary>
        /// Per-axis angle range in degrees passed to GameMath.Map, from minus to plus this value,
        /// onto the 0 to 1 offset range.
        /// </summary>
        [Header("Mapping")]
        public Vector2 movementAngleMap;

        /// <summary>
        /// With constrainAngle, defines a cone in mount space; directions farther than
        /// constrainAngle degrees from its axis are pulled to its edge.
        /// </summary>
        public Vector3 constrainDirection;
        public float constrainAngle;

        #endregion

        Material material;

        // Use this for initialization
        void Start()
        {
            material = GetComponent<MaterialSharer>().GetMaterialInstance(materialID);
        }

        // Update is called once per frame
        void Update()
        {
            var focusPoint = mount.TransformPoint(focalPoint);
            var normal = mount.TransformDirection(normalDirection);
            var constrain = mount.TransformDirection(constrainDirection);
            var up = CalculateUp(normal);

            var direction = (target - focusPoint).normalized;
            // constrain direction
            if(Vector3.Angle(constrain, direction) > constrainAngle)
            {
                // RotateTowards takes radians, so the degree limit is converted; e.g. a direction
                // 35 degrees off with constrainAngle 20 ends 20 degrees from the cone axis, toward
                // the target.
                direction = Vector3.RotateTowards(constrain, direction, Mathf.Deg2Rad * constrainAngle, 0);
            }

            var relativeAngle = Project(focusPoint, normal, up, direction);

            // Scale is rewritten every frame, so changing size at runtime takes effect
            // immediately.
            material.mainTextureScale = size;

            // Shifting by half the scale centres the shown window on the mapped point: size
            // (0.5,0.5) with a mapped value of (0.5,0.5) gives an offset of (0.25,0.25).
            var offset = size * -.5f;

            var mapped = new Vector2()
            {
                x = GameMath.Map(relativeAngle.x, -movementAngleMap.x, movementAngleMap.x, 0f, 1),
                y = GameMath.Map(relativeAngle.y, -movementAngleMap.y, movementAngleMap.y, 0f, 1)
            };

            material.mainTextureOffset = mapped + offset;
        }

        /// <summary>
        /// Returns signed degrees between planeForward and toTarget. Horizontal is measured in the
        /// plane normal to planeUp, negative on the side opposite Cross(planeForward, planeUp).
        /// Vertical is measured in the plane normal to that side axis, negative below planeUp.
        /// </summary>
        Vector2 Project(Vector3 planePoint, Vector3 planeForward, Vector3 planeUp, Vector3 toTarget)
        {
            // Horizontal Angle

            var xAxis = Vector3.Cross(planeForward, planeUp);
            var projectedHorizontal = Vector3.ProjectOnPlane(toTarget, planeUp);
            var angleH = Vector3.Angle(planeForward, projectedHorizontal);

            if (Vector3.Dot(xAxis, projectedHorizontal) < 0)
                angleH *= -1;

            // Vertical Angle

            var projectedVertical = Vector3.ProjectOnPlane(toTarget, xAxis);
            var angleV = Vector3.Angle(planeForward, projectedVertical);
            
            if (Vector3.Dot(planeUp, projectedVertical) < 0)
                angleV *= -1;

            // Scene-view rays for the target direction and both projections; they do not affect
            // the result.
            Debug.DrawRay(planePoint, toTarget, Color.blue);
            Debug.DrawRay(planePoint, projectedHorizontal, Color.red);
            Debug.DrawRay(planePoint, projectedVertical, Color.green);

            return new Vector2(angleH, angleV);
        }



        /// <summary>
        /// Draws the focal point, normal and up vector, the cone axis in red, and four black rays
        /// at plus and minus constrainAngle about two perpendicular axes that mark the cone's edge.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (mount == null)
                return;
            var focusPoint = mount.TransformPoint(focalPoint);
            var normal = mount.TransformDirection(normalDirection);
            var up = CalculateUp(normal);
            var constrain = mount.TransformDirection(constrainDirection);
            var constrainUp = CalculateUp(constrain);
            var constrainHorizontal = Vector3.Cross(constrain, constrainUp);

            Gizmos.color = Color.white;
            Gizmos.DrawSphere(focusPoint, .02f);

            Gizmos.DrawRay(focusPoint, normal.normalized);
            Gizmos.DrawRay(focusPoint, up);

            Gizmos.color = Color.red;
            Gizmos.DrawRay(focusPoint, constrain);

            Gizmos.color = Color.black;
            Gizmos.DrawRay(focusPoint, Quaternion.AngleAxis(constrainAngle, constrainUp) * constrain);
            Gizmos.DrawRay(focusPoint, Quaternion.AngleAxis(-constrainAngle, constrainUp) * constrain);

            Gizmos.DrawRay(focusPoint, Quaternion.AngleAxis(constrainAngle, constrainHorizontal) * constrain);
            Gizmos.DrawRay(focusPoint, Quaternion.AngleAxis(-constrainAngle, constrainHorizontal) * constrain);
        }

        /// <summary>
        /// Crosses the normal with the mount's right axis, then spins that vector upDirection
        /// degrees around the normal. If the normal lies along mount.right, the cross product and
        /// the returned up are both zero.
        /// </summary>
        Vector3 CalculateUp(Vector3 normal)
        {
            var horizontal = Vector3.Cross(normal, mount.right);
            return Quaternion.AngleAxis(upDirection, normal) * horizontal;
        }

        protected override void OnValidate()
        {
            // Keeps the stored normal at unit length whenever the inspector changes it.
            normalDirection = normalDirection.normalized;
        }
    }
}
