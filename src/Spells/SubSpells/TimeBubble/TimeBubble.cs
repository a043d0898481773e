/*
 * Fires pooled time bubbles from the caster. SpellStart fills the pool up front, so it must run
 * before any cast. Each cast then takes one bubble from the pool, places it along the aim and
 * gives it a randomized speed. Destroy also tears down the pool.
 */
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Pool;
using System;
using UnityEngine;


namespace Assets.Scripts.Spells.SubSpells.TimeBubble
{
	public class TimeBubble : SubSpell
	{
		public GameObject bubblePrefab;
		public float bubbleLifetime;
		public float velocityRandomness;

		private Pool<TimeBubbleController> bubblePool;

		public override void SpellStart()
		{
			base.SpellStart();

			bubblePool = new Pool<TimeBubbleController>(properties.poolUpdateTime, true, name);
			// Uses ceil(lifetime / cooldown) * poolSizeMultiplier, rounded. For example, a
			// lifetime of 3, a cooldown of 0.5 and a multiplier of 1.5 give ceil(6) * 1.5 = 9
			// bubbles.
			int count = EstimatePoolSize(bubbleLifetime);
			for(int i = 0; i < count; i++)
			{
				bubblePool.AddObject(CreateBubble());
			}
		}

		protected override bool CastBegin()
		{
			base.CastBegin();
			Dependencies.Events.Flash();

			Vector3 direction = Direction;
			// Places the bubble range units ahead along the aim, not at the caster.
			Vector3 target = Position + direction.normalized * properties.range;
			var bubbleController = bubblePool.LoadActiveObject(target, direction.SetY(0));
			// The speed factor is drawn between 1 - velocityRandomness and 1 + velocityRandomness.
			// With 0.2, it lies between 0.8 and 1.2 times Speed.
			bubbleController.GetComponent<Rigidbody>().velocity = direction.normalized * properties.Speed * UnityEngine.Random.Range(1-velocityRandomness, 1+velocityRandomness);
			return true;
		}

		private TimeBubbleController CreateBubble()
		{
			var controller = bubblePrefab.CreateInstance<TimeBubbleController>();
			controller.Lifetime = bubbleLifetime;
			controller.Radius = properties.scale;
			return controller;
		}


		#region Editor

		protected override object GetEditorPropertyFilter()
		{
			return new
			{
				properties.poolUpdateTime,
				properties.poolSizeMultiplier,
				properties.range,
				properties.scale,
				properties.speed
			};
		}

		public override void Destroy()
		{
			// Object.Destroy is deferred to the end of the frame, so the pool is still cleaned up
			// after the base call.
			base.Destroy();
			bubblePool.Destroy();
		}

		#endregion
	}
}
