/*
 * Spawns a random number of objects from spawner when the character on this object is damaged,
 * killed or both, as onDamage and onKill select. Spawn drops strikes that fail the damage-type
 * filter. It also skips spawning when the striker's slot for the chosen resource is already full,
 * then runs SpawnDelayed through CoroutineCreator. Each spawned object is placed within
 * spawnRadius, given a velocity along a randomized strike direction plus an upward force, and
 * turned to face along that velocity.
 */
using System;
using System.Collections;
using Assets.Scripts.Environment.Spawning;
using Assets.Scripts.GameCharacter.Consumable;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.Environment
{
	public class SpawnGoobers : HorseBehaviour
	{
		[SerializeField] private bool onDamage;
		[SerializeField] private bool onKill;
		[SerializeField] private float delay;
		[SerializeField] private int min;
		[SerializeField] private int max;
		[SerializeField] private float spawnRadius;
		[SerializeField] private float force;
		[SerializeField] private float forceAccuracy = 1.0f;
		[SerializeField] private float upForce;
		[SerializeField] private Spawner spawner;

		[SerializeField] private DamageTypeFilter filter;
		[SerializeField] private ConsumableResource disableWhenResourceFull;

		private void Start()
		{
			var character = GetComponent<ICharacter>();
			if (onDamage)
			{
				// Start looks up ICharacter on the same object, so these listeners need that
				// component present when Start runs.
				character.OnDamage.AddListener(Spawn);
			}
			if (onKill)
			{
				character.OnDeath.AddListener(Spawn);
			}
		}

		public void Spawn(StrikeInfo strike)
		{
			if (!filter.Matches(strike.DamageTypes))
			{
				return;
			}

			if (ResourcesFull(strike))
			{
				return;
			}
				
			CoroutineCreator.CreateCoroutine(SpawnDelayed(strike));
		}

		private bool ResourcesFull(StrikeInfo strike)
		{
			if (disableWhenResourceFull == null)
			{
				return false;
			}

			// No cause, no resource manager or no matching slot all mean spawning goes ahead.
			if (strike.Cause == null)
			{
				return false;
			}

			var resourceManager = strike.Cause.GetComponent<ConsumableResourceManager>();
			if (resourceManager == null)
			{
				return false;
			}

			var slot = resourceManager.GetSlot(disableWhenResourceFull, true);
			if (slot == null)
			{
				return false;
			}

			// Anything above 0.999 counts as full, so a value slightly under 1 from rounding still
			// blocks spawning.
			return slot.CurrentAmountNormalized > 0.999f;
		}

		private IEnumerator SpawnDelayed(StrikeInfo strike)
		{
			// With delay at or below 0.0001, wait stays null and all objects spawn in the same
			// frame; otherwise one wait follows each spawn.
			WaitForSeconds wait = null;
			if (delay > 0.0001f)
			{
				wait = new WaitForSeconds(delay);
			}
			
			// The integer overload of Random.Range excludes max, so min 2 and max 5 give 2, 3 or 4
			// objects, and equal values give exactly min.
			var count = UnityEngine.Random.Range(min, max);
			for (var i = 0; i < count; i++)
			{
				var spawned = spawner.SpawnNow(transform.position + UnityEngine.Random.insideUnitSphere * spawnRadius, spawner.transform.forward);
				var velocity = (force * strike.Direction.RandomizeDirection(forceAccuracy).normalized) + transform.up * upForce;
				
				var body = spawned.GetComponent<Rigidbody>();
				if (body != null)
				{
					body.velocity = velocity;
				}
				
				spawned.transform.forward = velocity;

				if (wait != null)
				{
					yield return wait;
				}
			}
		}
	}
}
