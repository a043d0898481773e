/*
 * Applies the scene's cursor lock mode and visibility on Awake, each time the application regains
 * focus, and on every pause or resume event. While Pause.ShowingMouse is true, the cursor is
 * forced unlocked and visible whatever the configured fields say. The listeners registered in
 * Awake are removed again in OnDestroy.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameTime;
using Assets.Scripts.GameTime.Events;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.Application {
    
    /// <summary>
    /// Used to set mouse cursor options.
    /// </summary>
    [MonoDoc("Sets the default mouse state in this scene. May be overriden while game is paused.")]
    public class SetMouse : HorseBehaviour, EventListener<GameResumed>, EventListener<GamePaused> {
        
        public const string EditorMouselockKey = "editor-mouse-never-lock";
        public CursorLockMode mode;
        public bool visible = true;

        protected override void Awake(){
            Apply();
            EventManager.RegisterListener<GameResumed>(this);
            EventManager.RegisterListener<GamePaused>(this);
        }

        private void OnDestroy(){
            EventManager.UnregisterListener<GameResumed>(this);
            EventManager.UnregisterListener<GamePaused>(this);
        }

        private void OnApplicationFocus(bool hasFocus){
            // Only regaining focus reapplies the state; losing focus changes nothing here.
            if (hasFocus){
                Apply();
            }
        }

        private void Apply(){
            // Pause and resume both take this same path, so the result depends only on
            // Pause.ShowingMouse at the moment the event is handled, not on which event arrived.
            if (Pause.ShowingMouse){
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            } else{
                Cursor.lockState = mode;
                Cursor.visible = visible;
            }
        }
        
        public void HandleEvent(GameResumed evt){
            Apply();
        }

        public void HandleEvent(GamePaused evt){
            Apply();
        }
    }
}
