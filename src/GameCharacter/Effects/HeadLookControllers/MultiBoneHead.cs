using UnityEngine;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;

namespace Assets.Scripts.GameCharacter.Effects.HeadLookControllers
{
    [MonoDoc("Controls the movement of a head and nearby bones so they can look at a target")]
    public class MultiBoneHead : BoneHead
    {
        public float effect = 1f;
        public Vector3 headLookVector = Vector3.forward; // Default direction considered to be look direction (in head bone local space)
        public Vector3 headUpVector = Vector3.up; // Default direction considered to be roughly the head's up vector (in head bone local space)
        public Vector3 axisMultipliers = Vector3.one; // Effectively allows clamping movement on a certain axis


        public NonAffectedJoints[] nonAffectedJoints;
        public bool overrideAnimation;
        public Transform rootNode; // The root node on the skeleton hierarchy
        public BendingSegment[] segments;

        /// <summary>
        /// Used for turning off effect of head movement without disabling this script. This is aliased with effect
        /// </summary>
        public float EffectMultiplier { get; set; }

        void OnEnable()
        {
            BaseStart();
            if (rootNode == null)
            {
                // The root node defaults to the head object's transform
                rootNode = transform;
            }

            // Start bonehead effect on
            EffectMultiplier = 1;

            foreach (var seg in this.segments)
            {
                // Find the initial look directions for each segment
                var invParentRotSeg = Quaternion.Inverse(seg.firstTransform.parent.rotation);
                // Reference look and up are stored in the space of the chain's parent so later
                // targets are compared in that same frame.
                seg.referenceLookDir = invParentRotSeg * rootNode.rotation * headLookVector.normalized;
                seg.referenceUpDir = invParentRotSeg * rootNode.rotation * headUpVector.normalized;
                seg.angleH = 0;
                seg.angleV = 0;
                seg.dirUp = seg.referenceUpDir;

                // Find the number of bones in the chain (to save processing at runtime later)
                seg.chainLength = 1;
                var t = seg.lastTransform;
                // Counts bones from last up to first; if first is not an ancestor the walk stops
                // at the hierarchy root.
                while (t != seg.firstTransform && t != t.root)
                {
                    seg.chainLength++;
                    t = t.parent;
                }

                // Save the original chain rotations (so the head can be animated at the same time)
                seg.origRotations = new Quaternion[seg.chainLength];
                t = seg.lastTransform;
                // Filled from the last bone upward, so index 0 is the first transform in the
                // chain.
                for (var i = seg.chainLength - 1; i >= 0; i--)
                {
                    seg.origRotations[i] = t.localRotation;
                    t = t.parent;
                }
            }
        }
        

