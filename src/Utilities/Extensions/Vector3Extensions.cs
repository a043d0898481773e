using UnityEngine;

namespace Assets.Scripts.Utilities.Extensions
{
    /// <summary>
    /// Extension methods for changing Vector3 values.
    /// </summary>
    public static class Vector3Extensions
    {
        /// <summary>
        /// Makes the vector direction 'less directional'.
        /// Useful for making a straight trajectory more wobbly.
        /// </summary>
        /// <param name="from">The vector to start with.</param>
        /// <param name="accuracy">The accuracy of the vector. Can convert the input vector to the opposite of its original target.</param>
        /// <returns>Vector3</returns>
        public static Vector3 RandomizeDirection(this Vector3 from, float accuracy)
        {
            var direction = from.normalized;
            // Inverts accuracy into a per-axis spread: 0.75 gives ±0.25, 1 or more gives no
            // spread, 0 or less gives ±1. A spread of 1 on a unit vector can flip an axis's sign,
            // which is how the result can point backwards.
            accuracy = Mathf.Clamp01(accuracy * -1f + 1f);
            direction.x += Random.Range(-accuracy, accuracy);
            direction.y += Random.Range(-accuracy, accuracy);
            direction.z += Random.Range(-accuracy, accuracy);
            // The result is not normalized again, so its length changes with the random offsets.
            return direction;
        }

        /// <summary>
        /// Turns a direction vector into a direction cone.
        /// </summary>
        /// <param name="from">Direction vector.</param>
        /// <param name="angle">Max angle of the cone in degrees.</param>
        /// <returns>Vector3</returns>
        public static Vector3 RandomizeDirectionAngle(this Vector3 from, float angle)
        {
            // The cone sample is rotated into the frame that LookRotation builds facing from.
            return Quaternion.LookRotation(from) * Vector3Utilities.RandomVectorInCone(angle);
        }

        public static Vector3 RandomizeDirectionAngle(this Vector3 from, Vector2 angle)
        {
            // When from is parallel to Vector3.up this cross product is zero, so both rotation
            // axes below are zero too.
            var invectorright = Vector3.Cross(from, Vector3.up);
            // Perpendicular to both from and invectorright, so rotating about it swings from
            // sideways while the right axis tilts it up or down.
            var invectorforward = -Vector3.Cross(from, invectorright);

            Quaternion randomizedvectorrotationH = Quaternion.AngleAxis(Random.Range(-angle.x, angle.x), invectorforward);
            Quaternion randomizedvectorrotationV = Quaternion.AngleAxis(Random.Range(-angle.y, angle.y), invectorright);

            // Applied right to left: the vertical tilt first, then the horizontal swing, each a
            // random angle in degrees within ±angle.
            return randomizedvectorrotationH * randomizedvectorrotationV * from;
        }

        /// <summary>
        /// Creates a new Vector3 with the same values as the provided Vector3
        /// </summary>
        /// <param name="from">The input Vector3</param>
        public static Vector3 Copy(this Vector3 from)
        {
            return new Vector3(from.x, from.y, from.z);
        }

        /// <summary>
        /// Sets the X axis of a Vector3 
        /// </summary>
        public static Vector3 SetX(this Vector3 from, float value)
        {
            // Vector3 is a struct, so only this copy changes; callers must use the returned value.
            from.x = value;
            return from;
        }

        /// <summary>
        /// Sets the Y axis of a Vector3
        /// </summary>
        public static Vector3 SetY(this Vector3 from, float value)
        {
            from.y = value;
            return from;
        }

        /// <summary>
        /// Sets the Z axis of a Vector3 
        /// </summary>
        public static Vector3 SetZ(this Vector3 from, float value)
        {
            from.z = value;
            return from;
        }

        /// <summary>
        /// Multiplies the X axis of a Vector3
        /// </summary>
        public static Vector3 MultX(this Vector3 from, float value)
        {
            from.x *= value;
            return from;
        }

        /// <summary>
        /// Multiplies the Y axis of a Vector3
        /// </summary>
        public static Vector3 MultY(this Vector3 from, float value)
        {
            from.y *= value;
            return from;
        }

        /// <summary>
        /// Multiplies the Z axis of a Vector3
        /// </summary>
        public static Vector3 MultZ(this Vector3 from, float value)
        {
            from.z *= value;
            return from;
        }

        /// <summary>
        /// Adds to the X axis of a Vector3
        /// </summary>
        public static Vector3 MoveX(this Vector3 from, float value)
        {
            from.x += value;
            return from;
        }

        /// <summary>
        /// Adds to the Y axis of a Vector3
        /// </summary>
        public static Vector3 MoveY(this Vector3 from, float value)
        {
            from.y += value;
            return from;
        }

        /// <summary>
        /// Adds to the Z axis of a Vector3
        /// </summary>
        public static Vector3 MoveZ(this Vector3 from, float value)
        {
            from.z += value;
            return from;
        }

        /// <summary>
        /// Multiplies each corresponding value on each axis between two vectors
        /// </summary>
        public static Vector3 MultiplyValues(this Vector3 from, Vector3 other)
        {
            // Same result as Vector3.Scale: (1, 2, 3) and (2, 0, -1) give (2, 0, -3).
            var x = from.x * other.x;
            var y = from.y * other.y;
            var z = from.z * other.z;
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Convert Vector3 to detailed String.
        /// </summary>
        /// <param name="vector">Vector3 input.</param>
        /// <returns>Detailed string on Vector3.</returns>
        public static string ToDetailString(this Vector3 vector)
        {
            // Floats are formatted with the current culture, so the decimal separator may be a
            // comma.
            return "( " + vector.x + ", " + vector.y + ", " + vector.z + " )";
        }
    }
}
