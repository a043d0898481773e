/*
 * Fires Out when the target Character's killedEvents report a killing strike and exposes that
 * strike's cause. It listens from graph start until graph stop.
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
  public class KilledEvent : EventNode<Character>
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
      target.value.events.killedEvents.AddListener(Killed);
    }

    public override void OnGraphStoped()
    {
      base.OnGraphStoped();
      target.value.events.killedEvents.RemoveListener(Killed);
    }

    void Killed(StrikeInfo strike)
    {
      // Set before Out runs so downstream nodes see this strike's cause; it is kept afterwards
      // until another kill event.
      strikeCause = strike.Cause;
      output.Call(new FlowCanvas.Flow(1));
    }
  }
}
