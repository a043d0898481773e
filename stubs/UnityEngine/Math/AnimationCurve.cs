// Stand-in for UnityEngine.AnimationCurve (engine animation maths): keys sorted by time, Hermite evaluation, clamped outside the keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] k;

        // The parameterless form lets a serialized curve field start as an empty curve, as in the engine.
        public AnimationCurve() : this(new Keyframe[0]) { }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => (Keyframe[])k.Clone();
            set
            {
                k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => k.Length;
        public Keyframe this[int index] => k[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float t = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, t, t), new Keyframe(timeEnd, valueEnd, t, t));
        }

        /// <summary>
        /// Outside the keys this stub always clamps to the first or last value, whereas Unity's
        /// curve follows its preWrapMode and postWrapMode, which can also loop or ping-pong.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = k.Length - 1;
            if (n < 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[n].time) return k[n].value;
            int i = 0;
            while (time >= k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                + (3f * s2 - 2f * s3) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
