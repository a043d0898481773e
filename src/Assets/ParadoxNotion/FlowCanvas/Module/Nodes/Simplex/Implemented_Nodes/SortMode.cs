/*
 * Names the two directions a sort can run: ascending or descending.
 */
namespace Assets.ParadoxNotion.FlowCanvas.Module.Nodes.Simplex.Implemented_Nodes
{
    public enum SortMode
    {
        Ascending,
        Descending
    }
}
