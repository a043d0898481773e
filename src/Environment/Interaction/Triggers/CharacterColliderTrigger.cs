/*
 * Fires a GameObject event when something touching this object's colliders passes a
 * CharacterFilter. The filter is checked on the object's CharacterHitBox or, failing that, on its
 * Character component. Both physics collisions and trigger overlaps feed CheckTarget, and a match
 * goes through InvokeEvent, so delay and trigger limits apply.
 */
using System;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using Assets.Scripts.Inspector;
using Assets.Scripts.Inspector.Properties;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Extensions.Attributes;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment.Interaction.Triggers
{
    [MonoDoc("Calls events when a collider with an EntityHitBox that matches the filter collides")]
    public class CharacterColliderTrigger : InteractionEvent
    {
        [SerializeField] private CharacterFilter filter;

        [SerializeField] private EntityTriggerUnityEventGO eventsGameObject;
        public event UnityAction<GameObject> OnCollide
        {
            add => eventsGameObject.AddListener(value);
            remove => eventsGameObject.RemoveListener(value);
        }

        private void OnCollisionEnter(Collision collision) => CheckTarget(collision.gameObject);

        private void OnTriggerEnter(Collider collision) => CheckTarget(collision.gameObject);

        protected void CheckTarget(GameObject target)
        {
            CharacterHitBox box = target.GetComponent<CharacterHitBox>();
            // A hit box that fails the filter does not end the check; the Character on the same
            // object is tried next.
            if (box && box.MatchesFilter(filter))
            {
                InvokeEvent(() => eventsGameObject.Invoke(target));
                // Returning here keeps an object that has both components from firing twice.
                return;
            }

            Character character = target.GetComponent<Character>();
            if (character && filter.Matches(character))
                InvokeEvent(() => eventsGameObject.Invoke(target));
        }

        private void OnDrawGizmosSelected() => eventsGameObject.DrawLinks(transform, Color.blue);
    }
    
    [Serializable]
    public class EntityTriggerUnityEventGO : UnityEvent<GameObject> { }
}
