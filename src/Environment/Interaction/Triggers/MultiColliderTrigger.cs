/*
 * Start attaches a ColliderSubject to each direct child. Child hits skip the layer mask and always
 * fire the enter event.
 */
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Behaviours.Physics;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    [MonoDoc("Triggered when an object hits a child collider")]
    public class MultiColliderTrigger : ColliderTrigger
    {
        private void Start()
        {
            foreach (Transform child in transform)
            {
                ColliderSubject.AddToObject(child.gameObject, c => Trigger(true, c.gameObject));
            }
        }
    }
}
