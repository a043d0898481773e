/*
 * Turns a TerritoryResident's invaded and exited events into Invaded and Exited flow outputs.
 * Handlers subscribe when the graph starts and unsubscribe when it stops. Each handler stores the
 * causing GameObject before firing, so downstream nodes read it through Cause.
 */
using Assets.Scripts.Environment.Territories.Character;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Territories
{
  [Category("Character/Territory")]
  public class TerritoryFlowEvents : EventNode<TerritoryResident>
  {
    private FlowOutput invaded;
    private FlowOutput exited;
    /// <summary>
    /// Holds the latest cause until the next event of either kind.
    /// </summary>
    private GameObject currentCause;
    
    protected override void RegisterPorts()
    {
      invaded = AddFlowOutput("Invaded");
      exited = AddFlowOutput("Exited");
      AddValueOutput("Cause", () => currentCause);
    }

    public override void OnGraphStarted()
    {
      base.OnGraphStarted();
      target.value.OnTerritoryInvaded += Invaded;
      target.value.OnTerritoryExited += Exited;
    }

    public override void OnGraphStoped()
    {
      base.OnGraphStoped();
      target.value.OnTerritoryInvaded -= Invaded;
      target.value.OnTerritoryExited -= Exited;
    }

    private void Invaded(GameObject cause)
    {
      currentCause = cause;
      invaded.Call(new FlowCanvas.Flow(1));
    }

    private void Exited(GameObject cause)
    {
      currentCause = cause;
      exited.Call(new FlowCanvas.Flow(1));
    }
  }
}
