// Stand-in for FlowCanvas.Macros (ParadoxNotion): a reusable sub-graph and the node that runs a private instance of it inside its parent graph.
using NodeCanvas.Framework;

namespace FlowCanvas.Macros
{
    public class Macro : Graph
    {
    }

    // Runs its macro while the parent graph runs: started and stopped with it, updated each frame, on the same agent and blackboard.
    public class MacroNodeWrapper : FlowNode, IUpdatable
    {
        public Macro macro;

        protected override void RegisterPorts()
        {
        }

        // Replaces a shared macro (the asset, or another wrapper's instance) with this wrapper's own copy.
        public void CheckInstance()
        {
            if (macro != null && macro.owner != this)
            {
                macro = (Macro)macro.Clone();
                macro.owner = this;
            }
        }

        public override void OnGraphStarted()
        {
            CheckInstance();
            if (macro != null)
            {
                macro.parent = graph;
                macro.StartGraph(graph.agent, graph.blackboard);
            }
        }

        public override void OnGraphStoped() => macro?.Stop();

        public void Update() => macro?.UpdateGraph();
    }
}
