using System;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Effects.HeadLookControllers
{
    /// <summary>
    /// One bone chain of the head-look rig, from firstTransform down to lastTransform.
    /// </summary>
    [Serializable]
    public class BendingSegment
    {
        public Transform firstTransform;
        public Transform lastTransform;
        public float thresholdAngleDifference;
        public float bendingMultiplier = 0.6f;
        public float maxAngleDifference = 30f;
        public float maxBendingAngle = 80f;
        public float responsiveness = 5f;

        // Runtime state kept between frames by MultiBoneHead.
        [NonSerialized] public float angleH, angleV;
        [NonSerialized] public Vector3 dirUp, referenceLookDir, referenceUpDir;
        [NonSerialized] public int chainLength;
        [NonSerialized] public Quaternion[] origRotations;
    }
}
