/*
 * Returns the waypoint to head for. Once position comes within closeEnoughDistance of the current
 * waypoint, the node waits for that waypoint's WaitTime, then returns the next or previous
 * waypoint depending on forward.
 */
using Assets.Scripts.Environment.Waypoints;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Maneuvers
{
	[Category("Character/Maneuvers")]
	public class NavigateWaypoints : CallableFunctionNode<Waypoint, Waypoint, Vector3, float, bool>
	{
		private bool waiting;
		private float resumeTime;
		
		public override Waypoint Invoke(Waypoint current, Vector3 position, float closeEnoughDistance, bool forward)
		{
			if (waiting)
			{
				if (Time.time < resumeTime)
				{
					return current;
				}
				else
				{
					waiting = false;
					// When the wait ends, the neighbour is returned and callers pass it back in as
					// current.
					return current.Get(forward);
				}
			}

			// The squared distance is compared with the squared threshold, which avoids a square
			// root.
			var sqr = Mathf.Pow(closeEnoughDistance, 2);
			if (Vector3.SqrMagnitude(position - current.transform.position) < sqr)
			{
				waiting = true;
				resumeTime = Time.time + current.WaitTime;
			}
			
			return current;
		}
	}
}
