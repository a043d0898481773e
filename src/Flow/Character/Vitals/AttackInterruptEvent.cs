using Assets.Scripts.GameCharacter;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;

namespace Assets.Scripts.Flow.Character.Vitals
{
  /// <summary>
  /// Fires when the target's attack is interrupted.
  /// </summary>
  [Category("Character/Vitals")]
  public class AttackInterruptEvent : EventNode<AttackInterrupts>
  {
    private FlowOutput o;
    protected override void RegisterPorts()
    {
      o = AddFlowOutput("Out");
    }

    public override void OnGraphStarted()
    {
      base.OnGraphStarted();
      target.value.OnInterrupt.AddListener(Stunned);
    }

    public override void OnGraphStoped()
    {
      base.OnGraphStoped();
      target.value.OnInterrupt.RemoveListener(Stunned);
    }

    void Stunned()
    {
      o.Call(new FlowCanvas.Flow(1));
    }
  }
}
