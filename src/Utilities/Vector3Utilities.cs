using UnityEngine;

namespace Assets.Scripts.Utilities
{
    public static class Vector3Utilities
    {
        /// <summary>
        /// Uniformly random unit vector within the given half-angle (degrees) around +Z.
        /// </summary>
        public static Vector3 RandomVectorInCone(float angle)
        {
            float z = Random.Range(Mathf.Cos(Mathf.Clamp(angle, 0, 180) * Mathf.Deg2Rad), 1f);
            float around = Random.Range(0, 2 * Mathf.PI);
            float radius = Mathf.Sqrt(1 - z * z);
            return new Vector3(radius * Mathf.Cos(around), radius * Mathf.Sin(around), z);
        }
    }
}
