/*
 * Exposes GlobalRequirements' player as a graph value output, read afresh each time the port is
 * pulled.
 */
using Assets.Scripts.Application;
using FlowCanvas;
using ParadoxNotion.Design;


namespace Assets.Scripts.Flow.Character
{
  [Category("Character")]
  public class GetPlayer : FlowNode
  {
    protected override void RegisterPorts()
    {
      AddValueOutput("Player", () => GlobalRequirements.Instance.Player);
    }
  }
}
