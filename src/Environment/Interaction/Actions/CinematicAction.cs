/*
 * Runs a camera cutscene along a spline. Trigger turns off the orbit camera, sends the main
 * camera's transform along the SplineController, shows the black bars and hides the listed
 * objects. Each reached node is checked, and once the camera is within endingNode nodes of the
 * end, all of this is undone.
 */
using Assets.Scripts.Application;
using Assets.Scripts.GameCamera;
using Assets.Scripts.Inspector;
using Assets.Scripts.Utilities.Extensions;
using Assets.Scripts.Utilities.Spline;
using UnityEngine;

namespace Assets.Scripts.Environment.Interaction.Actions
{
	[MonoDoc("Puts the camera in black-bar mode and sets it on a spline path")]
	[RequireComponent(typeof(SplineController))]
	public class CinematicAction : InteractionEvent
	{
		public GameObject blackBars;
		public GameObject[] disable;
		[Tooltip("Will end this many nodes before the final node. Setting to >= 1 allows for a smooth transition")]
		public int endingNode = 1;

		SplineController spline;
		Transform camTransform;
		CameraOrbit orbiter;

		/// <summary>
		/// References are resolved in Start, so Trigger relies on this object having started first.
		/// </summary>
		void Start()
		{
			spline = GetComponent<SplineController>();
			camTransform = GlobalRequirements.Instance.mainCamera.transform;
			orbiter = camTransform.GetComponent<CameraOrbit>();
		}

		public void Trigger()
		{
			InvokeEvent(() =>
			{
				orbiter.enabled = false;
				CinematiStarted();
				disable.ForEach(g => g.SetActive(false));
			});
		}

		private void CinematiStarted()
		{
			spline.FollowSpline(camTransform, NodeReached);
			if (blackBars != null) blackBars.SetActive(true);
		}

		private void NodeReached(int node)
		{
			// With NodeCount 5 and endingNode 1, reaching node 4 gives 4 + 1 >= 5 and ends the
			// cinematic; endingNode 2 ends it at node 3.
			if (node + endingNode >= spline.NodeCount) CinematicEnded();
		}
		
		private void CinematicEnded()
		{
			orbiter.enabled = true;
			if (blackBars != null) blackBars.SetActive(false);
			disable.ForEach(g => g.SetActive(true));
		}
	}
}
