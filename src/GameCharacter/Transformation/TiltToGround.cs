/*
 * Tilts a transform to follow the ground below by raycasting down and easing its local up axis
 * toward the hit normal, while keeping its yaw. Tilting pauses while a MidairTester reports
 * midair, and is skipped on tagged ground and on ground steeper than maxAngleFromUp. A GroundHit
 * snapshot lets it stop recomputing once it is within 2 degrees and nothing under it has changed.
 */
using UnityEngine;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.HorseTags;
using Assets.Scripts.Utilities.Extensions;

namespace Assets.Scripts.GameCharacter.Transformation
{
    [MonoDoc("Tilts a transform to match the incline of the polygon below.")]
    public class TiltToGround : Assets.Scripts.HorseLibs.HorseBehaviour
    {
        [Tooltip("How far above the transform the raycast down")]
        public float yOffset;
        [Tooltip("Tilt will be cancelled if the ground normal is this far from up")]
        public float maxAngleFromUp;
        public float rotationLerp = 5f;
        public float maxDistance = 1f;
        [Tooltip("Anything with this tag will not be tilted to")]
        public HorseTag noTiltTag;

        GroundHit previousHit;
        float lerpDiff;

        Vector3 curNormal = Vector3.up;

        MidairTester midair;

        void Start()
        {
            midair = GetComponent<MidairTester>();
            // A delta of 10 with the default rotationLerp of 5 gives a factor of 50, which
            // Vector3.Lerp clamps to 1, so the first tilt snaps straight to the ground.
            // forceChange skips the unchanged check.
            Tilt(10, true);
        }

        void Update()
        {
            if (midair == null)
            {
                Tilt(Time.deltaTime, false);
            }
            else
            {
                if (!midair.IsMidair)
                    Tilt(Time.deltaTime, false);
            }
        }

        void Tilt(float deltaTime, bool forceChange)
        {
            var pos = transform.position;
            pos.y += yOffset;
            RaycastHit hit;
            if (Physics.Raycast(pos, Vector3.down, out hit, maxDistance: maxDistance))
            {

                Vector3 localGroundNormal = hit.normal;
                // The rotation written is localRotation, so the normal is first taken into the
                // parent's space.
                if (transform.parent != null)
                    localGroundNormal = transform.parent.InverseTransformDirection(hit.normal); // The calculations are based on the parent
                // Tagged ground and steep ground return early, leaving both the tilt and curNormal
                // as they are.
                if (hit.collider.gameObject.HasHorseTag(noTiltTag))
                    return;
                if (Vector3.Angle(localGroundNormal, Vector3.up) >= maxAngleFromUp)
                    return;

                var curDir = transform.localRotation.eulerAngles.y;

                var hitInfo = new GroundHit(hit, dir: curDir);


                // Once the eased normal is under 2 degrees from the target, and the collider, yaw
                // and hit point are unchanged, the frame is skipped. Up to 2 degrees of residual
                // tilt can remain until the hit changes.
                if (!forceChange && lerpDiff < 2f)
                {
                    if (previousHit == null || previousHit.NotChanged(hitInfo))
                    {
                        previousHit = hitInfo;
                        return;
                    }
                }
                previousHit = hitInfo;


                // Should be changing
                curNormal = Vector3.Lerp(curNormal, localGroundNormal, rotationLerp * deltaTime);
                // lerpDiff carries the remaining angle to the next frame's skip check.
                lerpDiff = Vector3.Angle(curNormal, localGroundNormal);
                // Builds a rotation that turns by the current yaw and then takes up onto the eased
                // normal, and keeps only its x and z Euler angles.
                var newRot = (Quaternion.FromToRotation(Vector3.up, curNormal) * Quaternion.Euler(0, curDir, 0)).eulerAngles;
                var oldRot = transform.localRotation.eulerAngles;
                // Don't change our Y-rotation
                var combinedRot = new Vector3(newRot.x, oldRot.y, newRot.z);
                transform.localRotation = Quaternion.Euler(combinedRot);



            }
            else
            {
                // With no ground in reach, the eased normal restarts from the current local up, so
                // the next hit eases from the actual pose.
                curNormal = transform.localRotation * Vector3.up;
            }
        }
    }

    /// <summary>
    /// Snapshot of one ground raycast: the collider's transform, the hit's barycentric coordinate
    /// and the yaw at that moment.
    /// </summary>
    class GroundHit
    {
        Transform t;
        float dir;
        Vector3 baryCoord = Vector3.zero;

        public GroundHit(RaycastHit hit, float dir)
        {
            t = hit.collider.transform;
            baryCoord = hit.barycentricCoordinate;
            this.dir = dir;
        }

        /// <summary>
        /// True only when both hits share a collider transform, their yaws differ by at most 0.01
        /// degrees, and their barycentric coordinates differ in direction by at most 0.1 degrees.
        /// </summary>
        public bool NotChanged(GroundHit old)
        {
            if (old.t != t)
                return false;
            if (System.Math.Abs(old.dir - dir) > 0.01f)
                return false;
            if (Vector3.Angle(old.baryCoord, baryCoord) > 0.1f)
                return false;
            return true;
        }
    }
}
