/*
 * Spawns pooled particle effects where melee strikes land. Start fills a pool with poolSize
 * holders built from the prefab and registers for MeleeStrikeEvent on this gameObject. Each event
 * activates a pooled effect at the strike point, facing the strike direction, and OnDestroy
 * destroys the pool.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Behaviours.Particles;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.GameCharacter.Melee.MeleeActions {
	[MonoDoc("Plays particles on melee strikes")]
	[RequireComponent(typeof(MeleeCollider))]
	public class MeleeParticles : HorseLibs.HorseBehaviour, EventListener<MeleeStrikeEvent> {
		public int poolSize;
		public float poolUpdateTime = 0.5f;
		public GameObject prefab;

		private Pool<ParticleHolder> pool;

        private void Start() {
			pool = new Pool<ParticleHolder>(poolUpdateTime, true, name);
            for (int i = 0; i < poolSize; i++) {
				pool.AddObject(new ParticleHolder(prefab));
			}
			EventManager.RegisterListener(this, gameObject);
		}

		public void HandleEvent(MeleeStrikeEvent evt) {
			pool.LoadActiveObject(evt.StrikeInfo.Point, evt.StrikeInfo.Direction);
		}

		private void OnDestroy() {
			pool.Destroy();
		}
	}
}
