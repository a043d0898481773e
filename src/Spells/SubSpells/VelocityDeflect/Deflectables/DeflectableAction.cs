/*
 * On each deflect, fires a start event, waits duration seconds, then fires an end event; the force
 * is ignored.
 */
using Assets.Scripts.HorseLibs;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Spells.SubSpells.VelocityDeflect.Deflectables
{
	public class DeflectableAction : HorseBehaviour, Deflectable
	{
		[SerializeField]
		private float duration;

		[SerializeField]
		private UnityEvent onDeflectStart;
		[SerializeField]
		private UnityEvent onDeflectEnd;

		public void Deflect(Vector3 force)
		{
			// Stopping earlier runs cancels their pending end event. With rapid deflects, the end
			// event fires once, duration after the latest deflect.
			StopAllCoroutines();
			StartCoroutine(DeflectSequence());
		}

		private IEnumerator DeflectSequence()
		{
			onDeflectStart.Invoke();
			yield return new WaitForSeconds(duration);
			onDeflectEnd.Invoke();
		}
	}
}
