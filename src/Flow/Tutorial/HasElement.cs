/*
 * True when the current player profile reports having the element; PlayerProfileManager is queried
 * on every evaluation.
 */
using Assets.Scripts.Player.Saving;
using Assets.Scripts.Spells;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;

namespace Assets.Scripts.Flow.Tutorial
{
  [Category("Tutorial/Profile")]
  public class HasElement : PureFunctionNode<bool, Element>
  {
    public override bool Invoke(Element element)
    {
      return PlayerProfileManager.Instance.CurrentProfile.HasElement(element);
    }
  }
}
