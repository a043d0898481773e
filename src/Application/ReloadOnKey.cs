/*
 * Reloads the active scene by build index when key is pressed. An optional second key first resets
 * the scene's CheckpointSystem and then reloads. With devOnly set, the component disables itself
 * in non-debug builds, and in debug builds it acts only while DevKeys.KeysEnabled is true.
 */
using Assets.Scripts.Developer;
using Assets.Scripts.GameCharacter.Checkpoints;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Application {
    
    /// <summary>
    /// A tool used to quickly reload the scene when a key is pressed.
    /// </summary>
    [MonoDoc("Tool used to reload the scene when a key is presses")]
    class ReloadOnKey : HorseBehaviour {
        [SerializeField] private KeyCode key;
        [SerializeField] private KeyCode checkpointReloadKey;
        [SerializeField] private bool devOnly;

        private void Start(){
            if (devOnly && !Debug.isDebugBuild){
                enabled = false;
            }
        }
        
        private void Update(){
            // This check runs every frame, so toggling DevKeys takes effect at once without
            // re-enabling the component.
            if (devOnly && !DevKeys.KeysEnabled){
                return;
            }
            if (Input.GetKeyDown(key)){
                ReloadScene();
            }

            // KeyCode.None turns the checkpoint key off. FindObjectOfType expects a
            // CheckpointSystem in the scene, and it is reset before the reload.
            if (checkpointReloadKey != KeyCode.None && Input.GetKeyDown(checkpointReloadKey)){
                FindObjectOfType<CheckpointSystem>().Reset();
                ReloadScene();
            }
        }

        private void ReloadScene(){
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }
}
