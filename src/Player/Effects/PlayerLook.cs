/*
 * Each frame chooses a look direction for the LookManager. A developer lock target comes first,
 * then an idle-look target from the idle events, and otherwise the camera's forward direction. Any
 * of these is replaced by a direction toward the camera itself when the camera faces back toward
 * the player's front or the selfie button is held. That replacement is skipped while camera
 * looking is switched off through SetCameraLook.
 */
using System;
using System.Collections;
using Assets.Scripts.Application;
using Assets.Scripts.Application.Event;
using Assets.Scripts.Developer;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter.Effects;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Player.Input;
using UnityEngine;

namespace Assets.Scripts.Player.Effects
{
    [MonoDoc("Makes the head and eyes look in the direction of the player's camera")]
    [RequireComponent(typeof(LookManager))]
    public class PlayerLook : HorseBehaviour, EventListener<IdleLookBegun>, EventListener<IdleLookEnded>,
        EventListener<DeveloperLockTargetEvent>
    {
        [UnityEngine.Tooltip("If the camera is looking in front of the player, make the player look back at the camera")]
        public float lookAtCameraDot;
        public Transform cameraLook;
        public float reEnableLookTime;
        
        private LookManager lookManager;
        private bool idleInterest;
        private Vector3 idleInterestTarget;
        private Transform lockTarget;

        private bool disableCameraLook;
        private UnityEngine.Coroutine enableRoutine;

        private void Start()
        {
            // Without an assigned transform, the main camera from GlobalRequirements is used.
            cameraLook = cameraLook == null ? GlobalRequirements.Instance.mainCamera.transform : cameraLook;
            lookManager = GetComponent<LookManager>();

            EventManager.RegisterListener<IdleLookBegun>(this, gameObject);
            EventManager.RegisterListener<IdleLookEnded>(this, gameObject);
            EventManager.RegisterListener<DeveloperLockTargetEvent>(this, gameObject);
        }

        private void Update()
        {
            Vector3 target;
            
            if (lockTarget)
            {
                // Lock and idle targets are world points, so they are turned into directions from
                // the player; the camera forward is already a direction.
                target = lockTarget.position - transform.position;
            }
            else if (idleInterest)
            {
                target = idleInterestTarget - transform.position;
            }
            else
            {
                target = cameraLook.forward;
            }
            
            if (CameraIsLookingAtPlayer())
            {
                // Aiming from the head position rather than the body points the eyes at the lens.
                target = cameraLook.position - lookManager.headPosition.position;
                target.Normalize();
            }

            lookManager.directionTarget = target;
        }

        /// <summary>
        /// Turning off takes effect at once and cancels a pending turn on; turning on waits
        /// reEnableLookTime, and calling again restarts that wait.
        /// </summary>
        public void SetCameraLook(bool looking)
        {
            if (looking)
            {
                if (enableRoutine != null)
                {
                    StopCoroutine(enableRoutine);
                }
                enableRoutine = StartCoroutine(EnableRoutine());
            }
            else
            {
                if (enableRoutine != null)
                {
                    StopCoroutine(enableRoutine);
                    enableRoutine = null;
                }
                disableCameraLook = true;
            }
        }

        private IEnumerator EnableRoutine()
        {
            yield return new WaitForSeconds(reEnableLookTime);
            disableCameraLook = false;
            // Clearing the handle tells SetCameraLook that no turn-on is pending.
            enableRoutine = null;
        }

        private bool CameraIsLookingAtPlayer()
        {
            if (disableCameraLook)
            {
                return false;
            }
            
            // activeControl is a ButtonControl only while a button drives the action; otherwise
            // the cast yields null and the dot test decides.
            var selfies = MainControlsHolder.Controls.gameplay.Selfie;
            var selfieButton = selfies.activeControl as UnityEngine.InputSystem.Controls.ButtonControl;
            if (selfieButton != null && selfieButton.isPressed)
            {
                return true;
            }
            
            // The dot is 1 when the camera looks the same way as the player and -1 when it faces
            // the player head-on. With lookAtCameraDot at -0.5, the camera must be more than about
            // 120 degrees from the player's facing before the player looks back at it.
            return Vector3.Dot(transform.forward, cameraLook.forward) < lookAtCameraDot;
        }

        public void HandleEvent(IdleLookEnded evt)
        {
            idleInterest = false;
        }
        
        public void HandleEvent(IdleLookBegun evt)
        {
            idleInterest = true;
            idleInterestTarget = evt.Target;
        }

        public void HandleEvent(DeveloperLockTargetEvent evt)
        {
            lockTarget = evt.Target;
        }
    }
}
