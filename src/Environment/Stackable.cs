/*
 * Makes this character die when a character it rests on dies. Start waits one frame, then
 * sphere-casts downward. For each character hit box found clearly below this object, it subscribes
 * StackKilled to that character's death event, and StackKilled kills self.
 */
using Assets.Scripts.GameCharacter.Vitals;
using Assets.Scripts.HorseLibs;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace Assets.Scripts.Environment
{
	public class Stackable : HorseBehaviour
	{
		[SerializeField] private float castDownRadius;
		[SerializeField] private float castDownDistance;
		[SerializeField] private LayerMask castDownMask;

		[CompRef]
		private ICharacter self;

		private System.Collections.IEnumerator Start()
		{
			yield return 0;

			var hits = Physics.SphereCastAll(transform.position, castDownRadius, Vector3.down, castDownDistance, castDownMask);
			foreach (var hit in hits)
			{
				// Hits on this object's own children, or on anything less than 0.5 units below its
				// position, are skipped, so only supports underneath count.
				if (hit.transform.IsChildOf(transform) || hit.transform.position.y >= transform.position.y - 0.5f)
				{
					continue;
				}
				
				var part = hit.collider.GetComponent<CharacterHitBox>();
				if (part != null)
				{
					// A character hit by several hit boxes gets one listener per hit box.
					StackOn(part.Body.GetComponent<ICharacter>());
				}
			}
		}

		private void StackOn(ICharacter character)
		{
			character.OnDeath.AddListener(StackKilled);
		}

		private void StackKilled(StrikeInfo strike)
		{
			self.KillSelf();
		}

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(transform.position, transform.position + Vector3.down * castDownDistance);
			Gizmos.DrawCube(transform.position + Vector3.down * castDownDistance, new Vector3(castDownRadius * 2, 0, castDownRadius * 2));
		}
	}
}
