/*
 * Extends the character filter to collisions on direct children. Start attaches a ColliderSubject
 * to each child present at that moment and sends the hit object through CheckTarget.
 */
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Behaviours.Physics;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    [MonoDoc("Triggered when an object hits a child collider")]
    public class MultiCharacterColliderTrigger : CharacterColliderTrigger
    {
        private void Start()
        {
            foreach (Transform child in transform)
            {
                ColliderSubject.AddToObject(child.gameObject, c => CheckTarget(c.gameObject));
            }
        }
    }
}
