using System;
using UnityEngine;

namespace Assets.Scripts.Utilities.Behaviours.Physics
{
    /// <summary>
    /// Passes the trigger and collision contacts of its object's colliders to a callback.
    /// </summary>
    public class ColliderSubject : MonoBehaviour
    {
        private Action<Collider> onHit;

        public static ColliderSubject AddToObject(GameObject target, Action<Collider> onHit)
        {
            ColliderSubject subject = target.AddComponent<ColliderSubject>();
            subject.onHit = onHit;
            return subject;
        }

        private void OnTriggerEnter(Collider other) => onHit?.Invoke(other);

        private void OnCollisionEnter(Collision collision) => onHit?.Invoke(collision.collider);
    }
}
