using System;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Utilities.Spline
{
    /// <summary>
    /// Moves a target through its nodes on a Catmull-Rom spline, secondsPerNode per segment,
    /// slerping between the node rotations.
    /// </summary>
    public class SplineController : MonoBehaviour
    {
        public Transform[] nodes = new Transform[0];
        [Tooltip("Moved when FollowSpline gets no target; this object when unset.")]
        public Transform defaultTarget;
        public float secondsPerNode = 1;

        private Transform follower;
        private Action<int> onNodeReached;
        private Vector3[] points;
        private Quaternion[] rotations;
        private float time;

        public int NodeCount => nodes.Length;

        /// <summary>
        /// onNodeReached gets the number of nodes reached so far: 1 at the start node, NodeCount at the end.
        /// </summary>
        public void FollowSpline(Transform target, Action<int> onNodeReached = null)
        {
            if (NodeCount == 0) return;
            follower = target != null ? target : defaultTarget != null ? defaultTarget : transform;
            this.onNodeReached = onNodeReached;
            // Taken now, so a path parented to the moving target stays put.
            points = nodes.Select(n => n.position).ToArray();
            rotations = nodes.Select(n => n.rotation).ToArray();
            time = 0;
            Place();
            Reached(1);
        }

        private void Update()
        {
            if (follower == null) return;
            int before = (int)time;
            time = Mathf.Min(time + Time.deltaTime / secondsPerNode, NodeCount - 1);
            Place();
            for (int i = before + 1; i <= (int)time; i++)
            {
                Reached(i + 1);
            }
        }

        private void Reached(int count)
        {
            if (count >= NodeCount) follower = null;
            onNodeReached?.Invoke(count);
        }

        private void Place()
        {
            int i = Mathf.Min((int)time, NodeCount - 1);
            float t = time - i;
            Vector3 p0 = points[Mathf.Max(i - 1, 0)], p1 = points[i];
            Vector3 p2 = points[Mathf.Min(i + 1, NodeCount - 1)], p3 = points[Mathf.Min(i + 2, NodeCount - 1)];
            follower.position = 0.5f * (2 * p1 + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t * t + (3 * p1 - p0 - 3 * p2 + p3) * t * t * t);
            follower.rotation = Quaternion.Slerp(rotations[i], rotations[Mathf.Min(i + 1, NodeCount - 1)], t);
        }
    }
}
