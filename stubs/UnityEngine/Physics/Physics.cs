// Stand-in for UnityEngine.Physics (engine physics): ray, sphere and overlap queries against simple collider shapes, and the fixed step (bodies, trigger/collision messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        /// <summary>
        /// No cast here ever sets this, so it stays zero even for MeshCollider hits, where Unity
        /// fills in the barycentric coordinate of the triangle that was hit.
        /// </summary>
        public Vector3 barycentricCoordinate { get; set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = ~4;
        private const float Eps = 1e-4f;
        private const float Inf = float.PositiveInfinity;
        private const float ContactOffset = 0.01f;
        private static Dictionary<(Collider, Collider), bool> pairs = new Dictionary<(Collider, Collider), bool>();

        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        public static bool queriesHitTriggers { get; set; } = true;

        // The project's layer collision matrix: pairs of layers whose colliders neither touch nor trigger each other.
        private static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var pair = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore)
            {
                ignoredLayers.Add(pair);
            }
            else
            {
                ignoredLayers.Remove(pair);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignoredLayers.Contains((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));

        static Physics()
        {
            EngineLoop.FixedStepped += Step;
            EngineLoop.Resetting += () =>
            {
                pairs.Clear();
                ignoredLayers.Clear();
                gravity = new Vector3(0, -9.81f, 0);
                queriesHitTriggers = true;
            };
        }

        internal static void Hook()
        {
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Nearest(Cast(origin, 0, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Cast(origin, 0, direction, maxDistance, layerMask, queryTriggerInteraction, false);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Nearest(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = 0) =>
            SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true);

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Inf, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Cast(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction, true);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Linecast(start, end, out _, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Overlap(Shape.Seg(position, position, radius), layerMask, queryTriggerInteraction);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Overlap(Shape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Overlap(Shape.Seg(position, position, radius), layerMask, queryTriggerInteraction).Length > 0;

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = 0) =>
            Overlap(Shape.Seg(start, end, radius), layerMask, queryTriggerInteraction).Length > 0;

        private static Collider[] Candidates(int mask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            return EngineLoop.Live<Collider>().Where(c => c.enabled && (triggers || !c.isTrigger) && ((1 << c.gameObject.layer) & mask) != 0).ToArray();
        }

        private static Collider[] Overlap(Shape query, int mask, QueryTriggerInteraction q) =>
            Candidates(mask, q).Where(c => Dist(query, c.GetShape(), out _, out _) <= 0).ToArray();

        // A ray is a sphere cast of radius 0; colliders the sphere overlaps at the start are missed,
        // except by SphereCastAll, which reports them with distance 0 and a zero point.
        private static RaycastHit[] Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction q, bool all)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0)
            {
                return hits.ToArray();
            }

            Shape query = Shape.Seg(origin, origin, radius);
            foreach (Collider c in Candidates(mask, q))
            {
                float t = Sweep(query, dir, maxDistance, c.GetShape(), out Vector3 point, out Vector3 normal);
                if (t >= 0)
                {
                    hits.Add(new RaycastHit { collider = c, point = point, normal = normal, distance = t });
                }
                else if (t == -2 && all && radius > 0)
                {
                    hits.Add(new RaycastHit { collider = c, normal = -dir });
                }
            }

            return hits.ToArray();
        }

        private static bool Nearest(RaycastHit[] hits, out RaycastHit hit)
        {
            hit = default;
            foreach (RaycastHit h in hits)
            {
                if (hit.collider == null || h.distance < hit.distance)
                {
                    hit = h;
                }
            }

            return hit.collider != null;
        }

        // Distance between two shapes (negative when overlapping), with the closest points of their cores;
        // for shapes whose bounding spheres are apart, only a lower bound (points unset).
        // A point core uses the exact signed distance; otherwise the cores' closest points are found by
        // alternating projection, which converges for convex shapes.
        internal static float Dist(Shape m, Shape s, out Vector3 pm, out Vector3 ps)
        {
            pm = ps = Vector3.zero;
            float apart = (m.Center - s.Center).magnitude - m.Extent - s.Extent;
            if (apart > ContactOffset)
            {
                return apart;
            }

            if (!m.box && (m.b - m.a).sqrMagnitude == 0)
            {
                pm = m.a;
                ps = s.Core(pm);
                return s.Sdf(pm) - m.r;
            }

            pm = m.Core(s.Center);
            ps = s.Core(pm);
            for (int i = 0; i < 40 && (pm - ps).magnitude > m.r + s.r; i++)
            {
                Vector3 nm = m.Core(ps), ns = s.Core(nm);
                bool still = (nm - pm).sqrMagnitude + (ns - ps).sqrMagnitude < 1e-12f;
                pm = nm;
                ps = ns;
                if (still)
                {
                    break;
                }
            }

            return (pm - ps).magnitude - m.r - s.r;
        }

        // Travel of shape q along unit dir until it touches s moving into it (conservative advancement):
        // the travel, -1 if none within max, -2 if they overlap at the start (normal set either way).
        internal static float Sweep(Shape q, Vector3 dir, float max, Shape s, out Vector3 point, out Vector3 normal)
        {
            point = normal = Vector3.zero;
            Vector3 c = s.Center - q.Center;
            float along = Vector3.Dot(c, dir), reach = s.Extent + q.Extent + Eps;
            if ((c - dir * Math.Clamp(along, 0, max)).sqrMagnitude > reach * reach)
            {
                return -1;
            }

            float end = Math.Min(max, along + reach), t = 0;
            for (int i = 0; i < 200 && t <= end; i++)
            {
                float d = Dist(q.Moved(dir * t), s, out Vector3 pq, out _);
                if (d < Eps)
                {
                    normal = s.Normal(pq);
                    point = s.Closest(pq);
                    if (t == 0 && d < -Eps)
                    {
                        return -2;
                    }

                    if (Vector3.Dot(dir, normal) < -1e-3f)
                    {
                        return t;
                    }

                    d = 1e-3f;
                }

                t += d;
            }

            return -1;
        }

        private static void Step()
        {
            float dt = Time.deltaTime;
            foreach (Action apply in EngineLoop.Live<Rigidbody>().Select(b => (b, apply: b.Step(dt))).Where(m => m.apply != null)
                .OrderBy(m => m.b.GetComponentsInParent<Transform>().Length).Select(m => m.apply).ToArray())
            {
                apply();
            }

            Collider[] cols = EngineLoop.Live<Collider>().Where(c => c.enabled).ToArray();
            Shape[] shapes = cols.Select(c => c.GetShape()).ToArray();
            Rigidbody[] bodies = cols.Select(c => c.attachedRigidbody).ToArray();
            var now = new Dictionary<(Collider, Collider), bool>();
            var messages = new List<Action>();
            for (int i = 0; i < cols.Length; i++)
            {
                for (int j = i + 1; j < cols.Length; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (a.gameObject == b.gameObject || (ra != null && ra == rb) || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer))
                    {
                        continue;
                    }

                    bool trigger = a.isTrigger || b.isTrigger;
                    bool reported = trigger
                        ? ra != null || rb != null || a is CharacterController || b is CharacterController
                        : (ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic);
                    if (!reported || Dist(shapes[i], shapes[j], out Vector3 pa, out Vector3 pb) > ContactOffset)
                    {
                        continue;
                    }

                    string phase = pairs.Remove((a, b)) || pairs.Remove((b, a)) ? "Stay" : "Enter";
                    now[(a, b)] = trigger;
                    Vector3 point = (shapes[i].Closest(pb) + shapes[j].Closest(pa)) * 0.5f;
                    Vector3 na = shapes[j].Normal(pa), nb = shapes[i].Normal(pb);
                    messages.Add(() => Contact(a, b, trigger, phase, point, na, nb));
                }
            }

            // Pairs that stopped touching; none when a collider was disabled, deactivated or destroyed inside.
            foreach (var pair in pairs)
            {
                Collider a = pair.Key.Item1, b = pair.Key.Item2;
                if (cols.Contains(a) && cols.Contains(b))
                {
                    messages.Add(() => Contact(a, b, pair.Value, "Exit", Vector3.zero, Vector3.zero, Vector3.zero));
                }
            }

            pairs = now;
            foreach (Action message in messages)
            {
                message();
            }
        }

        private static void Contact(Collider a, Collider b, bool trigger, string phase, Vector3 point, Vector3 na, Vector3 nb)
        {
            if (trigger)
            {
                Send(a, "OnTrigger" + phase, b);
                Send(b, "OnTrigger" + phase, a);
            }
            else
            {
                // Each Collision carries at most one contact point, the midpoint between the two
                // shapes' nearest surface points, while Unity can report several contacts for one
                // pair.
                Send(a, "OnCollision" + phase, new Collision(b, a, phase == "Exit" ? null : new[] { new ContactPoint(point, na) }));
                Send(b, "OnCollision" + phase, new Collision(a, b, phase == "Exit" ? null : new[] { new ContactPoint(point, nb) }));
            }
        }

        // Unity sends contact messages to the collider's object and to its rigidbody's object.
        private static void Send(Collider to, string message, object arg)
        {
            if (to == null)
            {
                return;
            }

            Rigidbody body = to.attachedRigidbody;
            to.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != to.gameObject)
            {
                body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        // World-space convex shape: a core (segment a-b, a point when a == b, or a box at a with rotation
        // q and half extents h) grown by radius r. Spheres, capsules, boxes and swept queries are all this.
        internal struct Shape
        {
            public bool box;
            public Vector3 a, b, h;
            public Quaternion q;
            public float r;

            public Vector3 Center => (a + b) * 0.5f;

            public float Extent => (box ? h.magnitude : (b - a).magnitude * 0.5f) + r;

            public static Shape Seg(Vector3 a, Vector3 b, float r) => new Shape { a = a, b = b, r = r };

            public static Shape Box(Vector3 c, Quaternion q, Vector3 h) => new Shape { box = true, a = c, b = c, q = q, h = Abs(h) };

            public static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

            public Shape Moved(Vector3 d)
            {
                Shape s = this;
                s.a += d;
                s.b += d;
                return s;
            }

            private Vector3 Local(Vector3 p) => Quaternion.Inverse(q) * (p - a);

            public Vector3 Core(Vector3 p)
            {
                if (box)
                {
                    Vector3 l = Local(p);
                    for (int i = 0; i < 3; i++)
                    {
                        l[i] = Math.Clamp(l[i], -h[i], h[i]);
                    }

                    return a + q * l;
                }

                Vector3 ab = b - a;
                float len = Vector3.Dot(ab, ab);
                return len > 0 ? a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / len, 0, 1) : a;
            }

            public float Sdf(Vector3 p)
            {
                if (!box)
                {
                    return (p - Core(p)).magnitude - r;
                }

                Vector3 l = Local(p);
                float outside = 0, inside = float.NegativeInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float d = Math.Abs(l[i]) - h[i];
                    outside += d > 0 ? d * d : 0;
                    inside = Math.Max(inside, d);
                }

                return (outside > 0 ? MathF.Sqrt(outside) : Math.Min(inside, 0)) - r;
            }

            public Vector3 Normal(Vector3 p)
            {
                Vector3 v = p - Core(p);
                if (v.sqrMagnitude > 1e-10f || !box)
                {
                    return v.sqrMagnitude > 0 ? v.normalized : Vector3.up;
                }

                Vector3 l = Local(p), n = Vector3.zero;
                int k = 0;
                for (int i = 1; i < 3; i++)
                {
                    k = Math.Abs(l[i]) - h[i] > Math.Abs(l[k]) - h[k] ? i : k;
                }

                n[k] = l[k] < 0 ? -1 : 1;
                return q * n;
            }

            public Vector3 Closest(Vector3 p)
            {
                Vector3 c = Core(p), v = p - c;
                float d = v.magnitude;
                return d <= r ? p : c + v * (r / d);
            }

            public Bounds Bounds()
            {
                Vector3 e = box ? Abs(q * new Vector3(h.x, 0, 0)) + Abs(q * new Vector3(0, h.y, 0)) + Abs(q * new Vector3(0, 0, h.z)) : Abs(b - a) * 0.5f;
                return new Bounds(Center, (e + new Vector3(r, r, r)) * 2);
            }
        }
    }
}
