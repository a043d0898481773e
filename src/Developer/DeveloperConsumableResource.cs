/*
 * In debug builds, while developer keys are on, Key toggles whether this character's slot for
 * Resource is infinite and logs the new state.
 */
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Developer {
	public class DeveloperConsumableResource : HorseBehaviour {
		public KeyCode Key;
		public ConsumableResource Resource;

		private ResourceSlot resourceSlot;

		protected override void Awake () {
			base.Awake();
			enabled = Debug.isDebugBuild;
			// The slot is fetched once in Awake, even in non-debug builds, so the
			// ConsumableResourceManager must be on this object.
			resourceSlot = GetComponent<ConsumableResourceManager>().GetSlot(Resource, false);
		}

		private void Update () {
			if (!DevKeys.KeysEnabled) {
				return;
			}
			if (Input.GetKeyUp(Key)) {
				resourceSlot.infinite = !resourceSlot.infinite;
				Debug.Log($"Set resource {Resource.name} to infinite {resourceSlot.infinite}");
			}
		}
	}
}
