// Stand-in for UnityEngine.Collider and its sphere/box/capsule/mesh shapes (engine physics), plus the Collision message argument.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        static Collider()
        {
            Physics.Hook();
        }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>
        /// The shape's box is computed even when the collider is disabled, while Unity returns an
        /// empty bounding box for a disabled collider or an inactive object.
        /// </summary>
        public Bounds bounds => GetShape().Bounds();

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        internal abstract Physics.Shape GetShape();

        internal Vector3 Scale => Physics.Shape.Abs(transform.lossyScale);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Physics.Shape GetShape()
        {
            Vector3 p = transform.TransformPoint(center), s = Scale;
            return Physics.Shape.Seg(p, p, radius * Math.Max(s.x, Math.Max(s.y, s.z)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Physics.Shape GetShape() =>
            Physics.Shape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size, Scale) * 0.5f);
    }

    // A mesh collider is treated as the box of its mesh bounds (center and size, set like a scene file would).
    public class MeshCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Physics.Shape GetShape() =>
            Physics.Shape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size, Scale) * 0.5f);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2;
        public int direction = 1;

        internal override Physics.Shape GetShape()
        {
            Vector3 s = Scale, axis = Vector3.zero;
            axis[direction] = 1;
            float r = radius * Math.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            float half = Math.Max(height * s[direction] * 0.5f - r, 0);
            Vector3 c = transform.TransformPoint(center), d = transform.rotation * axis * half;
            return Physics.Shape.Seg(c - d, c + d, r);
        }
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point, Vector3 normal)
        {
            this.point = point;
            this.normal = normal;
        }

        public Vector3 point { get; }
        public Vector3 normal { get; }
    }

    public class Collision
    {
        internal Collision(Collider other, Collider self, ContactPoint[] contacts)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
            this.contacts = contacts ?? new ContactPoint[0];
            Rigidbody mine = self.attachedRigidbody;
            relativeVelocity = (mine != null ? mine.velocity : Vector3.zero) - (rigidbody != null ? rigidbody.velocity : Vector3.zero);
        }

        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public ContactPoint[] contacts { get; }
        public Vector3 relativeVelocity { get; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }
}
