/*
 * Tracks the sources currently playing one clip, applies the play's AProps and global settings to
 * each, and drops plays that come within MinTimeBetween of the last one. AudioClipManager calls
 * Update on a timer to return stopped sources to its free lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.GameAudio
{
	class ClipWrapper
	{
		public AudioClip clip;
		public List<KeyValuePair<GameObject, AudioSource>> sources;
		public float lastPlayedAt;

		private AudioClipManager clipManager;
		private int lastCount;
		private GlobalClipSettings globalSettings;

		
		public ClipWrapper(AudioClip clip, AudioClipManager clipManager, GlobalClipSettings globalSettings)
		{
			// Negative infinity lets the first Play always pass the throttle.
			this.lastPlayedAt = Single.NegativeInfinity;
			this.clip = clip;
			this.clipManager = clipManager;
			this.globalSettings = globalSettings;
			sources = new List<KeyValuePair<GameObject, AudioSource>>();
		}

		public void Play(GameObject bind, AudioSource source, AProps settings)
		{
			var dt = Time.time - lastPlayedAt;
			// With MinTimeBetween 0.1 and a play at 5.00, a call at 5.05 has dt 0.05, so the
			// source goes back to the free list unplayed while the caller still receives it.
			if (globalSettings != null && dt < globalSettings.MinTimeBetween)
			{
				clipManager.AddFreeAudioSource(bind, source);
				return;
			}
			sources.Add(new KeyValuePair<GameObject, AudioSource>(bind, source));

			source.clip = clip;
			settings.Apply(source);
			if (globalSettings != null)
			{
				// Global volume multiplies the randomized per-play volume.
				source.volume *= globalSettings.Volume;
			}
			source.Play();

			lastPlayedAt = Time.time;
		}

		public void Update()
		{
			// Finished pairs are collected first and removed afterwards, since removing from
			// sources inside its own foreach would throw.
			LinkedList<KeyValuePair<GameObject, AudioSource>> remove = new LinkedList<KeyValuePair<GameObject, AudioSource>>();

			foreach (KeyValuePair<GameObject, AudioSource> pair in sources)
			{
				GameObject bind = pair.Key;
				AudioSource source = pair.Value;

				if (source == null || !source.isPlaying)
				{
					remove.AddLast(pair);
					clipManager.AddFreeAudioSource(bind, source);
				}
			}

			foreach (KeyValuePair<GameObject, AudioSource> pair in remove)
			{
				sources.Remove(pair);
			}
		}

		public void SetVolume(float volume)
		{
			// Sets each tracked source to the same absolute volume, replacing randomized and
			// global scaling.
			foreach (AudioSource source in sources.Select(s => s.Value))
			{
				source.volume = volume;
			}
		}
	}
}
