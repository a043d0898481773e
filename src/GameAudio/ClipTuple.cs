/*
 * Serializable pairing of a clip and its AProps that plays through the global AudioManager in 2D,
 * bound to an object, or at a point, remembering the source used.
 */
using System;
using Assets.Scripts.Application;
using UnityEngine;

namespace Assets.Scripts.GameAudio
{
	[Serializable]
	public class ClipTuple
	{
		public AudioClip clip;
		public AProps settings;

		/// <summary>
		/// Last source handed back; once it stops, the manager can reuse it for other clips.
		/// </summary>
		public AudioSource InstanceCache { get; private set; }

		public AudioSource Use2D()
		{
			// A null clip returns null and leaves InstanceCache unchanged.
			if (clip == null)
			{
				return null;
			}

			InstanceCache = GlobalRequirements.Instance.AudioManager.PlayClip2D(clip, settings);
			return InstanceCache;
		}

		public AudioSource Use3D(GameObject positionBind)
		{
			if (clip == null)
			{
				return null;
			}

			InstanceCache = GlobalRequirements.Instance.AudioManager.PlayClip3D(clip, positionBind, settings);
			return InstanceCache;
		}

		public AudioSource Use3DWithSurrogate(Vector3 position)
		{
			if (clip == null)
			{
				return null;
			}

			InstanceCache = GlobalRequirements.Instance.AudioManager.PlayClipAtPosition(clip, position, settings);
			return InstanceCache;
		}
	}
}
