using System.Collections.Generic;
using Assets.Scripts.Utilities.Pool;
using FlowCanvas;
using FlowCanvas.Macros;
using NodeCanvas.Framework;
using UnityEngine;

namespace Assets.External.ParadoxNotion.FlowCanvas.Framework.Utility
{
	/// <summary>
	/// Flow script of a pooled object: macro instances given at spawn run in its graph until the
	/// pool takes the object back.
	/// </summary>
	public class PoolableFlowScript : FlowScriptController, PoolableComponent
	{
		private readonly List<MacroNodeWrapper> macros = new List<MacroNodeWrapper>();

		protected override void OnEnable()
		{
			Blackboard own = GetComponent<Blackboard>();
			if (blackboard == null) blackboard = own != null ? own : (IBlackboard)new BlackboardSource();
			base.OnEnable();
		}

		public void AddMacroInstance(MacroNodeWrapper macro)
		{
			if (graph == null)
			{
				graph = ScriptableObject.CreateInstance<FlowScript>();
				if (isActiveAndEnabled) OnEnable();
			}
			graph.AddNode(macro);
			macros.Add(macro);
		}

		public void Activate()
		{
		}

		// Drops the macros, which SetAI hands to the next spawn.
		public void Deactivate()
		{
			// Called after the object is deactivated, so the graph has already stopped them.
			macros.ForEach(m => graph.allNodes.Remove(m));
			macros.Clear();
		}
	}
}
