/*
 * Keeps the camera's field of view at a float option's value, and lets DeltaChange widen or narrow
 * it relative to that rest value.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Options.Definitions;
using Assets.Scripts.Options;
using UnityEngine;

namespace Assets.Scripts.GameCamera
{
	[RequireComponent(typeof(Camera))]
	public class FieldOfViewManager : HorseBehaviour
	{
		public FloatOption option;
		private Camera cam;

		private float restFieldOfView;

		private void Start()
		{
			cam = GetComponent<Camera>();
			Options.Options.AddListener(option, ApplyOption);
		}

		public void DeltaChange(float deltaFieldOfView)
		{
			// Rest 60 with delta 0.25 gives 75; a delta of 0 restores the rest value.
			cam.fieldOfView = restFieldOfView + restFieldOfView * deltaFieldOfView;
		}

		private void ApplyOption(float value)
		{
			restFieldOfView = value;
			cam.fieldOfView = value;
		}
	}
}
