/*
 * Moves tagged objects with magic. A UseObject event on a tagged object picks it up when nothing
 * is held, and Update then pulls the held object toward the positioner each frame. Any later use
 * of a tagged object, not only the held one, drops what is held.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.Environment.ObjectUsage.Events;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.HorseTags;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Player.Mechanics
{
    [MonoDoc("Allows the player to pickup and place pre-determined objects using magic")]
    [PublicAPI]
    public class Telekinesis : HorseBehaviour, EventListener<UseObject>
    {
        public Transform positioner;
        public float lerpSpeed;
        public float minHeight;
        public HorseTag pickupTag;

        private Transform target;

        private void Start()
        {
            EventManager.RegisterListener<UseObject>(this, gameObject);
        }

        public void HandleEvent(UseObject evt)
        {
            if (evt.Target.HasHorseTag(pickupTag))
            {
                if (target == null)
                {
                    Pickup(evt.Target);
                }
                else
                {
                    Drop();
                }
            }
        }

        private void Pickup(GameObject newTarget)
        {
            target = newTarget.transform;
            if (target.GetComponent<Rigidbody>() != null)
            {
                // Kinematic keeps physics from moving the body while Update writes its position.
                target.GetComponent<Rigidbody>().isKinematic = true;
            }
        }

        private void Drop()
        {
            if (target.GetComponent<Rigidbody>() != null)
            {
                // Drop sets isKinematic to false whatever it was before pickup.
                target.GetComponent<Rigidbody>().isKinematic = false;
            }

            target = null;
        }

        private void Update()
        {
            if (target == null)
            {
                return;
            }

            var pos = positioner.position;
            // The goal point never sits lower than minHeight above this object, even if the
            // positioner dips below that.
            if (pos.y < transform.position.y + minHeight)
            {
                pos.y = transform.position.y + minHeight;
            }

            // Each frame closes the fraction deltaTime × lerpSpeed of the gap; with lerpSpeed 10
            // at 60 fps that is about a sixth, and a fraction above 1 is clamped, snapping to the
            // goal.
            target.position = Vector3.Lerp(target.position, pos, Time.deltaTime * lerpSpeed);
        }
    }
}
