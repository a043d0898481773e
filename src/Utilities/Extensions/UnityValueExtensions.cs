using UnityEngine;

namespace Assets.Scripts.Utilities.Extensions
{
    public static class UnityValueExtensions
    {
        /// <summary>
        /// (x, y) to (x, 0, y).
        /// </summary>
        public static Vector3 x0y(this Vector2 v)
        {
            return new Vector3(v.x, 0, v.y);
        }

        /// <summary>
        /// (x, y, z) to (x, z).
        /// </summary>
        public static Vector2 xz(this Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        /// <summary>
        /// Time of the curve's last key, 0 for an empty curve.
        /// </summary>
        public static float MaxTime(this AnimationCurve curve)
        {
            return curve.length == 0 ? 0 : curve[curve.length - 1].time;
        }

        public static bool Contains(this LayerMask mask, int layer)
        {
            return (mask.value & (1 << layer)) != 0;
        }
    }
}
