/*
 * Plays LoopStart from its beginning on Source, then after its length switches Source to Loop and
 * plays that from the start; each enable restarts the sequence.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.GameAudio
{
	public class LoopMusic : HorseBehaviour
	{
		public AudioClip LoopStart;
		public AudioClip Loop;

		public AudioSource Source;

		private void OnEnable()
		{
			StartCoroutine(StartLoop());
		}

		private IEnumerator StartLoop()
		{
			Source.clip = LoopStart;
			Source.time = 0;
			Source.Play();
			yield return new WaitForSeconds(LoopStart.length);
			Source.clip = Loop;
			Source.time = 0;
			Source.Play();
		}
	}
}
