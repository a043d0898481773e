// Stand-in for the A* Pathfinding Project (Pathfinding, global AstarPath): straight paths answered a frame later, nearest points on the ground.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public enum PathLog
    {
        None,
        Normal
    }

    public class GraphNode
    {
    }

    public struct NNInfo
    {
        public GraphNode node;
        public Vector3 clampedPosition;
    }

    // Pooled in A*: recycled (its vectorPath emptied) once every claim is released, or after its callback if never claimed.
    public class Path
    {
        private readonly List<object> claims = new List<object>();

        public List<Vector3> vectorPath = new List<Vector3>();

        public bool error { get; internal set; }

        public void Claim(object o) => claims.Add(o);

        public void Release(object o)
        {
            claims.Remove(o);
            Recycle();
        }

        internal void Recycle()
        {
            if (claims.Count == 0)
            {
                vectorPath.Clear();
            }
        }

        public string DebugString(PathLog logMode) =>
            logMode == PathLog.None ? "" : GetType().Name + (error ? " failed" : " completed") + ", " + vectorPath.Count + " points";
    }

    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;
    }

    public class StartEndModifier
    {
        public enum Exactness
        {
            Original,
            ClosestOnNode
        }

        public Exactness exactEndPoint = Exactness.ClosestOnNode;
    }

    // StartPath answers in a later frame (after Update) with the straight line from start to end, the end snapped per
    // startEndModifier.exactEndPoint; a new request cancels a pending one.
    public class Seeker : MonoBehaviour
    {
        private static readonly List<(Seeker seeker, ABPath path, OnPathDelegate callback, int frame)> queue =
            new List<(Seeker, ABPath, OnPathDelegate, int)>();

        public StartEndModifier startEndModifier = new StartEndModifier();
        private ABPath pending;

        static Seeker()
        {
            EngineLoop.FrameUpdated += Answer;
            EngineLoop.Resetting += queue.Clear;
        }

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            pending = new ABPath { startPoint = start, endPoint = end };
            queue.Add((this, pending, callback, Time.frameCount));
            return pending;
        }

        private static void Answer()
        {
            foreach (var request in queue.ToArray())
            {
                if (request.frame >= Time.frameCount)
                {
                    continue;
                }
                queue.Remove(request);
                Seeker seeker = request.seeker;
                ABPath path = request.path;
                if (seeker == null || seeker.pending != path)
                {
                    continue;
                }
                seeker.pending = null;
                Vector3 end = path.endPoint;
                if (seeker.startEndModifier.exactEndPoint == StartEndModifier.Exactness.ClosestOnNode && AstarPath.active != null)
                {
                    end = AstarPath.active.GetNearest(end).clampedPosition;
                }
                path.vectorPath.Add(path.startPoint);
                path.vectorPath.Add(end);
                request.callback?.Invoke(path);
                path.Recycle();
            }
        }
    }

    public static class VectorMath
    {
        public static float SqrDistanceXZ(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dz = a.z - b.z;
            return dx * dx + dz * dz;
        }
    }
}

// The scene's pathfinding system: all ground is walkable, and a point's nearest node lies on the solid ground below it (else at the point).
public class AstarPath : MonoBehaviour
{
    public static AstarPath active { get; private set; }

    private void Awake() => active = this;

    private void OnDestroy()
    {
        if (active == this)
        {
            active = null;
        }
    }

    public NNInfo GetNearest(Vector3 position)
    {
        bool ground = Physics.Raycast(position, Vector3.down, out RaycastHit hit, float.PositiveInfinity, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
        Vector3 point = ground ? hit.point : position;
        return new NNInfo { node = new GraphNode(), clampedPosition = point };
    }

    public void Scan()
    {
    }
}
