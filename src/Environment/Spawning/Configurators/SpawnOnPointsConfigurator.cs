/*
 * Places spawned objects on the child transforms of this object or of parentOverride, copying each
 * point's position and facing. Points are gathered on first use or set directly through SetParent.
 * Each Setup picks the next point either in turn or at random.
 */
using System;
using System.Linq;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Environment.Spawning.Configurators
{
    [ExecuteInEditMode]
    public class SpawnOnPointsConfigurator : HorseBehaviour, SpawnConfigurator
    {
        public enum Mode
        {
            RoundRobin,
            Random
        }

        [SerializeField]
        private Mode mode;

        [SerializeField]
        private Transform parentOverride;

        /// <summary>
        /// Not serialized, so the point list is rebuilt on first use instead of being saved with
        /// the object.
        /// </summary>
        [NonSerialized]
        private Transform[] points;

        /// <summary>
        /// Index of the last used point. It starts at 0, so round robin begins at index 1.
        /// </summary>
        private int previous;

        private Transform[] GetPoints()
        {
            if (points == null)
            {
                var parent = parentOverride == null ? transform : parentOverride;
                SetParent(parent);
            }

            return points;
        }

        public void Setup(GameObject target)
        {
            // GetNext fills points before the lines below read the field directly.
            previous = GetNext();
            target.transform.position = points[previous].position;
            target.transform.forward = points[previous].forward;
        }

        private int GetNext()
        {
            switch (mode)
            {
                case Mode.RoundRobin:
                    // Example with three points: successive calls give 1, 2, 0, 1.
                    return (previous + 1) % GetPoints().Length;
                case Mode.Random:
                    return UnityEngine.Random.Range(0, GetPoints().Length);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void SetParent(Transform parent)
        {
            // GetComponentsInChildren returns the parent and all its descendants, so the filter
            // leaves every child and grandchild but not the parent itself.
            points = parent.GetComponentsInChildren<Transform>()
                .Where(p => p != parent)
                .ToArray();
        }
    }
}
