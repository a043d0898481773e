using Assets.Scripts.GameAudio;
using Assets.Scripts.GameTime;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Spells.SubSpells
{
    /// <summary>
    /// Slows global time for a fixed span and then restores it.
    /// </summary>
    public class BulletTime : SubSpell
	{
		public float timeScale;
		public float slowDownLerpSpeed;
		public float speedUpLerpSpeed;
		public float length;
		public ClipTuple slowSound;
		public ClipTuple fastSound;

		private bool currentlyScaling = false;

		/// <summary>
		/// Refuses a new cast while a slowdown or its speed-up is still running, so the saved scale
		/// is never a slowed one.
		/// </summary>
		protected override bool CastBegin()
		{
			if (currentlyScaling) {
				FailSpell();
				return false;
			}
			base.CastBegin();
			Dependencies.CoroutineStarter.StartCoroutine(ScaleSequence());
			return true;
		}

		/// <summary>
		/// Remembers the scale from before the slowdown so the end returns to it.
		/// </summary>
		private IEnumerator ScaleSequence()
		{
			currentlyScaling = true;
			float initialScale = Time.timeScale;

			Dependencies.CoroutineStarter.StartCoroutine(SetScale(timeScale, slowDownLerpSpeed));
			slowSound.Use2D();

			// The timer counts scaled time, so it starts at length * timeScale; at scale 0.5 and
			// length 4 it runs from 2 and lasts about 4 real seconds.
			for (float timer = length * timeScale; timer > 0; timer -= Time.deltaTime)
				yield return 0;

			var speedUp = Dependencies.CoroutineStarter.StartCoroutine(SetScale(initialScale, speedUpLerpSpeed));
			fastSound.Use2D();

			yield return speedUp;
			currentlyScaling = false;
		}

		/// <summary>
		/// Eases from the current scale by unscaled time, so the ease speed does not depend on the
		/// scale being changed; it holds while the game is paused, leaving the pause's zero scale.
		/// </summary>
		private IEnumerator SetScale(float targetScale, float speed)
		{
			float initialScale = Time.timeScale;
			float progress = 0;
			// Stops within 0.01 of the target.
			while (Mathf.Abs(Time.timeScale - targetScale) > 0.01f)
			{
				yield return 0;
				if (Pause.IsPaused) continue;
				progress += Time.unscaledDeltaTime * speed;
				Time.timeScale = Mathf.SmoothStep(initialScale, targetScale, progress);
			}
		}


		#region Editor

		protected override object GetEditorPropertyFilter()
		{
			return new
			{
			};
		}

		#endregion
	}
}
