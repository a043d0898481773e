/*
 * Moves this object to defaultTarget, to a given transform's position, or to a given point; only
 * the position changes. Every overload ends in the Vector3 one, which checks isActiveAndEnabled
 * itself rather than going through InvokeEvent.
 */
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
    /// <summary>Moves this GameObject to the position of the target</summary>
    public class TeleportTo : InteractionEvent
    {
        [SerializeField] private Transform defaultTarget;

        void Start()
        {
            
        }
        
        public void Trigger()
        {
            Trigger(defaultTarget);
        }

        public void Trigger(Transform target)
        {
            Trigger(target.position);
        }

        public void Trigger(Vector3 target)
        {
            if (!isActiveAndEnabled) return;
            transform.position = target;
        }
    }
}
