/*
 * The camera orbits a pivot above its target. Each Update adds the look input to yaw and pitch,
 * swings yaw back toward the target's facing when there is no input, and clamps pitch. It then
 * places the camera behind the pivot along that rotation, pulled in where a raycast meets
 * geometry. The PlayerLoaded event supplies the target and aligns yaw with the player's facing.
 * Until then Update does nothing. Look input comes from SetInputLook and keeps applying every
 * frame until replaced.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Player;
using UnityEngine;

namespace Assets.Scripts.GameCamera
{
	[MonoDoc("Third-person camera orbiting the loaded player, turned by look input")]
	public class CameraOrbit : HorseBehaviour, EventListener<PlayerLoaded>
	{
		public Transform target;
		[Tooltip("Point orbited, relative to the target's position")]
		public Vector3 pivotOffset = new Vector3(0, 1.5f, 0);
		public float targetDistance = 5;
		[Tooltip("Units per second at which the distance follows a blocked view or a new targetDistance")]
		public float antiCollideSpeed = 20;
		public LayerMask collisionLayers = ~0;
		[Tooltip("Swing back behind the target's facing while there is no look input")]
		public bool enableDragBehind = true;
		[Tooltip("Degrees per second")]
		public float dragBehindSpeed = 90;
		public float minPitch = -30;
		public float maxPitch = 70;

		[Tooltip("Current yaw (x) and pitch (y) in degrees")]
		public Vector2 look;

		private Vector2 inputLook;
		private float distance;

		protected override void Awake()
		{
			base.Awake();
			distance = targetDistance;
			// DeltaAngle maps a stored euler x such as 350 to -10, so the starting pitch is in the
			// same signed range as minPitch and maxPitch.
			look = new Vector2(transform.eulerAngles.y, Mathf.DeltaAngle(0, transform.eulerAngles.x));
			EventManager.RegisterListener(this);
		}

		private void OnDestroy()
		{
			EventManager.UnregisterListener(this);
		}

		public void HandleEvent(PlayerLoaded evt)
		{
			target = evt.Player.transform;
			look.x = target.eulerAngles.y;
		}

		/// <summary>
		/// Degrees turned per frame (x yaw, y pitch up) until the input changes.
		/// </summary>
		public void SetInputLook(Vector2 input)
		{
			inputLook = input;
		}

		// Placed in Update, before any LateUpdate: CameraShake adds its offsets to this pose afterwards.
		private void Update()
		{
			if (target == null)
			{
				return;
			}

			// Input y is negated because positive Euler x pitches the view downward, while
			// positive input means pitch up.
			look += new Vector2(inputLook.x, -inputLook.y);
			if (enableDragBehind && inputLook == Vector2.zero)
			{
				float step = dragBehindSpeed * Time.deltaTime;
				// Yaw moves at most step degrees toward the target's yaw, the short way round; at
				// 90 degrees per second and 0.02 s per frame that is 1.8 degrees per frame.
				look.x += Mathf.Clamp(Mathf.DeltaAngle(look.x, target.eulerAngles.y), -step, step);
			}
			look.y = Mathf.Clamp(look.y, minPitch, maxPitch);

			Quaternion rotation = Quaternion.Euler(look.y, look.x, 0);
			Vector3 pivot = target.position + pivotOffset;
			Vector3 back = rotation * Vector3.back;
			float goal = targetDistance;
			// The ray only reaches targetDistance, so goal never exceeds targetDistance; trigger
			// colliders never shorten it.
			if (Physics.Raycast(pivot, back, out RaycastHit hit, targetDistance, collisionLayers, QueryTriggerInteraction.Ignore))
			{
				goal = hit.distance;
			}
			// Unscaled, so the view keeps clear of walls while the paused camera spins.
			distance = Mathf.MoveTowards(distance, goal, antiCollideSpeed * Time.unscaledDeltaTime);

			transform.rotation = rotation;
			transform.position = pivot + back * distance;
		}
	}
}
