/*
 * Resolves a scene reference by object name through GameObject.Find, caching results in a static
 * dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Utilities.SceneReferences
{
    /// <summary>
    /// Resolves scene references to the live objects, caching each until it is destroyed.
    /// </summary>
    public static class SceneReferenceManager
    {
        private static readonly Dictionary<string, GameObject> found = new Dictionary<string, GameObject>();

        public static GameObject Get(SceneReference reference)
        {
            // Destroyed cached objects compare equal to null, so the name is searched again.
            if (!found.TryGetValue(reference.objectName, out GameObject target) || target == null)
            {
                found[reference.objectName] = target = GameObject.Find(reference.objectName);
                // A miss caches null, so later calls search and log again.
                if (target == null) Debug.LogError("No scene object named " + reference.objectName);
            }
            return target;
        }
    }
}
