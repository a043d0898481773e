/*
 * Tells platforms when a CharacterController stands on them and when it leaves. Hits on walkable
 * slopes register the character with the hit Platform and mark it as touching. Update clears that
 * mark each frame, so a frame without a hit reports leaving the surface. When the platform
 * releases the character, OnExit adds the platform's velocity to the character's mover.
 */
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Environment.Platforming
{
    public class CharacterControllerPlatformer : HorseBehaviour
    {
        private CharacterController controller;
        private Collider collider;
        private CharacterMover mover;
        private bool hitting;
        private Platform currentPlatform;
        protected override void Awake()
        {
            this.controller = GetComponent<CharacterController>();
            this.collider = GetComponent<Collider>();
            this.mover = GetComponent<CharacterMover>();
        }

        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            var slopeAngle = Vector3.Angle(hit.normal, Vector3.up);
            // Hits steeper than the controller's slope limit do not count as standing on a
            // platform.
            if(slopeAngle > this.controller.slopeLimit)
            {
                return;
            }
            Platform platformHit = hit.gameObject.GetComponent<Platform>();
            if(platformHit == null)
            {
                return;
            }
            // Enter is called only when no platform is current. Stepping directly from one
            // platform onto another changes currentPlatform without calling Enter on the new one.
            if(this.currentPlatform == null)
            {
                platformHit.Enter(this.collider, OnExit);
            }

            this.currentPlatform = platformHit;
            this.hitting = true;
        }

        private void Update()
        {
            // No hit since the last Update means the surface was left; hitting is then reset for
            // the next frame.
            if(!this.hitting && this.currentPlatform != null)
            {
                this.currentPlatform.ExitSurface(this.collider);
                this.currentPlatform = null;
            }

            this.hitting = false;
        }

        /// <summary>
        /// Callback handed to Platform.Enter. It adds the platform's velocity to the mover when the
        /// character leaves the platform's trigger.
        /// </summary>
        private void OnExit(Vector3 platformVelocity)
        {
            this.mover.AddVelocity(platformVelocity);
        }
    }
}
