#if HORSELIBS_FLOWCHART
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.StatLoading {
	[Category ("Utility/Stat")]
	public class StatNode : PureFunctionNode<float, Stat> {
        private Stats stats;

		public override float Invoke (Stat stat) {
            if (stats == null)
                stats = graphAgent.GetComponent<Stats>();
			return stats.Get(stat);
		}
	}
}
#endif
