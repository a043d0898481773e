/*
 * Invokes events when keyTrigger is performed: for everyone if enableForPlayers is set, otherwise
 * only in debug builds while developer keys are on. In other builds the component disables itself,
 * which also disables the action through OnDisable.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Assets.Scripts.Developer
{
	public class KeyTrigger : HorseBehaviour {
		public UnityEvent events;
		public InputAction keyTrigger;
		public bool enableForPlayers;

		private void Start () {
			enabled = enableForPlayers || Debug.isDebugBuild;
			keyTrigger.performed += OnKeyPressed;
		}
		
		private void OnKeyPressed(InputAction.CallbackContext context) {
			if (!enableForPlayers && !DevKeys.KeysEnabled) {
				return;
			}
			events.Invoke();
		}

		private void OnEnable() {
			keyTrigger.Enable();
		}
		
		private void OnDisable() {
			keyTrigger.Disable();
		}
	}
}
