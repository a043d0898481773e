/*
 * Makes a character leap at a target. TackleSequence turns it on the yaw axis toward a predicted
 * point, starts the jump motion, then waits until the MidairTester reports it is no longer midair.
 * After that it ends the motion and calls the landing callback. CurrentlyTackling and the begin
 * and end events bracket that span.
 */
using System;
using System.Collections;
using Assets.Scripts.Coroutine.Returns;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Events;
using Motion = Assets.Scripts.GameCharacter.Transformation.MotionCurves.Motion;
using MidairTester = Assets.Scripts.GameCharacter.Helpers.MidairTester;

namespace Assets.Scripts.CharacterScripts.Spiney {
	[RequireComponent(typeof(Animator), typeof(MidairTester))]
	public class Tackle : HorseBehaviour {
		public Motion jumpMotion;

		[Range(0, 1)]
		public float predictionAmount;

		[Header("Events")]
		public UnityEvent onTackleBegin;
		public UnityEvent onTackleEnd;

		private MidairTester midair;
		public bool CurrentlyTackling { get; private set; }
		public float forceMidairTime = 0.4f;
		
		void Start() {
			midair = GetComponent<MidairTester>();
		}

		public void TackleTarget(GameObject target, Action onLand) {
			this.StartCustomCoroutine(TackleSequence(target, onLand));
		}

		private IEnumerator TackleSequence(GameObject target, Action onLand) {
			CurrentlyTackling = true;
			onTackleBegin.Invoke();
			Vector3 predictedPosition = PredictPosition(target);
			// Yaw in degrees, measured from +Z toward +X; an offset of (1, 0, 1) gives 45. Only
			// the y angle is changed, so pitch and roll stay as they were.
			float angle = Mathf.Atan2((predictedPosition - transform.position).x, (predictedPosition - transform.position).z) * Mathf.Rad2Deg;
			Vector3 euler = transform.eulerAngles;
			euler.y = angle;
			transform.eulerAngles = euler;
			midair.ForceMidairForTime(forceMidairTime);
			jumpMotion.BeginMotion();
			yield return new WaitForTrue(() => !midair.IsMidair);
			// Listeners of onTackleEnd and the onLand callback both see CurrentlyTackling already
			// false.
			CurrentlyTackling = false;
			onTackleEnd.Invoke();
			jumpMotion.EndMotionEarly();
			onLand.Invoke();
		}

		private Vector3 PredictPosition(GameObject target) {
			// Trace: distance 10, multiplier 5 and startDelay 0.2 give 2.2 seconds. A target
			// moving 3 units per second along x is then aimed 6.6 ahead at predictionAmount 1, or
			// 3.3 ahead at 0.5.
			float flightTime = Vector3.Distance(target.transform.position, transform.position) / jumpMotion.distance.multiplier + jumpMotion.startDelay;
			// The target must have a MotionAnalyzer component.
			Vector3 prediction = target.GetComponent<GameCharacter.Helpers.MotionAnalyzer>().World.AverageMovePerSecond * flightTime;
			Vector3 predictedPosition = target.transform.position + prediction;
			return Vector3.Lerp(target.transform.position, predictedPosition, predictionAmount);
		}
	}
}
