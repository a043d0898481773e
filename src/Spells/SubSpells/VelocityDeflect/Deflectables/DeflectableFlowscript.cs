/*
 * On deflect, slows a blackboard float variable for a time that grows with the force.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.StatLoading;
using System.Collections;
using UnityEngine;
using NodeCanvas.Framework;

namespace Assets.Scripts.Spells.SubSpells.VelocityDeflect.Deflectables
{
	[RequireComponent(typeof(Blackboard))]
	public class DeflectableFlowscript : HorseBehaviour, Deflectable
	{
		[SerializeField]
		private string rotateSpeedVar = "RotateSpeed";

		[SerializeField]
		private Stat durationMultiplier;
		[CompRef]
		private Stats stats;

		private StatValue durationMultiplierStat;

		private Variable<float> rotateSpeed;

		protected override void Awake()
		{
			base.Awake();

			var blackboard = GetComponent<Blackboard>();
			// The variable is looked up once by name, so renaming it on the blackboard needs
			// rotateSpeedVar changed to match.
			rotateSpeed = blackboard.GetVariable<float>(rotateSpeedVar);

			durationMultiplierStat = stats.Get(durationMultiplier);
		}

		public void Deflect(Vector3 force)
		{
			// For example, a force of magnitude 10 with a multiplier stat of 0.3 slows rotation
			// for 3 seconds.
			float duration = force.magnitude * durationMultiplierStat;
			StartCoroutine(Timer(duration));
		}

		private IEnumerator Timer(float time)
		{
			// Each timer multiplies by 0.1 and later divides by 0.1. Overlapping deflects stack to
			// 0.01, and the value returns to its start only after every timer ends.
			rotateSpeed.value *= 0.1f;
			yield return new WaitForSeconds(time);
			rotateSpeed.value /= 0.1f;
		}
	}
}
