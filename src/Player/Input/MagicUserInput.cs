/*
 * Turns gameplay input actions into spell casts on the sibling Magic component. Start hooks each
 * SpellBinding's action so that a press begins a cast and a release ends it. heldBinding keeps at
 * most one binding held at a time, and Update feeds CastContinuous for it each frame. Casts
 * receive CalculateAim as a delegate: it aims at a lock target if a developer event has set one,
 * otherwise along the camera's view ray. OnDisable ends every binding's cast, since releases are
 * ignored while disabled.
 */
using System.Linq;
using Assets.Scripts.Developer;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Player.Mechanics;
using Assets.Scripts.Spells;
using Assets.Scripts.Utilities.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using Assets.Scripts.Application.Event;
using UnityEngine.InputSystem;

namespace Assets.Scripts.Player.Input
{
    [RequireComponent(typeof(MagicControl))]
    [MonoDoc("Player controls for magic")]
    [PublicAPI]
    public class MagicUserInput : HorseBehaviour, EventListener<DeveloperLockTargetEvent>
    {
        [Tooltip("Only layers in this mask will be aimed at")]
        public LayerMask aimLayerMask = -1;

        [Tooltip("The max distance aim calculations will be done at")]
        public float maxAimDistance = 100f;

        public SpellBinding[] spellBindings;
        [Tooltip("Where to calculate aim from. Should be the same as Magic.spellSourcePosition")]
        public Transform castPosition;

        [CompRef] private Magic magic;

        private Transform cameraTransform;
        private Transform lockTarget;

        private Collider[] cullColliders;

        private SpellBinding heldBinding;
        
        private MainControls.GameplayActions actions => MainControlsHolder.Controls.gameplay;

        private void Start()
        {
            cameraTransform = Camera.main.transform;
            cullColliders = GetComponentsInChildren<Collider>();

            EventManager.RegisterListener<DeveloperLockTargetEvent>(this, gameObject);

            foreach (var binding in spellBindings)
            {
                SetupSpellSlot(binding.GetAction(), binding);
            }
        }

        private void SetupSpellSlot(InputAction action, SpellBinding spellBinding)
        {
            // A press is ignored while another binding is held, so pressing a second spell key
            // mid-cast does nothing until the first is released.
            action.performed += context =>
            {
                if (!isActiveAndEnabled || heldBinding != null)
                {
                    return;
                }
                
                heldBinding = spellBinding;
                magic.CastBeginDirection(spellBinding, CalculateAim, false);
            };

            action.canceled += context =>
            {
                if (!isActiveAndEnabled)
                {
                    return;
                }
                
                // CastEnd runs for any release, even of a binding whose press was ignored;
                // heldBinding is cleared only when the released binding is the held one, so
                // letting go of a second key keeps the first cast going.
                magic.CastEnd(spellBinding);

                if (heldBinding == spellBinding)
                {
                    heldBinding = null;
                }
            };
        }

        private void Update()
        {
            if (heldBinding != null)
            {
                magic.CastContinuous(heldBinding);
            }
        }

        private Vector3 CalculateAim()
        {
            // With a lock target the aim is the offset from this transform to a point 2 units
            // below the target, not normalized and not measured from castPosition.
            if (lockTarget) return (lockTarget.position.SetY(lockTarget.position.y - 2f)) - transform.position;

            var origin = cameraTransform.position;
            var direction = cameraTransform.forward;

            var hits = Physics.RaycastAll(origin, direction, maxAimDistance, aimLayerMask);

            // Colliders on this object and its children are dropped from the hits so the player
            // never aims at itself; the nearest remaining hit is used.
            if (hits.Any() && hits.Where(h => !cullColliders.Contains(h.collider)).Any())
            {
                var nearest = hits.Where(h => !cullColliders.Contains(h.collider)).MinBy(h => h.distance);

                var hitDirection = (nearest.point - castPosition.position).normalized;

                // A hit whose direction from castPosition points against the camera's forward,
                // such as something between the camera and the cast point, is rejected and the
                // fallback is used.
                if (Vector3.Dot(hitDirection, direction) > 0f)
                {
                    return hitDirection;
                }
            }

            // Fallback aims at the point maxAimDistance along the camera ray, 100 units by
            // default.
            return ((origin + (direction * maxAimDistance)) - castPosition.position).normalized;
        }

        public void HandleEvent(DeveloperLockTargetEvent evt)
        {
            lockTarget = evt.Target;
        }

        private void OnDisable()
        {
            // Ends casts for every binding and lets go of the held one, since a held button would
            // otherwise never deliver its cancel while disabled.
            foreach (var binding in spellBindings)
            {
                magic.CastEnd(binding);
            }
            heldBinding = null;
        }
    }
}
