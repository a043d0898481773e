/*
 * A node in a waypoint chain, linked to its neighbours through Next and Previous and holding a
 * wait time. Get(true) returns Next and Get(false) returns Previous.
 */
using Assets.Scripts.HorseLibs;
using UnityEngine;

namespace Assets.Scripts.Environment.Waypoints
{
	public class Waypoint : HorseBehaviour
	{
		public Waypoint Next { get; set; }
		public Waypoint Previous { get; set; }
		public Waypoint Get(bool next) => next ? Next : Previous;
		public float WaitTime => waitTime;
		
		[SerializeField] private float waitTime;
	}
}
