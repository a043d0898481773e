/*
 * Connects the shared gameplay input actions to the player's systems. Update feeds the Move value,
 * optionally smoothed, into PlayerLocomotion every frame, while callbacks subscribed in Start
 * trigger melee, jumps, gallop and interaction. Most of these callbacks check isActiveAndEnabled,
 * because they are attached to the shared controls rather than to this component's enabled state.
 */
using Assets.Scripts.Developer;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.GameCharacter.Melee;
using Assets.Scripts.HorseLibs;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Assets.Scripts.Player.Mechanics;
using Assets.Scripts.Player.Movement;
using Assets.Scripts.UGUI.PlayerHUD;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace Assets.Scripts.Player.Input
{
    /// <summary>
    /// Make player receive input from the user and emit controls accordingly
    /// </summary>
    public class UserInput : HorseBehaviour
    {
        [CompRef] private PlayerLocomotion playerLocomotion;
        [CompRef] private MeleeSystem meleeSystem;
        [CompRef] private Jumps jumper;
        [CompRef] private MotionInfo motionInfo;
        [CompRef] private Gallop gallop;
        
        /// <summary>
        /// Read through the static holder each time, so this relies on MainControlsHolder having
        /// created Controls.
        /// </summary>
        private MainControls.GameplayActions actions => MainControlsHolder.Controls.gameplay;

        public bool smoothLocomotion;
        public float smoothLocomotionNess;
        
        private ObjectUser objectUser;
        private HudMenu hud;

        private Vector2 smoothedLocomotion;
        
        private void Start()
        {
            hud = FindObjectOfType<HudMenu>();
            objectUser = GetComponentInChildren<ObjectUser>();
            
            actions.Melee.performed += OnMelee;
            actions.Jump.performed += OnJump;
            actions.Jump.canceled += _ => jumper.EndJumpPower();
            actions.Gallop.performed += GallopOnPerformed;
            actions.Gallop.canceled += GallopOnCanceled;
            actions.Interact.performed += InteractPerformed;
        }

        private void InteractPerformed(InputAction.CallbackContext context)
        {
            objectUser.Use();
        }

        private void GallopOnPerformed(InputAction.CallbackContext context)
        {
            if (isActiveAndEnabled)
            {
                gallop.StartGallop();
            }
        }
        
        private void GallopOnCanceled(InputAction.CallbackContext context)
        {
            if (isActiveAndEnabled)
            {
                gallop.EndGallop();
            }
        }

        private void Update()
        {
            var locomotion = actions.Move.ReadValue<Vector2>();

            if (smoothLocomotion)
            {
                // Lerp covers a fraction of the remaining gap each frame. For example, a rate of 5
                // at 0.02 s moves 10% of the way. Unscaled time keeps smoothing running while the
                // game is slowed, and a product above 1 snaps straight to the input because Lerp
                // clamps.
                smoothedLocomotion = Vector2.Lerp(smoothedLocomotion, locomotion,
                    Time.unscaledDeltaTime * smoothLocomotionNess);
                locomotion = smoothedLocomotion;
            }

            playerLocomotion.SetInputDirection(locomotion.x0y());

            // GetKey stays true on every frame the key is held, so holding K flips smoothing again
            // each frame.
            if (DevKeys.KeysEnabled && UnityEngine.Input.GetKey(KeyCode.K))
            {
                smoothLocomotion = !smoothLocomotion;
            }
        }

        private void OnJump(InputAction.CallbackContext context)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
        
            var gallopBtn = actions.Gallop.activeControl as ButtonControl;
            // && binds tighter than ||, so a dodge jump happens when the gallop button is held or
            // the player is already moving; otherwise the jump is a high jump.
            if (gallopBtn != null && gallopBtn.isPressed || motionInfo.InMotion)
            {
                jumper.DodgeJump();
            }
            else
            {
                jumper.HighJump();
            }
        }
        
        private void OnMelee(InputAction.CallbackContext context)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            
            // The comparison is false both when no HudMenu was found and when its State is true,
            // so attacks go through only when there is a HUD whose State is false.
            if (hud?.State == false)
            {
                meleeSystem.Attack();
            }
        }
    }
}
