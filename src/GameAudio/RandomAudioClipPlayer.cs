/*
 * Plays random clips through the global AudioClipManager, either in 2D, as 3D sound attached to
 * this object, or at this object's position. Play makes one attempt, gated by enable and
 * playChance. Unless the mode is SCRIPT_CONTROLLED, Start also runs a loop that calls Play.
 * Between calls the loop waits a fixed interval or the last clip's length, and it pauses every few
 * plays.
 */
using System.Collections;
using Assets.Scripts.Application;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.GameAudio
{
  [MonoDoc("Takes several audio clips, and player then in a non-repeating random order. See XML docs for more details on additional features")]
  public class RandomAudioClipPlayer : HorseBehaviour
  {
    public bool enable;
    
    /// <summary>
    /// Values of 1 or more skip the roll; with 0.3, a clip plays when Random.value is at most 0.3,
    /// about 30% of calls.
    /// </summary>
    public float playChance = 1;

    [Tooltip("Will pause playing for a set amount of time every x plays")]
    public int autoPauseEveryXPlays = -1;

    public bool is3D = true;

    [Tooltip("SCRIPT_CONTROLLED: No clips will be played until the Play() method is called\n\n" +
             "AFTER_X_SECONDS: Clips will be player after a given period of time\n\n" +
             "WHEN_CLIP_ENDS: Clips will be played immediately after the previous one\n\n")]
    public PlayMode playNextClip;

    [Tooltip("Ensures that audio clips do not repeat soon after playing.")]
    public int minClipsBetweenRepeats;

    [Tooltip("Time to wait between clips")]
    public float afterSecondsInterval;

    [Tooltip("Time to pause")]
    public float autoPauseTime;
    public AProps settings;
    public bool useSurrogate;
    
    public AudioClip[] clips;

    private AudioClipManager manager;
    private NonRepeatingRandom<AudioClip> random;
    private int playsSincePause = 0;
    private AudioClip currentClip;

    void Start()
    {
      manager = GlobalRequirements.Instance.AudioManager;
      random = new NonRepeatingRandom<AudioClip>(minClipsBetweenRepeats, clips);
      if (playNextClip != PlayMode.SCRIPT_CONTROLLED)
      {
        StartCoroutine(PlayNextAfterSeconds());
      }
    }

    public void Play()
    {
      // Also returns early when Play is called before Start has set manager.
      if (!enable || manager == null)
      {
        return; 
      }
      if (playChance < 1 && Random.value > playChance)
      {
        return;
      }
      var clipToPlay = random.GetRandom();
      if (is3D)
      {
        if (useSurrogate)
        {
          manager.PlayClipAtPosition(clipToPlay, transform.position, settings);
        }
        else
        {
          manager.PlayClip3D(clipToPlay, gameObject, settings);
        }
      }
      else
      {
        manager.PlayClip2D(clipToPlay, settings);
      }
      currentClip = clipToPlay;
    }

    private IEnumerator PlayNextAfterSeconds()
    {
      while (true)
      {
        // With 3, three plays happen, then the loop waits autoPauseTime and counts again from
        // zero.
        if (autoPauseEveryXPlays == playsSincePause)
        {
          playsSincePause = 0;
          yield return new WaitForSeconds(autoPauseTime);
        }
        Play(); 
        // Counted even when Play returned early, so skipped attempts count toward the pause.
        playsSincePause++;

        // Every mode other than AFTER_X_SECONDS takes the else branch; after a skipped Play,
        // currentClip still holds the earlier clip, and its length is waited again.
        if (playNextClip == PlayMode.AFTER_X_SECONDS)
        {
          yield return new WaitForSeconds(afterSecondsInterval);
        }
        else
        {
          // WHEN_CLIP_ENDS waits for the clip to finish before picking the next one, or a frame
          // while no clip has played yet.
          yield return currentClip == null ? null : new WaitForSeconds(currentClip.length);
        }
      }
    }
  }
}
