/*
 * Calls Switch once at start when switchOnStart is set, and again on each press of the configured
 * key.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Developer
{
	public class SelectSceneView : HorseBehaviour {
		[SerializeField]
		private KeyCode key;

		[SerializeField]
		private bool switchOnStart;

		private void Start() {
			if (switchOnStart) {
				Switch();
			}
		}

		private void Update() {
			if (Input.GetKeyDown(key)) {
				Switch();
			}
		}

		private void Switch() {
		}
	}
}
