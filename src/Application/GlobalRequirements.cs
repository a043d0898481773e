/*
 * Keeps the first GlobalRequirements that wakes in a static Instance field, so other scripts can
 * reach shared objects through it. On Awake it caches the CameraShake component from mainCamera
 * and the AudioClipManager from its own GameObject. When checkForErrors is set, it logs a warning
 * for each missing piece instead of failing. Player has a public setter and is assigned from
 * outside this class.
 */
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCamera;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.UI;
using Logger = Assets.Scripts.Application.Logging.Logger;

namespace Assets.Scripts.Application {
    /// <summary>
    /// Used to store a reference to various objects/components for easier access across code.
    /// </summary>
    [MonoDoc("Used to hold references to objects that may be required by many scripts.")]
    public class GlobalRequirements : HorseBehaviour {
        
        public static GlobalRequirements Instance;
        
        public GameObject mainCamera;
        public GameObject Player { get; set; }
        public CameraShake CameraShake { get; private set; }
        public AudioClipManager AudioManager { get; private set; }
        public Transform playerHUD;
        public bool checkForErrors = true;
        public Image nextElementPreview;
        public GameObject elementAcquiredPopup;

        protected override void Awake(){
            // Only the first instance to wake is published. Later copies still fill their own
            // properties, but Instance cannot reach them.
            if (Instance == null){
                Instance = this;
            }

            if (mainCamera != null){
                CameraShake = mainCamera.GetComponent<CameraShake>();
            }

            if (CameraShake == null && checkForErrors){
                Logger.Warning("No CameraShake component on main camera");
            }

            if (playerHUD == null && checkForErrors){
                Logger.Warning("No player HUD set");
            }

            // The AudioClipManager must sit on this same GameObject, not on the camera or player.
            AudioManager = GetComponent<AudioClipManager>();
            if (AudioManager == null && checkForErrors){
                Logger.Warning("No AudioClipManager found");
            }
        }
    }
}
