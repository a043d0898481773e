using NodeCanvas.Framework;
using UnityEngine;

namespace Assets.External.ParadoxNotion.FlowCanvas.Framework.Utility
{
	/// <summary>
	/// Holds "tweakable" variables set in the inspector, which Blackboards copies onto graph
	/// blackboards (e.g. a spawned enemy's, a macro's).
	/// </summary>
	public class MirroredBlackboard : MonoBehaviour
	{
		public BlackboardSource tweakables = new BlackboardSource();
	}
}
