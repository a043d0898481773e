// Stand-in for UnityEngine.Rigidbody (engine physics): velocity, forces, drag and gravity integrated each fixed step; no contact solver.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1;
        public float drag;
        public float angularDrag = 0.05f;
        public float maxAngularVelocity = 7;
        public bool useGravity = true;
        public bool isKinematic;
        private Vector3 acceleration;
        private Vector3 angularAcceleration;

        static Rigidbody()
        {
            Physics.Hook();
        }

        // Force and Acceleration act over the next step; Impulse and VelocityChange change the velocity at once.
        // The inertia of every body is taken as its mass.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => Apply(ref velocity, ref acceleration, force, mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => Apply(ref angularVelocity, ref angularAcceleration, torque, mode);

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

        private void Apply(ref Vector3 speed, ref Vector3 rate, Vector3 amount, ForceMode mode)
        {
            Vector3 change = mode == ForceMode.Force || mode == ForceMode.Impulse ? amount / mass : amount;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
            {
                rate += change;
            }
            else
            {
                speed += change;
            }
        }

        // Integrates one step and returns how to apply the new pose (null when kinematic); Physics applies
        // parents before children so a child body is not carried twice.
        internal Action Step(float dt)
        {
            Vector3 linear = acceleration + (useGravity ? Physics.gravity : Vector3.zero), angular = angularAcceleration;
            acceleration = angularAcceleration = Vector3.zero;
            if (isKinematic)
            {
                return null;
            }

            velocity = (velocity + linear * dt) * Math.Clamp(1 - drag * dt, 0, 1);
            angularVelocity = (angularVelocity + angular * dt) * Math.Clamp(1 - angularDrag * dt, 0, 1);
            float spin = angularVelocity.magnitude;
            if (spin > maxAngularVelocity)
            {
                angularVelocity *= maxAngularVelocity / spin;
                spin = maxAngularVelocity;
            }

            Vector3 position = transform.position + velocity * dt;
            Quaternion rotation = spin > 0 ? Quaternion.AngleAxis(spin * dt * Mathf.Rad2Deg, angularVelocity / spin) * transform.rotation : transform.rotation;
            return () =>
            {
                transform.position = position;
                transform.rotation = rotation;
            };
        }
    }
}
