/*
 * Holds a snap height, a layer mask, a Snap flag and a probe group reference, and declares no
 * methods of its own.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Developer
{
	[ExecuteInEditMode]
	public class LightProbeHeightSnap : HorseBehaviour {
		[SerializeField]
		private float snapHeight;

		[SerializeField]
		private LayerMask mask;

		public bool Snap;

		[CompRef]
		private LightProbeGroup probes;
	}
}
