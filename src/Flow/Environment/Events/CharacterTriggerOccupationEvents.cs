/*
 * Counts how many filter-matching colliders are inside the target trigger. Occupied fires when the
 * count goes from zero to one, and Unoccupied fires when it returns to zero. Enter and exit
 * messages reach the handlers named in GetTargetMessageEvents.
 */
using Assets.Scripts.GameCharacter.Vitals.TeamDamage;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Environment.Events
{
  [Name("Character Trigger Occupation")]
  [Category("Environment/Events")]
  [Description("Called when Trigger based event happen on target")]
  public class CharacterTriggerOccupationEvents : EventNode<Collider>
  {
    private GameObject other;

    private FlowOutput occupied;
    private FlowOutput unoccupied;
    /// <summary>
    /// Example: two matches enter (count 2), one leaves (1, nothing fires), the other leaves (0,
    /// Unoccupied fires).
    /// </summary>
    private int occupation;
    private ValueInput<CharacterFilter> filter;

    protected override string[] GetTargetMessageEvents()
    {
      return new[] { "OnTriggerEnter", "OnTriggerExit" };
    }

    protected override void RegisterPorts()
    {
      occupied = AddFlowOutput("Occupied");
      unoccupied = AddFlowOutput("Unoccupied");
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
      if (occupation == 0)
      {
        occupied.Call(new FlowCanvas.Flow(1));
      }
      occupation++;
    }

    private void OnTriggerExit(Collider other)
    {
      if (!filter.value.Matches(other))
      {
        return;
      }
      // Other is not updated on exit, so during Unoccupied it still names the last collider that
      // entered.
      occupation--;
      if (occupation == 0)
      {
        unoccupied.Call(new FlowCanvas.Flow(1));
      }
    }
  }
}