        void LateUpdate()
        {
            // Each joint's offset to its first child is recorded before any head rotation so its
            // drift can be measured afterwards.
            var nonMovementOffsets = new Vector3[nonAffectedJoints.Length];

            for (var i = 0; i < nonAffectedJoints.Length; i++)
            {
                // Record where the nonleading joint is in relation to the leading joint before updates occur
                foreach (Transform t in nonAffectedJoints[i].joint)
                {
                    nonMovementOffsets[i] = t.position - nonAffectedJoints[i].joint.position;
                    break;
                }
            }

            foreach (BendingSegment seg in this.segments)
            {
                Transform t = seg.lastTransform;

                if (overrideAnimation)
                {
                    // Override rotation values from the animation to where the head should originally be looking
                    // This should happen before calculations of look-direction
                    for (int i = seg.chainLength - 1; i >= 0; i--)
                    {
                        // Resets animated rotations to those saved on enable; without this the
                        // rotation below compounds on top of the animation each frame.
                        t.localRotation = seg.origRotations[i];
                        t = t.parent;
                    }
                }

                Quaternion parentRot = seg.firstTransform.parent.rotation;
                Quaternion invParentRot = Quaternion.Inverse(parentRot);
                var dirTarget = (target - seg.lastTransform.position).normalized;

                // Find the relative look direction (local to the head bone's axes)
                var dirLocal = invParentRot * dirTarget;
                // Multiply the relative direction to enhance or weaken the calculated headLook rotations (does not effect the final rotation, just where the head "wants" to be looking)
                dirLocal = GameMath.MultiplyAxis(dirLocal, axisMultipliers);


                // Find horizontal difference between local look direction and reference's look direction
                var angleH = AngleAroundAxis(seg.referenceLookDir, dirLocal,
                    seg.referenceUpDir);
                // Find cross vector which is used for vertical look and up direction calculations
                var cross = Vector3.Cross(seg.referenceUpDir, dirLocal);
                // Find vertical difference between local look direction and reference look direction
                var angleV = AngleAroundAxis(dirLocal - Vector3.Project(dirLocal, seg.referenceUpDir),
                    dirLocal, cross);

                // The final horizontal and vertical clamps
                var hClampMultiplier = Mathf.Max(0, Mathf.Abs(angleH) - seg.thresholdAngleDifference) *
                        Mathf.Sign(angleH);
                // Angles inside thresholdAngleDifference produce no bend; beyond it, bending grows
                // by the excess times bendingMultiplier, e.g. 30 degrees with threshold 10 and
                // multiplier 0.5 gives 10.
                var vClampMultiplier = Mathf.Max(0, Mathf.Abs(angleV) - seg.thresholdAngleDifference) *
                        Mathf.Sign(angleV);

                // The larger of scaled excess and angle beyond maxAngleDifference is kept, so the
                // head never lags the target by more than maxAngleDifference before
                // maxBendingAngle clamps it.
                angleH = Mathf.Max(Mathf.Abs(hClampMultiplier) * Mathf.Abs(seg.bendingMultiplier),
                            Mathf.Abs(angleH) - seg.maxAngleDifference) * Mathf.Sign(angleH) *
                        Mathf.Sign(seg.bendingMultiplier);
                angleV = Mathf.Max(Mathf.Abs(vClampMultiplier) * Mathf.Abs(seg.bendingMultiplier),
                            Mathf.Abs(angleV) - seg.maxAngleDifference) * Mathf.Sign(angleV) *
                        Mathf.Sign(seg.bendingMultiplier);

                angleH = Mathf.Clamp(angleH, -seg.maxBendingAngle, seg.maxBendingAngle);
                angleV = Mathf.Clamp(angleV, -seg.maxBendingAngle, seg.maxBendingAngle);

                var referenceCross = Vector3.Cross(seg.referenceUpDir,
                    seg.referenceLookDir);

                // Frame-rate dependent smoothing; responsiveness times deltaTime at or above 1
                // snaps straight to the target angle.
                seg.angleH = Mathf.Lerp(seg.angleH, angleH, Time.deltaTime * seg.responsiveness);
                seg.angleV = Mathf.Lerp(seg.angleV, angleV, Time.deltaTime * seg.responsiveness);
                // Find the horizontally based head look direction (relative to the head bone's axes)
                dirLocal = Quaternion.AngleAxis(seg.angleH, seg.referenceUpDir) *
                        Quaternion.AngleAxis(seg.angleV, referenceCross) * seg.referenceLookDir;

                // Find the new up direction by rotating the reference horizontal and reference up input
                var referenceUpNew = seg.referenceUpDir;
                Vector3.OrthoNormalize(ref dirLocal, ref referenceUpNew);
                var dirLocalHelper = dirLocal;

                // Apply smoothing to prevent sudden snap
                seg.dirUp = Vector3.Slerp(seg.dirUp, referenceUpNew, Time.deltaTime * 5);
                Vector3.OrthoNormalize(ref dirLocalHelper, ref seg.dirUp);

                var pitchYawRollNew = parentRot * Quaternion.LookRotation(dirLocalHelper, seg.dirUp) *
                                      Quaternion.Inverse(parentRot * Quaternion.LookRotation(
                                          seg.referenceLookDir,
                                          seg.referenceUpDir));

                // The full rotation is split evenly over the chain, so with effect 1 and three
                // bones each gets a third and together they reach the whole turn.
                var applyAmount = Quaternion.Slerp(Quaternion.identity, pitchYawRollNew,
                    effect * EffectMultiplier / seg.chainLength);

                // Modify the rotations of each bone in the chain
                t = seg.lastTransform;
                for (var i = 0; i < seg.chainLength; i++)
                {
                    // Applied in world space from the last bone upward, so each parent rotation
                    // also carries its children.
                    t.rotation = applyAmount * t.rotation;
                    t = t.parent;
                }
            }

            for (var i = 0; i < nonAffectedJoints.Length; i++)
            {
                // NOTE: This only works correctly if applied after the the head rotation logic has taken place.
                // The following block of code checks if the non leading joint has moved at all and gets pulled along
                // if so.
                var moved = Vector3.zero;

                foreach (Transform t in nonAffectedJoints[i].joint)
                {
                    moved = t.position - nonAffectedJoints[i].joint.position;
                    break;
                }

                // Effect 0 rotates the joint back to its pre-look offset; effect 1 leaves it where
                // the head moved it.
                var between = Vector3.Slerp(nonMovementOffsets[i], moved, nonAffectedJoints[i].effect);
                nonAffectedJoints[i].joint.rotation =
                    Quaternion.FromToRotation(moved, between) * nonAffectedJoints[i].joint.rotation;
            }
        }

        /// <summary>
        /// Signed angle between A and B around the axis, positive when the turn from A to B follows
        /// the axis by the right-hand rule.
        /// </summary>
        private static float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
        {
            // Project A and B onto the plane orthogonal target axis
            dirA -= Vector3.Project(dirA, axis);
            dirB -= Vector3.Project(dirB, axis);

            // find (positive) angle between A and B
            var angle = Vector3.Angle(dirA, dirB);

            // return angle multiplied with 1 or -1
            return angle * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0 ? -1 : 1);
        }
    }
}
