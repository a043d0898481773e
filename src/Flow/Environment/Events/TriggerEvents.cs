/*
 * Forwards the target trigger's enter, stay and exit messages to the Enter, Stay and Exit outputs,
 * but only for colliders that the CharacterFilter input matches. Before each output fires, Other
 * is set to the matching collider's GameObject, so the nodes that output runs can read it.
 */
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Environment.Events
{
  [Name("Character Trigger")]
  [Category("Environment/Events")]
  [Description("Called when Trigger based event happen on target")]
  public class TriggerEvents : EventNode<Collider>
  {
    private GameObject other;

    private FlowOutput enter;
    private FlowOutput stay;
    private FlowOutput exit;
    private ValueInput<CharacterFilter> filter;

    /// <summary>
    /// These names choose which Unity trigger messages on the target are routed to the same-named
    /// handlers below.
    /// </summary>
    protected override string[] GetTargetMessageEvents()
    {
      return new[] { "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit" };
    }

    protected override void RegisterPorts()
    {
      enter = AddFlowOutput("Enter");
      stay = AddFlowOutput("Stay");
      exit = AddFlowOutput("Exit");
      filter = AddValueInput<CharacterFilter>("Filter");
      AddValueOutput<GameObject>("Other", () => other);
    }

    private void OnTriggerEnter(Collider other)
    {
      if (!filter.value.Matches(other))
      {
        return;
      }
      this.other = other.gameObject;
      enter.Call(new FlowCanvas.Flow(1));
    }

    /// <summary>
    /// Unity sends this for each collider inside the trigger every physics step, so Stay can fire
    /// several times per step with Other changing between calls.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
      if (!filter.value.Matches(other))
      {
        return;
      }
      this.other = other.gameObject;
      stay.Call(new FlowCanvas.Flow(1));
    }

    private void OnTriggerExit(Collider other)
    {
      if (!filter.value.Matches(other))
      {
        return;
      }
      this.other = other.gameObject;
      exit.Call(new FlowCanvas.Flow(1));
    }
  }
}
