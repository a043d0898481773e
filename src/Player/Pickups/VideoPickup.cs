/*
 * Forwards a folder path and frame rate to the assigned VideoPlayer's PlayVideo when Trigger is
 * called. Unity adds the required UseableObject and MeshRenderer if missing, though nothing here
 * reads them.
 */
using Assets.Scripts.Application.Event;
using Assets.Scripts.Environment.ObjectUsage;
using Assets.Scripts.GameCharacter;
using Assets.Scripts.GameCharacter.Transformation;
using Assets.Scripts.HorseLibs;
using Assets.Scripts.Inspector;
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Spells;
using Assets.Scripts.Spells.Building;
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Player.Pickups
{
	[RequireComponent(typeof(UseableObject))]
	[RequireComponent(typeof(MeshRenderer))]
	public class VideoPickup : HorseBehaviour
	{
		public string folderPath;
		public int framerate = 30;
		public VideoPlayer player;

		public void Trigger()
		{
			player.PlayVideo(folderPath, framerate);
		}
	}
}
