/*
 * Pushes nearby targets, or given target overrides, with a force along the aim by calling every
 * Deflectable component on each target. It shows a zap line to each target that reacted.
 * SpellStart must run first to build the zap and zap-ball pools. Destroy releases both pools.
 */
using Assets.Scripts.Effects;
using Assets.Scripts.GameAudio;
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Utilities.Extensions;

namespace Assets.Scripts.Spells.SubSpells.VelocityDeflect
{
    public class VelocityDeflect : SubSpell
	{
		public GameObject ZapPrefab;
		public GameObject ZapBallPrefab;

		private Pool<PoolableGameObject> zapPool;
		private Pool<PoolableGameObject> zapBallPool;

		public override void SpellStart()
		{
			base.SpellStart();

			zapPool = new Pool<PoolableGameObject>(properties.poolUpdateTime, true, "VelocityDeflectZaps");
			// The loop runs while i is below the multiplier, so a multiplier of 2.5 makes 3 zaps:
			// i is 0, 1 and 2.
			for (int i = 0; i < properties.poolSizeMultiplier; i++)
			{
				var poolable = Instantiate(ZapPrefab).GetComponent<PoolableGameObject>();
				zapPool.AddObject(poolable);
			}

			zapBallPool = new Pool<PoolableGameObject>(properties.poolUpdateTime, true, "VelocityDeflectZapBalls");
			for (int i = 0; i < 3; i++)
			{
				var poolable = Instantiate(ZapBallPrefab).GetComponent<PoolableGameObject>();
				zapBallPool.AddObject(poolable);
			}
		}

		public override void Destroy()
		{
			base.Destroy();
			zapPool.Destroy();
			zapBallPool.Destroy();
		}

		protected override bool CastBegin()
		{
			base.CastBegin();
			Dependencies.Events.Flash(); //Flash the bolt image
			// The force's size is the knockback setting alone, whatever the length of the aim
			// vector.
			Vector3 force = Direction.normalized * properties.knockback;

			// Overrides replace the sphere search entirely. This path also spawns no zap ball and
			// skips the CanStrikeObject check.
			if (TargetOverrides != null)
			{
				foreach (var target in TargetOverrides)
				{
					CastAtSpecific(target, force);
				}
				return true;
			}


			// A character can have several colliders inside the sphere, so each is reduced to its
			// body object and tracked here. That way each character is deflected only once per
			// cast.
			HashSet<GameObject> alreadyDone = new HashSet<GameObject>();
			Collider[] targets = Physics.OverlapSphere(Position, properties.range, properties.layerMask);
			foreach (var target in targets)
			{
				if (!CanStrikeObject(target)) continue;

				CharacterHitBox hitBox = target.GetComponent<CharacterHitBox>();
				var entity = hitBox != null ? hitBox.Body.gameObject : target.gameObject; //All entities have their base transform at their root

				if (alreadyDone.Contains(entity)) continue;
				alreadyDone.Add(entity);

				CastAtSpecific(entity, force);
				
			}

			// The zap ball appears only when the sphere search ran, even if no target was hit.
			PoolableGameObject targetBall = zapBallPool.LoadActiveObject(Position, Direction);
			targetBall.GetComponent<LineBall>().RandomizeBall();
			return true;
		}

		private void CastAtSpecific(GameObject target, Vector3 force)
		{
			// Resolves hit boxes to their body again, because override targets arrive here without
			// passing through the search loop.
			CharacterHitBox hitBox = target.GetComponent<CharacterHitBox>();
			if (hitBox != null)
			{
				target = hitBox.Body.gameObject;
			}

			bool hit = false;
			foreach (var component in target.GetComponents(typeof(Deflectable)))
			{
				if (component is Deflectable deflectable)
				{
					deflectable.Deflect(force);
					hit = true;
				}
			}

			// Targets with no Deflectable component get no zap.
			if (!hit) return;

			PoolableGameObject zap = zapPool.LoadActiveObject(target.transform.position, force);
			// Both ends are read live: PositionGet follows the caster and the lambda follows the
			// target, so the line tracks both as they move.
			zap.GetComponent<LineLinker>().Link(PositionGet, () => target.transform.position);
		}

		#region Editor

		protected override object GetEditorPropertyFilter()
		{
			return new
			{
				properties.range,
				properties.strikeAudio,
				properties.knockback,
				properties.poolUpdateTime,
				properties.poolSizeMultiplier
			};
		}

		#endregion
	}
}
