/*
 * Holds the global developer-key switch: the Toggle key flips the static KeysEnabled and shows or
 * hides Display to match. Both start off, and outside debug builds the object deactivates itself.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Developer {
	public class DevKeys : HorseBehaviour {
		public KeyCode Toggle;
		public GameObject Display;
		public static bool KeysEnabled;

		protected override void Awake () {
			base.Awake();
			if (!Debug.isDebugBuild) {
				enabled = false;
				gameObject.SetActive(false);
			}
			Display.SetActive(false);
			KeysEnabled = false;
		}

		private void Update () {
			if (Input.GetKeyUp(Toggle)) {
				KeysEnabled = !KeysEnabled;
				Display.SetActive(KeysEnabled);
			}
		}
	}
}
