using System;
using UnityEngine;

namespace Assets.Scripts.Utilities.MessageProxies
{
    /// <summary>
    /// Forwards the trigger messages of its object's collider to subscribers elsewhere.
    /// </summary>
    public class PhysicsProxy : MonoBehaviour
    {
        public event Action<Collider> TriggerEnter;
        public event Action<Collider> TriggerExit;

        private void OnTriggerEnter(Collider other) => TriggerEnter?.Invoke(other);

        private void OnTriggerExit(Collider other) => TriggerExit?.Invoke(other);
    }
}
