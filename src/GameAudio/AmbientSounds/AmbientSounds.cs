/*
 * Repeatedly waits a random time between minDelay and maxDelay, then has the RandomAudioClipPlayer
 * play; each OnEnable starts a fresh loop.
 */
using System.Collections;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.GameAudio.AmbientSounds
{
  public class AmbientSounds : HorseBehaviour
  {
    [SerializeField] private float minDelay;
    [SerializeField] private float maxDelay;
    [CompRef]
    private RandomAudioClipPlayer player;

    private void OnEnable()
    {
      StartCoroutine(Sequence());
    }

    IEnumerator Sequence()
    {
      while (isActiveAndEnabled)
      {
        yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
        player.Play();
      }
    }
  }
}
