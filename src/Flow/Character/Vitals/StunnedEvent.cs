/*
 * Fires Out each time the target Stunning component raises OnStun, listening only between graph
 * start and graph stop; nothing about the stun is exposed.
 */
using Assets.Scripts.GameCharacter;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;

namespace Assets.Scripts.Flow.Character.Vitals
{
  [Category("Character/Vitals")]
  public class StunnedEvent : EventNode<Stunning>
  {
    private FlowOutput output;
    
    protected override void RegisterPorts()
    {
      output = AddFlowOutput("Out");
    }

    public override void OnGraphStarted()
    {
      base.OnGraphStarted();
      target.value.OnStun.AddListener(Stunned);
    }

    public override void OnGraphStoped()
    {
      base.OnGraphStoped();
      target.value.OnStun.RemoveListener(Stunned);
    }

    void Stunned()
    {
      output.Call(new FlowCanvas.Flow(1));
    }
  }
}
