/*
 * Bundles the caster-side objects a sub-spell reads: the character, a behaviour to run coroutines
 * on, camera shake and magic events. All are set once in the constructor and are read-only
 * afterwards.
 */
using Assets.Scripts.GameCamera;
using Assets.Scripts.GameCharacter.CharacterMagic;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Spells
{
	public class SubSpellDependencies
	{
		/// <summary>
		/// SubSpell records this object as the striker in each StrikeInfo it sends.
		/// </summary>
		public GameObject Character { get; private set; }
		public GameObject CharacterBase { get; private set; }
		public HorseBehaviour CoroutineStarter { get; private set; }
		public CameraShake CameraShake { get; private set; }
		public MagicEvents Events { get; private set; }

		public SubSpellDependencies(GameObject character, GameObject characterBase, HorseBehaviour coroutineStarter, CameraShake cameraShake, MagicEvents events)
		{
			CameraShake = cameraShake;
			Events = events;
			Character = character;
			CharacterBase = characterBase;
			CoroutineStarter = coroutineStarter;
		}

	}
}
