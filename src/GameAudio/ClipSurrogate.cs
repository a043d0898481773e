/*
 * Poolable holder of a standalone GameObject with an AudioSource for sounds at a fixed point; the
 * pool treats it as busy only while its source plays, and deactivation stops playback.
 */
using Assets.Scripts.Utilities.Pool;
using UnityEngine;

namespace Assets.Scripts.GameAudio
{
	public class ClipSurrogate : Poolable
	{
		public GameObject GameObject { get; private set; }
		public AudioSource AudioSource { get; private set; }

		public ClipSurrogate()
		{
			GameObject = new GameObject("Audio Surrogate");
			AudioSource = GameObject.AddComponent<AudioSource>();
			AudioSource.playOnAwake = false;
		}

		public void Deactivate()
		{
			AudioSource.Stop();
		}

		public void Activate()
		{
		}

		public bool IsActive()
		{
			return AudioSource.isPlaying;
		}

		public Transform GetTransform()
		{
			return GameObject.transform;
		}
	}
}
