using FlowCanvas.Macros;
using UnityEngine;

namespace Assets.External.ParadoxNotion.FlowCanvas.Framework.Utility
{
	/// <summary>
	/// One AI module macro to attach to spawned enemies, with its tweaked variables.
	/// </summary>
	public class ModuleAdder : MirroredBlackboard
	{
		[SerializeField] private Macro macro;

		public Macro Macro => macro;
	}
}
