/*
 * Crossfades music between the AudioSource components on this object. SwitchTo cancels any running
 * fade and starts a new one on the next source in turn. The new clip plays there from the outgoing
 * clip's position, and the fade curves drive both volumes until the longer curve ends.
 */
using System.Collections;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;

namespace Assets.Scripts.GameAudio
{
  public class MusicMixer : HorseBehaviour
  {
    [SerializeField] private AnimationCurve fadeInCurve;
    [SerializeField] private AnimationCurve fadeOutCurve;

    [System.Serializable]
    public class Command
    {
      public AudioClip Clip;
      public float VolumeMultiplier;
    }

    private AudioSource[] sources;
    private int currentSource;

    private UnityEngine.Coroutine currentSequence;

    protected override void Awake()
    {
      base.Awake();
      sources = GetComponents<AudioSource>();
    }

    public void SwitchTo(AudioClip clip, float volumeMultiplier)
    {
      SwitchTo(new Command() { Clip = clip, VolumeMultiplier = volumeMultiplier });
    }

    public void Stop()
    {
      SwitchTo((AudioClip) null, 0);
    }

    public void SwitchTo(Command command)
    {
      if (!isActiveAndEnabled)
      {
        return;
      }
      if (currentSequence != null)
      {
        StopCoroutine(currentSequence);
      }
      currentSequence = StartCoroutine(SwitchToSequence(command));
    }

    private IEnumerator SwitchToSequence(Command command)
    {
      // Sources rotate round-robin: with two, a switch from source 0 fades into 1, and the next
      // switch fades back into 0.
      AudioSource fadeOut = sources[currentSource];
      currentSource++;
      currentSource %= sources.Length;
      AudioSource fadeIn = sources[currentSource];

      fadeIn.enabled = true;
      fadeIn.clip = command.Clip;
      if (command.Clip != null)
      {
        // Keeps the playback position across the switch, capped half a second before the new clip
        // ends; e.g. outgoing at 80 s with a 60 s clip starts at 59.5 s.
        fadeIn.time = Mathf.Min(fadeOut.time, command.Clip.length - 0.5f);
        fadeIn.Play();
      }

      // Using the live volume means a fade cut short by a new switch continues from wherever it
      // stopped.
      float fadeOutVolumeMultiplier = fadeOut.volume;
      float duration = Mathf.Max(fadeInCurve.MaxTime(), fadeOutCurve.MaxTime());
      float time = 0;
      while (time < duration)
      {
        time += Time.deltaTime;
        fadeOut.volume = fadeOutCurve.Evaluate(time) * fadeOutVolumeMultiplier;
        fadeIn.volume = fadeInCurve.Evaluate(time) * command.VolumeMultiplier;
        yield return null;
      }

      // The loop's last step usually overshoots duration, so the end volumes are set exactly here.
      fadeOut.volume = fadeOutCurve.Evaluate(duration) * fadeOutVolumeMultiplier;
      fadeIn.volume = fadeInCurve.Evaluate(duration) * command.VolumeMultiplier;
      fadeOut.enabled = false;

      currentSequence = null;
    }
  }
}
