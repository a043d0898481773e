using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Application {
    
    /// <summary>
    /// Tool used to debug-break the game when a key is pressed.
    /// </summary>
    [MonoDoc("Tool used to debug-break the game when a key is pressed")]
    class PauseOnKey : HorseBehaviour {
        public KeyCode key;
        
        private void Update(){
            // GetKey fires on every frame the key is held, not only when it is first pressed.
            if (Input.GetKey(key)){
                Debug.Break();
            }
        }
    }
}
