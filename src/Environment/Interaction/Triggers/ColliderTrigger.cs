/*
 * Fires one GameObject event when an object in the selected layers enters this object's collider
 * or trigger volume, and another when it leaves. All four physics callbacks filter by layer and
 * meet in Trigger, which picks the enter or exit event and routes it through InvokeEvent. Both
 * directions therefore share one delay setting and one trigger count.
 */
using System;
using Assets.Scripts.Inspector;
using Assets.Scripts.Inspector.Properties;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Extensions.Attributes;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    [MonoDoc("Triggered when an object hits one of our colliders")]
    public class ColliderTrigger : InteractionEvent
    {
        /// <summary>
        /// The default -1 sets every bit, so all layers pass.
        /// </summary>
        [Tooltip("Objects in these layers will set off the triggered events")]
        [SerializeField] private LayerMask triggers = -1;

        [SerializeField] private TriggerUnityEvent unityActions;
        [SerializeField] private TriggerUnityEvent exitUnityActions;
        /// <summary>
        /// Listeners added here hear only enter events, not exit events.
        /// </summary>
        public event UnityAction<GameObject> OnCollide
        {
            add => unityActions.AddListener(value);
            remove => unityActions.RemoveListener(value);
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (checkLayer(collision.gameObject.layer))
                Trigger(true, collision.gameObject);
        }
        
        private void OnCollisionExit(Collision collision)
        {
            if (checkLayer(collision.gameObject.layer))
                Trigger(false, collision.gameObject);
        }

        private void OnTriggerEnter(Collider collision)
        {
            if (checkLayer(collision.gameObject.layer))
                Trigger(true, collision.gameObject);
        }

        private void OnTriggerExit(Collider collision)
        {
            if (checkLayer(collision.gameObject.layer))
                Trigger(false, collision.gameObject);
        }

        protected void Trigger(bool enter, GameObject obj)
        {
            TriggerUnityEvent trigger = enter ? unityActions : exitUnityActions;
            InvokeEvent(() => trigger.Invoke(obj));
        }

        private bool checkLayer(int layer)
        {
            // Turns a layer index into its mask bit: layer 8 gives 256, which passes only if bit 8
            // is set in triggers.
            layer = 1 << layer;
            return (triggers.value & layer) != 0;
        }

        private void OnDrawGizmosSelected() => unityActions.DrawLinks(transform, Color.blue);
    }
    
    [Serializable]
    public class TriggerUnityEvent : UnityEvent<GameObject>{}
}
