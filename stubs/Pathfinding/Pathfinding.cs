// Stand-in for the A* Pathfinding Project (Pathfinding, global AstarPath): paths answered a frame later (straight, or around
// the colliders in the way), nearest points on the ground.
using System.Collections.Generic;
using System.Linq;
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

    // StartPath answers in a later frame (after Update) with the route from start to end, the end snapped per
    // startEndModifier.exactEndPoint; a new request cancels a pending one. With no AstarPath in the scene, or no way
    // around, the path fails (error, no points).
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
                List<Vector3> route = AstarPath.active != null ? Route(path.startPoint, end) : null;
                path.error = route == null;
                path.vectorPath.AddRange(route ?? new List<Vector3>());
                request.callback?.Invoke(path);
                path.Recycle();
            }
        }

        // The route the graph gives: straight when no solid collider blocks the way, else the shortest way through the corners
        // of the blocking colliders' bounds (0.5 out, at the start's height); null when no way is found. Lines are tested at
        // knee height, 0.5 above the points, so the ground under them does not block.
        private static List<Vector3> Route(Vector3 start, Vector3 end)
        {
            var points = new List<Vector3> { start, end };
            var walls = new List<Collider>();
            for (int i = 0; i < points.Count; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    foreach (Collider wall in Blockers(points[i], points[j]).Where(c => !walls.Contains(c)))
                    {
                        walls.Add(wall);
                        Bounds b = wall.bounds;
                        b.Expand(new Vector3(1, 0, 1));
                        points.AddRange(new[] { b.min.x, b.max.x }.SelectMany(x => new[] { b.min.z, b.max.z }, (x, z) => new Vector3(x, start.y, z)));
                    }
                }
            }

            float[] cost = points.Select(p => float.PositiveInfinity).ToArray();
            int[] from = new int[points.Count];
            var done = new bool[points.Count];
            cost[0] = 0;
            for (int u = 0; u != 1;)
            {
                done[u] = true;
                for (int v = 0; v < points.Count; v++)
                {
                    float c = cost[u] + Vector3.Distance(points[u], points[v]);
                    if (!done[v] && c < cost[v] && !Blockers(points[u], points[v]).Any())
                    {
                        cost[v] = c;
                        from[v] = u;
                    }
                }
                u = Enumerable.Range(0, points.Count).Where(i => !done[i] && cost[i] < float.PositiveInfinity).OrderBy(i => cost[i]).DefaultIfEmpty(-1).First();
                if (u < 0)
                {
                    return null;
                }
            }

            var route = new List<Vector3>();
            for (int v = 1; v != 0; v = from[v])
            {
                route.Insert(0, points[v]);
            }
            route.Insert(0, start);
            return route;
        }

        private static IEnumerable<Collider> Blockers(Vector3 a, Vector3 b) => a == b ? new Collider[0] :
            Physics.RaycastAll(a + Vector3.up * 0.5f, b - a, Vector3.Distance(a, b), Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)
                .Select(h => h.collider);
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
