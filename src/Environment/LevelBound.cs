/*
 * Raises a LevelBoundHit event through EventManager whenever a collider enters this trigger and
 * its object matches detectTags according to HasHorseTag.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.HorseTags;
using UnityEngine;

namespace Assets.Scripts.Environment
{
	[NearObsolete("Function will be replicated by trigger-action system")]
	public class LevelBound : HorseBehaviour
	{
		public HorseTag[] detectTags;

		private void OnTriggerEnter(Collider c)
		{
			if (c.gameObject.HasHorseTag(detectTags))
			{
				EventManager.Trigger(new LevelBoundHit(c));
			}
		}
	}

	public class LevelBoundHit : GameEvent
	{
		/// <summary>
		/// The collider that entered the bound, so listeners can tell what crossed it.
		/// </summary>
		public Collider Collider { get; private set; }

		public LevelBoundHit(Collider collider)
		{
			Collider = collider;
		}
	}
}
