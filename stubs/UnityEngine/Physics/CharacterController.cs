// Stand-in for UnityEngine.CharacterController (engine physics): an upright capsule whose Move stops and slides on colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public class ControllerColliderHit
    {
        public CharacterController controller { get; internal set; }
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 moveDirection { get; internal set; }
        public float moveLength { get; internal set; }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2;
        /// <summary>
        /// Here slopeLimit only decides whether the downward part of the leftover motion is dropped
        /// against a surface. Sliding along a steeper surface can still carry the capsule up it,
        /// whereas Unity's controller does not climb slopes steeper than this limit.
        /// </summary>
        public float slopeLimit = 45;
        /// <summary>
        /// Move never reads stepOffset, so this stub does not step up onto ledges the way Unity's
        /// controller does.
        /// </summary>
        public float stepOffset = 0.3f;
        public float skinWidth = 0.08f;

        public CollisionFlags collisionFlags { get; private set; }

        public bool isGrounded => (collisionFlags & CollisionFlags.Below) != 0;

        internal override Physics.Shape GetShape() => Capsule(0);

        private Physics.Shape Capsule(float grow)
        {
            Vector3 s = Scale, c = transform.TransformPoint(center);
            float r = radius * Math.Max(s.x, s.z), half = Math.Max(height * s.y * 0.5f - r, 0);
            return Physics.Shape.Seg(c + Vector3.down * half, c + Vector3.up * half, r + grow);
        }

        // Moves by the displacement, stopping skinWidth short of solid colliders (not its own hierarchy's) and
        // sliding along them; walkable ground absorbs the downward part. No gravity is applied.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled)
            {
                return CollisionFlags.None;
            }

            Collider[] solids = EngineLoop.Live<Collider>().Where(c => c.enabled && !c.isTrigger && !c.transform.IsChildOf(transform)
                && !Physics.GetIgnoreLayerCollision(c.gameObject.layer, gameObject.layer)).ToArray();
            var hits = new List<ControllerColliderHit>();
            CollisionFlags flags = CollisionFlags.None;
            Physics.Shape me = Capsule(skinWidth);
            Vector3 moved = Vector3.zero, left = motion;
            for (int step = 0; step < 5 && left.sqrMagnitude > 1e-12f; step++)
            {
                float len = left.magnitude, best = len;
                Vector3 dir = left / len, point = Vector3.zero, normal = Vector3.zero;
                Collider hit = null;
                foreach (Collider c in solids)
                {
                    float t = Physics.Sweep(me.Moved(moved), dir, len, c.GetShape(), out Vector3 p, out Vector3 n);
                    if (t == -2 && Vector3.Dot(dir, n) < -1e-3f)
                    {
                        t = 0;
                    }

                    if (t >= 0 && t <= best)
                    {
                        best = t;
                        hit = c;
                        point = p;
                        normal = n;
                    }
                }

                moved += dir * best;
                if (hit == null)
                {
                    break;
                }

                Physics.Shape now = me.Moved(moved);
                flags |= point.y < now.a.y - 1e-3f ? CollisionFlags.Below : point.y > now.b.y + 1e-3f ? CollisionFlags.Above : CollisionFlags.Sides;
                hits.Add(new ControllerColliderHit
                {
                    controller = this, collider = hit, point = point, normal = normal,
                    moveDirection = motion.normalized, moveLength = moved.magnitude
                });
                Vector3 rest = dir * (len - best);
                if (rest.y < 0 && Vector3.Angle(normal, Vector3.up) <= slopeLimit)
                {
                    rest.y = 0;
                }

                left = Vector3.ProjectOnPlane(rest, normal);
            }

            transform.position += moved;
            collisionFlags = flags;
            foreach (ControllerColliderHit h in hits)
            {
                gameObject.SendMessage("OnControllerColliderHit", h, SendMessageOptions.DontRequireReceiver);
            }

            return flags;
        }
    }
}
