/*
 * Plays a random clip from the sibling RandomAudioClipPlayer whenever a MeleeStrikeEvent arrives;
 * it registers against its own gameObject, where MeleeWeapon triggers that event after an accepted
 * strike.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameAudio;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Melee.MeleeActions {
	[MonoDoc("Plays audio when something is struck")]
	[RequireComponent(typeof(MeleeCollider))]
	[RequireComponent(typeof(RandomAudioClipPlayer))]
	public class MeleeAudio : HorseLibs.HorseBehaviour, EventListener<MeleeStrikeEvent> {
		private RandomAudioClipPlayer player;

		private void Start() {
			player = GetComponent<RandomAudioClipPlayer>();
			EventManager.RegisterListener(this, gameObject);
		}

		public void HandleEvent(MeleeStrikeEvent evt) {
			player.Play();
		}
	}
}
