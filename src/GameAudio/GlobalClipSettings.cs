using UnityEngine;

namespace Assets.Scripts.GameAudio
{
	/// <summary>
	/// Per-clip rate limit and volume factor, applied by AudioClipManager to every play of Clip.
	/// </summary>
	[CreateAssetMenu(menuName = "Audio/Global Clip Settings")]
	public class GlobalClipSettings : ScriptableObject
	{
		public AudioClip Clip;

		[Tooltip("A play of this clip sooner than this many seconds after the last one is dropped.")]
		public float MinTimeBetween;

		public float Volume = 1;
	}
}
