/*
 * Fires Out each time the target Character reports damage and exposes the strike's cause through
 * the Cause output. It listens from graph start until graph stop.
 */
using Assets.Scripts.GameCharacter.Vitals;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;

namespace Assets.Scripts.Flow.Character.Vitals
{
  using Character = Assets.Scripts.GameCharacter.Vitals.Character;

  [Category("Character/Vitals")]
  public class DamagedEvent : EventNode<Character>
  {
    private FlowOutput output;
    private GameObject strikeCause;
    
    protected override void RegisterPorts()
    {
      output = AddFlowOutput("Out");
      AddValueOutput("Cause", () => strikeCause);
    }

    public override void OnGraphStarted()
    {
      base.OnGraphStarted();
      target.value.events.damagedEvents.AddListener(Damaged);
    }

    public override void OnGraphStoped()
    {
      base.OnGraphStoped();
      target.value.events.damagedEvents.RemoveListener(Damaged);
    }

    void Damaged(StrikeInfo strike)
    {
      // Stored before Out runs, so downstream nodes read this strike's cause; the value stays
      // until the next damage.
      strikeCause = strike.Cause;
      output.Call(new FlowCanvas.Flow(1));
    }
  }
}
