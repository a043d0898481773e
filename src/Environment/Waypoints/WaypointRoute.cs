/*
 * Builds a chain of waypoints from this object's children in sibling order, adding a Waypoint
 * where a child lacks one, and can close the chain into a loop. GetClosest finds the waypoint
 * nearest a position.
 */
using UnityEngine;

namespace Assets.Scripts.Environment.Waypoints {
    public class WaypointRoute : HorseLibs.HorseBehaviour {
        [SerializeField] private Waypoint[] pointCache;
        [SerializeField] private bool loop;

        protected override void Awake() {
            Waypoint prev = null;
            for (int i = 0; i < GetPoints().Length; i++) {
                Waypoint current = GetPoints()[i];
                if (prev != null) {
                    prev.Next = current;
                    current.Previous = prev;
                }
                prev = current;
            }
            // With children A, B and C, looping sets C.Next to A and A.Previous to C; a single
            // child ends up pointing to itself.
            if (loop && prev != null) {
                Waypoint first = GetPoints()[0];
                first.Previous = prev;
                prev.Next = first;
            }
        }

        private Waypoint[] GetPoints() {
            // The cache is serialized, so it is rebuilt only when missing or when the child count
            // has changed.
            if (pointCache == null || pointCache.Length != transform.childCount) {
                pointCache = new Waypoint[transform.childCount];
                for (int i = 0; i < pointCache.Length; i++) {
                    Transform child = transform.GetChild(i);
                    Waypoint way = child.GetComponent<Waypoint>();
                    if (way == null) {
                        way = child.gameObject.AddComponent<Waypoint>();
                    }
                    pointCache[i] = way;
                }
            }
            return pointCache;
        }

        public Waypoint GetClosest(Vector3 position) {
            float closestDist = Mathf.Infinity;
            Waypoint closest = null;
            foreach (Waypoint point in GetPoints()) {
                // Squared distances keep the same order as real distances; ties keep the earlier
                // point, and a route with no children returns null.
                float pointDist = Vector3.SqrMagnitude(position - point.transform.position);
                if (pointDist < closestDist) {
                    closestDist = pointDist;
                    closest = point;
                }
            }
            return closest;
        }
    }
}
