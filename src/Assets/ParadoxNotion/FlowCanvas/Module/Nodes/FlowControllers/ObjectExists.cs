/*
 * Polls a GameObject input on a timer and branches the flow to "Exists" or "Doesnt Exist". The
 * first check waits one interval after the graph starts. After each check the next deadline is set
 * from the current interval value, so changes to that input take effect from the following period.
 */
using System;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.ParadoxNotion.FlowCanvas.Module.Nodes.FlowControllers
{
	[Name("Object Exists")]
	[Category("Flow Controllers")]
	[Description("Branch the Flow based on a conditional boolean value")]
	public class ObjectExists : FlowControlNode, IUpdatable
	{
		//-----------------------------------------------------------
		private ValueInput<float> interval;
		private ValueInput<GameObject> target;


		private float nextCallTime;
		private FlowOutput existsOut;
		private FlowOutput notOut;

		//-----------------------------------------------------------

		protected override void RegisterPorts()
		{
			interval  = AddValueInput<float>("Update Interval");
			target    = AddValueInput<GameObject>("Object");
		
			existsOut = AddFlowOutput("Exists");
			notOut    = AddFlowOutput("Doesnt Exist");
		}

		//-----------------------------------------------------------

		public override void OnGraphStarted()
		{
			base.OnGraphStarted();
			ResetTime();
		}

		private void ResetTime()
		{
			// With an interval of 2 and a start at time 10, the first branch fires on the first
			// frame after 12. With 0, it fires on every frame.
			nextCallTime = Time.time + interval.value;
		}

        public void Update() {
			if (Time.time > nextCallTime)
			{
				// A Unity object that has been destroyed compares equal to null, so it takes the
				// "Doesnt Exist" branch.
				FlowOutput port = target.value == null ? notOut : existsOut;

				Call(port);
				ResetTime();
			}
		}
	}
}
