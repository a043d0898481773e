/*
 * Drives a pickup that, once it has a target, flies toward the target's AimTarget with rising move
 * and turn speeds, and fires onAcquire when it is closer than triggerDistance. OnEnable turns
 * physics back on, picks random speeds and records the enable time. Activate targets at once, or
 * during the onEnableCooldown window schedules ActivateNow for when the cooldown ends. After
 * acquisition, disableImmediately is hidden at once and the whole object is deactivated after
 * disableDelay.
 */
using System.Collections;
using Assets.Scripts.GameCharacter.Helpers;
using Assets.Scripts.HorseLibs;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Environment
{
	public class Goober : HorseBehaviour
	{
		public float moveSpeedMin;
		public float moveSpeedMax;
		public float turnSpeedMin;
		public float turnSpeedMax;
		public float moveAcceleration = 3;
		public float turnSpeedIncrease;

		[Tooltip("After being enabled, this much time must pass before the goober can be picked up. "
			+ "Earlier pickups are queued for after the cooldown.")]
		public float onEnableCooldown;
		[Space(20)]
		public float triggerDistance = 1.0f;

		public float disableDelay;
		public GameObject disableImmediately;
		public GooberAcquireEvent onAcquire;

		private GameObject targetBody;
		private Transform target;
		private float enableTime;
		private Rigidbody body;
		private Collider col;
		
		private float moveSpeed;
		private float turnSpeed;

		private void OnEnable()
		{
			body = GetComponent<Rigidbody>();
			col = GetComponent<Collider>();
			enableTime = Time.time;
			
			if (body != null)
			{
				body.isKinematic = false;
			}
			if (col != null)
			{
				col.enabled = true;
			}
			
			moveSpeed = Random.Range(moveSpeedMin, moveSpeedMax);
			turnSpeed = Random.Range(turnSpeedMin, turnSpeedMax);
			disableImmediately.SetActive(true);
		}

		private void Update()
		{
			if (target == null)
			{
				return;
			}

			turnSpeed += turnSpeedIncrease * Time.deltaTime;
			moveSpeed += moveAcceleration * Time.deltaTime;
			
			var wanted = Quaternion.LookRotation(target.position - transform.position);
			// Slerp with deltaTime times turnSpeed eases the heading toward the target, and the
			// ease grows faster as turnSpeed rises each frame.
			transform.rotation = Quaternion.Slerp(transform.rotation, wanted, Time.deltaTime * turnSpeed);

			var forward = transform.rotation * Vector3.forward;
			transform.position += forward.normalized * Time.deltaTime * moveSpeed;

			if (Vector3.Distance(transform.position, target.position) < triggerDistance)
			{
				onAcquire.Invoke(targetBody);
				StartCoroutine(DisableDelayed());
				// Clearing target stops Update from moving the goober or firing onAcquire a second
				// time.
				target = null;
			}
		}

		private IEnumerator DisableDelayed()
		{
			disableImmediately.SetActive(false);
			yield return new WaitForSeconds(disableDelay);
			gameObject.SetActive(false);
		}

		public void Activate(GameObject newTarget)
		{
			var timeSinceEnable = Time.time - enableTime;
			// Example: with a 2 second cooldown and Activate called 0.5 seconds after enabling,
			// ActivateNow runs after a 1.5 second wait.
			if (timeSinceEnable > onEnableCooldown)
			{
				ActivateNow(newTarget);
			}
			else
			{
				StartCoroutine(ActivateDelayed(newTarget, onEnableCooldown - timeSinceEnable));
			}
		}

		private IEnumerator ActivateDelayed(GameObject newTarget, float time)
		{
			yield return new WaitForSeconds(time);
			ActivateNow(newTarget);
		}

		private void ActivateNow(GameObject newTarget)
		{
			// A goober that already has a target ignores later activations, including queued ones.
			if (target != null)
			{
				return;
			}
			
			targetBody = newTarget;
			target = newTarget.GetComponentInChildren<AimTarget>().transform;
			
			// Making the body kinematic and disabling the collider leaves the movement in Update
			// to set the transform directly while it flies.
			if (body != null)
			{
				body.isKinematic = true;
			}
			if (col != null)
			{
				col.enabled = false;
			}
		}
	}

	[System.Serializable]
	public class GooberAcquireEvent : UnityEvent<GameObject> { }
}
