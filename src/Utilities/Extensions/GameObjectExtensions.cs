using UnityEngine;

namespace Assets.Scripts.Utilities.Extensions
{
    public static class GameObjectExtensions
    {
        public static GameObject CreateInstance(this GameObject prefab)
        {
            return Object.Instantiate(prefab);
        }

        /// <summary>
        /// Instantiates the prefab and returns the instance's T; with inChildren the T may also sit
        /// on a child.
        /// </summary>
        public static T CreateInstance<T>(this GameObject prefab, bool inChildren = false) where T : Component
        {
            GameObject instance = Object.Instantiate(prefab);
            return inChildren ? instance.GetComponentInChildren<T>(true) : instance.GetComponent<T>();
        }
    }
}
