/*
 * Each frame reads the Look input from the shared controls, scales each axis by sensitivity times
 * SensitivityMultiplier and passes the result to the CameraOrbit on this object. When the game
 * pauses it sends a zero look to the orbit.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameTime.Events;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.UGUI.PlayerHUD;
using UnityEngine;

namespace Assets.Scripts.Player.Input
{
    public class UserCameraInput : HorseBehaviour, EventListener<GamePaused>
    {
        public Vector2 sensitivity = Vector2.one;
        public float SensitivityMultiplier = 1;
        
        [CompRef] private CameraOrbit cameraOrbit;

        private HudMenu hud;
        
        private void Start()
        {
            EventManager.RegisterListener<GamePaused>(this);
            // Resetting here replaces any inspector value of the multiplier with 1.
            SensitivityMultiplier = 1;
        }
        
        private void Update()
        {
            var look = MainControlsHolder.Controls.gameplay.Look.ReadValue<Vector2>();
            look.x *= sensitivity.x * SensitivityMultiplier;
            look.y *= sensitivity.y * SensitivityMultiplier;
            cameraOrbit.SetInputLook(look);
        }

        public void HandleEvent(GamePaused evt)
        {
            cameraOrbit.SetInputLook(Vector2.zero);
        }
    }
}
