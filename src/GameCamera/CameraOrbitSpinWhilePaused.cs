/*
 * While the game is paused, turns the sibling CameraOrbit by feeding spinSpeed as constant look
 * input with drag-behind off; on resume it clears the input and turns drag-behind back on.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.GameTime.Events;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using UnityEngine;

namespace Assets.Scripts.GameCamera
{
	[MonoDoc("Orbits the camera around the player when the game is paused")]
	[RequireComponent(typeof(CameraOrbit))]
	public class CameraOrbitSpinWhilePaused :
		HorseBehaviour,
		EventListener<GamePaused>,
		EventListener<GameResumed>
	{
		[Tooltip("Duuuuuuuhhhhhhhhhhhhhhhhhhhhhhhh")]
		public Vector2 spinSpeed;

		private CameraOrbit orbit;

		private void Start()
		{
			// Registration happens in Start, so pause or resume events raised before then are not
			// received.
			EventManager.RegisterListener<GameResumed>(this);
			EventManager.RegisterListener<GamePaused>(this);

			orbit = GetComponent<CameraOrbit>();
		}

		public void HandleEvent(GamePaused evt)
		{
			orbit.enableDragBehind = false;
			orbit.SetInputLook(spinSpeed);
		}

		public void HandleEvent(GameResumed evt)
		{
			orbit.enableDragBehind = true;
			orbit.SetInputLook(Vector2.zero);
		}
	}
}
