/*
 * Lets a developer fly the character in debug builds. The fly action, honoured only while
 * developer keys are on, toggles flying, disables the listed behaviours and optionally pauses the
 * game. While flying, Update moves the transform along the steering object's axes, can mouse-steer
 * that object, and adjusts speed from the speed axis.
 */
using Assets.Scripts.Application;
using Assets.Scripts.GameTime;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Assets.Scripts.Developer
{
	[MonoDoc("Allows developers to fly a character")]
	public class DeveloperFly : HorseBehaviour {
		public Transform steeringObject;
		public InputAction flyAction;
		public InputAction forwardAxis;
		public InputAction strafeAxis;
		public InputAction verticalAxis;
		public InputAction speedControlAcis;
		public InputAction lookAxis;
		public float mouseLookSpeed = 1f;
		public float speed = 1f;
		public bool pauseDuringFlight;
		public bool useUnscaledTime;
		public bool mouseLookSteering;

		[Tooltip("These behaviours will be disabled when flying")]
		public Behaviour[] disable;
		public bool flying;

		/// <summary>
		/// OnEnable has already enabled the actions by now; if this sets enabled to false,
		/// OnDisable disables them, so the fly callback cannot fire.
		/// </summary>
		private void Start() {
			enabled = Debug.isDebugBuild;
			if (steeringObject == null) {
				steeringObject = GlobalRequirements.Instance.mainCamera.transform;
			}
			flyAction.performed += context => {
				if (!DevKeys.KeysEnabled) {
					return;
				}
				flying = !flying;
				foreach (var behaviour in disable) {
					behaviour.enabled = !flying;
				}
				if (pauseDuringFlight) {
					if (flying) {
						Pause.PauseGame(true);
					} else {
						Pause.ResumeGame();
					}
				}
			};
		}

		private void Update() {
			if (!flying) {
				return;
			}
			if (mouseLookSteering) {
				Vector2 lookAngles = lookAxis.ReadValue<Vector2>() * mouseLookSpeed;
				Vector3 rotation = steeringObject.eulerAngles;
				// Vertical look input pitches around x, and horizontal input yaws around y.
				rotation.x += lookAngles.y;
				rotation.y += lookAngles.x;
				steeringObject.eulerAngles = rotation;
			}
			// Unscaled time keeps flight moving when Time.timeScale is zero. At speed 5 and a 0.02
			// second frame, full axis input moves 0.1 units.
			float delta = (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
			Vector3 move = Vector3.zero;
			move += steeringObject.forward * forwardAxis.ReadValue<float>() * delta;
			move += steeringObject.right * strafeAxis.ReadValue<float>() * delta;
			move += steeringObject.up * verticalAxis.ReadValue<float>() * delta;
			transform.position += move;
			// Speed changes take effect from the next frame and stay within 0 to 100.
			speed += speedControlAcis.ReadValue<Vector2>().y;
			speed = Mathf.Clamp(speed, 0, 100);
		}

		private void OnEnable() {
			flyAction.Enable();
			forwardAxis.Enable();
			strafeAxis.Enable();
			verticalAxis.Enable();
			speedControlAcis.Enable();
			lookAxis.Enable();
		}
		private void OnDisable() {
			flyAction.Disable();
			forwardAxis.Disable();
			strafeAxis.Disable();
			verticalAxis.Disable();
			speedControlAcis.Disable();
			lookAxis.Disable();
		}
	}
}
