/*
 * Serializable bundle of per-play audio settings that Apply copies onto a Unity AudioSource,
 * adding fresh random volume and pitch variation on each call; ClipWrapper calls it just before
 * playing.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Scripts.GameAudio
{
	[Serializable]
	public class AProps
	{
		[Tooltip("Volume multiplier for this clip. Will be affected by the group's current volume.")]
		public float Volume;

		[Tooltip("The group of the game's AudioMixer to play this clip in.")]
		public AudioMixerGroup mixerGroup;

		[Tooltip("Sets how much the 3d engine has an effect on the clip.")]
		public float PanLevel;

		[Tooltip("Minimum distance that the clip will be heard at full volume in 3D space.")]
		public float MinDistance;

		[Tooltip("Farthest distance that the clip will be heard at minimum volume in 3D space.")]
		public float MaxDistance;

		[Tooltip("Loop the clip.")]
		public bool Loop;

		public float PitchOffset;

		[Tooltip("Scale of how much movement will affect the sound of this source.")]
		public float dopplerLevel = 1;

		[Tooltip("Random variance in pitch")]
		public float PitchVariance = 0.1f;

		[Tooltip("Random variance in volume")]
		public float VolumeVariance = 0.1f;

		/// <summary>
		/// Defaults give full volume, a fully 3D sound heard at full level within 10 units and
		/// fading by 50, no loop and no pitch offset.
		/// </summary>
		public AProps()
		{
			PitchOffset = 0;
			Volume = 1;
			PanLevel = 1;
			MinDistance = 10;
			MaxDistance = 50;
			Loop = false;
		}

		public void Apply(AudioSource source)
		{
			// A missing group only logs a warning; the source is still configured and played.
			if (mixerGroup == null)
			{
				Debug.LogWarning("No mixer group found for " + source.name, source.gameObject);
			}

			source.outputAudioMixerGroup = mixerGroup;
			// Volume is scaled by a random factor between 1 - VolumeVariance and 1 +
			// VolumeVariance, so Volume 0.8 with variance 0.1 gives 0.72 to 0.88.
			source.volume = Volume * UnityEngine.Random.Range(1.0f + VolumeVariance, 1.0f - VolumeVariance);
			// PitchOffset is added after the random factor, so variance 0.1 with offset 0.2 yields
			// a pitch from 1.1 to 1.3.
			source.pitch = UnityEngine.Random.Range(1.0f + PitchVariance, 1.0f - PitchVariance) + PitchOffset;
			// PanLevel feeds spatialBlend, where 0 is fully 2D and 1 fully 3D.
			source.spatialBlend = PanLevel;
			source.minDistance = MinDistance;
			source.maxDistance = MaxDistance;
			source.loop = Loop;
			source.dopplerLevel = dopplerLevel;
		}
	}
}
