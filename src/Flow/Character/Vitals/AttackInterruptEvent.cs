/*
 * Fires Out each time the target AttackInterrupts raises OnInterrupt. The listener is added when
 * the graph starts and removed when it stops, so a stopped graph no longer reacts.
 */
using Assets.Scripts.GameCharacter;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;

namespace Assets.Scripts.Flow.Character.Vitals
{
  [Category("Character/Vitals")]
  public class AttackInterruptEvent : EventNode<AttackInterrupts>
  {
    private FlowOutput output;
    protected override void RegisterPorts()
    {
      output = AddFlowOutput("Out");
    }

    public override void OnGraphStarted()
    {
      base.OnGraphStarted();
      target.value.OnInterrupt.AddListener(Interrupted);
    }

    public override void OnGraphStoped()
    {
      base.OnGraphStoped();
      target.value.OnInterrupt.RemoveListener(Interrupted);
    }

    void Interrupted()
    {
      output.Call(new FlowCanvas.Flow(1));
    }
  }
}
