/*
 * On start, sends the main camera's CameraOrbit a PlayerLoaded event carrying this object, as if
 * it were the loaded player.
 */
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Player;
using Assets.Scripts.Utilities;
using UnityEngine;

namespace Assets.Scripts.GameCamera
{
	[MonoDoc("Make this object steal the camera's focus")]
	public class CameraSteal : HorseBehaviour
	{
		private void Start()
		{
			Camera.main.GetComponent<CameraOrbit>().HandleEvent(new PlayerLoaded(gameObject));
		}
	}
}
