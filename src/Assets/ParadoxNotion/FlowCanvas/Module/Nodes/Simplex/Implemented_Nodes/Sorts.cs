/*
 * Graph nodes that return a new array of GameObjects ordered by distance to a point.
 * SortDistanceObject takes that point from another object's position and reuses SortDistance.Sort.
 * The input array is left unchanged.
 */
using System;
using System.Linq;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.ParadoxNotion.FlowCanvas.Module.Nodes.Simplex.Implemented_Nodes
{
    [Category("Collections/Sorts")]
    public class SortDistance : CallableFunctionNode<GameObject[], Vector3, GameObject[], SortMode>
    {
        public override GameObject[] Invoke(Vector3 point, GameObject[] gameObjects, SortMode sortMode)
        {
            return Sort(gameObjects, point, sortMode);
        }

        public static GameObject[] Sort(GameObject[] gameObjects, Vector3 point, SortMode sortMode)
        {
            // Squared distance gives the same order as true distance without a square root. For
            // example, distances 3 and 4 become 9 and 16.
            Func<GameObject, float> closest = o => Vector3.SqrMagnitude(o.transform.position - point);

            switch (sortMode)
            {
                // OrderBy is stable, so objects at equal distance keep their input order.
                case SortMode.Ascending: return gameObjects.OrderBy(closest).ToArray();
                case SortMode.Descending: return gameObjects.OrderByDescending(closest).ToArray();
                default:
                    // Any value other than Ascending or Descending ends here and throws.
                    throw new ArgumentOutOfRangeException("sortMode", sortMode, null);
            }
        }
    }

    [Category("Collections/Sorts")]
    public class SortDistanceObject : CallableFunctionNode<GameObject[], GameObject, GameObject[], SortMode>
    {
        public override GameObject[] Invoke(GameObject point, GameObject[] gameObjects, SortMode sortMode)
        {
            // The point object's own position is used, so if that object is also in the array, it
            // sorts at distance zero.
            return SortDistance.Sort(gameObjects, point.transform.position, sortMode);
        }
    }
}
