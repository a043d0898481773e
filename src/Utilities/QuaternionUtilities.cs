using UnityEngine;

namespace Assets.Scripts.Utilities
{
    public static class QuaternionUtilities
    {
        /// <summary>
        /// Random rotation within +-angle.x yaw and +-angle.y pitch, in degrees.
        /// </summary>
        public static Quaternion RandomInCone(Vector2 angle)
        {
            return Offset(new Vector2(Random.Range(-angle.x, angle.x), Random.Range(-angle.y, angle.y)));
        }

        /// <summary>
        /// Rotation of angle.x degrees yaw and angle.y degrees pitch.
        /// </summary>
        public static Quaternion Offset(Vector2 angle)
        {
            return Quaternion.Euler(angle.y, angle.x, 0);
        }
    }
}
