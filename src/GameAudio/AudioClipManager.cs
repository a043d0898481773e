/*
 * Plays clips through one ClipWrapper per clip, created on first use, keyed by the clip's instance
 * ID and given that clip's GlobalClipSettings or defaultClipSettings. Sources come from a
 * per-GameObject list of idle AudioSources, and a new component is added only when none is idle;
 * position-only sounds use pooled surrogate objects instead. A coroutine periodically has every
 * wrapper hand its stopped sources back through AddFreeAudioSource, which also takes back sources
 * from throttled plays.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Application;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.GameTime;
using Assets.Scripts.Utilities.Pool;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Scripts.GameAudio
{
	[MonoDoc("Provides a centralized management of audio clips and how they are played.")]
	public class AudioClipManager : HorseBehaviour
	{
		[Tooltip("The time (in seconds) to run clip garbage collection")]
		public float wrapperUpdateTime = 0.5f;

		/// <summary>
		/// Surrogates created up front; more are added whenever the pool runs dry.
		/// </summary>
		public int surrogatePoolSize = 10;
		public GlobalClipSettings[] globalClipSettings;
		public GlobalClipSettings defaultClipSettings;

		private Dictionary<int, ClipWrapper> clips;
		/// <summary>
		/// Idle sources per bound object; components are never removed, so an object keeps as many
		/// sources as it ever played at once.
		/// </summary>
		private Dictionary<GameObject, List<AudioSource>> freeAudioSources;
		private Pool<ClipSurrogate> surrogates;
		private GameObject audioPlayer2D;

		private Dictionary<int, GlobalClipSettings> globalClipSettingsCache;

		private void Start()
		{
			clips = new Dictionary<int, ClipWrapper>();
			freeAudioSources = new Dictionary<GameObject, List<AudioSource>>();
			surrogates = new Pool<ClipSurrogate>(wrapperUpdateTime, true, "Audio Clip Surrogates");

			for (int i = 0; i < surrogatePoolSize; i++)
			{
				surrogates.AddObject(new ClipSurrogate());
			}

			audioPlayer2D = new GameObject("2D Audio Player");
			// Every 2D sound plays from this one object, so its free list can hold several
			// sources.
			audioPlayer2D.transform.parent = GlobalParent.GetGlobalParent();

			globalClipSettingsCache = new Dictionary<int, GlobalClipSettings>();

			// A later entry for the same clip overwrites an earlier one, and every entry needs a
			// non-null Clip.
			foreach (var settings in globalClipSettings)
			{
				globalClipSettingsCache[settings.Clip.GetInstanceID()] = settings;
			}
		}

		private void OnEnable()
		{
			// OnEnable runs before Start, but the coroutine waits wrapperUpdateTime before its
			// first sweep, so clips exists by then.
			StartCoroutine(UpdateWrappers());
		}

		private void Update()
		{
			// While paused, wrappers are also swept every frame on top of the timed coroutine.
			if (Pause.IsPaused)
			{
				UpdateWrappersNow();
			}
		}

		private IEnumerator UpdateWrappers()
		{
			while (gameObject.activeInHierarchy)
			{
				yield return new WaitForSeconds(wrapperUpdateTime);
				UpdateWrappersNow();
			}
		}

		private void UpdateWrappersNow()
		{
			foreach (var wrapper in clips.Values)
			{
				wrapper.Update();
			}
		}

		public AudioSource PlayClip3D(AudioClip clip, GameObject positionBind, AProps settings)
		{
			return PlayClip(clip, positionBind, settings);
		}

		public AudioSource PlayClip2D(AudioClip clip, AProps settings)
		{
			// Only warns; the clip still plays from the shared 2D object.
			if (settings.PanLevel > 0.1f)
			{
				Debug.LogWarning("You are playing a 3D clip as 2D! " + clip.name);
			}
			return PlayClip(clip, audioPlayer2D, settings);
		}

		public AudioSource PlayClipAtPosition(AudioClip clip, Vector3 position, AProps settings)
		{
			var wrapper = GetWrapper(clip);
			ClipSurrogate surrogate;

			// A surrogate counts as available again once its source stops playing, per
			// ClipSurrogate.IsActive.
			if (surrogates.HasAvailableObjects)
			{
				surrogate = surrogates.LoadActiveObject();
			}
			else
			{
				surrogate = new ClipSurrogate();
				surrogates.AddObject(surrogate);
			}

			surrogate.GetTransform().position = position;
			wrapper.Play(surrogate.GameObject, surrogate.AudioSource, settings);
			return surrogate.AudioSource;
		}

		private AudioSource PlayClip(AudioClip clip, GameObject bind, AProps settings)
		{
			ClipWrapper wrapper = GetWrapper(clip);
			AudioSource source = GetAudioSource(bind);
			wrapper.Play(bind, source, settings);
			return source;
		}

		private ClipWrapper GetWrapper(AudioClip clip)
		{
			ClipWrapper wrapper;
			int instanceId = clip.GetInstanceID();

			if (!clips.ContainsKey(instanceId))
			{
				GlobalClipSettings settings;
				globalClipSettingsCache.TryGetValue(instanceId, out settings);
				// A miss leaves settings null and falls back to the defaults; if those are null
				// too, the wrapper skips throttling and global volume.
				if (settings == null)
				{
					settings = defaultClipSettings;
				}

				wrapper = new ClipWrapper(clip, this, settings);
				clips[instanceId] = wrapper;
			}
			else
			{
				wrapper = clips[instanceId];
			}
			return wrapper;
		}

		private AudioSource GetAudioSource(GameObject bind)
		{
			AudioSource source;
			if (!freeAudioSources.ContainsKey(bind))
				freeAudioSources.Add(bind, new List<AudioSource>());

			if (freeAudioSources[bind].Count == 0)
			{
				source = bind.AddComponent<AudioSource>();
			}
			else
			{
				// The idle source is removed from the list so two plays never share it.
				source = freeAudioSources[bind][0];
				freeAudioSources[bind].RemoveAt(0);
			}
			return source;
		}

		internal void AddFreeAudioSource(GameObject bind, AudioSource source)
		{
			if (!freeAudioSources.ContainsKey(bind))
				freeAudioSources.Add(bind, new List<AudioSource>());
			freeAudioSources[bind].Add(source);
		}
	}
}
