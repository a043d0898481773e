/*
 * Turns trigger contacts on this object's collider into enter and exit events, passing on only
 * colliders accepted by the character filter, and draws the box or sphere bounds when selected.
 */
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using System;
using UnityEngine;

namespace Assets.Scripts.Environment.Territories {
    [RequireComponent(typeof(Collider))]
    public class TerritoryBound : HorseLibs.HorseBehaviour {
        [SerializeField] private CharacterFilter filter;
        public event Action<GameObject> OnEnter;
        public event Action<GameObject> OnExit;

        private void OnTriggerEnter(Collider other) {
            // Events are raised with the collider's GameObject, not the collider, so several
            // colliders on one object each raise their own event.
            if (OnEnter != null && filter.Matches(other)) {
                OnEnter(other.gameObject);
            }
        }

        private void OnTriggerExit(Collider other) {
            if (OnExit != null && filter.Matches(other)) {
                OnExit(other.gameObject);
            }
        }

        private void OnDrawGizmosSelected() {
            Collider bounds = GetComponent<Collider>();

            Gizmos.color = new Color(0, 1, 0, 0.2f);
            // Drawing in the object's own space applies its rotation and scale to the shape;
            // colliders other than box and sphere draw nothing.
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
            if (bounds is BoxCollider box) {
                Gizmos.DrawCube(box.center, box.size);
            }
            if (bounds is SphereCollider sphere) {
                Gizmos.DrawSphere(sphere.center, sphere.radius);
            }
        }
    }
}
